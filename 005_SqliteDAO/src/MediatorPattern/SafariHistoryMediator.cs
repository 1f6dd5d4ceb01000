/*
 * Compares backup Safari history entries with those on a device and collects, in the device DAL's
 * AddSafariHistoryItem, the backup entries not already present. AnalysisRepeatData loads device
 * history, compares backup entries as the backup DAL reports them through AnalysisProgressEvent
 * during its queries, then raises CompareProgressEvent for each collected entry.
 * BackupAnalysisCompareRepeatData compares the backup DAL's already-loaded live and deleted
 * entries and raises the device DAL's RepeatCount by the selected backup entries that were not
 * collected. Entries are matched against device history by URL alone but against collected entries
 * by title and URL together.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// Safari历史记录管理
    /// </summary>
    public class SafariHistoryMediator : AbstractMediator
    {
        #region Members

        //Safari浏览器历史记录备份类
        private SafariHistoryDataDAL _backupSafariHistoryDal;
        //设备当前Safari浏览器历史记录类 
        private SafariHistoryDataDAL _deviceSafariHistoryDal;

        //进度消息处理
        public delegate void CompareProgressHanlder(SafariHistoryModel noteItem);

        //对比进度显示事件消息
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Device history is the match set and backup history feeds the compare pass; nothing in
        /// this class clears them.
        /// </summary>
        private List<SafariHistoryModel> deviceSafariHistoryList = new List<SafariHistoryModel>();
        private List<SafariHistoryModel> backupSafariHistoryList = new List<SafariHistoryModel>();


        #endregion Members


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SafariHistoryMediator(SafariHistoryDataDAL backupSafariHistoryDal, SafariHistoryDataDAL deviceSafariHistoryDal)
            : base(backupSafariHistoryDal, deviceSafariHistoryDal)
        {
            // The same DALs are also passed to the base constructor.
            _backupSafariHistoryDal = backupSafariHistoryDal;
            _deviceSafariHistoryDal = deviceSafariHistoryDal;
        }

        #endregion Constructors


        #region Class Methods
        /// <summary>
        /// 分析Safari历史记录数据
        /// </summary>
        public override bool AnalysisRepeatData()
        {
            //获取手机设备上Safari浏览器历史记录数据
            bool result = _deviceSafariHistoryDal.QueryDataBaseData();

            //添加到设备对比表里面
            if (result
                && _deviceSafariHistoryDal.SafariHistoryList != null
                && _deviceSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                // Filled only when the device query succeeds, and that result is also this
                // method's return value.
                deviceSafariHistoryList.AddRange(_deviceSafariHistoryDal.SafariHistoryList);
            }

            // AddToDeviceCompareList searches and appends to this list without a null check, so it
            // must exist first.
            if (_deviceSafariHistoryDal.AddSafariHistoryItem == null)
            {
                _deviceSafariHistoryDal.AddSafariHistoryItem = new List<SafariHistoryModel>();
            }

            //备份的数据
            //如果是不重复添加，那么从备份里面获取数据并且比较
            _backupSafariHistoryDal.AnalysisProgressEvent += new SafariHistoryDataDAL.AnalysisProgressHanlder(backupSafariHistoryDal_AnalysisProgressEvent);
            // During these two queries each entry the backup DAL raises through
            // AnalysisProgressEvent is compared at once; the handler is removed afterward so later
            // loads do not reach this mediator.
            if (!_backupSafariHistoryDal.QueryDataBaseData())
            {
                // A failed backup query is only logged and does not change the return value.
                LogMessager.WriteInfo("Compare bookmark data, query backup data error.");
            }

            //查找备份中标记为删除的数据
            if (!_backupSafariHistoryDal.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare bookmark data, query backup delete data error.");
            }
            _backupSafariHistoryDal.AnalysisProgressEvent -= new SafariHistoryDataDAL.AnalysisProgressHanlder(backupSafariHistoryDal_AnalysisProgressEvent);

            // Each collected entry is reported once after loading ends, including any already in
            // AddSafariHistoryItem from earlier calls on the same DAL.
            List<SafariHistoryModel> backupList = _deviceSafariHistoryDal.AddSafariHistoryItem;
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

            return result;
        }

        /// <summary>
        /// 备份分析对比的方法
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //添加到备份对比表里面
            if (_backupSafariHistoryDal.SafariHistoryList != null
                && _backupSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                // The backup DAL is not queried here, so its lists must already be loaded.
                backupSafariHistoryList.AddRange(_backupSafariHistoryDal.SafariHistoryList);
            }
            if (_backupSafariHistoryDal.SafariHistoryDelItemList != null
                && _backupSafariHistoryDal.SafariHistoryDelItemList.Count > 0)
            {
                // Entries the backup marks as deleted are compared as well.
                backupSafariHistoryList.AddRange(_backupSafariHistoryDal.SafariHistoryDelItemList);
            }

            //获取手机设备上Safari浏览器历史记录数据
            if (_deviceSafariHistoryDal.QueryDataBaseData() && _deviceSafariHistoryDal.SafariHistoryList != null
                && _deviceSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                deviceSafariHistoryList.AddRange(_deviceSafariHistoryDal.SafariHistoryList);
            }

            if (_deviceSafariHistoryDal.AddSafariHistoryItem == null)
            {
                _deviceSafariHistoryDal.AddSafariHistoryItem = new List<SafariHistoryModel>();
            }

            // Runs only after the device history is loaded.
            BackupAnalysisAdd();

            List<SafariHistoryModel> backupList = _deviceSafariHistoryDal.AddSafariHistoryItem;
            // CompareDataCount is the number of entries to add, zero when none were collected.
            CompareDataCount = backupList != null ? backupList.Count : 0;

            //导出的时候要判断他是否真的被备份里面所选中
            int backupTatalSelectedNum = backupSafariHistoryList.FindAll(new Predicate<SafariHistoryModel>(
                p => { return p.IsSelected == true; })).Count;
            int selectedNum = backupList.FindAll(new Predicate<SafariHistoryModel>(
                p => { return p.IsSelected == true; })).Count;
            // Example: 12 selected backup entries with 9 selected among the collected ones add 3
            // to RepeatCount.
            _deviceSafariHistoryDal.RepeatCount += (backupTatalSelectedNum - selectedNum);
            return true;
        }
        #endregion Class Methods


        #region Event handling

        /// <summary>
        /// Forwards each entry reported during backup loading into the comparison.
        /// </summary>
        private void backupSafariHistoryDal_AnalysisProgressEvent(SafariHistoryModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void BackupAnalysisAdd()
        {
            if (backupSafariHistoryList.Count > 0)
            {
                foreach (var backupModel in backupSafariHistoryList)
                {
                    AddToDeviceCompareList(backupModel);
                }
            }
        }

        /// <summary>
        /// 通用方法--添加到设备对比项
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(SafariHistoryModel model)
        {
            // With no device history, an entry is skipped only if one with the same Title and
            // RedirectDistinationUrl was already collected.
            if (deviceSafariHistoryList.Count == 0)
            {
                //一直添加到通过对比信息中
                SafariHistoryModel model2 = _deviceSafariHistoryDal.AddSafariHistoryItem.Find(new Predicate<SafariHistoryModel>(d => d.Title == model.Title && d.RedirectDistinationUrl == model.RedirectDistinationUrl));
                if (model2 == null)
                {
                    _deviceSafariHistoryDal.AddSafariHistoryItem.Add(model);
                }
            }
            else
            {
                // The device match uses RedirectDistinationUrl only, while the collected-list
                // match also needs Title: a backup entry with URL u and title "A" is skipped if
                // the device has u under any title, and two backup entries with URL u titled "A"
                // and "B" are both collected when the device lacks u.
                SafariHistoryModel findModel = deviceSafariHistoryList.Find(new Predicate<SafariHistoryModel>(d => d.RedirectDistinationUrl == model.RedirectDistinationUrl));
                SafariHistoryModel findModel2 = _deviceSafariHistoryDal.AddSafariHistoryItem.Find(new Predicate<SafariHistoryModel>(d => d.Title == model.Title && d.RedirectDistinationUrl == model.RedirectDistinationUrl));
                if (findModel == null && findModel2 == null)
                {
                    _deviceSafariHistoryDal.AddSafariHistoryItem.Add(model);
                }
            }
        }

        #endregion Event handling
    }
}
