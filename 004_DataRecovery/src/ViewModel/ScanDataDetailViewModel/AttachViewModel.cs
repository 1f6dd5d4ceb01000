namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// One message attachment found by the scan: its file and name.
    /// </summary>
    public class AttachViewModel : DataViewModelBase
    {
        public string AttachFilePath { get; set; }

        public string AttachName { get; set; }

        public long FileSize { get; set; }
    }
}
