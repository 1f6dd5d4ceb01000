/*
 * Queues backup voicemails into the device DAL's AddVoiceMailItems and then reports or counts
 * them, with no comparison against device data. AnalysisRepeatData subscribes to the backup DAL's
 * progress event only for the duration of its query. BackupAnalysisCompareRepeatData instead takes
 * the backup DAL's already loaded VoiceMailList. Both routes pass each voicemail through the same
 * handler, which appends it to AddVoiceMailItems, so that list must exist before either route
 * runs.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace SqliteDAO.MediatorPattern
{
    public class VoiceMailMediator : AbstractMediator
    {
        /// <summary>
        /// The backup side supplies voicemails; the device side owns AddVoiceMailItems and
        /// RepeatCount, which collect the results.
        /// </summary>
        private VoiceMailDataDAL _backupVoiceMailDal;
        private VoiceMailDataDAL _deviceVoiceMailDal;

        /// <summary>
        /// 比较的事件
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        private List<VoiceMailModel> deviceVoiceMailList = new List<VoiceMailModel>();
        /// <summary>
        /// Backup voicemails copied from the backup DAL for the backup-analysis path.
        /// </summary>
        private List<VoiceMailModel> backupVoiceMailList = new List<VoiceMailModel>();

        public VoiceMailMediator(VoiceMailDataDAL backupVoiceMailDal, VoiceMailDataDAL deviceVoiceMailDal)
            : base(backupVoiceMailDal, deviceVoiceMailDal)
        {
            _backupVoiceMailDal = backupVoiceMailDal;
            _deviceVoiceMailDal = deviceVoiceMailDal;
        }

        public override bool AnalysisRepeatData()
        {
            // Created before subscribing because the handler appends to it on every reported
            // voicemail.
            if (_deviceVoiceMailDal.AddVoiceMailItems == null)
                _deviceVoiceMailDal.AddVoiceMailItems = new List<VoiceMailModel>();

            // Every backup voicemail reported while querying is queued without comparing against
            // the device.
            _backupVoiceMailDal.AnalysisProgressEvent += new VoiceMailDataDAL.AnalysisProgressHanlder(backupVoiceMailDal_AnalysisProgressEvent);
            if (!_backupVoiceMailDal.QueryDataBaseData())
                LogMessager.WriteInfo("Compare voiceMail data, query backup data error.");
            _backupVoiceMailDal.AnalysisProgressEvent -= new VoiceMailDataDAL.AnalysisProgressHanlder(backupVoiceMailDal_AnalysisProgressEvent);

            List<VoiceMailModel> voicemailList = this._deviceVoiceMailDal.AddVoiceMailItems;

            if (voicemailList != null && voicemailList.Count > 0)
            {
                // Listeners receive each voicemail in the list after the query finishes, including
                // any already there before this call.
                foreach (VoiceMailModel smsModel in voicemailList)
                {
                    if (this.CompareProgressEvent != null)
                        this.CompareProgressEvent(smsModel);
                }
            }

            return true;
        }

        /// <summary>
        /// AddVoiceMailItems must already be non-null.
        /// </summary>
        private void backupVoiceMailDal_AnalysisProgressEvent(VoiceMailModel model)
        {
            this._deviceVoiceMailDal.AddVoiceMailItems.Add(model);
        }

        public override bool BackupAnalysisCompareRepeatData()
        {
            // No backup query is made here; the backup DAL's VoiceMailList must already be loaded.
            if (_backupVoiceMailDal.VoiceMailList != null && _backupVoiceMailDal.VoiceMailList.Count > 0)
                backupVoiceMailList.AddRange(_backupVoiceMailDal.VoiceMailList);

            if (_deviceVoiceMailDal.AddVoiceMailItems == null)
                _deviceVoiceMailDal.AddVoiceMailItems = new List<VoiceMailModel>();

            BackupAnalysisAdd();
            CompareDataCount = _deviceVoiceMailDal.AddVoiceMailItems != null ? _deviceVoiceMailDal.AddVoiceMailItems.Count : 0;
           
            //计算查重前后数据差异
            int backupCount = backupVoiceMailList.FindAll(p => p.IsSelected == true).Count;
            int compareCount = _deviceVoiceMailDal.AddVoiceMailItems.FindAll(p => p.IsSelected == true).Count;

            _deviceVoiceMailDal.RepeatCount = _deviceVoiceMailDal.RepeatCount + (backupCount - compareCount);
            
            return true;
        }
        /// <summary>
        /// 比较备份查重后的结果
        /// </summary>
        private void BackupAnalysisAdd()
        {
            if (backupVoiceMailList.Count > 0)
            {
                foreach (var item in backupVoiceMailList)
                {
                    backupVoiceMailDal_AnalysisProgressEvent(item);
                }
            }
        }

        /// <summary>
        /// Signature for CompareProgressEvent, carrying one queued voicemail.
        /// </summary>
        public delegate void CompareProgressHanlder(VoiceMailModel voicemailItem);
    }
}
