/*
 * Queues call-history entries from a backup database onto the device DAL's pending-add list; no
 * comparison is made, so every backup entry delivered is queued. AnalysisRepeatData listens to the
 * backup DAL during its main-table and delete-table queries and queues each entry as it is parsed,
 * then raises CompareProgressEvent per queued entry. BackupAnalysisCompareRepeatData instead
 * queues the main and delete lists the backup DAL already holds and records the queue size and a
 * repeat count.
 */
using System.Collections.Generic;
using ToolsBag.SysLog;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace SqliteDAO.MediatorPattern
{
    public class CallHistoryMediator : AbstractMediator
    {
        private CallHistoryDataDAL _backupCallDal;
        private CallHistoryDataDAL _deviceCallDal;

        List<CallHistoryModel> deviceCallList = new List<CallHistoryModel>();
        List<CallHistoryModel> backupCallList = new List<CallHistoryModel>();

        public delegate void CompareProgressHanlder(CallHistoryModel callHistoryModel);
        /// <summary>
        /// 添加进度报告
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        public CallHistoryMediator(CallHistoryDataDAL backupCallDal, CallHistoryDataDAL deviceCallDal)
            : base(backupCallDal,deviceCallDal)
        {
            _backupCallDal = backupCallDal;
            _deviceCallDal = deviceCallDal;
        }

        /// <summary>
        /// 解析数据库文件，拿到影响数据，用来去重
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // Must exist before the backup queries, because the progress handler appends to it as
            // rows are parsed.
            if (_deviceCallDal.AddCallHistoryItems == null)
                _deviceCallDal.AddCallHistoryItems = new List<CallHistoryModel>();

            // Subscribed only for the two queries; the removal below matches because delegates to
            // the same method and target compare equal.
            _backupCallDal.AnalysisProgressEvent += new CallHistoryDataDAL.AnalysisProgressHanlder(backupCallDal_AnalysisProgressEvent);
            if (!_backupCallDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare call history data, query backup data error.");
            }
            if (!_backupCallDal.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare call history data, query backup delete data error.");
            }
            _backupCallDal.AnalysisProgressEvent -= new CallHistoryDataDAL.AnalysisProgressHanlder(backupCallDal_AnalysisProgressEvent);
            // Reports every entry in the add list, including any queued before this call.
            var theList = _deviceCallDal.AddCallHistoryItems;
            if (theList != null && theList.Count > 0)
            {
                foreach (var item in theList)
                {
                    if (CompareProgressEvent != null) { CompareProgressEvent(item); }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends without any lookup, so the add list keeps every entry it is given, repeats
        /// included.
        /// </summary>
        private void backupCallDal_AnalysisProgressEvent(CallHistoryModel model)
        {
            _deviceCallDal.AddCallHistoryItems.Add(model);
        }

        /// <summary>
        /// 对备份数据库数据进行去重
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //读取备份的宿主机数据
            if (_backupCallDal.CallHistoryList != null &&
                _backupCallDal.CallHistoryList.Count > 0)
            {
                // Uses rows left in the backup DAL by an earlier query; the main table comes
                // before the delete table in the merged list.
                backupCallList.AddRange(_backupCallDal.CallHistoryList);
            }
            //读取备份的删除表
            if (_backupCallDal.CallHistoryDelItemList != null &&
                 _backupCallDal.CallHistoryDelItemList.Count > 0)
            {
                backupCallList.AddRange(_backupCallDal.CallHistoryDelItemList);
            }
            if (_deviceCallDal.AddCallHistoryItems == null)
                _deviceCallDal.AddCallHistoryItems = new List<CallHistoryModel>();

            BackupAnalysisAdd();

            var theBackupList = _deviceCallDal.AddCallHistoryItems;
            if (theBackupList != null)
                CompareDataCount = theBackupList.Count;
            else
                CompareDataCount = 0;

            // If the add list is empty beforehand, every selected backup entry is queued, so both
            // counts match and RepeatCount is unchanged; selected entries queued earlier make the
            // difference negative.
            int selectCount = backupCallList.FindAll(p => p.IsSelected == true).Count;
            int addSelectCount = theBackupList.FindAll(p => p.IsSelected == true).Count;
            _deviceCallDal.RepeatCount += (selectCount - addSelectCount);
            return true;
        }

        /// <summary>
        /// 备份比较算法
        /// </summary>
        private void BackupAnalysisAdd()
        {
            // Calls the progress handler directly, so entries are queued in list order.
            if (backupCallList.Count > 0)
            {
                foreach (var model in backupCallList)
                {
                    backupCallDal_AnalysisProgressEvent(model);
                }
            }
        }
    }
}
