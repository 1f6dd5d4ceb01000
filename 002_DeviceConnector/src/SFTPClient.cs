using System.Collections.Generic;
using System.IO;
using LibSSH2.Sftp;

namespace DeviceConnector
{
    /// <summary>
    /// The files of the device's ramdisk, over SFTP (advanced mode). Paths are the ramdisk's, e.g.
    /// "/mnt2/mobile/Media/..."; "\" is taken for "/".
    /// </summary>
    public class SFTPClient
    {
        private readonly SftpSession _session;

        /// <summary>
        /// Connects to the ramdisk; IOException when it can't be reached.
        /// </summary>
        public SFTPClient()
        {
            _session = new SftpSession();
        }

        private static string RamdiskPath(string path)
        {
            return path.Replace('\\', '/');
        }

        public bool Exsit(string path)
        {
            return _session.Stat(RamdiskPath(path)) != null;
        }

        /// <summary>
        /// The entries of a folder, "." and ".." among them; an empty list when the path is no
        /// folder.
        /// </summary>
        public List<SftpFile> ls(string path)
        {
            path = RamdiskPath(path);
            SftpFile folder = _session.Stat(path);
            if (folder == null || !folder.IsDirectory)
            {
                return new List<SftpFile>();
            }
            return _session.ReadDirectory(path);
        }

        public SftpFileStream Open(string path, FileMode mode, FileAccess access)
        {
            return _session.Open(RamdiskPath(path), mode, access);
        }

        /// <summary>
        /// Reads count bytes, or up to the end of the file; returns the number read.
        /// </summary>
        public int Read(SftpFileStream stream, byte[] buffer, int offset, int count)
        {
            return stream.ReadAtLeast(new System.Span<byte>(buffer, offset, count), count, false);
        }

        /// <summary>
        /// Copies a file of the ramdisk to the computer, over any file at localPath.
        /// </summary>
        public void DownloadFile(string remotePath, string localPath)
        {
            using (SftpFileStream from = Open(remotePath, FileMode.Open, FileAccess.Read))
            using (FileStream to = File.Create(localPath))
            {
                from.CopyTo(to);
            }
        }

        /// <summary>
        /// Copies a folder of the ramdisk, with all it holds, into localFolder.
        /// </summary>
        public void DownloadFolder(string remotePath, string localFolder)
        {
            Directory.CreateDirectory(localFolder);
            foreach (SftpFile file in ls(remotePath))
            {
                if (file.Name == "." || file.Name == "..")
                {
                    continue;
                }
                string local = Path.Combine(localFolder, file.Name);
                if (file.IsDirectory)
                {
                    DownloadFolder(file.FullName, local);
                }
                else if (file.IsRegularFile)
                {
                    DownloadFile(file.FullName, local);
                }
            }
        }

        /// <summary>
        /// Adds the size of every file under the folder to length.
        /// </summary>
        public void GetFolderSize(string path, ref long length)
        {
            foreach (SftpFile file in ls(path))
            {
                if (file.Name == "." || file.Name == "..")
                {
                    continue;
                }
                if (file.IsDirectory)
                {
                    GetFolderSize(file.FullName, ref length);
                }
                else
                {
                    length += file.Length;
                }
            }
        }
    }
}
