/*
 * Finds which SMS chats in a backup are missing from the device and queues them in the device
 * DAL's AddSMSItemList. Device chats are loaded first into deviceSMSList. Backup chats then arrive
 * either through the backup DAL's progress event during its query, or in the backup-analysis path
 * from its already loaded SMSItemList. Each one goes through AddToDeviceCompareList, which matches
 * a chat by ContactName and a message by MsgText and trims each queued chat to the messages the
 * device lacks. Afterwards the queued chats are either raised one by one through
 * CompareProgressEvent or counted to update CompareDataCount and RepeatCount.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.SysLog;

namespace SqliteDAO.MediatorPattern
{
    public class SMSMediator : AbstractMediator
    {
        /// <summary>
        /// The backup side supplies the chats to compare. The device side supplies the chats to
        /// compare against and owns AddSMSItemList and RepeatCount, which collect the results.
        /// </summary>
        private SMSDataDAL _backupSMSDal;
        private SMSDataDAL _deviceSMSDal;

        /// <summary>
        /// 比较的事件
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Device chats loaded by either analysis method and searched by AddToDeviceCompareList.
        /// </summary>
        private List<SMSChatModel> deviceSMSList = new List<SMSChatModel>();
        /// <summary>
        /// Backup chats copied from the backup DAL, used only by the backup-analysis path.
        /// </summary>
        private List<SMSChatModel> backupSMSList = new List<SMSChatModel>();

        public SMSMediator(SMSDataDAL backupSMSDAL, SMSDataDAL deviceSMSDAL)
            : base(backupSMSDAL, deviceSMSDAL)
        {
            _backupSMSDal = backupSMSDAL;
            _deviceSMSDal = deviceSMSDAL;
        }

        /// <summary>
        /// 分析时候的重复数据
        /// </summary>
        public override bool AnalysisRepeatData()
        {
            // The device is queried before the backup so that deviceSMSList is already filled when
            // backup progress events start calling AddToDeviceCompareList.
            if (!_deviceSMSDal.QueryDataBaseData())
                LogMessager.WriteInfo("Query sms data, query backup data error.");

            if (_deviceSMSDal.SMSItemList != null && _deviceSMSDal.SMSItemList.Count > 0)
            {
                _deviceSMSDal.MatchContactName();
                deviceSMSList.AddRange(_deviceSMSDal.SMSItemList);
            }

            // The list must exist before subscribing, because the handler adds to it for reported
            // chats.
            if (_deviceSMSDal.AddSMSItemList == null)
                _deviceSMSDal.AddSMSItemList = new List<SMSChatModel>();

            _backupSMSDal.AnalysisProgressEvent += new SMSDataDAL.AnalysisProgressHanlder(_backupSMSDal_AnalysisProgressEvent);
            if (!_backupSMSDal.QueryDataBaseData())
                LogMessager.WriteInfo("Compare sms data, query backup data error.");

            if (!_backupSMSDal.QueryDataBaseDelData())
                LogMessager.WriteInfo("Compare sms data, query backup delete data error.");

            _backupSMSDal.MatchContactName();
            _backupSMSDal.CreateSMSAllData();
            // Unsubscribing keeps later backup queries from queuing chats again through this
            // mediator.
            _backupSMSDal.AnalysisProgressEvent -= new SMSDataDAL.AnalysisProgressHanlder(_backupSMSDal_AnalysisProgressEvent);

            List<SMSChatModel> smsList = this._deviceSMSDal.AddSMSItemList;

            if (smsList != null && smsList.Count > 0)
            {
                // Listeners are told only after the whole backup has been analysed, once per chat
                // in the list.
                foreach (SMSChatModel smsModel in smsList)
                {
                    if (this.CompareProgressEvent != null)
                        this.CompareProgressEvent(smsModel);
                }
            }

            return true;
        }

        void _backupSMSDal_AnalysisProgressEvent(SMSChatModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void AddToDeviceCompareList(SMSChatModel model)
        {
            // With no device chats at all, every backup chat is queued whole.
            if (deviceSMSList.Count == 0)
            {
                this._deviceSMSDal.AddSMSItemList.Add(model);
                return;
            }

            // Only the first device chat with the same ContactName is compared.
            SMSChatModel deviceSMSModel = deviceSMSList.Find(d => d.ContactName == model.ContactName);

            //设备数据中找不到备份数据，添加到AddSMSItemList
            if (deviceSMSModel == null)
            {
                this._deviceSMSDal.AddSMSItemList.Add(model);
                return;
            }

            List<MessageModel> deviceMsgList = deviceSMSModel.MsgModelList;
            List<MessageModel> msgList = model.MsgModelList;
            // A device chat without a message list counts as empty: a backup chat with messages is
            // queued whole, and one without messages is not queued.
            if (deviceMsgList == null)
            {
                if (msgList != null && msgList.Count > 0)
                {
                    this._deviceSMSDal.AddSMSItemList.Add(model);
                    return;
                }
            }
            else
            {
                if (msgList != null && msgList.Count > 0)
                {
                    List<MessageModel> msgModelList = new List<MessageModel>();
                    foreach (MessageModel msg in msgList)
                    {
                        // A message counts as present when any device message in the chat has the
                        // same MsgText, whatever its other fields.
                        MessageModel addMsg = deviceMsgList.Find(d => d.MsgText == msg.MsgText);
                        if (addMsg == null)
                            msgModelList.Add(msg);
                    }

                    if (msgModelList.Count > 0)
                    {
                        // The backup model itself is trimmed, e.g. backup texts A, B, C against
                        // device text A leave B and C. If every text is already present, the chat
                        // is not queued at all.
                        model.MsgModelList = msgModelList;
                        this._deviceSMSDal.AddSMSItemList.Add(model);
                    }
                }
            }
        }

        public override bool BackupAnalysisCompareRepeatData()
        {
            // Uses the backup chats already loaded by the backup DAL; no backup query is made
            // here.
            if (_backupSMSDal.SMSItemList != null && _backupSMSDal.SMSItemList.Count > 0)
                backupSMSList.AddRange(_backupSMSDal.SMSItemList);

            if (!_deviceSMSDal.QueryDataBaseData())
                LogMessager.WriteInfo("BackupAnalysisCompare sms data, query backup data error.");
            if (_deviceSMSDal.SMSItemList != null && _deviceSMSDal.SMSItemList.Count > 0)
            {
                _deviceSMSDal.MatchContactName();
                deviceSMSList.AddRange(_deviceSMSDal.SMSItemList);
            }
            if (_deviceSMSDal.AddSMSItemList == null)
                _deviceSMSDal.AddSMSItemList = new List<SMSChatModel>();

            // counted before BackupAnalysisAdd trims the shared models to the messages the device lacks
            int backupCount = GetSelectCount(backupSMSList);
            BackupAnalysisAdd();
            // CompareDataCount counts queued chats, not messages.
            CompareDataCount = _deviceSMSDal.AddSMSItemList != null ? _deviceSMSDal.AddSMSItemList.Count : 0;
            
            //计算查重前后数据差异
            int compareCount = GetSelectCount(_deviceSMSDal.AddSMSItemList);

            // RepeatCount grows by the selected messages removed as duplicates, e.g. 10 selected
            // before and 7 after adds 3.
            _deviceSMSDal.RepeatCount = _deviceSMSDal.RepeatCount + (backupCount - compareCount);

            return true;
        }
        private void BackupAnalysisAdd()
        {
            if (backupSMSList.Count > 0)
            {
                foreach (var item in backupSMSList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
        /// <summary>
        /// IsSelected is a nullable flag: true counts all messages of a chat, null counts only its
        /// messages marked selected, and false counts nothing. E.g. a selected chat of 5 messages
        /// plus a partly selected chat with 2 marked messages gives 7.
        /// </summary>
        private int GetSelectCount(List<SMSChatModel> smsList)
        {
            int selectCount = 0;
            if (smsList != null)
            {
                foreach (var item in smsList)
                {
                    if (item.IsSelected != false && item.MsgModelList != null)
                    { 
                        //全选
                        if (item.IsSelected == true)
                            selectCount += item.MsgModelList.Count();
                        //部分选择
                        else if (item.IsSelected == null)
                            selectCount += item.MsgModelList.FindAll(p => p.IsSelected == true).Count;
                    }
                }
            }

            return selectCount;
        }


        /// <summary>
        /// Signature for CompareProgressEvent, carrying one queued chat.
        /// </summary>
        public delegate void CompareProgressHanlder(SMSChatModel contactItem);
    }
}
