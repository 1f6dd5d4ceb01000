namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// One call history entry as the call detail view and the exports show it.
    /// </summary>
    public class CallHistoryViewModel : DataViewModelBase
    {
    }
}
