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
        /// <summary>
        /// Set for an app's file, with the app it belongs to: those are exported grouped by app.
        /// </summary>
        public bool IsApp { get; set; }
        public string AppKey { get; set; }
    }
}
