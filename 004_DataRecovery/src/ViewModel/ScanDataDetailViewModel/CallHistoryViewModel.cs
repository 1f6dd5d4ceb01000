using System;
using BackupProject.DataCenter;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// One call history entry as the call detail view and the exports show it.
    /// </summary>
    public class CallHistoryViewModel : DataViewModelBase
    {
        public CallHistoryViewModel()
        {
        }

        /// <summary>
        /// From a call the CallHistoryManager read: the iOS 8 database counts time from 2001 and
        /// marks outgoing calls by Originated, the older one counts from 1970 and marks them in
        /// Flags' lowest bit.
        /// </summary>
        public CallHistoryViewModel(CallHistoryModel model, bool isiOS8)
        {
            Name = string.IsNullOrEmpty(model.Name) ? model.Address : model.Name;
            Number = model.Address;
            CallTime = isiOS8 ? CommonTool.GetDateTimeFromTimeStamp2001(model.Date) : CommonTool.GetDateTimeFromTimeStamp1970(model.Date);
            bool outgoing = isiOS8 ? model.Originated == 1 : (model.Flags & 1) == 1;
            State = LanguageResManager.GetResourceValue(outgoing ? "text_Common_id_18" : "text_Common_id_19");
            Duration = TimeSpan.FromSeconds(model.Duration).ToString(@"hh\:mm\:ss");
            IsDeleteData = model.IsDeletedData;
        }

        public string Name { get; set; }

        public string Number { get; set; }

        public DateTime CallTime { get; set; }

        public string CallTimeString
        {
            get { return CallTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string Date
        {
            get { return CallTimeString; }
        }

        /// <summary>
        /// Outgoing or incoming.
        /// </summary>
        public string State { get; set; }

        public string Type
        {
            get { return State; }
        }

        public string Duration { get; set; }
    }
}
