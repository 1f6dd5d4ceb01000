namespace DataRecovery.Utilities
{
    /// <summary>
    /// One file FileExpoter copies out: where it is read from, where it is written, its name and size.
    /// </summary>
    public class ExportInfo
    {
        public string SourcePath { get; set; }
        public string TargetPath { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public long FileSize { get; set; }
    }
}
