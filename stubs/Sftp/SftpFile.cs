// Stand-in for LibSSH2's SftpFile (not served on NuGet): an entry of a folder on the ramdisk.
namespace LibSSH2.Sftp
{
    public class SftpFile
    {
        internal SftpFile(string fullName, bool isDirectory, bool isRegularFile, long length)
        {
            FullName = fullName;
            Name = fullName.Substring(fullName.LastIndexOf('/') + 1);
            IsDirectory = isDirectory;
            IsRegularFile = isRegularFile;
            Length = length;
        }

        /// <summary>
        /// The path on the ramdisk
        /// </summary>
        public string FullName { get; private set; }

        public string Name { get; private set; }

        public bool IsDirectory { get; private set; }

        public bool IsRegularFile { get; private set; }

        public long Length { get; private set; }
    }
}
