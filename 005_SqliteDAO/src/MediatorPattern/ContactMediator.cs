/*
 * Compares the contacts of a backup with those on a device and collects, in the device DAL's
 * AddContactItemList, the backup contacts or details the device lacks. Both public methods first
 * load the device contacts into deviceContactList and make sure AddContactItemList exists, because
 * AddToDeviceCompareList reads the first and appends to the second. AnalysisRepeatData takes
 * backup contacts through the backup DAL's AnalysisProgressEvent while its queries run, then
 * raises CompareProgressEvent for each collected item. BackupAnalysisCompareRepeatData instead
 * walks the backup DAL's already-loaded live and deleted lists and also adjusts the device DAL's
 * RepeatCount.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// Contact 多态管理器
    /// </summary>
    public class ContactMediator : AbstractMediator
    {
        #region Members

        //联系人备份类
        private ContactDataDAL _backupContactDAL;
        //设备当前联系人类 
        private ContactDataDAL _deviceContactDAL;

        //进度消息处理
        public delegate void CompareProgressHanlder(ContactModel contactItem);

        //对比进度显示事件消息
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Device contacts used as the match set, and backup contacts (live plus deleted) gathered
        /// for the compare pass; nothing in this class clears either list.
        /// </summary>
        private List<ContactModel> deviceContactList = new List<ContactModel>();
        private List<ContactModel> backupContactList = new List<ContactModel>();

        #endregion Members


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ContactMediator(ContactDataDAL backupContactDAL, ContactDataDAL deviceContactDAL)
            : base(backupContactDAL, deviceContactDAL)
        {
            // The same two DALs also go to the base constructor; these typed fields give access to
            // the contact-specific lists.
            _backupContactDAL = backupContactDAL;
            _deviceContactDAL = deviceContactDAL;
        }

        #endregion Constructors


        #region Class Methods

        /// <summary>
        /// 分析联系人数据
        /// </summary>
        public override bool AnalysisRepeatData()
        {
            //获取手机设备上联系人数据
            if (!_deviceContactDAL.QueryDataBaseData())
            {
                // A failed query is only logged; the method carries on with whatever
                // ContactItemList holds.
                LogMessager.WriteInfo("Query contact data, query backup data error.");
            }

            //添加到设备对比表里面
            if (_deviceContactDAL.ContactItemList != null
                && _deviceContactDAL.ContactItemList.Count > 0)
            {
                deviceContactList.AddRange(_deviceContactDAL.ContactItemList);
            }

            // AddToDeviceCompareList appends to this list without a null check, so it must exist
            // before any backup contact is compared.
            if (_deviceContactDAL.AddContactItemList == null)
            {
                _deviceContactDAL.AddContactItemList = new List<ContactModel>();
            }
            // Subscribed only around the two backup queries, so each contact the backup DAL raises
            // through AnalysisProgressEvent during them is compared against the device list as it
            // arrives.
            _backupContactDAL.AnalysisProgressEvent += new ContactDataDAL.AnalysisProgressHanlder(_backupContactDAL_AnalysisProgressEvent);
            //备份的数据
            //如果是不重复添加，那么从备份里面获取数据并且比较
            if (!_backupContactDAL.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare contact data, query backup data error.");
            }

            //查找备份中标记为删除的数据
            if (!_backupContactDAL.QueryDataBaseDelData())
            {
                LogMessager.WriteInfo("Compare contact data, query backup delete data error.");
            }
            // Removing a newly built delegate works because delegate equality compares target and
            // method; afterwards later loads on the backup DAL no longer reach this mediator.
            _backupContactDAL.AnalysisProgressEvent -= new ContactDataDAL.AnalysisProgressHanlder(_backupContactDAL_AnalysisProgressEvent);
            // This is the device DAL's AddContactItemList, so it also holds anything added to it
            // by earlier calls on the same DAL.
            List<ContactModel> backupList = _deviceContactDAL.AddContactItemList;
            if (backupList != null && backupList.Count > 0)
            {
                foreach (var model in backupList)
                {
                    // Each collected item is reported once, after all backup loading has finished.
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(model);
                    }
                }
            }
            // Returns true even when a query failed; failures show only in the log.
            return true;
        }

        /// <summary>
        /// 备份分析对比的方法
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //添加到备份对比表里面
            if (_backupContactDAL.ContactItemList != null
                && _backupContactDAL.ContactItemList.Count > 0)
            {
                // The backup DAL is not queried here, so its lists must already be filled, for
                // instance by an earlier AnalysisRepeatData.
                backupContactList.AddRange(_backupContactDAL.ContactItemList);
            }

            if (_backupContactDAL.ContactDelItemList != null
                && _backupContactDAL.ContactDelItemList.Count > 0)
            {
                // Contacts the backup marks as deleted are compared as well.
                backupContactList.AddRange(_backupContactDAL.ContactDelItemList);
            }

            //获取手机设备上联系人数据
            if (!_deviceContactDAL.QueryDataBaseData())
            {
                LogMessager.WriteInfo("BackupAnalysisCompare contact data, query backup data error.");
            }

            //添加到设备对比表里面
            if (_deviceContactDAL.ContactItemList != null
                && _deviceContactDAL.ContactItemList.Count > 0)
            {
                deviceContactList.AddRange(_deviceContactDAL.ContactItemList);
            }

            if (_deviceContactDAL.AddContactItemList == null)
            {
                _deviceContactDAL.AddContactItemList = new List<ContactModel>();
            }

            // Runs after the device list is filled, so each backup contact is matched against the
            // whole device set.
            BackupAnalysisAdd();

            List<ContactModel> backupList = _deviceContactDAL.AddContactItemList;
            // CompareDataCount is the number of items to add, zero when the list is empty.
            CompareDataCount = backupList != null ? backupList.Count : 0;

            //导出的时候要判断他是否真的被备份里面所选中
            int backupTatalSelectedNum = backupContactList.FindAll(new Predicate<ContactModel>(
                p => { return p.IsSelected == true; })).Count;
            int selectedNum = backupList.FindAll(new Predicate<ContactModel>(
                p => { return p.IsSelected == true; })).Count;
            // Selected backup contacts that did not reach the add list count as repeats: with 10
            // selected backup contacts and 7 selected ones in AddContactItemList, RepeatCount
            // grows by 3.
            _deviceContactDAL.RepeatCount += (backupTatalSelectedNum - selectedNum);
            return true;
        }

        #endregion Class Methods


        #region Event handling

        /// <summary>
        /// Passes each contact the backup DAL reports while loading into the shared comparison.
        /// </summary>
        private void _backupContactDAL_AnalysisProgressEvent(ContactModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void BackupAnalysisAdd()
        {
            if (backupContactList.Count > 0)
            {
                foreach (var backupModel in backupContactList)
                {
                    AddToDeviceCompareList(backupModel);
                }
            }
        }

        /// <summary>
        /// 通用方法--添加到设备对比项
        /// </summary>
        /// <param name="item"></param>
        private void AddToDeviceCompareList(ContactModel item)
        {
            // With no device contacts each backup contact is added, with no check against items
            // already collected.
            if (deviceContactList.Count == 0)
            {
                //直接添加
                _deviceContactDAL.AddContactItemList.Add(item);
            }
            else
            {
                // Contacts match on ContactName alone; only the first device contact with that
                // name is used.
                ContactModel find = deviceContactList.Find(new Predicate<ContactModel>(d => d.ContactName == item.ContactName));
                if (find == null)
                {
                    //直接添加
                    _deviceContactDAL.AddContactItemList.Add(item);
                }
                else
                {
                    //联系人的详细项
                    List<ContactDetailModel> deviceDetailList = find.ContactDetailList;
                    List<ContactDetailModel> backupDetailList = item.ContactDetailList;

                    // A device contact without a detail list takes the backup contact whole,
                    // unless the backup contact has no details either.
                    if (deviceDetailList == null)
                    {
                        if (backupDetailList != null && backupDetailList.Count > 0)
                        {
                            _deviceContactDAL.AddContactItemList.Add(item);
                        }
                    }
                    else
                    {
                        // A backup contact with no details is dropped when the device contact
                        // already has a detail list.
                        if (backupDetailList != null && backupDetailList.Count > 0)
                        {
                            List<ContactDetailModel> addDetailList = new List<ContactDetailModel>();
                            // Details match on Value only, so a detail whose value already exists
                            // on the device contact is skipped whatever its other fields hold.
                            foreach (var detail in backupDetailList)
                            {
                                //不存在的明细数据
                                ContactDetailModel findModel = deviceDetailList.Find(new Predicate<ContactDetailModel>(d => d.Value == detail.Value));
                                if (findModel == null)
                                {
                                    addDetailList.Add(detail);
                                }
                            }

                            // Example: device "Ann" has a detail with value 123 and backup "Ann"
                            // has 123 and 456; addDetailList ends with only 456, the backup item's
                            // ContactDetailList is replaced by it, and the item is added. With no
                            // new detail left, the item is not added.
                            if (addDetailList.Count > 0)
                            {
                                //add
                                item.ContactDetailList = addDetailList;
                                _deviceContactDAL.AddContactItemList.Add(item);
                            }
                        }
                    }
                }
            }
        }
        #endregion Event handling
    }
}
