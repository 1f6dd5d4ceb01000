/*
 * Compares backup reminders with those on a device and collects, in the device DAL's
 * AddReminderItemList, the backup reminders whose Summary the device lacks. AnalysisRepeatData
 * loads device reminders, compares backup reminders as the backup DAL reports them through
 * AnalysisProgressEvent during its queries, and raises CompareProgressEvent for each collected
 * reminder. BackupAnalysisCompareRepeatData compares the backup DAL's already-loaded live and
 * deleted reminders and raises the device DAL's RepeatCount by the selected backup reminders that
 * were not collected.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// 日历备忘录多态管理器
    /// </summary>
    public class ReminderMediator : AbstractMediator
    {
        #region Members

        //日历备忘录备份类
        private ReminderDataDAL _backupReminderDal;
        //设备当前日历备忘录类 
        private ReminderDataDAL _deviceReminderDal;

        //进度消息处理
        public delegate void CompareProgressHanlder(CalendarModel calendarItem);

        //对比进度显示事件消息
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Reminders match on Summary; the device list is the match set, the backup list feeds the
        /// compare pass, and nothing in this class clears either.
        /// </summary>
        private List<CalendarModel> deviceReminderList = new List<CalendarModel>();
        private List<CalendarModel> backupReminderList = new List<CalendarModel>();

        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ReminderMediator(ReminderDataDAL backupCalendarDal, ReminderDataDAL deviceCalendarDal)
            : base(backupCalendarDal, deviceCalendarDal)
        {
            // The same DALs are also kept by the base class, and AnalysisRepeatData reads them
            // back from there.
            _backupReminderDal = backupCalendarDal;
            _deviceReminderDal = deviceCalendarDal;
        }

        #endregion Constructors

        #region Class Methods

        /// <summary>
        /// 分析日历备忘录数据
        /// </summary>
        public override bool AnalysisRepeatData()
        {
            // Reloads both fields from BackupAbstractData and DeviceAbstractData; the explicit
            // casts throw InvalidCastException if either holds a DAL of another type.
            _backupReminderDal = (ReminderDataDAL)BackupAbstractData;
            _deviceReminderDal = (ReminderDataDAL)DeviceAbstractData;

            //获取手机设备上备忘录数据
            if (_deviceReminderDal.QueryDataBaseData() && _deviceReminderDal.ReminderItemList != null
                && _deviceReminderDal.ReminderItemList.Count > 0)
            {
                // Device reminders are added only when the query succeeds and returns items.
                deviceReminderList.AddRange(_deviceReminderDal.ReminderItemList);
            }

            // Needed before backup reminders are compared, since AddToDeviceCompareList searches
            // and appends to it without a null check.
            if (_deviceReminderDal.AddReminderItemList == null)
            {
                _deviceReminderDal.AddReminderItemList = new List<CalendarModel>();
            }
            // Hooked only for the two backup queries, so each reminder the backup DAL raises
            // during them is compared immediately; unhooked afterward so later loads do not reach
            // this mediator.
            _backupReminderDal.AnalysisProgressEvent += new ReminderDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);
            //备份的数据
            //如果是不重复添加，那么从备份里面获取数据并且比较
            if (!_backupReminderDal.QueryDataBaseData())
            {
                // Only logged; the method still returns true.
                ToolsBag.SysLog.LogMessager.WriteInfo("Compare reminder data, query backup data error.");
            }

            //查找备份中标记为删除的数据
            if (!_backupReminderDal.QueryDataBaseDelData())
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Compare reminder data, query backup delete data error.");
            }
            _backupReminderDal.AnalysisProgressEvent -= new ReminderDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);
            // Each collected reminder is reported once after loading ends, including any left in
            // AddReminderItemList from earlier calls on the same DAL.
            List<CalendarModel> backupList = _deviceReminderDal.AddReminderItemList;
            if (backupList != null && backupList.Count > 0)
            {
                foreach (var model in backupList)
                {
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(model);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 备份分析对比的方法
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //添加到备份对比表里面
            if (_backupReminderDal.ReminderItemList != null
                && _backupReminderDal.ReminderItemList.Count > 0)
            {
                // The backup DAL is not queried here; its lists must already be loaded, for
                // example by AnalysisRepeatData.
                backupReminderList.AddRange(_backupReminderDal.ReminderItemList);
            }
            if (_backupReminderDal.ReminderDelItemList != null
                && _backupReminderDal.ReminderDelItemList.Count > 0)
            {
                // Reminders the backup marks as deleted take part too.
                backupReminderList.AddRange(_backupReminderDal.ReminderDelItemList);
            }

            //获取手机设备上备忘录数据
            if (_deviceReminderDal.QueryDataBaseData() && _deviceReminderDal.ReminderItemList != null
                && _deviceReminderDal.ReminderItemList.Count > 0)
            {
                deviceReminderList.AddRange(_deviceReminderDal.ReminderItemList);
            }

            if (_deviceReminderDal.AddReminderItemList == null)
            {
                _deviceReminderDal.AddReminderItemList = new List<CalendarModel>();
            }

            // Runs after the device list is loaded, so each backup reminder meets the full match
            // set.
            BackupAnalysisAdd();

            List<CalendarModel> backupList = _deviceReminderDal.AddReminderItemList;
            // CompareDataCount is the number of reminders to add, zero when none were collected.
            CompareDataCount = backupList != null ? backupList.Count : 0;

            //导出的时候要判断他是否真的被备份里面所选中
            int backupTatalSelectedNum = backupReminderList.FindAll(new Predicate<CalendarModel>(
                p => { return p.IsSelected == true; })).Count;
            int selectedNum = backupList.FindAll(new Predicate<CalendarModel>(
                p => { return p.IsSelected == true; })).Count;
            // Example: 8 selected backup reminders with 6 selected in the collected list add 2 to
            // RepeatCount.
            _deviceReminderDal.RepeatCount += (backupTatalSelectedNum - selectedNum);
            return true;
        }
        #endregion Class Methods


        #region Event handling

        /// <summary>
        /// Passes each reminder reported during backup loading into the comparison.
        /// </summary>
        private void backupCalendarDal_AnalysisProgressEvent(CalendarModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void BackupAnalysisAdd()
        {
            if (backupReminderList.Count > 0)
            {
                foreach (var backupModel in backupReminderList)
                {
                    AddToDeviceCompareList(backupModel);
                }
            }
        }

        /// <summary>
        /// 通用方法--添加到设备对比项
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(CalendarModel model)
        {
            // With no device reminders, only the collected list is checked, so backup reminders
            // sharing a Summary collapse to the first one.
            if (deviceReminderList.Count == 0)
            {
                CalendarModel findCalModel = _deviceReminderDal.AddReminderItemList.Find(new Predicate<CalendarModel>(d => d.Summary == model.Summary));
                if (findCalModel == null)
                {
                    //直接添加
                    _deviceReminderDal.AddReminderItemList.Add(model);
                }
            }
            else
            {
                // Otherwise a reminder is added only when its Summary appears in neither the
                // device list nor the collected list.
                CalendarModel findModel = deviceReminderList.Find(new Predicate<CalendarModel>(d => d.Summary == model.Summary));
                CalendarModel findModel2 = _deviceReminderDal.AddReminderItemList.Find(new Predicate<CalendarModel>(d => d.Summary == model.Summary));

                if (findModel == null && findModel2 == null)
                {
                    _deviceReminderDal.AddReminderItemList.Add(model);
                }
            }
        }
        #endregion Event handling
    }
}
