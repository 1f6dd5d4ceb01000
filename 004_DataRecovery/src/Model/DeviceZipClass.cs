using System.IO;
using System.IO.Compression;
using DeviceConnector;

namespace DataRecovery.Model
{
    /// <summary>
    /// Zips a folder (an epub book is a folder) into one file: from the phone, or from this
    /// computer.
    /// </summary>
    public class DeviceZipClass
    {
        private iDevice _device;

        public DeviceZipClass()
        {
        }

        public DeviceZipClass(iDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Zips the phone's folder into zipPath, each file under its path inside the folder.
        /// </summary>
        public void CompressDeviceFolderFiles(string deviceFolder, string zipPath)
        {
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                AddDeviceFolder(zip, deviceFolder.TrimEnd('/'), "");
            }
        }

        private void AddDeviceFolder(ZipArchive zip, string deviceFolder, string entryFolder)
        {
            foreach (iDeviceFileInfo item in _device.GetItemsInDirectory(deviceFolder, DirectoryItems.All))
            {
                string entryName = entryFolder + item.Name;
                if (item.Type == FileType.Directory)
                {
                    AddDeviceFolder(zip, deviceFolder + "/" + item.Name, entryName + "/");
                }
                else
                {
                    using (Stream from = new iDeviceFile(_device, deviceFolder + "/" + item.Name, OpenMode.READ))
                    using (Stream to = zip.CreateEntry(entryName).Open())
                    {
                        from.CopyTo(to);
                    }
                }
            }
        }

        /// <summary>
        /// Zips this computer's folder into zipPath.
        /// </summary>
        public void CompressPcFolderFiles(string folder, string zipPath)
        {
            ZipFile.CreateFromDirectory(folder, zipPath);
        }
    }
}
