/*
 * Queues calendar events from a backup database for adding to the device, treating an event as a
 * duplicate when its Summary matches one on the device or one already queued. AnalysisRepeatData
 * loads device events, listens to the backup DAL while it queries its main and delete tables so
 * each parsed event is filtered as it arrives, then raises CompareProgressEvent for each queued
 * event. BackupAnalysisCompareRepeatData runs the same filter over lists the backup DAL already
 * holds and records the queue size and a repeat count. deviceCalendarList and the device DAL's
 * AddCalendarItemList are shared by both paths and only appended to here.
 */
using System.Collections.Generic;
using ToolsBag.SysLog;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace SqliteDAO.MediatorPattern
{
    public class CalendarMediator : AbstractMediator
    {
        public delegate void CompareProgressHanlder(CalendarModel calendarItem);
        /// <summary>
        /// 添加进度报告
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        private CalendarDataDAL _backupCalendarDal;
        private CalendarDataDAL _deviceCalendarDal;

        /// <summary>
        /// Reference set for duplicate checks; both public methods append device events here, and
        /// repeated events do not change the Summary lookups.
        /// </summary>
        List<CalendarModel> deviceCalendarList = new List<CalendarModel>();
        List<CalendarModel> backupCalendarList = new List<CalendarModel>();
        public CalendarMediator(CalendarDataDAL backupCalendarDal, CalendarDataDAL deviceCalendarDal)
            : base(backupCalendarDal, deviceCalendarDal)
        {
            _backupCalendarDal = backupCalendarDal;
            _deviceCalendarDal = deviceCalendarDal;
        }

        /// <summary>
        /// 解析数据库文件，拿到影响数据，用来去重
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // The base fields hold the same objects the constructor stored, so these casts leave
            // the references as they were.
            _backupCalendarDal = (CalendarDataDAL)BackupAbstractData;
            _deviceCalendarDal = (CalendarDataDAL)DeviceAbstractData;
            // Device events become the reference set only when the query returns true and yields
            // at least one event.
            if (_deviceCalendarDal.QueryDataBaseData() && _deviceCalendarDal.CalendarItemList!=null &&
                _deviceCalendarDal.CalendarItemList.Count > 0)
            {
                deviceCalendarList.AddRange(_deviceCalendarDal.CalendarItemList);
            }
            // Created before the backup query because the progress handler appends to it during
            // that query.
            if (_deviceCalendarDal.AddCalendarItemList == null)
                _deviceCalendarDal.AddCalendarItemList = new List<CalendarModel>();

            // Subscribed only while the two backup queries run; removal with a new delegate
            // instance works because delegates to the same method and target compare equal.
            _backupCalendarDal.AnalysisProgressEvent += new CalendarDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);
            if (!_backupCalendarDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare calendar data, query backup data error.");
            }
            // A failed query is only logged, and the comparison goes on with whatever events were
            // delivered.
            if (!_backupCalendarDal.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare calendar data, query backup delete data error.");
            }
            _backupCalendarDal.AnalysisProgressEvent -= new CalendarDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);
            // Reports every entry in the add list, including entries queued before this call.
            var calendarList = _deviceCalendarDal.AddCalendarItemList;
            if (calendarList != null && calendarList.Count > 0)
            {
                foreach (var item in calendarList)
                {
                    if (CompareProgressEvent != null) { CompareProgressEvent(item); }
                }
            }
            return true;
        }

        private void backupCalendarDal_AnalysisProgressEvent(CalendarModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// 将备份数据库中的数据添加到手机数据库等待添加的数据集合中
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(CalendarModel model)
        {
            // Only Summary is compared, so events sharing a summary count as duplicates whatever
            // their other fields: a backup "Meeting" is dropped if the device or the queue already
            // has a "Meeting". Both branches give the same outcome; the empty-device branch only
            // skips the device lookup.
            if (deviceCalendarList.Count == 0)
            {
                if (_deviceCalendarDal.AddCalendarItemList.Find(d =>  d.Summary == model.Summary ) == null)
                {
                    _deviceCalendarDal.AddCalendarItemList.Add(model);
                }
            }
            else
            {
                CalendarModel mo1 = deviceCalendarList.Find(d =>  d.Summary == model.Summary );

                CalendarModel mo2 = _deviceCalendarDal.AddCalendarItemList.Find(d => d.Summary == model.Summary );
                if (mo1 == null && mo2 == null)
                {
                    _deviceCalendarDal.AddCalendarItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// 对备份数据库数据进行去重
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //读取备份的宿主机数据
            if (_backupCalendarDal.CalendarItemList != null &&
                _backupCalendarDal.CalendarItemList.Count > 0)
            {
                // Uses rows the backup DAL already holds from an earlier query; main-table and
                // delete-table events are merged into one list.
                backupCalendarList.AddRange(_backupCalendarDal.CalendarItemList);
            }
            //读取备份的删除表
            if (_backupCalendarDal.CalendarDelItemList != null &&
                 _backupCalendarDal.CalendarDelItemList.Count > 0)
            {
                backupCalendarList.AddRange(_backupCalendarDal.CalendarDelItemList);
            }

            // Device events are loaded again here, so the reference set is filled even if
            // AnalysisRepeatData was never called.
            if (_deviceCalendarDal.QueryDataBaseData() && _deviceCalendarDal.CalendarItemList != null &&
               _deviceCalendarDal.CalendarItemList.Count > 0)
            {
                deviceCalendarList.AddRange(_deviceCalendarDal.CalendarItemList);
            }
            if (_deviceCalendarDal.AddCalendarItemList == null)
                _deviceCalendarDal.AddCalendarItemList = new List<CalendarModel>();

            BackupAnalysisAdd();

            var theBackupList = _deviceCalendarDal.AddCalendarItemList;
            if (theBackupList != null)
                CompareDataCount = theBackupList.Count;
            else
                CompareDataCount = 0;
            // Example: 8 selected backup events of which 5 selected ones are in the add list raise
            // RepeatCount by 3; theBackupList cannot be null because it was created above.
            int selectCount = backupCalendarList.FindAll(p => p.IsSelected == true).Count;
            int addSelectCount = theBackupList.FindAll(p => p.IsSelected == true).Count;
            _deviceCalendarDal.RepeatCount += (selectCount - addSelectCount);
            return true;
        }

        /// <summary>
        /// 备份比较算法
        /// </summary>
        private void BackupAnalysisAdd()
        {
            // Events go through the filter in list order, so of two backup events with equal
            // summaries at most the first is queued.
            if (backupCalendarList.Count > 0)
            {
                foreach (var model in backupCalendarList)
                {
                    AddToDeviceCompareList(model);
                }
            }
        }
    }
}
