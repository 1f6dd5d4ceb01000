// Stand-in for the SFTP session of LibSSH2 (not served on NuGet) to the phone's ramdisk over SSH.
// The ramdisk is the folder that DATARECOVERY_RAMDISK_FOLDER names, laid out like the ramdisk's
// root (mnt2/mobile/Media/..., mnt2/mobile/Applications/...); it is reachable while that folder
// exists and the phone is not in DFU mode (its ramdisk not yet booted).
using System;
using System.Collections.Generic;
using System.IO;

namespace LibSSH2.Sftp
{
    internal class SftpSession
    {
        private const string Setting = "DATARECOVERY_RAMDISK_FOLDER";
        private readonly string _root;

        public static bool Reachable
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(Setting);
                return !string.IsNullOrEmpty(root) && Directory.Exists(root) && DeviceConnector.StandInPhone.InDfu() == null;
            }
        }

        /// <summary>
        /// Connects to the ramdisk; IOException when it can't be reached.
        /// </summary>
        public SftpSession()
        {
            if (!Reachable)
            {
                throw new IOException("The ramdisk can't be reached.");
            }
            _root = Environment.GetEnvironmentVariable(Setting);
        }

        private string Local(string path)
        {
            return Path.Combine(_root, path.TrimStart('/'));
        }

        /// <summary>
        /// The file at the path, or null.
        /// </summary>
        public SftpFile Stat(string path)
        {
            string local = Local(path);
            if (File.Exists(local))
            {
                return new SftpFile(path, false, true, new FileInfo(local).Length);
            }
            if (Directory.Exists(local))
            {
                return new SftpFile(path, true, false, 0);
            }
            return null;
        }

        /// <summary>
        /// The entries of a folder, "." and ".." first; an IOException when the path is no folder.
        /// </summary>
        public List<SftpFile> ReadDirectory(string path)
        {
            string local = Local(path);
            if (!Directory.Exists(local))
            {
                throw new DirectoryNotFoundException("No such folder: " + path);
            }
            string folder = path.TrimEnd('/');
            List<SftpFile> list = new List<SftpFile>();
            list.Add(new SftpFile(folder + "/.", true, false, 0));
            list.Add(new SftpFile(folder + "/..", true, false, 0));
            List<string> names = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(local))
            {
                names.Add(Path.GetFileName(entry));
            }
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                list.Add(Stat(folder + "/" + name));
            }
            return list;
        }

        public SftpFileStream Open(string path, FileMode mode, FileAccess access)
        {
            return new SftpFileStream(new FileStream(Local(path), mode, access));
        }
    }
}
