/*
 * Queues bookmarks from a backup database for adding to the device, skipping ones the device
 * already has. AnalysisRepeatData loads device bookmarks, then listens to the backup DAL while it
 * queries its main and delete tables, filtering each parsed bookmark as it arrives, and finally
 * raises CompareProgressEvent for every queued entry. BackupAnalysisCompareRepeatData runs the
 * same filter over lists the backup DAL already holds and records the queue size and a repeat
 * count. Both paths share deviceBookmarkList and the device DAL's AddBookmarkItemList, which this
 * class only appends to.
 */
using System.Collections.Generic;
using ToolsBag.SysLog;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace SqliteDAO.MediatorPattern
{
    public class BookmarkMediator : AbstractMediator
    {
        public delegate void CompareProgressHanlder(BookmarkModel noteItem);
        /// <summary>
        /// 添加进度报告
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        private BookmarkDataDAL _backupBookmarkDal;
        private BookmarkDataDAL _devicebookmarkDal;

        /// <summary>
        /// Reference set for duplicate checks; both public methods append the device rows here, so
        /// calling both on one instance adds them twice, which does not change any Find result.
        /// </summary>
        List<BookmarkModel> deviceBookmarkList = new List<BookmarkModel>();
        List<BookmarkModel> backupBookmarkList = new List<BookmarkModel>();

        public BookmarkMediator(BookmarkDataDAL backupBookmarkDal, BookmarkDataDAL devicebookmarkDal)
            : base(backupBookmarkDal, devicebookmarkDal)
        {
            _backupBookmarkDal = backupBookmarkDal;
            _devicebookmarkDal = devicebookmarkDal;
        }

        /// <summary>
        /// 解析数据库文件，拿到影响数据，用来去重
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // The query's return value is ignored; whatever BookmarkList holds afterwards becomes
            // the reference set.
            _devicebookmarkDal.QueryDataBaseData();
            if (_devicebookmarkDal.BookmarkList != null &&
                _devicebookmarkDal.BookmarkList.Count > 0)
            {
                deviceBookmarkList.AddRange(_devicebookmarkDal.BookmarkList);
            }
            // The add list must exist before the backup query starts, because the progress handler
            // appends to it while the query runs.
            if (_devicebookmarkDal.AddBookmarkItemList == null)
                _devicebookmarkDal.AddBookmarkItemList = new List<BookmarkModel>();

            // Subscribed only for the two backup queries so each parsed row is filtered at once;
            // the unsubscribe below uses a new delegate instance, which still removes this one
            // because delegates to the same method and target compare equal.
            _backupBookmarkDal.AnalysisProgressEvent += new BookmarkDataDAL.AnalysisProgressHanlder(backupBookmarkDal_AnalysisProgressEvent);
            if (!_backupBookmarkDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare bookmark data, query backup data error.");
            }
            if (!_backupBookmarkDal.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare bookmark data, query backup delete data error.");
            }
            _backupBookmarkDal.AnalysisProgressEvent -= new BookmarkDataDAL.AnalysisProgressHanlder(backupBookmarkDal_AnalysisProgressEvent);
            // Fires once per entry in the add list, including entries already queued before this
            // call.
            var theList = _devicebookmarkDal.AddBookmarkItemList;
            if (theList != null && theList.Count > 0)
            {
                foreach (var item in theList)
                {
                    if (CompareProgressEvent != null) { CompareProgressEvent(item); }
                }
            }
            return true;
        }

        private void backupBookmarkDal_AnalysisProgressEvent(BookmarkModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// 备份比较算法
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //读取备份的宿主机数据
            if (_backupBookmarkDal.BookmarkList != null &&
                _backupBookmarkDal.BookmarkList.Count > 0)
            {
                // No backup query runs here; main-table and delete-table rows must already be in
                // the backup DAL from an earlier query, otherwise nothing is compared.
                backupBookmarkList.AddRange(_backupBookmarkDal.BookmarkList);
                
            }
            //读取备份的删除表
            if (_backupBookmarkDal.BookmarkDelItemList != null &&
                 _backupBookmarkDal.BookmarkDelItemList.Count > 0)
            {
                backupBookmarkList.AddRange(_backupBookmarkDal.BookmarkDelItemList);
            }

            _devicebookmarkDal.QueryDataBaseData();
            if (_devicebookmarkDal.BookmarkList != null &&
                _devicebookmarkDal.BookmarkList.Count > 0)
            {
                deviceBookmarkList.AddRange(_devicebookmarkDal.BookmarkList);
            }
            if (_devicebookmarkDal.AddBookmarkItemList == null)
                _devicebookmarkDal.AddBookmarkItemList = new List<BookmarkModel>();

            BackupAnalysisAdd();
            var allItemList = _devicebookmarkDal.AddBookmarkItemList;
            if (allItemList != null)
                CompareDataCount = allItemList.Count;
            else
                CompareDataCount = 0;

            // The repeat count grows by the selected backup rows that did not end up queued: 10
            // selected backup rows and 7 selected queued entries add 3. allItemList is non-null
            // here because it was created above.
            int selectCount = backupBookmarkList.FindAll(p => p.IsSelected == true).Count;
            int addSelectCount = allItemList.FindAll(p => p.IsSelected == true).Count;
            _devicebookmarkDal.RepeatCount += (selectCount - addSelectCount);
            return true;
        }

        /// <summary>
        /// 备份比较算法
        /// </summary>
        private void BackupAnalysisAdd()
        {
            if (backupBookmarkList.Count > 0)
            {
                foreach (var model in backupBookmarkList)
                {
                    AddToDeviceCompareList(model);
                }
            }
        }

        /// <summary>
        /// With no device bookmarks, a backup bookmark is skipped only when a queued entry matches
        /// both title and URL; otherwise a match on title or on URL alone, in the device list or
        /// the queue, skips it. Example: the device holds ("News", URL A), so a backup ("News", URL
        /// B) is skipped because the titles match.
        /// </summary>
        private void AddToDeviceCompareList(BookmarkModel model)
        {
            if (deviceBookmarkList.Count == 0)
            {
                if (_devicebookmarkDal.AddBookmarkItemList.Find(d => d.Title == model.Title && d.Url==model.Url) == null)
                {
                    _devicebookmarkDal.AddBookmarkItemList.Add(model);
                }
            }
            else
            {
                BookmarkModel mo1 = deviceBookmarkList.Find(d => d.Title == model.Title || d.Url == model.Url);

                BookmarkModel mo2 = _devicebookmarkDal.AddBookmarkItemList.Find(d => d.Title == model.Title || d.Url == model.Url);
                if (mo1 == null && mo2 == null)
                {
                    _devicebookmarkDal.AddBookmarkItemList.Add(model);
                }
            }
        }
    
    }
}
