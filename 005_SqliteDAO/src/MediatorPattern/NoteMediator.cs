/*
 * Compares backup notes with the notes on a device and gathers, in the device DAL's
 * AddNoteItemList, the backup notes whose Content the device does not have. AnalysisRepeatData
 * loads device notes, receives backup notes through the backup DAL's AnalysisProgressEvent while
 * the backup queries run, and then raises CompareProgressEvent for each collected note.
 * BackupAnalysisCompareRepeatData uses the backup DAL's already-loaded live and deleted notes,
 * leaves out device notes flagged as deleted, and raises the device DAL's RepeatCount by the
 * selected backup notes that were not collected.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// 备忘录多态管理器
    /// </summary>
    public class NoteMediator : AbstractMediator
    {
        #region Members

        //备忘录备份类
        private NoteDataDAL _backupNoteDal;
        //设备当前备忘录类 
        private NoteDataDAL _deviceNoteDal;

        //进度消息处理
        public delegate void CompareProgressHanlder(NoteModel noteItem);

        //对比进度显示事件消息
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Device notes to match against and backup notes to compare; nothing in this class clears
        /// them.
        /// </summary>
        private List<NoteModel> deviceNoteList = new List<NoteModel>();
        private List<NoteModel> backupNoteList = new List<NoteModel>();


        #endregion Members


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public NoteMediator(NoteDataDAL backupNoteDal, NoteDataDAL deviceNoteDal)
            : base(backupNoteDal, deviceNoteDal)
        {
            _backupNoteDal = backupNoteDal;
            _deviceNoteDal = deviceNoteDal;
        }

        #endregion Constructors


        #region Class Methods
        /// <summary>
        /// 分析备忘录数据
        /// </summary>
        public override bool AnalysisRepeatData()
        {
            //获取手机设备上备忘录数据
            bool result = _deviceNoteDal.QueryDataBaseData();

            //添加到设备对比表里面
            if (result
                && _deviceNoteDal.NoteItemList != null
                && _deviceNoteDal.NoteItemList.Count > 0)
            {
                // Device notes are kept only when the device query succeeds, and that result is
                // also this method's return value.
                deviceNoteList.AddRange(_deviceNoteDal.NoteItemList);
            }

            // Must exist before the handler below runs, since AddToDeviceCompareList searches and
            // appends to it without a null check.
            if (_deviceNoteDal.AddNoteItemList == null)
            {
                _deviceNoteDal.AddNoteItemList = new List<NoteModel>();
            }

            //备份的数据
            //如果是不重复添加，那么从备份里面获取数据并且比较
            _backupNoteDal.AnalysisProgressEvent += new NoteDataDAL.AnalysisProgressHanlder(backupNoteDal_AnalysisProgressEvent);
            // While these two queries run, each note the backup DAL raises through
            // AnalysisProgressEvent is compared at once; the handler is removed right after so
            // later loads on that DAL do not reach this mediator.
            if (!_backupNoteDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare note data, query backup data error.");
            }

            //查找备份中标记为删除的数据
            if (!_backupNoteDal.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare note data, query backup delete data error.");
            }
            _backupNoteDal.AnalysisProgressEvent -= new NoteDataDAL.AnalysisProgressHanlder(backupNoteDal_AnalysisProgressEvent);

            // Reported after all backup loading ends, once per collected note, including any
            // already in AddNoteItemList from earlier calls on the same DAL.
            List<NoteModel> backupList = _deviceNoteDal.AddNoteItemList;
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

            // Reflects only the device query; backup query failures are just logged.
            return result;
        }

        /// <summary>
        /// 备份分析对比的方法
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //添加到备份对比表里面
            if (_backupNoteDal.NoteItemList != null
                && _backupNoteDal.NoteItemList.Count > 0)
            {
                // The backup DAL is not queried here, so its lists must already be loaded.
                backupNoteList.AddRange(_backupNoteDal.NoteItemList);
            }
            if (_backupNoteDal.NoteDelItemList != null
                && _backupNoteDal.NoteDelItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupNoteDal.NoteDelItemList);
            }

            //获取手机设备上备忘录数据
            if (_deviceNoteDal.QueryDataBaseData() && _deviceNoteDal.NoteItemList != null
                && _deviceNoteDal.NoteItemList.Count > 0)
            {
                //过滤掉已经删除的数据
                List<NoteModel> validDeviceNotetList = _deviceNoteDal.NoteItemList.FindAll(n => n.IsDeleteData == false);
                // Device notes with IsDeleteData set are left out of the match set, so a backup
                // note with the same Content as a deleted device note can still be added.
                deviceNoteList.AddRange(validDeviceNotetList);
            }

            if (_deviceNoteDal.AddNoteItemList == null)
            {
                _deviceNoteDal.AddNoteItemList = new List<NoteModel>();
            }

            // Matching runs only after the device list is in place.
            BackupAnalysisAdd();

            List<NoteModel> backupList = _deviceNoteDal.AddNoteItemList;
            CompareDataCount = backupList != null ? backupList.Count : 0;

            //导出的时候要判断他是否真的被备份里面所选中
            int backupTatalSelectedNum = backupNoteList.FindAll(new Predicate<NoteModel>(
                p => { return p.IsSelected == true; })).Count;
            int selectedNum = backupList.FindAll(new Predicate<NoteModel>(
                p => { return p.IsSelected == true; })).Count;
            // Example: 5 selected backup notes with 2 selected among the collected ones add 3 to
            // RepeatCount, treating those 3 as already on the device.
            _deviceNoteDal.RepeatCount += (backupTatalSelectedNum - selectedNum);
            return true;
        }
        #endregion Class Methods

        #region Event handling

        /// <summary>
        /// Forwards each note reported during backup loading into the comparison.
        /// </summary>
        private void backupNoteDal_AnalysisProgressEvent(NoteModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void BackupAnalysisAdd()
        {
            if (backupNoteList.Count > 0)
            {
                foreach (var backupModel in backupNoteList)
                {
                    AddToDeviceCompareList(backupModel);
                }
            }
        }

        /// <summary>
        /// 通用方法--添加到设备对比项
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(NoteModel model)
        {
            // With no device notes, a note is added unless one with the same Content is already
            // collected, so duplicates within the backup collapse to the first.
            if (deviceNoteList.Count == 0)
            {
                //一直添加到通过对比信息中
                NoteModel model2 = _deviceNoteDal.AddNoteItemList.Find(new Predicate<NoteModel>(d => d.Content == model.Content));
                if (model2 == null)
                {
                    //直接添加
                    _deviceNoteDal.AddNoteItemList.Add(model);
                }
            }
            else
            {
                // Otherwise the Content must be absent from both the device notes and the
                // collected notes; two backup notes with Content "x" and no device note "x" yield
                // one addition.
                NoteModel findModel = deviceNoteList.Find(new Predicate<NoteModel>(d => d.Content == model.Content));
                NoteModel findModel2 = _deviceNoteDal.AddNoteItemList.Find(new Predicate<NoteModel>(d => d.Content == model.Content));
                if (findModel == null && findModel2 == null)
                {
                    _deviceNoteDal.AddNoteItemList.Add(model);
                }
            }
        }


        #endregion Event handling
    }
}
