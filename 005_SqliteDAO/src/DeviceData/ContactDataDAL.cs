/*
 * Reads contacts from a SQLite address-book database in a backup folder, recovers deleted contact
 * rows that arrive through a JSON callback, and writes chosen contacts back into a target
 * database. InitNormalDataBase or InitDFUDataBase must run first to set dbPath and imgDBPath.
 * QueryDataBaseData then fills ContactItemList from ABPerson, adds detail rows from abmultivalue
 * and attaches images from the second database. The deleted-data path needs QueryCareTableModel to
 * fill the shared tableName, careColumnArray, careLen and tableDelModels before its callbacks run.
 * Merging copies ABPerson and its linked rows from sourceDBPath in one transaction, then copies
 * images in a separate one.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag.SysLog;
using System.Text.RegularExpressions;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Connection handling, table checks, the suspend and skip control and the counters come from
    /// AbstractData. In this class, dbConnection always carries the main database at dbPath, and
    /// sourceConnection carries the backup being merged from. Several fields are shared state
    /// between methods: labelList and keyDic are filled by QueryDetailData and read while details
    /// are built, and version and _sourceVersion pick the SQL column sets throughout.
    /// </summary>
    public class ContactDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Signature of the per-contact callback. It receives live contacts after QueryDataBaseData
        /// has loaded them, and each recovered deleted contact just before that contact joins
        /// ContactDelItemList.
        /// </summary>
        public delegate void AnalysisProgressHanlder(ContactModel contactItem);
        /// <summary>
        /// Raised synchronously on the calling thread. Each raise is null-checked first, so having
        /// no subscriber is allowed. A handler sees the contact with its details already attached,
        /// and for live contacts with its image too.
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// abmultivaluelabel表中的所有标签value
        /// </summary>
        List<string> labelList;
        /// <summary>
        /// abmultivalueentry表中的key
        /// </summary>
        Dictionary<int, string> keyDic;
        /// <summary>
        /// 当前版本
        /// </summary>
        Version version;
        /// <summary>
        /// 待还原的联系人列表信息
        /// </summary>
        public List<ContactModel> ContactItemList { get; set; }
        /// <summary>
        /// 被删除的联系人记录
        /// </summary>
        public List<ContactModel> ContactDelItemList { get; set; }
        /// <summary>
        /// 新添加的联系人记录
        /// </summary>
        public List<ContactModel> AddContactItemList { get; set; }
        /// <summary>
        /// Version of the backup that InsertRecoverData merges from, set by GetSourceBackupInfo.
        /// InsertABPersonTable, InsertABMutiValueTable and the full-text transfer read it without a
        /// null check, so GetSourceBackupInfo must have succeeded before any merge.
        /// </summary>
        public Version _sourceVersion;
        /// <summary>
        /// File key of the main contact database. InitNormalDataBase sets it, and
        /// GetSourceBackupInfo reuses it to find the same file in the source backup.
        /// InitDFUDataBase does not set it, so GetSourceBackupInfo needs InitNormalDataBase to have
        /// run on this instance.
        /// </summary>
        public string dbKeyName;
        /// <summary>
        /// File key of the image database, set together with imgDBPath in InitNormalDataBase.
        /// GetSourceBackupInfo builds the source image path from the same literal written inline
        /// rather than from this field.
        /// </summary>
        public string contactHeaderDBKeyName;
        /// <summary>
        /// 保存ContactModel的属性数组
        /// </summary>
        PropertyInfo[] properties;
        /// <summary>
        /// 保存图片的数据库
        /// </summary>
        private SQLiteConnection imagedbConnection = null;
        /// <summary>
        /// Path of the target image database. While it is empty, OpenImageDBCon refuses to open, so
        /// QueryImage attaches nothing, and InsertRecoverData skips the image merge.
        /// </summary>
        public string imgDBPath = "";
        /// <summary>
        /// Path of the main contact database. It is the read source for queries and deleted-data
        /// recovery, and the write target for both merge and deleted-contact insertion.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Main contact database in the source backup, built by GetSourceBackupInfo and opened
        /// read-side by InsertRecoverData.
        /// </summary>
        public string sourceDBPath = "";
        /// <summary>
        /// Image database in the source backup. MergeContactHeaders opens it through its own
        /// connection string, separate from the connections AbstractData manages.
        /// </summary>
        public string souceImgDBPath = "";

        /// <summary>
        /// Only stores the version; nothing is opened until an Init method and a query run. A null
        /// version is tolerated by InitNormalDataBase and QueryDataBaseDelData, but the insert
        /// paths read version.Major directly.
        /// </summary>
        public ContactDataDAL(Version iOSVersion)
        {
            version = iOSVersion;
        }

        #region 基础数据查询

        /// <summary>
        /// 查询详细数据
        /// </summary>
        public void QueryDetailData()
        {
            // Does nothing while ContactItemList is null or empty, so it must run after the
            // ABPerson rows are loaded. It issues its queries on dbConnection and expects that
            // connection to be open already, which QueryDataBaseData arranges.
            if (ContactItemList != null && ContactItemList.Count > 0)
            {
                try
                {
                    // Both lookups are rebuilt on each call and kept in fields rather than locals.
                    // The label ids read below index into labelList, and GetContactType's address
                    // and IM branches read keyDic, so both must be filled before the first detail
                    // row is processed.
                    labelList = QueryAllLabel();
                    keyDic = QueryEntryKey();

                    // When abmultivalue is missing, every contact keeps an empty detail list and
                    // the pruning step below is skipped as well, so nameless contacts stay in the
                    // list.
                    if (CheckTableExist("abmultivalue"))
                    {
                        // Contacts to drop are gathered here and removed after the loop. Removing
                        // them from ContactItemList while the foreach enumerates it would throw
                        // InvalidOperationException.
                        List<ContactModel> empytContactList = new List<ContactModel>();
                        foreach (ContactModel contact in ContactItemList)
                        {
                            if (contact!=null)
                            {
                                if (contact.ContactDetailList==null)
                                {
                                    contact.ContactDetailList = new List<ContactDetailModel>();
                                }

                                // One query runs per contact, filtered by the ABPerson rowid held
                                // in RowID. For n contacts this means n round trips, each
                                // returning that contact's phone, email, address and other rows.
                                using (SQLiteCommand abmultivalueCmd = new SQLiteCommand("select uid, property,identifier,label,value from abmultivalue where record_id=@recordID", dbConnection))
                                {
                                    abmultivalueCmd.Parameters.AddWithValue("@recordID", contact.RowID);
                                    using (SQLiteDataReader reader1 = abmultivalueCmd.ExecuteReader())
                                    {
                                        if (reader1.HasRows)
                                        {
                                            while (reader1.Read())
                                            {
                                                //检测线程
                                                CheckSuspendThread();
                                                // IsSkip ends only this contact's row loop. The
                                                // outer loop moves on, each later contact breaks at
                                                // its first row, and the name fallback and pruning
                                                // still run for every contact.
                                                if (IsSkip)
                                                {
                                                    break;
                                                }

                                                ContactDetailModel item = new ContactDetailModel();
                                                // UID is kept as text because QueryAddressDetail and
                                                // QueryIMService pass it as parent_id to
                                                // abmultivalueentry. Without it, address and IM
                                                // details get no parts filled.
                                                item.UID = reader1["uid"] != null ? reader1["uid"].ToString() : "";
                                                item.Value = reader1["value"] != null ? reader1["value"].ToString() : "";

                                                // The property code drives both the empty-value rule
                                                // just below and the ContentType chosen by
                                                // GetContactType; 3 is a phone, 4 an email, 5 an
                                                // address, and so on.
                                                int property = reader1["property"] != null ? Convert.ToInt32(reader1["property"]) : 0;
                                                // Address rows (5) and IM rows (13) may have an
                                                // empty value, because their content sits in
                                                // abmultivalueentry and is filled by GetContactType.
                                                // Every other row with an empty value is left out
                                                // entirely.
                                                if (string.IsNullOrEmpty(item.Value) && property != 5 && property != 13)
                                                {
                                                    //如果值为空，跳过
                                                    continue;
                                                }

                                                item.Identifier = reader1["identifier"] != null ? Convert.ToInt32(reader1["identifier"]) : 0;
                                                // Label ids are 1-based positions in labelList,
                                                // which QueryAllLabel fills in read order, so id 3
                                                // picks labelList[2]. An id of 0, a negative id or
                                                // one beyond the list keeps the default "Other". A
                                                // non-numeric label throws, and the single catch
                                                // outside the loop then ends detail loading for all
                                                // remaining contacts.
                                                item.Label = "Other";
                                                if (reader1["label"] != null && !string.IsNullOrEmpty(reader1["label"].ToString()))
                                                {
                                                    int labelid = Convert.ToInt32(reader1["label"].ToString());
                                                    if (labelList != null && labelid > 0 && labelid <= labelList.Count)
                                                    {
                                                        item.Label = labelList[labelid - 1];
                                                    }
                                                }

                                                // Sets ContentType, and for addresses and IM it also
                                                // runs further queries on dbConnection to fill the
                                                // parts. It therefore must run after UID is set.
                                                GetContactType(property, item);
                                                // Anniversary rows (12) keep their value also as a
                                                // number in Date; the text stays in Value too. A
                                                // value that is not numeric makes Convert throw,
                                                // with the same outer effect as a bad label.
                                                if (property == 12 && reader1["value"] != DBNull.Value)
                                                {
                                                    item.Date = Convert.ToDouble(reader1["value"]);
                                                }

                                                contact.ContactDetailList.Add(item);
                                            }
                                        }
                                    }
                                }

                                // Trim makes a name that holds only the separating spaces of the
                                // ABPerson concatenation count as empty. Such a contact takes the
                                // value of its first detail, for example its first phone number,
                                // as its display name.
                                if (string.IsNullOrEmpty(contact.ContactName.Trim()) && contact.ContactDetailList.Count > 0)
                                {
                                    contact.ContactName = contact.ContactDetailList[0].Value;
                                }

                                // A contact with neither a name nor any detail would show as a
                                // blank entry, so it is marked here and removed after the loop.
                                if (string.IsNullOrEmpty(contact.ContactName.Trim()) && contact.ContactDetailList.Count == 0)
                                {
                                    empytContactList.Add(contact);
                                }
                            }
                        }

                        foreach (ContactModel contact in empytContactList)
                        {
                            ContactItemList.Remove(contact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged and the method returns normally. Details already
                    // attached stay in place, and no pruning takes place.
                    LogMessager.WriteInfo(string.Format("Query abmultivalue table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// 根据property获取联系人的类型
        /// </summary>
        /// <param name="peroperty"></param>
        /// <param name="valueModel"></param>
        private void GetContactType(int peroperty, ContactDetailModel valueModel)
        {
            // Translates the abmultivalue property code into ContentType. Any unlisted code, for
            // example 7, falls to Phone. Codes 5 and 13 also query abmultivalueentry through the
            // detail's UID; they do nothing more when UID is empty.
            switch (peroperty)
            {
                //电话
                case 3:
                    valueModel.ContentType = ContactContentType.Phone;
                    break;
                //电子邮件
                case 4:
                    valueModel.ContentType = ContactContentType.Email;
                    break;
                //地址
                case 5:
                    valueModel.ContentType = ContactContentType.Address;
                    QueryAddressDetail(valueModel);
                    break;
                //纪念日
                case 12:
                    valueModel.ContentType = ContactContentType.Anniversary;
                    break;
                //IM
                case 13:
                    valueModel.ContentType = ContactContentType.IM;
                    QueryIMService(valueModel);
                    break;
                //url
                case 22:
                    valueModel.ContentType = ContactContentType.Url;
                    break;
                case 23:
                    valueModel.ContentType = ContactContentType.Relation;
                    break;
                default:
                    valueModel.ContentType = ContactContentType.Phone;
                    break;
            }
        }

        /// <summary>
        /// 查询联系人头像
        /// </summary>
        /// <param name="contactList"></param>
        void QueryImage(List<ContactModel> contactList)
        {
            // Images come from a separate database opened on imagedbConnection, not dbConnection.
            // If that database cannot be opened, contacts simply keep their current Image.
            if (contactList != null && contactList.Count() > 0)
            {
                // Keyed by record_id. The loop at the end matches these keys against each
                // contact's RowID, so a thumbnail whose record_id equals a contact's ABPerson
                // rowid becomes that contact's image.
                Dictionary<int, byte[]> imageDic = new Dictionary<int, byte[]>();
                try
                {
                    if (OpenImageDBCon())
                    {
                        if (CheckImageTableExist("abfullsizeimage"))
                        {
                            // group by record_id returns one row per record. The ContainsKey test
                            // below also keeps only the first bytes seen for an id, so each
                            // contact gets at most one image.
                            using (SQLiteCommand cmd = new SQLiteCommand("select record_id, data from ABThumbnailImage  group by record_id", imagedbConnection))
                            {
                                using (SQLiteDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.HasRows)
                                    {
                                        while (reader.Read())
                                        {
                                            //检测线程
                                            CheckSuspendThread();
                                            if (IsSkip)
                                            {
                                                break;
                                            }

                                            // A NULL record_id becomes -1 and is skipped below,
                                            // since -1 cannot match a RowID read from ABPerson.
                                            int recordId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                            object img_data = (reader["data"] != DBNull.Value) ? reader["data"] : null;
                                            byte[] bytes = null;
                                            if (img_data != null)
                                            {
                                                // The as cast yields null for a value that is not a
                                                // blob, for example text, and such rows are skipped
                                                // rather than throwing.
                                                bytes = img_data as byte[];
                                            }
                                            if (recordId != -1 && bytes != null && !imageDic.ContainsKey(recordId))
                                            {
                                                imageDic.Add(recordId, bytes);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The image connection is closed before any images are assigned, because
                        // the remaining work uses only the dictionary built above.
                        CloseImageDBCon();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(" QueryImage method.query abfullsizeimage table failed.Message:" + ex.ToString());
                }

                // Only contacts whose RowID has an entry get an image; all others keep whatever
                // Image they already held.
                if (imageDic != null && imageDic.Count > 0)
                {
                    foreach (ContactModel contact in contactList)
                    {
                        if (imageDic.ContainsKey(contact.RowID))
                        {
                            contact.Image = imageDic[contact.RowID];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 打开联系人数据库
        /// </summary>
        /// <returns></returns>
        bool OpenImageDBCon()
        {
            // Returns false without touching the connection when the path is empty or the file
            // does not exist. On success the open connection stays in imagedbConnection until
            // CloseImageDBCon.
            bool result = false;
            if (string.IsNullOrEmpty(imgDBPath))
            {
                return false;
            }

            if (!File.Exists(imgDBPath))
            {
                return false;
            }

            try
            {
                // Version=3 in the System.Data.SQLite connection string selects the SQLite 3 file
                // format.
                imagedbConnection = new SQLiteConnection("Data Source=" + imgDBPath + ";Version=3;");
                imagedbConnection.Open();
                result = true;
            }
            catch
            {
                imagedbConnection.Dispose();
                imagedbConnection = null;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        void CloseImageDBCon()
        {
            // Does nothing when the field is null, which OpenImageDBCon ensures after a failed
            // open. Otherwise it closes and disposes the connection.
            if (imagedbConnection != null)
            {
                imagedbConnection.Close();
                imagedbConnection.Dispose();
            }
        }

        /// <summary>
        /// 检查是否存在某张表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        bool CheckImageTableExist(string tableName)
        {
            // Returns false without a query when no image connection is open, so callers may call
            // it after a failed open.
            if (imagedbConnection == null)
            {
                return false;
            }
            bool result = false;
            // The pattern is '%name%', so any table whose name contains the text counts as
            // present; SQLite LIKE ignores ASCII case, so 'abfullsizeimage' matches
            // ABFullSizeImage. ExecuteScalar returns null when no row matches, which gives false.
            StringBuilder checkTableSql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
            checkTableSql.Append(tableName);
            checkTableSql.Append("%'");
            using (SQLiteCommand cmd = new SQLiteCommand(checkTableSql.ToString(), imagedbConnection))
            {
                if (cmd.ExecuteScalar() != null)
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion

        #region 详细数据
        /// <summary>
        /// 查询所有的标签
        /// </summary>
        /// <returns></returns>
        List<string> QueryAllLabel()
        {
            // Returns an empty list, never null, when the table is missing or the read fails. In
            // that case every detail keeps the label "Other".
            List<string> labelList = new List<string>();
            try
            {
                if (CheckTableExist("abmultivaluelabel"))
                {
                    string label = "";
                    // The rows are read without ORDER BY. QueryDetailData treats list position + 1
                    // as the label id, so the order of this read decides which label an id maps
                    // to.
                    using (SQLiteCommand abmultivaluelableCmd = new SQLiteCommand("select * from abmultivaluelabel ", dbConnection))
                    {
                        using (SQLiteDataReader reader = abmultivaluelableCmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    label = reader["value"] != null ? reader["value"].ToString() : "Other";
                                    // Strips the wrapper around built-in label names and
                                    // lower-cases the text: '_$!<Home>!$_' becomes 'home'. Custom
                                    // labels without the wrapper are only lower-cased.
                                    label = label.Replace("_$!<", "").Replace(">!$_", "");

                                    labelList.Add(label.ToLower());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Query QueryAllLabel method, abmultivaluelabel table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }

            return labelList;
        }

        /// <summary>
        /// 获取key值
        /// </summary>
        /// <returns></returns>
        Dictionary<int, string> QueryEntryKey()
        {
            // Returns an empty dictionary, never null, on a missing table or a failure.
            // QueryAddressDetail and QueryIMService then fall back to their fixed numeric keys.
            Dictionary<int, string> keyDic = new Dictionary<int, string>();
            try
            {
                if (CheckTableExist("ABMultiValueEntryKey"))
                {
                    using (SQLiteCommand abmultivaluekeyCmd = new SQLiteCommand("select * from ABMultiValueEntryKey", dbConnection))
                    {
                        using (SQLiteDataReader reader = abmultivaluekeyCmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                string key = "";
                                // The dictionary key is the 1-based position of the row in this
                                // read, not a column of the table. Empty values still advance the
                                // counter, so rows "country", "" and "city" give {1:"country",
                                // 3:"city"}.
                                int rowid = 1;
                                while (reader.Read())
                                {
                                    key = reader["value"] != null ? reader["value"].ToString() : "";
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        // Lower-casing lets the switch in QueryAddressDetail
                                        // compare against fixed lower-case names such as "street"
                                        // and "zip".
                                        keyDic.Add(rowid, key.ToLower());
                                    }
                                    
                                    rowid += 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Query ABMultiValueEntryKey method, ABMultiValueEntryKey table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }

            return keyDic;
        }

        /// <summary>
        /// 查询联系人的详细地址
        /// </summary>
        /// <param name="contactDetail"></param>
        void QueryAddressDetail(ContactDetailModel contactDetail)
        {
            // Fills the address parts of one detail from the abmultivalueentry rows whose
            // parent_id equals its UID. Failures are logged and leave whatever parts were already
            // set.
            try
            {
                if (!string.IsNullOrEmpty(contactDetail.UID))
                {
                    using (SQLiteCommand valueEntryCmd = new SQLiteCommand("select key,value from abmultivalueentry where parent_id=@parentID", dbConnection))
                    {
                        valueEntryCmd.Parameters.AddWithValue("@parentID", contactDetail.UID);
                        using (SQLiteDataReader reader = valueEntryCmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int key = reader["key"] != null ? Convert.ToInt32(reader["key"]) : 0;
                                    string value = reader["value"] != null ? reader["value"].ToString() : "";
                                    // Keys listed in keyDic are matched by name; any other key
                                    // goes to the fixed numeric fallback below.
                                    if (keyDic.ContainsKey(key))
                                    {
                                        switch (keyDic[key])
                                        {
                                            case "country":
                                                contactDetail.Country = value;
                                                break;
                                            case "state":
                                                contactDetail.State = value;
                                                break;
                                            case "city":
                                                contactDetail.City = value;
                                                break;
                                            // Street text is appended and sublocality text is
                                            // prepended, with no separator. Rows "Main St 1" and
                                            // "Downtown" give "DowntownMain St 1" in either read
                                            // order, and several street rows join in read order.
                                            case "street":
                                                if (!string.IsNullOrEmpty(contactDetail.Street))
                                                {
                                                    string newStreet = contactDetail.Street + value;
                                                    contactDetail.Street = newStreet;
                                                }
                                                else
                                                {
                                                    contactDetail.Street = value;
                                                }
                                                break;
                                            case "countrycode":
                                                contactDetail.CountryCode = value;
                                                break;
                                            case "zip":
                                                contactDetail.PotalCode = value;
                                                break;
                                            case "sublocality":
                                                if (!string.IsNullOrEmpty(contactDetail.Street))
                                                {
                                                    string sublocality = value + contactDetail.Street;
                                                    contactDetail.Street = sublocality;
                                                }
                                                else
                                                {
                                                    contactDetail.Street = value;
                                                }
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // The fallback numbers apply only when keyDic does not
                                        // hold the key, for example when ABMultiValueEntryKey is
                                        // absent and keyDic is empty. Keys 6 and 7, and any key
                                        // above 8, are ignored here.
                                        switch (key)
                                        {
                                            case 1:
                                                contactDetail.Country = value;
                                                break;
                                            case 2:
                                                contactDetail.Street = value;
                                                break;
                                            case 3:
                                                contactDetail.PotalCode = value;
                                                break;
                                            case 4:
                                                contactDetail.City = value;
                                                break;
                                            case 5:
                                                contactDetail.State = value;
                                                break;
                                            case 8:
                                                contactDetail.CountryCode = value;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Query QueryAddressDetail method abmultivalueentry table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// 查询IM数据
        /// </summary>
        /// <param name="model"></param>
        void QueryIMService(ContactDetailModel model)
        {
            // Fills Service and Value of one IM detail from the abmultivalueentry rows whose
            // parent_id equals its UID.
            if (model != null)
            {
                try
                {
                    if (!string.IsNullOrEmpty(model.UID))
                    {
                        using (SQLiteCommand valueEntryCmd = new SQLiteCommand("select key,value from abmultivalueentry where parent_id=@parentID", dbConnection))
                        {
                            valueEntryCmd.Parameters.AddWithValue("@parentID", model.UID);
                            using (SQLiteDataReader reader = valueEntryCmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        int key = reader["key"] != null ? Convert.ToInt32(reader["key"]) : 0;
                                        string value = reader["value"] != null ? reader["value"].ToString() : "";

                                        // A known key named "service" sets Service, and any other
                                        // known key overwrites Value, so the last such row read
                                        // wins. Without a known name, key 6 supplies the value and
                                        // every other key the service.
                                        if (keyDic.ContainsKey(key))
                                        {
                                            if (keyDic[key] == "service")
                                            {
                                                model.Service = value;
                                            }
                                            else
                                            {
                                                model.Value = value;
                                            }
                                        }
                                        else
                                        {
                                            if (key == 6)
                                            {
                                                model.Value = value;
                                            }
                                            else
                                            {
                                                model.Service = value;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Query QueryIMService method abmultivalueentry table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
                }
            }
        }
        #endregion

        #region 基础数据库查询
        /// <summary>
        /// Finds both databases inside backupPath through BackupChangeDataBase with fixed file
        /// keys. It returns false only when the main database is missing; when that exists it
        /// returns true even if the image database is missing, since isSuccessInit is already true
        /// at that point.
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            bool isSuccessInit = false;
            dbKeyName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
            // isOverTenVersion is set only when version is not null, so a null version leaves the
            // value from any earlier call.
            if (version != null)
            {
                if (version.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                {
                    isOverTenVersion = false;
                }
            }
            //备份获取数据库
            dbPath = BackupChangeDataBase(DBTypeEnum.Contact, backupPath, dbKeyName);
            //判断数据库是否存在
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                isSuccessInit = true;
            }
            if (!isSuccessInit)
            {
                return false;
            }

            // The image database is looked up only after the main one succeeded. Its path may end
            // up empty or point at no file, which later image code treats as "no images".
            contactHeaderDBKeyName = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
            imgDBPath = BackupChangeDataBase(DBTypeEnum.ContactHead, backupPath, contactHeaderDBKeyName);
            if (!string.IsNullOrEmpty(imgDBPath) && File.Exists(imgDBPath))
            {
                isSuccessInit = true;
            }
            return isSuccessInit;
        }
        /// <summary>
        /// Takes database paths directly instead of reading a backup folder. The Contact path is
        /// required; ContactHead is optional and leaves imgDBPath unchanged when absent. Files are
        /// not checked for existence, and dbKeyName is not set here.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.Contact))
            {
                dbPath = dictPath[DBTypeEnum.Contact];
            }
            else
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.ContactHead))
            {
                imgDBPath = dictPath[DBTypeEnum.ContactHead];
            }
            return true;
        }
        /// <summary>
        /// Loads live contacts in a fixed order: ABPerson rows first, then their details through
        /// QueryDetailData, then images, then one event per contact, and finally the connection is
        /// closed. Each step depends on the one before it through ContactItemList. The list is
        /// reused, not cleared, if it already exists.
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Contact Datas----------");
            if (ContactItemList == null)
            {
                ContactItemList = new List<ContactModel>();
            }
            // The commands below run on dbConnection, which this call with true prepares. The
            // connection stays open until CloseDBCon(true), because QueryDetailData and the
            // address and IM lookups reuse it.
            if (OpenDBCon(dbPath, true))
            {
                try
                {
                    if (CheckTableExist("ABPerson"))
                    {
                        using (SQLiteCommand abpersonCmd = new SQLiteCommand(dbConnection))
                        {
                            string abpersonCmdText = "";
                            
                            // Checkc16phoneExist reuses abpersonCmd and overwrites its
                            // CommandText. It must therefore run before the real query text is set
                            // further down.
                            bool checkc16phone = Checkc16phoneExist(abpersonCmd);
                            bool tableExist=CheckTableExist("ABPersonFullTextSearch_content");
                            // There are three query forms. When the full-text table exists, the
                            // newer layout reads c16phone, c17email and c20url and the older one
                            // reads c15phone, c16email and c19url. Without the table, no search
                            // columns are read. The left join keeps people that have no full-text
                            // row.
                            if(tableExist)
                            {
                                if (checkc16phone)
                                {
                                    abpersonCmdText = "select rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name,displayname,first,last,middle,nickname,organization,department,jobtitle,note,birthday,c16phone,c17email,c20url from abperson left join  ABPersonFullTextSearch_content on abperson.rowid=ABPersonFullTextSearch_content.docid";
                                }
                                else
                                {
                                    abpersonCmdText = "select rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name,displayname,first,last,middle,nickname,organization,department,jobtitle,note,birthday,c15phone,c16email,c19url from abperson left join  ABPersonFullTextSearch_content on abperson.rowid=ABPersonFullTextSearch_content.docid";
                                }   
                            }
                            else
                            {
                                abpersonCmdText = "select rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name,displayname,first,last,middle,nickname,organization,department,jobtitle,note,birthday from abperson";
                            }

                            abpersonCmd.CommandText = abpersonCmdText;
                            using (SQLiteDataReader reader = abpersonCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    //检测线程
                                    CheckSuspendThread();

                                    ContactModel item = new ContactModel();
                                    // The Name alias joins First, Middle and Last with spaces
                                    // around NULL-safe parts, so First 'Ann', Middle NULL and Last
                                    // 'Lee' gives "Ann  Lee" before CorrectFormat runs.
                                    item.RowID = reader["rowid"] != DBNull.Value ? Convert.ToInt32(reader["rowid"]) : 0;
                                    item.DisplayName = reader["displayname"] != DBNull.Value ? reader["displayname"].ToString() : "";
                                    item.ContactName = reader["Name"] != DBNull.Value ? reader["Name"].ToString() : "";
                                    item.ContactName = Tools.CorrectFormat(item.ContactName);
                                    item.FirstName = reader["first"] != DBNull.Value ? reader["first"].ToString() : "";
                                    item.MiddleName = reader["middle"] != DBNull.Value ? reader["middle"].ToString() : "";
                                    item.LastName = reader["last"] != DBNull.Value ? reader["last"].ToString() : "";
                                    item.NickName = reader["nickname"] != DBNull.Value ? reader["nickname"].ToString() : "";
                                    item.Company = reader["organization"] != DBNull.Value ? reader["organization"].ToString() : "";
                                    item.Department = reader["department"] != DBNull.Value ? reader["department"].ToString() : "";
                                    item.JobTitle = reader["jobtitle"] != DBNull.Value ? reader["jobtitle"].ToString() : "";
                                    item.Note = reader["note"] != DBNull.Value ? reader["note"].ToString() : "";
                                    // An empty birthday leaves BirthDay at its default. A
                                    // non-numeric birthday throws, and the catch below then stops
                                    // reading further ABPerson rows, though later steps still run
                                    // on the contacts already read.
                                    if (reader["birthday"] != null && !string.IsNullOrEmpty(reader["birthday"].ToString()))
                                    {
                                        item.BirthDay = Convert.ToDouble(reader["birthday"]);
                                    }
                                    // The search columns are read only in the same branch that
                                    // selected them, because reading a column absent from the
                                    // select would throw.
                                    if (tableExist)
                                    {
                                        if (checkc16phone)
                                        {
                                            item.SearchPhone = reader["c16phone"] != DBNull.Value ? reader["c16phone"].ToString() : "";
                                            item.SearchEmail = reader["c17email"] != DBNull.Value ? reader["c17email"].ToString() : "";
                                            item.SearchURL = reader["c20url"] != DBNull.Value ? reader["c20url"].ToString() : "";
                                        }
                                        else
                                        {
                                            item.SearchPhone = reader["c15phone"] != DBNull.Value ? reader["c15phone"].ToString() : "";
                                            item.SearchEmail = reader["c16email"] != DBNull.Value ? reader["c16email"].ToString() : "";
                                            item.SearchURL = reader["c19url"] != DBNull.Value ? reader["c19url"].ToString() : "";
                                        }
                                    }
                                    
                                    ContactItemList.Add(item);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Query ABPerson table failed.Message:{0},stack:{1}", ex.Message, ex.StackTrace));
                }

                // Runs even if the ABPerson read failed part-way, so details are attached to
                // whatever contacts were read. It may also remove contacts that have neither a
                // name nor details.
                QueryDetailData();

                LogMessager.WriteInfo("QueryDataBaseData method get contact data count:" + ContactItemList.Count.ToString());
                // Runs after QueryDetailData, so contacts already removed get no image lookup. It
                // opens its own connection, separate from dbConnection.
                QueryImage(ContactItemList);
                if (this.ContactItemList != null && this.ContactItemList.Count > 0)
                {
                    // The count is re-checked on every pass, so a handler that shortens
                    // ContactItemList ends the loop instead of indexing past the end.
                    for (int item = 0; item < ContactItemList.Count; item++)
                    {
                        //防止index越界，跳出循环
                        if (item >= ContactItemList.Count) break;
                        ContactModel School = ContactItemList[item];
                        if (this.AnalysisProgressEvent != null)
                        {
                            this.AnalysisProgressEvent(School);
                        }
                    }
                }
                // Returns true whenever the database opened, even if individual queries failed and
                // were only logged. It returns false only when OpenDBCon failed.
                CloseDBCon(true);
                return true;
            }
            return false;
        }

        private bool Checkc16phoneExist(SQLiteCommand sourceCmd)
        {
            // Searches the stored CREATE text of ABPersonFullTextSearch_content for the word
            // c16phone. SQLite LIKE ignores ASCII case, so a column declared as c16Phone matches.
            // No row means the older column layout, and the method returns false.
            string sql = "select name from sqlite_master where name = 'ABPersonFullTextSearch_content' and sql like '%c16phone%'";
            sourceCmd.CommandText = sql;
            object objresult = sourceCmd.ExecuteScalar();
            if (objresult == null)
            {
                return false;
            }
           return true;
        }
        #endregion

        #region 删除数据基础数据查询
        /// <summary>
        /// Finds deleted contacts by handing a database and column layout to DelDataSingleStand,
        /// which reports results through GetResultJson or GetLowResultJson. ContactDelItemList is
        /// created if needed and not cleared, so calling again adds to it.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            if (ContactDelItemList == null)
            {
                ContactDelItemList = new List<ContactModel>();
            }
            bool isSuccess = false;
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query contact deleted datas.");
            if (version != null)
            {
                // Major version 5 scans deleted ABMultiValue rows through QueryLowDBDelData. Any
                // other version scans ABPersonFullTextSearch_content, whose layout
                // QueryCareTableModel reads first.
                if (version.Major != 5)
                {
                    if (ContactDelItemList == null)
                    {
                        ContactDelItemList = new List<ContactModel>();
                    }
                    if (QueryCareTableModel())
                    {
                        // QueryCareTableModel must succeed first, because it fills tableName,
                        // careColumnArray, careLen and tableDelModels. QueryDelData receives those
                        // values, and GetResultJson reads tableDelModels.
                        isSuccess = DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen);
                    }
                }
                else
                {
                    QueryLowDBDelData();
                }
            }
            else if(File.Exists(dbPath))
            {
                if (ContactDelItemList == null)
                {
                    ContactDelItemList = new List<ContactModel>();
                }
                if (QueryCareTableModel())
                {
                    isSuccess = DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen);
                }
            }
            LogMessager.WriteInfo("Get deleted contact data count:" + ContactDelItemList.Count.ToString());
            return isSuccess;
        }

        /// <summary>
        /// Scans deleted ABMultiValue rows. QueryABMultiValueCareTableModel must fill the shared
        /// layout fields first, and GetLowResultJson then turns each recovered row into a contact.
        /// </summary>
        bool QueryLowDBDelData()
        {
            if (ContactDelItemList == null)
            {
                ContactDelItemList = new List<ContactModel>();
            }
            bool isSuccess = false;
            if (QueryABMultiValueCareTableModel())
            {
                isSuccess = DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, GetLowResultJson, careColumnArray, careLen);
            }
            return isSuccess;
        }

        /// <summary>
        /// 查询联系人删除数据回调函数
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            // Turns one batch of recovered full-text rows into ContactModel objects. The JSON maps
            // a key per recovered row to its column list; the keys are used only to iterate.
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            Dictionary<string, List<Column>> resultDic = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (resultDic == null)
            {
                return;
            }
            // A single shared DelDataSingleStand instance decodes each column's hex text and
            // checks property types.
            DelDataSingleStand singalStandAlone = DelDataSingleStand.CreateInstence();
            foreach (string key in resultDic.Keys)
            {
                List<Column> deletedData = resultDic[key];
                if (deletedData == null || deletedData.Count == 0)
                {
                    continue;
                }
                //检测线程
                CheckSuspendThread();
                // IsSkip returns from the whole batch at once. Contacts already added to
                // ContactDelItemList stay there.
                if (IsSkip)
                {
                    return;
                }
                try
                {
                    ContactModel contact = new ContactModel();
                    contact.IsDeleteData = true;

                    // Each entry in tableDelModels names one column and its index Cid. The
                    // recovered Column with the same columnIndex supplies that column's value; a
                    // column absent from the row is skipped.
                    foreach (TableModel table in tableDelModels)
                    {
                        Column col = deletedData.Find(t => t.columnIndex == table.Cid);
                        if (col != null)
                        {
                            object colValue = singalStandAlone.ConvertColumnHexTextToObject(col);
                            if (colValue != null)
                            {
                                //检测线程
                                CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }

                                // Public instance properties are fetched again for each column.
                                // The result is stored in the properties field and is read only
                                // inside this loop.
                                properties = contact.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (PropertyInfo info in properties)
                                {
                                    PropertyMappingAttribute[] mappingArray = (PropertyMappingAttribute[])info.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                    if (mappingArray != null && mappingArray.Count() > 0 && !string.IsNullOrEmpty(mappingArray[0].MatchName))
                                    {
                                        // A property matches when its PropertyMappingAttribute
                                        // MatchName contains the column name anywhere, ignoring
                                        // case; for example a MatchName of "c0First" matches the
                                        // column c0First. Only the first attribute on a property
                                        // is consulted.
                                        if (mappingArray[0].MatchName.ToLower().Contains(table.Name.ToLower()))
                                        {
                                            try
                                            {
                                                // The value is set only when
                                                // CheckPropertyTypeIsEqual accepts it, and strings
                                                // pass through FilterTextContent first. The search
                                                // stops at the first matching property whether or
                                                // not the value was set, and also when SetValue
                                                // throws.
                                                if (singalStandAlone.CheckPropertyTypeIsEqual(info, colValue))
                                                {
                                                    if (info.PropertyType.Name.ToLower() == "string")
                                                    {
                                                        colValue = CommonTool.FilterTextContent(colValue.ToString());
                                                    }

                                                    info.SetValue(contact, colValue, null);
                                                }
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The name is built from the raw parts before they are cleaned below, so it
                    // still holds the two separating spaces when every part is empty. The Trim
                    // test further down treats that as empty.
                    string name = contact.FirstName + " " + contact.MiddleName + " " + contact.LastName;
                    name = Tools.CorrectFormat(name);

                    if (contact.ContactDetailList == null)
                    {
                        contact.ContactDetailList = new List<ContactDetailModel>();
                    }
                    // The phone column's text becomes one detail per number. This must happen
                    // before the name fallback, which looks for a phone detail first.
                    contact.C15PhoneText = Tools.CorrectFormat(contact.C15PhoneText);
                    if (!string.IsNullOrEmpty(contact.C15PhoneText.Trim()))
                    {
                        CreateDelContactProperty(contact, contact.C15PhoneText, ContactContentType.Phone);
                    }

                    contact.FirstName = Tools.CorrectFormat(contact.FirstName);
                    contact.MiddleName = Tools.CorrectFormat(contact.MiddleName);
                    contact.LastName = Tools.CorrectFormat(contact.LastName);
                    contact.Note = Tools.CorrectFormat(contact.Note);
                    contact.Department = Tools.CorrectFormat(contact.Department);
                    contact.NickName = Tools.CorrectFormat(contact.NickName);
                    contact.JobTitle = Tools.CorrectFormat(contact.JobTitle);
                    contact.Organization = Tools.CorrectFormat(contact.Organization);

                    // Email, address and URL text each become one detail that holds the whole
                    // text; no splitting happens, unlike phones.
                    contact.C16EmailText = Tools.CorrectFormat(contact.C16EmailText);
                    if (!string.IsNullOrEmpty(contact.C16EmailText))
                    {
                        CreateDelContactProperty(contact, contact.C16EmailText, ContactContentType.Email);
                    }
                    contact.C17AddressText = Tools.CorrectFormat(contact.C17AddressText);
                    if (!string.IsNullOrEmpty(contact.C17AddressText))
                    {
                        CreateDelContactProperty(contact, contact.C17AddressText, ContactContentType.Address);
                    }
                    contact.C19URLText = Tools.CorrectFormat(contact.C19URLText);
                    if (!string.IsNullOrEmpty(contact.C19URLText))
                    {
                        CreateDelContactProperty(contact, contact.C19URLText, ContactContentType.Url);
                    }

                    // When no name parts exist, the name falls back in order: the first phone with
                    // a value (cleaned by FilterPhoneNumber), then the first detail's value, then
                    // the nickname, organization and note.
                    if (string.IsNullOrEmpty(name.Trim()))
                    {
                        // Property 3 is the code CreateDelContactProperty gives to phone details,
                        // so this picks the first recovered phone number.
                        ContactDetailModel phoneModel = contact.ContactDetailList.Find(phone => phone.Property == 3 && !string.IsNullOrEmpty(phone.Value));
                        if (phoneModel != null)
                        {
                            name = FilterPhoneNumber(phoneModel.Value);
                        }
                        else if (contact.ContactDetailList.Count > 0)
                        {
                            name = contact.ContactDetailList[0].Value;
                        }
                        else if (!string.IsNullOrEmpty(contact.NickName))
                        {
                            name = contact.NickName;
                        }
                        else if (!string.IsNullOrEmpty(contact.Organization))
                        {
                            name = contact.Organization;
                        }
                        else if (!string.IsNullOrEmpty(contact.Note))
                        {
                            name = contact.Note;
                        }
                    }

                    contact.ContactName = Tools.CorrectFormat(name);

                    // A contact whose name is empty or longer than 50 characters is dropped, for
                    // example one whose only fallback is an 80-character note.
                    if (string.IsNullOrEmpty(name) || name.Length > 50)
                    {
                        continue;
                    }

                    // A contact also needs at least one detail, so a recovered name with no phone,
                    // email, address or URL is not kept.
                    if (contact.ContactDetailList.Count > 0)
                    {
                        // Compares names, ignoring case, against both live and already recovered
                        // contacts, so ContactItemList must have been filled by QueryDataBaseData
                        // first. Either match drops the recovered contact as a duplicate.
                        ContactModel existContact = ContactItemList.Find(c => c.ContactName.ToLower() == contact.ContactName.ToLower());
                        ContactModel existDelC = ContactDelItemList.Find(c => c.ContactName.ToLower() == contact.ContactName.ToLower());
                        if (existContact == null && existDelC == null)
                        {
                            // The search fields take the raw column texts, matching the way live
                            // contacts carry their full-text columns.
                            contact.SearchPhone = contact.C15PhoneText;
                            contact.SearchEmail = contact.C16EmailText;
                            contact.SearchURL = contact.C19URLText;

                            if (this.AnalysisProgressEvent != null)
                            {
                                this.AnalysisProgressEvent(contact);
                            }
                            ContactDelItemList.Add(contact);
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogMessager.WriteInfo("Get contact object failed.Message:"+ex.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps only digit runs of six or more characters, joined by commas, and adds a leading
        /// '+' if the input had one. "+1 (555) 123-4567" loses its dashes, splits into 1, 555 and
        /// 1234567, keeps 1234567, and returns "+1234567".
        /// </summary>
        string FilterPhoneNumber(string nums)
        {
            if (string.IsNullOrEmpty(nums))
            {
                return "";
            }
            nums = nums.Replace("-", "");
            // Every run of characters other than digits becomes one comma, and empty pieces are
            // removed, so only the digit runs remain.
            string[] numbers = Regex.Replace(nums, @"[^0-9]+", ",").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (numbers == null || numbers.Count() == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (string str in numbers)
            {
                // Runs shorter than six digits, such as an extension "12" or an area code "555",
                // are dropped.
                if (str.Length >= 6)
                {
                    sb.Append(str);
                    sb.Append(",");
                }
            }
            string result = sb.ToString();
            // Removes the trailing comma. When no run qualified, the result stays "" and no '+' is
            // added.
            if (!string.IsNullOrEmpty(result) && result.Length > 0)
            {
                result = result.Substring(0, result.Length - 1);
                if (nums.Contains("+"))
                {
                    result = "+" + result;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one contact per recovered ABMultiValue row. Only property and value are read, so
        /// the name parts stay empty and the name comes from Value.
        /// </summary>
        internal void GetLowResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            Dictionary<string, List<Column>> resultDic = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (resultDic == null)
            {
                return;
            }
            DelDataSingleStand singalStandAlone = DelDataSingleStand.CreateInstence();
            foreach (string key in resultDic.Keys)
            {
                List<Column> deletedData = resultDic[key];
                if (deletedData == null || deletedData.Count == 0)
                {
                    continue;
                }
                //检测线程
                CheckSuspendThread();
                // IsSkip returns from the whole batch; contacts already recovered remain in
                // ContactDelItemList.
                if (IsSkip)
                {
                    return;
                }
                try
                {
                    ContactModel contact = new ContactModel();
                    contact.IsDeleteData = true;

                    foreach (TableModel table in tableDelModels)
                    {
                        Column col = deletedData.Find(t => t.columnIndex == table.Cid);
                        if (col != null)
                        {
                            object colValue = singalStandAlone.ConvertColumnHexTextToObject(col);
                            if (colValue != null)
                            {
                                //检测线程
                                CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }

                                properties = contact.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                foreach (PropertyInfo info in properties)
                                {
                                    PropertyMappingAttribute[] mappingArray = (PropertyMappingAttribute[])info.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                    if (mappingArray != null && mappingArray.Count() > 0 && !string.IsNullOrEmpty(mappingArray[0].MatchName))
                                    {
                                        if (mappingArray[0].MatchName.ToLower().Contains(table.Name.ToLower()))
                                        {
                                            try
                                            {
                                                if (singalStandAlone.CheckPropertyTypeIsEqual(info, colValue))
                                                {
                                                    if (info.PropertyType.Name.ToLower() == "string")
                                                    {
                                                        colValue = CommonTool.FilterTextContent(colValue.ToString());
                                                    }

                                                    info.SetValue(contact, colValue, null);
                                                }
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    string name = contact.FirstName + " " + contact.MiddleName + " " + contact.LastName;
                    if (string.IsNullOrEmpty(name.Trim()))
                    {
                        // A phone value is cleaned and replaced by its filtered form: "+1
                        // 555-123-4567" becomes "+5551234567", because the lone "1" is shorter
                        // than six digits.
                        if (contact.Property == 3)
                        {
                            string name1 = Tools.CorrectFormat(contact.Value);
                            name = FilterPhoneNumber(name1);
                            contact.Value = name;
                        }
                        else
                        {
                            // Values of any other property are used raw as the name, for example a
                            // whole email address.
                            name = contact.Value;
                        }
                    }
                    else
                    {
                        name = Tools.CorrectFormat(name);
                    }
                    contact.ContactName = name;
                    // An empty or over-long name ends processing of this row before any detail is
                    // built.
                    if (string.IsNullOrEmpty(name) || name.Length > 50)
                    {
                        continue;
                    }

                    if (contact.ContactDetailList == null)
                    {
                        contact.ContactDetailList = new List<ContactDetailModel>();
                    }
                    // The single detail comes from Property and Value, so each recovered contact
                    // here has at most one detail.
                    CreateLowDelContactDetailProperty(contact);
                    if (contact.ContactDetailList.Count > 0)
                    {
                        // The same duplicate test as GetResultJson applies: a case-insensitive
                        // name match against live or already recovered contacts drops the row.
                        ContactModel existContact = ContactItemList.Find(c => c.ContactName.ToLower() == contact.ContactName.ToLower());
                        ContactModel existDelC = ContactDelItemList.Find(c => c.ContactName.ToLower() == contact.ContactName.ToLower());
                        if (existContact == null && existDelC == null)
                        {
                            contact.SearchPhone = contact.C15PhoneText;
                            contact.SearchEmail = contact.C16EmailText;
                            contact.SearchURL = contact.C19URLText;

                            if (this.AnalysisProgressEvent != null)
                            {
                                this.AnalysisProgressEvent(contact);
                            }
                            ContactDelItemList.Add(contact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Get low contact object failed.Message:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// 创建联系人详情
        /// </summary>
        /// <param name="model"></param>
        /// <param name="propertyValue"></param>
        /// <param name="contentType"></param>
        void CreateDelContactProperty(ContactModel model, string propertyValue, ContactContentType contentType)
        {
            // Adds details from one column's text. Phones are split and deduplicated; any other
            // type is added as one detail whose property code matches GetContactType: 4 for email,
            // 5 for address, 22 for URL.
            if (!string.IsNullOrEmpty(propertyValue))
            {
                if (contentType == ContactContentType.Phone)
                {
                    // Splits on single spaces only. Empty tokens from double spaces are filtered
                    // out later, because FilterPhoneNumber returns "" for them.
                    string[] phoneArray = propertyValue.Split(new char[] { ' ' });
                    if (phoneArray != null && phoneArray.Count() > 0)
                    {
                        // When a '+' appears anywhere in the text, only tokens that begin with '+'
                        // are kept: "+15551234567 5551234567" keeps just the first number.
                        if (propertyValue.Contains('+'))
                        {
                            #region 带区号的电话
                            for (int p = 0; p < phoneArray.Length; p++)
                            {
                                ContactDetailModel valueModel = new ContactDetailModel();

                                valueModel.Property = 3;
                                valueModel.ContentType = contentType;

                                if (phoneArray[p].StartsWith("+"))
                                {
                                    valueModel.Value = FilterPhoneNumber(phoneArray[p]);
                                    // A number already present in the list by value is not added
                                    // again; this can happen when the same number appears twice.
                                    if (!string.IsNullOrEmpty(valueModel.Value) && model.ContactDetailList.Find(contact => contact.Value == valueModel.Value) == null)
                                    {
                                        model.ContactDetailList.Add(valueModel);
                                    }
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region 不带区号的电话
                            // After removing exact repeats, a token that is contained in a later
                            // token is dropped. "5551234 15551234" keeps only 15551234, because
                            // the later token contains the earlier one.
                            string[] phoneArray1 = phoneArray.ToList().Distinct().ToArray();
                            for (int p = 0; p < phoneArray1.Length; p++)
                            {
                                ContactDetailModel valueModel = new ContactDetailModel();
                                valueModel.Property = 3;
                                valueModel.ContentType = contentType;
                                string similarPhone = "";
                                for (int j = p + 1; j < phoneArray1.Length; j++)
                                {
                                    if (phoneArray1[j].Contains(phoneArray1[p]))
                                    {
                                        similarPhone = phoneArray1[j];
                                    }
                                }

                                if (string.IsNullOrEmpty(similarPhone))
                                {
                                    valueModel.Value = FilterPhoneNumber(phoneArray1[p]);
                                    if (!string.IsNullOrEmpty(valueModel.Value))
                                    {
                                        if (model.ContactDetailList.Find(contact => contact.Value == valueModel.Value) == null)
                                        {
                                            model.ContactDetailList.Add(valueModel);
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
                else
                {
                    // The text is added whole, without the duplicate check that phones get.
                    ContactDetailModel valueModel = new ContactDetailModel();
                    valueModel.ContentType = contentType;
                    valueModel.Value = propertyValue;

                    switch (contentType)
                    {
                        case ContactContentType.Email:
                            valueModel.Property = 4;
                            break;
                        case ContactContentType.Address:
                            valueModel.Property = 5;
                            break;
                        case ContactContentType.Url:
                            valueModel.Property = 22;
                            break;
                    }
                    model.ContactDetailList.Add(valueModel);
                }
            }
        }

        /// <summary>
        /// 创建联系人详情
        /// </summary>
        /// <param name="model"></param>
        void CreateLowDelContactDetailProperty(ContactModel model)
        {
            // Adds nothing when Value is empty, so the caller's detail-count check then drops the
            // contact.
            if (!string.IsNullOrEmpty(model.Value))
            {
                ContactDetailModel valueModel = new ContactDetailModel();
                valueModel.Value = model.Value;
                
                valueModel.Property = model.Property;
                GetContactType(valueModel.Property, valueModel);

                model.ContactDetailList.Add(valueModel);
            }
        }
        #endregion

        #region 比对备份文件
        /// <summary>
        /// 获取要比对的数据，联系人model列表或者通话记录的model列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T QueryCompareSimplifyData<T>()
        {
            // Returns the live list itself, not a copy. T must be List<ContactModel> or a type
            // that list converts to by reference; otherwise the cast throws InvalidCastException.
            return (T)(object)(this.ContactItemList);
        }

        /// <summary>
        /// 查询当前设备的数据库结构
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Reads the full-text table's layout into the shared fields: the Cid of the phone
            // column goes into careColumnArray and careLen, and the Cid of each named column goes
            // into tableDelModels. GetResultJson relies on these values. The connection is opened
            // and closed here.
            bool isSuccess = true;
            if (OpenDBCon(dbPath, true))
            {
                try
                {
                    bool istransform = false;//是否为c16Phone新数据结构

                    List<string> careArray = new List<string>();
                    // A c16Phone column marks the newer layout, where every column from Department
                    // onward sits one number higher than in the older layout (c7Department becomes
                    // c8Department).
                    if (CheckClomnExist("ABPersonFullTextSearch_content", "c16Phone"))
                    {
                        istransform = true;
                        careArray.Add("c16Phone");
                    }
                    else
                    {
                        careArray.Add("c15Phone");
                    }
                    tableName = "ABPersonFullTextSearch_content";
                    // The single phone column is the column used to look for deleted rows; with no
                    // index found, the method fails.
                    List<TableModel> tempCareTables = QueryTableColumnIndex(careArray, tableName);
                    if (tempCareTables == null || tempCareTables.Count == 0)
                    {
                        isSuccess = false;
                    }
                    if (isSuccess)
                    {
                        List<int> columnArray = new List<int>();
                        foreach (TableModel table in tempCareTables)
                        {
                            columnArray.Add(table.Cid);
                        }
                        this.careColumnArray = columnArray.ToArray();
                        this.careLen = columnArray.Count;

                        // These names must match the layout picked above. A name the table lacks
                        // yields no entry, and that column is then never filled in GetResultJson.
                        List<string> delColumn = new List<string>();
                        delColumn.Add("c0First");
                        delColumn.Add("c1Last");
                        delColumn.Add("c2Middle");
                        delColumn.Add("c6Organization");
                        if (istransform)
                        {
                            delColumn.Add("c8Department");
                            delColumn.Add("c9Note");
                            delColumn.Add("c10Birthday");
                            delColumn.Add("c11JobTitle");
                            delColumn.Add("c12Nickname");
                            delColumn.Add("c16Phone");
                            delColumn.Add("c17Email");
                            delColumn.Add("c18Address");
                            delColumn.Add("c20URL");
                        }
                        else
                        {
                            delColumn.Add("c7Department");
                            delColumn.Add("c8Note");
                            delColumn.Add("c9Birthday");
                            delColumn.Add("c10JobTitle");
                            delColumn.Add("c11Nickname");
                            delColumn.Add("c15Phone");
                            delColumn.Add("c16Email");
                            delColumn.Add("c17Address");
                            delColumn.Add("c19URL");
                        }
                        tableDelModels = QueryTableColumnIndex(delColumn, tableName);
                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            isSuccess = false;
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Message:" + ex.ToString());
                }
                CloseDBCon(true);
                return isSuccess;
            }
            return false;
        }

        /// <summary>
        /// 查询abmultivalue当前设备的数据库结构
        /// </summary>
        /// <returns></returns>
        public bool QueryABMultiValueCareTableModel()
        {
            // Same role as QueryCareTableModel for ABMultiValue: both the column list used for
            // finding deleted rows and tableDelModels hold the property and value columns.
            bool isSuccess = true;
            if (OpenDBCon(dbPath, true))
            {
                try
                {
                    List<string> careArray = new List<string>();
                    careArray.Add("property");
                    careArray.Add("value");
                    tableName = "ABMultiValue";
                    List<TableModel> tempCareTables = QueryTableColumnIndex(careArray, tableName);
                    if (tempCareTables == null || tempCareTables.Count == 0)
                    {
                        isSuccess = false;
                    }

                    if (isSuccess)
                    {
                        List<int> columnArray = new List<int>();
                        foreach (TableModel table in tempCareTables)
                        {
                            columnArray.Add(table.Cid);
                        }
                        this.careColumnArray = columnArray.ToArray();
                        this.careLen = columnArray.Count;


                        List<string> delColumn = new List<string>();
                        delColumn.Add("property");
                        delColumn.Add("value");
                        tableDelModels = QueryTableColumnIndex(delColumn, tableName);
                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            isSuccess = false;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Message:" + ex.ToString());
                }
                CloseDBCon(true);
                return isSuccess;
            }
            return false;
        }

        /// <summary>
        /// Builds the source backup paths from the source version. It does not check that the files
        /// exist.
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            LogMessager.WriteInfo("---------Get contact backup info----------");
            _sourceVersion = sourceVersion;
            bool isSuccess = false;
            if (_sourceVersion == null)
            {
                LogMessager.WriteInfo("sourceversion is null.");
                return false;
            }
            // From major 10, a file sits in a subfolder named by the first two characters of its
            // key: key "k1abc" under "/b" gives "/b/k1/k1abc". Earlier versions give "/b/k1abc".
            if (_sourceVersion.Major >= 10)
            {
                string subBookMarkList = Path.Combine(sourcebackupPath, dbKeyName.Substring(0, 2));
                sourceDBPath = Path.Combine(subBookMarkList, dbKeyName);

                //来源备份的联系人头像数据库
                string subsourceBookMarkList = Path.Combine(sourcebackupPath, "cd6702cea29fe89cf280a76794405adb17f9a0ee".Substring(0, 2));
                souceImgDBPath = Path.Combine(subsourceBookMarkList, "cd6702cea29fe89cf280a76794405adb17f9a0ee");
            }
            else
            {
                sourceDBPath = Path.Combine(sourcebackupPath, dbKeyName);

                //来源备份的联系人头像数据库
                souceImgDBPath = Path.Combine(sourcebackupPath, "cd6702cea29fe89cf280a76794405adb17f9a0ee");
            }
            // The combined path is never empty here, so the method returns true whenever the
            // version was given.
            if (!string.IsNullOrEmpty(sourceDBPath))
            {
                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// Merges the selected source contacts into the target database. Each id in keyList is a
        /// source ABPerson rowid. Contacts and their details are written in one target transaction;
        /// images follow in their own transaction afterwards.
        /// </summary>
        public void InsertRecoverData(List<int> keyList)
        {
            Dictionary<int, int> sourceTargetMaxIDDict = new Dictionary<int, int>();
            List<int> contactIDList = keyList;
            LogMessager.WriteInfo("InsertRecoverData method,start insert compare contact .");
            // The call with false prepares sourceConnection and the call with true prepares
            // dbConnection; the commands below use those two connections. CloseDBCon(false) runs
            // even when opening the source failed.
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath, true))
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                        {
                            // All person, multivalue and entry writes commit together or roll back
                            // together. The source database is only read.
                            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                            {
                                try
                                {
                                    int limitABPersonINSERTAfterInsert = 0;
                                    int limitABPersonUpdateAfterInsert = 0;
                                    int limitABPersonLinkUpdate = 0;
                                    int limitABPersonLinkInsert = 0;
                                    // For target major 9 and above, four triggers are dropped
                                    // before inserting and recreated afterwards. Their return
                                    // values record whether each drop worked.
                                    if (version.Major >= 9)
                                    {
                                        //UpdatePersonUponLinkInsertionTrigger
                                        limitABPersonINSERTAfterInsert = UpdatePersonUponLinkInsertionTrigger_Trigger(targetCmd, true);
                                        //UpdatePersonUponLinkUpdateTrigger
                                        limitABPersonUpdateAfterInsert = UpdatePersonUponLinkUpdateTrigger_Trigger(targetCmd, true);
                                        //UpdatePersonLinkField
                                        limitABPersonLinkUpdate = UpdatePersonLinkField_Trigger(targetCmd, true);
                                        //InitializePersonLinkField
                                        limitABPersonLinkInsert = InitializePersonLinkField_Trigger(targetCmd, true);
                                    }

                                    // Label and entry-key maps are built once per merge, because
                                    // every contact's multivalues and entries translate their
                                    // source ids through them.
                                    Dictionary<int, int> sourceTargetLableDict = InsertABMutiValueLableTable(sourceCmd, targetCmd);
                                    Dictionary<int, int> sourceTargetEntryKeyDict = InsertABMutiValueEntryKeyTable(sourceCmd, targetCmd);


                                    #region 批量插入
                                    foreach (int sourceABPersonId in contactIDList)
                                    {
                                        //插入ABPerson
                                        int targetRowid = InsertABPersonTable(sourceABPersonId, sourceCmd, targetCmd);
                                        // targetRowid is positive both for a newly inserted person
                                        // and for an existing duplicate. A duplicate's details are
                                        // therefore merged into the existing person, and
                                        // InsertABMutiValueTable skips values it already has.
                                        if (targetRowid > 0)
                                        {
                                            Dictionary<int, int> sourceTargetMultiIDDict = InsertABMutiValueTable(sourceABPersonId, targetRowid, sourceTargetLableDict, sourceCmd, targetCmd);

                                            InsertABMutiValueEntryTable(sourceCmd, targetCmd, sourceTargetMultiIDDict, sourceTargetEntryKeyDict);

                                            // Records source to target ids for the image merge. A
                                            // target id already claimed by another source is not
                                            // recorded again, so one target never receives images
                                            // from two sources.
                                            if (!sourceTargetMaxIDDict.ContainsKey(sourceABPersonId) && !sourceTargetMaxIDDict.ContainsValue(targetRowid))
                                            {
                                                sourceTargetMaxIDDict.Add(sourceABPersonId, targetRowid);
                                            }
                                        }
                                    }
                                    #endregion

                                    // A trigger is recreated only if its drop did not fail (result
                                    // -1). A trigger that could not be dropped, for example
                                    // because it did not exist, is left as it was.
                                    if (version.Major >= 9)
                                    {
                                        if (limitABPersonLinkUpdate >= 0)
                                        {
                                            //UpdatePersonLinkField
                                            UpdatePersonLinkField_Trigger(targetCmd, false);
                                        }

                                        if (limitABPersonLinkInsert >= 0)
                                        {
                                            //InitializePersonLinkField
                                            InitializePersonLinkField_Trigger(targetCmd, false);
                                        }

                                        if (limitABPersonINSERTAfterInsert >= 0)
                                        {
                                            //UpdatePersonUponLinkInsertionTrigger
                                            UpdatePersonUponLinkInsertionTrigger_Trigger(targetCmd, false);
                                        }

                                        if (limitABPersonUpdateAfterInsert >= 0)
                                        {
                                            //UpdatePersonUponLinkUpdateTrigger
                                            UpdatePersonUponLinkUpdateTrigger_Trigger(targetCmd, false);
                                        }
                                    }
                                    transaction.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // SuccessCount is reset because the rolled-back rows no longer
                                    // exist. RepeatCount keeps its value.
                                    SuccessCount = 0;
                                    LogMessager.WriteInfo("----Error----:Merge insert Contact error:" + ex.StackTrace.ToString() + ex.Message);
                                    transaction.Rollback();
                                }
                            }
                        }
                    }
                }
                CloseDBCon(true);
            }
            CloseDBCon(false);

            LogMessager.WriteInfo("InsertRecoverData method,insert compare contact end .");

            //开始插入还原联系人图片
            if (sourceTargetMaxIDDict.Count > 0 && !string.IsNullOrEmpty(souceImgDBPath) && !string.IsNullOrEmpty(imgDBPath))
            {
                MergeContactHeaders(sourceTargetMaxIDDict);
            }
        }

        /// <summary>
        /// 插入ABMultiValueLabel表
        /// </summary>
        Dictionary<int, int> InsertABMutiValueLableTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Builds a map from source label rowids to target label rowids, inserting any label
            // text the target lacks. New texts are also appended to labelList.
            LogMessager.WriteInfo("");
            if (labelList == null)
            {
                labelList = new List<string>();
            }
            Dictionary<int, string> sourceLabelDict = new Dictionary<int, string>();
            Dictionary<int, int> sourceTargetIDDict = new Dictionary<int, int>();
            try
            {
                sourceCmd.CommandText = "select rowid,value from ABMultiValueLabel";
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Source labels are read completely before any lookup, because sourceCmd
                        // is reused for other queries later.
                        sourceLabelDict.Add(Convert.ToInt32(reader["rowid"]), reader["value"].ToString());
                    }
                }
                foreach (KeyValuePair<int, string> item in sourceLabelDict)
                {

                    targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
                    // Labels are matched by their exact text. When a source label "_$!<Home>!$_"
                    // exists in the target as rowid 4, the source id maps to 4.
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    object result = targetCmd.ExecuteScalar();
                    if (result != null)
                    {
                        sourceTargetIDDict.Add(item.Key, Convert.ToInt32(result));
                    }
                    else
                    {
                        // When a label is missing, it is inserted and then read back by value to
                        // get its new rowid.
                        targetCmd.CommandText = "insert into ABMultiValueLabel(value)values(@value)";
                        targetCmd.Parameters.AddWithValue("@value", item.Value);
                        labelList.Add(item.Value);
                        targetCmd.ExecuteNonQuery();
                        targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
                        targetCmd.Parameters.AddWithValue("@value", item.Value);
                        object tresult = targetCmd.ExecuteScalar();
                        if (tresult != null)
                        {
                            sourceTargetIDDict.Add(item.Key, Convert.ToInt32(tresult));
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("InsertABMutiValueLableTable method failed.Message:"+ex.ToString());
            }
            
            // After a failure, the map holds only the labels handled so far. Any unmapped label
            // later makes InsertABMutiValueTable throw KeyNotFoundException; the try there catches
            // it and skips that value.
            return sourceTargetIDDict;
        }

        /// <summary>
        /// 插入ABMultiValueEntryKey表
        /// </summary>
        Dictionary<int, int> InsertABMutiValueEntryKeyTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {

            // Builds a map from source entry-key rowids to target rowids, matching by text and
            // inserting missing keys, the same way as the label map.
            Dictionary<int, string> sourceEntryKeyDict = new Dictionary<int, string>();
            Dictionary<int, int> sourceTargetIDDict = new Dictionary<int, int>();
            sourceCmd.CommandText = "select rowid,value from ABMultiValueEntryKey";
            try
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceEntryKeyDict.Add(Convert.ToInt32(reader["rowid"]), reader["value"].ToString());
                    }
                }

                foreach (KeyValuePair<int, string> item in sourceEntryKeyDict)
                {
                    targetCmd.CommandText = "select rowid from ABMultiValueEntryKey where value=@value";
                    targetCmd.Parameters.AddWithValue("@value", item.Value);
                    object result = targetCmd.ExecuteScalar();
                    if (result != null)
                    {
                        sourceTargetIDDict.Add(item.Key, Convert.ToInt32(result));
                    }
                    else
                    {
                        targetCmd.CommandText = "insert into ABMultiValueEntryKey(value)values(@value)";
                        targetCmd.Parameters.AddWithValue("@value", item.Value);
                        targetCmd.ExecuteNonQuery();
                        targetCmd.CommandText = "select rowid from ABMultiValueEntryKey where value=@value";
                        targetCmd.Parameters.AddWithValue("@value", item.Value);
                        object tresult = targetCmd.ExecuteScalar();
                        if (tresult != null)
                        {
                            sourceTargetIDDict.Add(item.Key, Convert.ToInt32(tresult));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertABMutiValueEntryKeyTable method failed.Message:" + ex.ToString());
            }
            // After a failure, the map is partial. InsertABMutiValueEntryTable has no catch, so an
            // unmapped key there rolls back the whole merge in InsertRecoverData.
            return sourceTargetIDDict;
            
        }

        /// <summary>
        /// 插入ABPerson表的数据
        /// </summary>
        /// <param name="sourceABPersonId"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        int InsertABPersonTable(int sourceABPersonId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // The three selects differ by source version: major 8 and above add AlternateBirthday
            // and MapsData, major 7 adds guid and PhonemeData, and earlier versions have neither.
            string abpersonSql = @"SELECT rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData,AlternateBirthday,MapsData FROM ABPerson where ROWID=@ROWID;";
            string abpersonSql1 = @"SELECT rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData FROM ABPerson where ROWID=@ROWID;";
            string abpersonSql2 = @"SELECT rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName FROM ABPerson where ROWID=@ROWID;";
            // The three inserts use the same column sets, chosen by the target's version, so each
            // insert names only columns the target schema has.
            string abpersonInsertSql = @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData,AlternateBirthday,MapsData)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName, @guid, @PhonemeData,@AlternateBirthday,@MapsData)";
            string abpersonInsertSql1 =
                @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName, @guid, @PhonemeData)";
            string abpersonInsertSql2 = @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName)";

            // Stays -1 when the source row is missing or its insert fails. The caller treats that
            // as nothing inserted and copies no details.
            int targetRowid = -1;
            bool isInsertABPerson = true;
            if (this._sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = abpersonSql;
            }
            else if (this._sourceVersion.Major == 7)
            {
                sourceCmd.CommandText = abpersonSql1;
            }
            else if (this._sourceVersion.Major < 7)
            {
                sourceCmd.CommandText = abpersonSql2;
            }
            // The source query filters by source rowid, so the loop below reads at most one row.
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceABPersonId);

            // The ABStore row count is read once before the loop. Both branches below still set
            // StoreID to 0, so the count only adds a log entry when it is below 1.
            targetCmd.CommandText = "select count(rowid) from ABStore";
            object storeRow = targetCmd.ExecuteScalar();
            int temStoreId = -1;

            #region read ABPerson
            using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        object result = null;
                        // The duplicate test first looks for a person with the same
                        // CompositeNameFallback. Only when that is NULL does it look for the same
                        // First Middle Last string.
                        if (reader["CompositeNameFallback"] != DBNull.Value)
                        {
                            targetCmd.CommandText = "SELECT rowid FROM ABPerson where CompositeNameFallback=@CompositeNameFallback";
                            targetCmd.Parameters.AddWithValue("@CompositeNameFallback", reader["CompositeNameFallback"]);
                        }
                        else
                        {
                            targetCmd.CommandText = "SELECT rowid,IFNULL(First,'')||' '||IFNULL(Middle,'')||' '||IFNULL(Last,'') as Name FROM ABPerson where Name=@name ";
                            targetCmd.Parameters.AddWithValue("@name", reader["Name"]);
                        }
                        result = targetCmd.ExecuteScalar();

                        #region 存在重复数据的情况
                        //存在重复数据的情况
                        if (result != null)
                        {
                            // A match means no insert. The existing rowid is returned, so details
                            // merge into it, and RepeatCount counts the duplicate.
                            isInsertABPerson = false;
                            targetRowid = Convert.ToInt32(result);
                            RepeatCount += 1;
                            continue;
                        }
                        #endregion
                        #region 不存在重复数据的情况
                        targetCmd.Parameters.AddWithValue("@First", reader["First"]);
                        targetCmd.Parameters.AddWithValue("@Last", reader["Last"]);
                        targetCmd.Parameters.AddWithValue("@Middle", reader["Middle"]);
                        targetCmd.Parameters.AddWithValue("@FirstPhonetic", reader["FirstPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@MiddlePhonetic", reader["MiddlePhonetic"]);
                        targetCmd.Parameters.AddWithValue("@LastPhonetic", reader["LastPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@Organization", reader["Organization"]);
                        targetCmd.Parameters.AddWithValue("@Department", reader["Department"]);
                        targetCmd.Parameters.AddWithValue("@Note", reader["Note"]);
                        targetCmd.Parameters.AddWithValue("@Kind", reader["Kind"]);
                        targetCmd.Parameters.AddWithValue("@Birthday", reader["Birthday"]);
                        targetCmd.Parameters.AddWithValue("@JobTitle", reader["JobTitle"]);
                        targetCmd.Parameters.AddWithValue("@Nickname", reader["Nickname"]);
                        targetCmd.Parameters.AddWithValue("@Prefix", reader["Prefix"]);
                        targetCmd.Parameters.AddWithValue("@Suffix", reader["Suffix"]);
                        targetCmd.Parameters.AddWithValue("@FirstSort", reader["FirstSort"]);
                        targetCmd.Parameters.AddWithValue("@LastSort", reader["LastSort"]);
                        targetCmd.Parameters.AddWithValue("@CreationDate", reader["CreationDate"]);
                        targetCmd.Parameters.AddWithValue("@ModificationDate", reader["ModificationDate"]);
                        targetCmd.Parameters.AddWithValue("@CompositeNameFallback", reader["CompositeNameFallback"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@ExternalModificationTag", reader["ExternalModificationTag"]);
                        targetCmd.Parameters.AddWithValue("@ExternalUUID", reader["ExternalUUID"]);

                        if (Convert.ToInt32(storeRow) >= 1)
                        {
                            temStoreId = 0;
                            targetCmd.Parameters.AddWithValue("@StoreID", temStoreId);
                        }
                        else
                        {
                            LogMessager.WriteInfo("target store" + storeRow);
                            temStoreId = 0;
                            targetCmd.Parameters.AddWithValue("@StoreID", 0);
                        }


                        targetCmd.Parameters.AddWithValue("@DisplayName", reader["DisplayName"]);
                        targetCmd.Parameters.AddWithValue("@ExternalRepresentation", reader["ExternalRepresentation"]);
                        targetCmd.Parameters.AddWithValue("@FirstSortSection", reader["FirstSortSection"]);
                        targetCmd.Parameters.AddWithValue("@LastSortSection", reader["LastSortSection"]);
                        targetCmd.Parameters.AddWithValue("@FirstSortLanguageIndex", reader["FirstSortLanguageIndex"]);
                        targetCmd.Parameters.AddWithValue("@LastSortLanguageIndex", reader["LastSortLanguageIndex"]);
                        // PersonLink is set to -1 and IsPreferredName to 1, so the copied person
                        // is not linked to any other person in the target.
                        targetCmd.Parameters.AddWithValue("@PersonLink", -1);
                        targetCmd.Parameters.AddWithValue("@ImageURI", reader["ImageURI"]);
                        targetCmd.Parameters.AddWithValue("@IsPreferredName", 1);
                        string guid = "";
                        // When both sides are major 7 or above, the source guid and PhonemeData
                        // are copied. With only the target at 7 or above, a fresh uppercase GUID
                        // is generated. Major 8 fields are copied when both sides have them and
                        // NULL otherwise.
                        if (this.version.Major >= 7 && this._sourceVersion.Major >= 7)
                        {
                            guid = reader["guid"].ToString();
                            targetCmd.Parameters.AddWithValue("@guid", guid);
                            targetCmd.Parameters.AddWithValue("@PhonemeData", reader["PhonemeData"]);
                            if (this.version.Major >= 8 && _sourceVersion.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@AlternateBirthday", reader["AlternateBirthday"]);
                                targetCmd.Parameters.AddWithValue("@MapsData", reader["MapsData"]);
                            }
                            else if (this.version.Major >= 8 && _sourceVersion.Major < 8)
                            {
                                targetCmd.Parameters.AddWithValue("@AlternateBirthday", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@MapsData", DBNull.Value);
                            }
                        }
                        else if (this.version.Major >= 7 && _sourceVersion.Major < 7)
                        {
                            guid = System.Guid.NewGuid().ToString().ToUpper();
                            targetCmd.Parameters.AddWithValue("@guid", guid);
                            targetCmd.Parameters.AddWithValue("@PhonemeData", DBNull.Value);
                            if (this.version.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@AlternateBirthday", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@MapsData", DBNull.Value);
                            }
                        }
                        #region 避免重复插入guid
                        // A second duplicate test looks up the same guid in the target. A match
                        // returns that existing row, just as a name match does.
                        if (_sourceVersion.Major >= 7 && this.version.Major >= 7)
                        {
                            targetCmd.CommandText = "SELECT rowid FROM ABPerson where guid=@guid";
                            targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                            object exsitResult = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                            if (exsitResult != null)
                            {
                                isInsertABPerson = false;
                                targetRowid = Convert.ToInt32(exsitResult);
                                RepeatCount += 1;
                                continue;
                            }
                        }
                        #endregion
                        // The insert form is chosen by target version, so the statement names
                        // exactly the columns whose parameters were added above.
                        if (this.version.Major >= 8)
                        {
                            targetCmd.CommandText = abpersonInsertSql;
                        }
                        else if (this.version.Major == 7)
                        {
                            targetCmd.CommandText = abpersonInsertSql1;
                        }
                        else if (this.version.Major < 7)
                        {
                            targetCmd.CommandText = abpersonInsertSql2;
                        }

                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            SuccessCount++;
                            // LAST_INSERT_ROWID returns the rowid this connection inserted last,
                            // which is the new person's rowid.
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            object sresult = targetCmd.ExecuteScalar();
                            if (sresult != null)
                            {
                                targetRowid = Convert.ToInt32(sresult);
                            }
                        }
                        #endregion

                    }
                    catch(Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Insert ABPerson is error,SourceVersion:{0},TargetVersion:{1},Error:{2}", _sourceVersion.ToString(), version.ToString(), ex.ToString()));
                    }
                    
                }
            }

            #endregion

            #region 插入ABPersonChanges、ABPersonFullTextSearch_content、ABPersonFullTextSearch_docsize、ABPersonSearchKey表
            // The change, full-text and search-key tables are filled only for a newly inserted
            // person, never for a matched duplicate.
            if (isInsertABPerson)
            {
                if (targetRowid != -1)
                {
                    TransferABPersonChanges(targetRowid, temStoreId, targetCmd);
                    // Major 5 sources are not copied into the full-text docsize and content
                    // tables, though the search keys are still copied.
                    if (this._sourceVersion.Major != 5)
                    {
                        TransferABPersonFullTextSearch_docsizeTable(sourceABPersonId, targetRowid, sourceCmd, targetCmd);
                        TransferABPersonFullTextSearch_ContentTable(sourceABPersonId, targetRowid, sourceCmd, targetCmd);
                    }
                    TransferABPersonSearchKeyTable(sourceABPersonId, targetRowid, sourceCmd, targetCmd);
                }
            }
            #endregion
            return targetRowid;
        }

        /// <summary>
        /// Adds one ABPersonChanges row for the new person, with type 0 and the given store id.
        /// </summary>
        void TransferABPersonChanges(int targetRowid,int targetStoreId, SQLiteCommand targetCmd)
        {
            //插入ABPersonChanges
            //record  type StoreID

            targetCmd.CommandText = "insert into ABPersonChanges(record,type,StoreID) values(@record,@type,@StoreID)";
            targetCmd.Parameters.AddWithValue("@record", targetRowid);
            targetCmd.Parameters.AddWithValue("@type", 0);
            targetCmd.Parameters.AddWithValue("@StoreID", targetStoreId);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies the source person's docsize row under the target rowid. It first reads every
        /// docid in the target, and it skips the insert when the target already has a row for that
        /// id.
        /// </summary>
        void TransferABPersonFullTextSearch_docsizeTable(int contactid, int targetRowid, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = "SELECT docid, size FROM ABPersonFullTextSearch_docsize where docid=@docid";
            string insertSql = @"insert into ABPersonFullTextSearch_docsize(docid, size) values(@docid, @size )";
            sourceCmd.Parameters.AddWithValue("@docid", contactid);

            //检测是否存在需要插入的数据
            List<int> docidList = new List<int>();
            targetCmd.CommandText = "SELECT docid FROM ABPersonFullTextSearch_docsize";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        int tempdocid = Convert.ToInt32(reader["docid"]);
                        if (!docidList.Contains(tempdocid))
                        {
                            docidList.Add(tempdocid);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Get target device ABThumbnailImage failed.message:" + ex.ToString());
                    }
                }
            }
            try
            {
                targetCmd.CommandText = insertSql;
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //插入表
                        if (!docidList.Contains(targetRowid))
                        {
                            // After the insert, the id is added to docidList, so a second source
                            // row for the same person is not inserted again.
                            targetCmd.Parameters.AddWithValue("@docid", targetRowid);
                            targetCmd.Parameters.AddWithValue("@size", reader["size"]);
                            targetCmd.ExecuteNonQuery();
                            //插入完成一条，插入列表加一条记录
                            if (!docidList.Contains(targetRowid))
                            {
                                docidList.Add(targetRowid);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Insert ABPersonFullTextSearch_docsize is Failed!Stack:{0},Message:{1}", ex.StackTrace, ex.Message));
            }
        }
        
        /// <summary>
        /// Copies the source person's full-text row, translating between the two column layouts.
        /// From 10.2 on, columns from Department onward are numbered one higher; columns c0 to c6
        /// carry the same names in both layouts.
        /// </summary>
        void TransferABPersonFullTextSearch_ContentTable(int contactid, int targetRowid, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // The select follows the source version and the insert follows the target version, so
            // the value copying below covers all four combinations.
            if (_sourceVersion >= new Version("10.2.0"))
            {
                sourceCmd.CommandText = "SELECT docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c8Department, c9Note, c10Birthday, c11JobTitle, c12Nickname, c13Prefix, c14Suffix, c15DisplayName, c16Phone, c17Email, c18Address, c19SocialProfile, c20URL, c21RelatedNames, c22IM, c23Date FROM ABPersonFullTextSearch_content where docid=@docid";
            }
            else
            {
                sourceCmd.CommandText = "SELECT docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date FROM ABPersonFullTextSearch_content where docid=@docid";
            }
            string insertSql = "";
            if (version >= new Version("10.2.0"))
            {
                insertSql = @"insert into ABPersonFullTextSearch_content(docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c8Department, c9Note, c10Birthday, c11JobTitle, c12Nickname, c13Prefix, c14Suffix, c15DisplayName, c16Phone, c17Email, c18Address, c19SocialProfile, c20URL, c21RelatedNames, c22IM, c23Date)
                                        values(@docid, @c0First, @c1Last, @c2Middle, @c3FirstPhonetic, @c4MiddlePhonetic, @c5LastPhonetic, 
                                        @c6Organization,@c8Department, @c9Note, @c10Birthday, @c11JobTitle, @c12Nickname, @c13Prefix, @c14Suffix, @c15DisplayName, @c16Phone, @c17Email, @c18Address, @c19SocialProfile, @c20URL, @c21RelatedNames, @c22IM, @c23Date)";
            }
            else
            {
                insertSql = @"insert into ABPersonFullTextSearch_content(docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date)
                                        values(@docid, @c0First, @c1Last, @c2Middle, @c3FirstPhonetic, @c4MiddlePhonetic, @c5LastPhonetic, 
                                        @c6Organization, @c7Department, @c8Note, @c9Birthday, @c10JobTitle, @c11Nickname, @c12Prefix, @c13Suffix, @c14DisplayName, @c15Phone, @c16Email, @c17Address, @c18SocialProfile, @c19URL, @c20RelatedNames, @c21IM, @c22Date)";
            }
            sourceCmd.Parameters.AddWithValue("@docid", contactid);

            //检测是否存在需要插入的数据
            List<int> docidList = new List<int>();
            targetCmd.CommandText = "SELECT docid FROM ABPersonFullTextSearch_content";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        int tempdocid = Convert.ToInt32(reader["docid"]);
                        if (!docidList.Contains(tempdocid))
                        {
                            docidList.Add(tempdocid);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Get target device ABThumbnailImage failed.message:" + ex.ToString());
                    }
                }
            }
            try
            {
                targetCmd.CommandText = insertSql;
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //插入表
                        if (!docidList.Contains(targetRowid))
                        {
                            targetCmd.Parameters.AddWithValue("@docid", targetRowid);
                            targetCmd.Parameters.AddWithValue("@c0First", reader["c0First"]);
                            targetCmd.Parameters.AddWithValue("@c1Last", reader["c1Last"]);
                            targetCmd.Parameters.AddWithValue("@c2Middle", reader["c2Middle"]);
                            targetCmd.Parameters.AddWithValue("@c3FirstPhonetic", reader["c3FirstPhonetic"]);
                            targetCmd.Parameters.AddWithValue("@c4MiddlePhonetic", reader["c4MiddlePhonetic"]);
                            targetCmd.Parameters.AddWithValue("@c5LastPhonetic", reader["c5LastPhonetic"]);
                            targetCmd.Parameters.AddWithValue("@c6Organization", reader["c6Organization"]);
                            // The four branches map each source column to its place in the target
                            // layout. With a source below 10.2 and a target at 10.2 or above,
                            // c7Department goes to c8Department and so on up to c22Date, which
                            // goes to c23Date.
                            if (_sourceVersion >= new Version("10.2.0"))
                            {
                                if (version >= new Version("10.2.0"))
                                {
                                    targetCmd.Parameters.AddWithValue("@c8Department", reader["c8Department"]);
                                    targetCmd.Parameters.AddWithValue("@c9Note", reader["c9Note"]);
                                    targetCmd.Parameters.AddWithValue("@c10Birthday", reader["c10Birthday"]);
                                    targetCmd.Parameters.AddWithValue("@c11JobTitle", reader["c11JobTitle"]);
                                    targetCmd.Parameters.AddWithValue("@c12Nickname", reader["c12Nickname"]);
                                    targetCmd.Parameters.AddWithValue("@c13Prefix", reader["c13Prefix"]);
                                    targetCmd.Parameters.AddWithValue("@c14Suffix", reader["c14Suffix"]);
                                    targetCmd.Parameters.AddWithValue("@c15DisplayName", reader["c15DisplayName"]);
                                    targetCmd.Parameters.AddWithValue("@c16Phone", reader["c16Phone"]);
                                    targetCmd.Parameters.AddWithValue("@c17Email", reader["c17Email"]);
                                    targetCmd.Parameters.AddWithValue("@c18Address", reader["c18Address"]);
                                    targetCmd.Parameters.AddWithValue("@c19SocialProfile", reader["c19SocialProfile"]);
                                    targetCmd.Parameters.AddWithValue("@c20URL", reader["c20URL"]);
                                    targetCmd.Parameters.AddWithValue("@c21RelatedNames", reader["c21RelatedNames"]);
                                    targetCmd.Parameters.AddWithValue("@c22IM", reader["c22IM"]);
                                    targetCmd.Parameters.AddWithValue("@c23Date", reader["c23Date"]);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@c7Department", reader["c8Department"]);
                                    targetCmd.Parameters.AddWithValue("@c8Note", reader["c9Note"]);
                                    targetCmd.Parameters.AddWithValue("@c9Birthday", reader["c10Birthday"]);
                                    targetCmd.Parameters.AddWithValue("@c10JobTitle", reader["c11JobTitle"]);
                                    targetCmd.Parameters.AddWithValue("@c11Nickname", reader["c12Nickname"]);
                                    targetCmd.Parameters.AddWithValue("@c12Prefix", reader["c13Prefix"]);
                                    targetCmd.Parameters.AddWithValue("@c13Suffix", reader["c14Suffix"]);
                                    targetCmd.Parameters.AddWithValue("@c14DisplayName", reader["c15DisplayName"]);
                                    targetCmd.Parameters.AddWithValue("@c15Phone", reader["c16Phone"]);
                                    targetCmd.Parameters.AddWithValue("@c16Email", reader["c17Email"]);
                                    targetCmd.Parameters.AddWithValue("@c17Address", reader["c18Address"]);
                                    targetCmd.Parameters.AddWithValue("@c18SocialProfile", reader["c19SocialProfile"]);
                                    targetCmd.Parameters.AddWithValue("@c19URL", reader["c20URL"]);
                                    targetCmd.Parameters.AddWithValue("@c20RelatedNames", reader["c21RelatedNames"]);
                                    targetCmd.Parameters.AddWithValue("@c21IM", reader["c22IM"]);
                                    targetCmd.Parameters.AddWithValue("@c22Date", reader["c23Date"]);
                                }
                            }
                            else
                            {
                                if (version >= new Version("10.2.0"))
                                {
                                    targetCmd.Parameters.AddWithValue("@c8Department", reader["c7Department"]);
                                    targetCmd.Parameters.AddWithValue("@c9Note", reader["c8Note"]);
                                    targetCmd.Parameters.AddWithValue("@c10Birthday", reader["c9Birthday"]);
                                    targetCmd.Parameters.AddWithValue("@c11JobTitle", reader["c10JobTitle"]);
                                    targetCmd.Parameters.AddWithValue("@c12Nickname", reader["c11Nickname"]);
                                    targetCmd.Parameters.AddWithValue("@c13Prefix", reader["c12Prefix"]);
                                    targetCmd.Parameters.AddWithValue("@c14Suffix", reader["c13Suffix"]);
                                    targetCmd.Parameters.AddWithValue("@c15DisplayName", reader["c14DisplayName"]);
                                    targetCmd.Parameters.AddWithValue("@c16Phone", reader["c15Phone"]);
                                    targetCmd.Parameters.AddWithValue("@c17Email", reader["c16Email"]);
                                    targetCmd.Parameters.AddWithValue("@c18Address", reader["c17Address"]);
                                    targetCmd.Parameters.AddWithValue("@c19SocialProfile", reader["c18SocialProfile"]);
                                    targetCmd.Parameters.AddWithValue("@c20URL", reader["c19URL"]);
                                    targetCmd.Parameters.AddWithValue("@c21RelatedNames", reader["c20RelatedNames"]);
                                    targetCmd.Parameters.AddWithValue("@c22IM", reader["c21IM"]);
                                    targetCmd.Parameters.AddWithValue("@c23Date", reader["c22Date"]);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@c7Department", reader["c7Department"]);
                                    targetCmd.Parameters.AddWithValue("@c8Note", reader["c8Note"]);
                                    targetCmd.Parameters.AddWithValue("@c9Birthday", reader["c9Birthday"]);
                                    targetCmd.Parameters.AddWithValue("@c10JobTitle", reader["c10JobTitle"]);
                                    targetCmd.Parameters.AddWithValue("@c11Nickname", reader["c11Nickname"]);
                                    targetCmd.Parameters.AddWithValue("@c12Prefix", reader["c12Prefix"]);
                                    targetCmd.Parameters.AddWithValue("@c13Suffix", reader["c13Suffix"]);
                                    targetCmd.Parameters.AddWithValue("@c14DisplayName", reader["c14DisplayName"]);
                                    targetCmd.Parameters.AddWithValue("@c15Phone", reader["c15Phone"]);
                                    targetCmd.Parameters.AddWithValue("@c16Email", reader["c16Email"]);
                                    targetCmd.Parameters.AddWithValue("@c17Address", reader["c17Address"]);
                                    targetCmd.Parameters.AddWithValue("@c18SocialProfile", reader["c18SocialProfile"]);
                                    targetCmd.Parameters.AddWithValue("@c19URL", reader["c19URL"]);
                                    targetCmd.Parameters.AddWithValue("@c20RelatedNames", reader["c20RelatedNames"]);
                                    targetCmd.Parameters.AddWithValue("@c21IM", reader["c21IM"]);
                                    targetCmd.Parameters.AddWithValue("@c22Date", reader["c22Date"]);
                                }
                            }
                            targetCmd.ExecuteNonQuery();
                            // Recording the id keeps a second source row for the same docid from
                            // being inserted again.
                            if (!docidList.Contains(targetRowid))
                            {
                                docidList.Add(targetRowid);
                            }
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("TransferABPersonFullTextSearch_ContentTable method failed.Message:"+ex.ToString());
            }
        }

        /// <summary>
        /// Copies every search-key row of the source person under the target rowid. Unlike the
        /// docsize and content copies, it does not check for existing target rows.
        /// </summary>
        void TransferABPersonSearchKeyTable(int contactid,int targetRowid,SQLiteCommand sourceCmd,SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = "SELECT SearchKey,NameOnlySearchKey FROM ABPersonSearchKey where person_id=@person_id";
            targetCmd.CommandText = @"insert into ABPersonSearchKey(person_id,SearchKey,NameOnlySearchKey) values(@person_id,@SearchKey,@NameOnlySearchKey )";

            sourceCmd.Parameters.AddWithValue("@person_id", contactid);
            try
            {
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //插入表
                        targetCmd.Parameters.AddWithValue("@person_id", targetRowid);
                        targetCmd.Parameters.AddWithValue("@SearchKey", reader["SearchKey"]);
                        targetCmd.Parameters.AddWithValue("@NameOnlySearchKey", reader["NameOnlySearchKey"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Insert ABPersonSearchKey is Failed!Stack:{0},Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// 插入ABMultiValueEntry表的数据
        /// </summary>
        /// <param name="mutiValueIDDict">key为源multiID,value为新的multiID</param>
        void InsertABMutiValueEntryTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> mutiValueIDDict, Dictionary<int, int> sourceTargetEntryKeyDict)
        {
            // Copies the entries of each newly inserted multivalue. The dictionary keys are source
            // UIDs, and the values are the new target rowids used as parent_id.
            foreach (KeyValuePair<int, int> item in mutiValueIDDict)
            {
                sourceCmd.CommandText = "select parent_id, key, value FROM ABMultiValueEntry where parent_id=@parent_id;";
                sourceCmd.Parameters.AddWithValue("@parent_id", item.Key);
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.CommandText = @"insert into ABMultiValueEntry(parent_id, key, value) 
                                                                values(@parent_id, @key, @value )";
                        targetCmd.Parameters.AddWithValue("@parent_id", item.Value);
                        int temkey = Convert.ToInt32(reader["key"]);
                        // Each source key is translated through the entry-key map. A key missing
                        // from the map throws KeyNotFoundException, which reaches
                        // InsertRecoverData and rolls back the merge.
                        int tkey = sourceTargetEntryKeyDict[temkey];
                        targetCmd.Parameters.AddWithValue("@key", tkey);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 插入ABMultiValue表
        /// </summary>
        /// <param name="contactid"></param>
        /// <param name="newContactid"></param>
        /// <returns>
        /// key为源ID,value为ABMultiValueEntry需要用到的ID
        /// </returns>
        Dictionary<int, int> InsertABMutiValueTable(int contactid, int newContactid, Dictionary<int, int> sourceTargetLableDict, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the source person's multivalues to the target person and returns a map from
            // source UID to new rowid. Values the target person already holds are skipped and not
            // mapped, so their entries are not copied.
            Dictionary<int, int> sourceTargetMultiIDDict = new Dictionary<int, int>();
            string abmutiValueSql = @"SELECT UID, record_id, property, identifier, label, value, guid FROM ABMultiValue where record_id=@record_id";
            string abmutiValueSql1 = @"SELECT UID, record_id, property, identifier, label, value FROM ABMultiValue where record_id=@record_id";
            string abmutiValueInsertSql = @"insert into ABMultiValue( record_id, property, identifier, label, value, guid) 
                                                            values( @record_id, @property, @identifier, @label, @value, @guid)";
            string abmutiValueInsertSql1 = @"insert into ABMultiValue( record_id, property, identifier, label, value) 
                                                            values( @record_id, @property, @identifier, @label, @value)";

            // Sources at major 7 and above also select guid; it is not copied, because a new GUID
            // is generated for the target.
            if (this._sourceVersion.Major >= 7)
            {
                sourceCmd.CommandText = abmutiValueSql;
            }
            if (this._sourceVersion.Major < 7)
            {
                sourceCmd.CommandText = abmutiValueSql1;
            }
            sourceCmd.Parameters.AddWithValue("@record_id", contactid);
            using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    int property = Convert.ToInt32(reader["property"]);

                    #region 查询target联系人对应的ABMultiValue
                    // A value already stored for the same target person and property is treated as
                    // present, and nothing is inserted for it.
                    targetCmd.CommandText = "SELECT identifier FROM ABMultiValue where value=@value and record_id=@record_id and property=@property";
                    targetCmd.Parameters.AddWithValue("@record_id", newContactid);
                    targetCmd.Parameters.AddWithValue("@property", property);
                    targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                    object identifierResult = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                    if (identifierResult == null)
                    {
                        // The new identifier is one more than the highest identifier for this
                        // person and property. With none yet, max returns NULL, which becomes
                        // DBNull, so the identifier is 0; with a maximum of 2, it becomes 3.
                        targetCmd.CommandText = "SELECT max(identifier) FROM ABMultiValue where record_id=@record_id and property=@property";
                        targetCmd.Parameters.AddWithValue("@record_id", newContactid);
                        targetCmd.Parameters.AddWithValue("@property", property);
                        object tempIdentifierResult = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                        int identifier = 0;
                        if (tempIdentifierResult != null)
                        {
                            identifier = Convert.ToInt32(tempIdentifierResult) + 1;
                        }

                        if (version.Major >= 7)
                        {
                            targetCmd.CommandText = abmutiValueInsertSql;
                        }
                        if (version.Major < 7)
                        {
                            targetCmd.CommandText = abmutiValueInsertSql1;
                        }
                        try
                        {
                            string lastFour = reader["value"].ToString();
                            targetCmd.Parameters.AddWithValue("@record_id", newContactid);
                            targetCmd.Parameters.AddWithValue("@property", property);
                            targetCmd.Parameters.AddWithValue("@identifier", identifier);
                            int temLable = 0;
                            int tlable = 0;
                            // A NULL label stays NULL. Any other label id is translated through
                            // the label map; an unmapped id throws and is caught below, so that
                            // value is skipped.
                            if (reader["label"] == DBNull.Value)
                            {
                                targetCmd.Parameters.AddWithValue("@label", reader["label"]);
                            }
                            else
                            {
                                temLable = Convert.ToInt32(reader["label"]);
                                tlable = sourceTargetLableDict[temLable];
                                targetCmd.Parameters.AddWithValue("@label", tlable);
                            }
                            targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                            if (version.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString().ToUpper());
                            }
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                object result = targetCmd.ExecuteScalar();

                                try
                                {
                                    int targetMultiId = Convert.ToInt32(result);
                                    //条件为phone的则保存后四位
                                    if (property == 3)
                                    {
                                        if (lastFour.Length > 4)
                                        {
                                            lastFour = lastFour.Substring(lastFour.Length - 4, 4);
                                        }
                                        TransferABPhoneLastFour(targetMultiId, lastFour, targetCmd);
                                    }
                                    // The map is keyed by the source UID, because
                                    // ABMultiValueEntry rows point at their multivalue through
                                    // that id.
                                    int tempid = Convert.ToInt32(reader["UID"]);
                                    if (!sourceTargetMultiIDDict.ContainsKey(tempid))
                                    {
                                        sourceTargetMultiIDDict.Add(tempid, targetMultiId);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                }

                            }
                            else
                            {
                                LogMessager.WriteInfo("Insert ABMultiValue Failed.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(string.Format(ex.StackTrace + ex.Message));
                        }
                    }
                    #endregion

                }
            }

            return sourceTargetMultiIDDict;
        }

        /// <summary>
        /// Inserts the last-four row for a phone multivalue. Failures are not caught here and go to
        /// the caller's try.
        /// </summary>
        void TransferABPhoneLastFour(int multivalueid, string lastFour, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "insert into ABPhoneLastFour(multivalue_id, value) values(@multivalue_id, @value)";
            targetCmd.Parameters.AddWithValue("@multivalue_id", multivalueid);
            targetCmd.Parameters.AddWithValue("@value", lastFour);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 设置UpdatePersonUponLinkInsertionTrigger触发器，跳过触发条件
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        int UpdatePersonUponLinkInsertionTrigger_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // With isRemove true, the trigger is dropped; with false, it is recreated from the
            // fixed text below. An exception is logged and returns -1; otherwise the
            // ExecuteNonQuery result is returned. DROP TRIGGER without IF EXISTS fails when the
            // trigger is absent, and callers then skip recreating it.
            int resultState = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER UpdatePersonUponLinkInsertion");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                // The trigger is recreated from this fixed definition, so whatever definition the
                // database had before the drop is replaced by this text.
                sb.Append("CREATE TRIGGER UpdatePersonUponLinkInsertion AFTER INSERT ON ABPersonLink BEGIN UPDATE ABPerson SET IsPreferredName = ab_update_value_from_trigger(ROWID = NEW.PreferredNamePersonID, 'IsPreferredName', ROWID) WHERE PersonLink = NEW.ROWID; END;");
                targetCmd.CommandText = sb.ToString();
            }

            try
            {
                resultState = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                resultState = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            return resultState;
        }

        /// <summary>
        /// 设置UpdatePersonUponLinkUpdateTrigger触发器，跳过触发条件
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        int UpdatePersonUponLinkUpdateTrigger_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // Same drop and recreate pattern as UpdatePersonUponLinkInsertionTrigger_Trigger,
            // applied to the trigger that runs after an update on ABPersonLink.
            int resultState = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER UpdatePersonUponLinkUpdate");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                sb.Append("CREATE TRIGGER UpdatePersonUponLinkUpdate AFTER UPDATE ON ABPersonLink BEGIN UPDATE ABPerson SET IsPreferredName = ab_update_value_from_trigger(ROWID = NEW.PreferredNamePersonID, 'IsPreferredName', ROWID) WHERE PersonLink = NEW.ROWID; END;");
                targetCmd.CommandText = sb.ToString();
            }

            try
            {
                resultState = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                resultState = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            return resultState;
        }

        /// <summary>
        /// 设置InitializePersonLinkField触发器，跳过触发条件
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        int InitializePersonLinkField_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // Same pattern for the trigger that runs after each ABPerson insert. Dropping it means
            // the inserts made during the merge do not fire it.
            int resultState = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER InitializePersonLinkField");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                sb.Append("CREATE TRIGGER InitializePersonLinkField AFTER INSERT ON ABPerson BEGIN UPDATE ABPerson SET IsPreferredName = ab_update_value_from_trigger((NEW.PersonLink = -1 OR ROWID = (SELECT PreferredNamePersonID FROM ABPersonLink abl WHERE abl.ROWID = NEW.PersonLink)), 'IsPreferredName', ROWID)  WHERE ROWID = NEW.ROWID; END;");
                targetCmd.CommandText = sb.ToString();
            }

            try
            {
                resultState = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                resultState = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }


            return resultState;
        }

        /// <summary>
        /// 设置UpdatePersonLinkField触发器，跳过触发条件
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        int UpdatePersonLinkField_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // Same pattern for the trigger that runs when PersonLink changes on an ABPerson row.
            int resultState = 0;
            StringBuilder sb = new StringBuilder();
            if (isRemove)
            {
                sb.Append("DROP TRIGGER UpdatePersonLinkField");
                targetCmd.CommandText = sb.ToString();
            }
            else
            {
                sb.Append("CREATE TRIGGER UpdatePersonLinkField AFTER UPDATE OF PersonLink ON ABPerson WHEN OLD.PersonLink != NEW.PersonLink BEGIN UPDATE ABPerson SET IsPreferredName = ab_update_value_from_trigger((NEW.PersonLink = -1 OR ROWID = (SELECT PreferredNamePersonID FROM ABPersonLink abl WHERE abl.ROWID = NEW.PersonLink)), 'IsPreferredName', ROWID) WHERE ROWID = NEW.ROWID; END;");
                targetCmd.CommandText = sb.ToString();
            }

            try
            {
                resultState = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                resultState = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }


            return resultState;
        }

        /// <summary>
        /// 备份联系人头像数据库
        /// </summary>
        /// <param name="contactIDDict"></param>
        void MergeContactHeaders(Dictionary<int, int> contactIDDict)
        {
            // Copies full-size images and thumbnails for the merged contacts, translating source
            // record ids to target rowids through contactIDDict. Errors while opening the
            // connections are not caught here, nor in InsertRecoverData.
            LogMessager.WriteInfo("MergeContactHeaders method,start insert contact image  .");
            string imgSourceDBPath = @"Data Source=" + souceImgDBPath + ";Version=3;";
            string imgdbPath = @"Data Source=" + imgDBPath + ";Version=3;";
            using (SQLiteConnection sourceConnection = new SQLiteConnection(imgSourceDBPath))
            {
                sourceConnection.Open();
                using (SQLiteConnection targetConnection = new SQLiteConnection(imgdbPath))
                {
                    targetConnection.Open();
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(targetConnection))
                        {
                            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                            {
                                try
                                {
                                    // Both tables are written in one transaction on the image
                                    // database; a failure in either rolls back both.
                                    MergeABFullSizeImageTable(sourceCmd, targetCmd, contactIDDict);
                                    MergeABThumbnailImage(sourceCmd, targetCmd, contactIDDict);
                                    transaction.Commit();
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Insert contactHeader Failed.Message:" + ex.ToString());
                                    transaction.Rollback();
                                }
                            }
                        }

                    }
                    targetConnection.Close();
                }
                sourceConnection.Close();
            }
        }

        /// <summary>
        /// 插入联系人头像数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="contactIDDict"></param>
        void MergeABThumbnailImage(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            // Inserts thumbnails only for target ids that have none yet; existing target
            // thumbnails are never replaced. The existing record_ids are read once at the start.
            List<int> recordIdList = new List<int>();
            targetCmd.CommandText = "SELECT record_id FROM ABThumbnailImage";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        int tempdocid = Convert.ToInt32(reader["record_id"]);
                        if (!recordIdList.Contains(tempdocid))
                        {
                            recordIdList.Add(tempdocid);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Get target device ABThumbnailImage failed.message:" + ex.ToString());
                    }
                }
            }
            foreach (KeyValuePair<int, int> item in contactIDDict)
            {
                sourceCmd.CommandText = "SELECT ROWID, record_id, format, derived_from_format, data FROM ABThumbnailImage where record_id=@record_id;";
                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);
                try
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The id is added to recordIdList only after the reader loop, so
                            // several source rows for one record are all inserted when the target
                            // had none.
                            if (!recordIdList.Contains(item.Value))
                            {
                                targetCmd.CommandText = @"insert into ABThumbnailImage( record_id, format, derived_from_format, data ) 
                                                                values( @record_id, @format, @derived_from_format, @data )";
                                targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                                targetCmd.Parameters.AddWithValue("@format", reader["format"]);
                                targetCmd.Parameters.AddWithValue("@derived_from_format", reader["derived_from_format"]);
                                targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // The id is recorded even when the source had no thumbnail, so a later entry
                    // with the same target id is not inserted.
                    recordIdList.Add(item.Value);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Error:{0}", ex.ToString()));
                }
            }
        }

        /// <summary>
        /// 插入联系人头像（高分辨率）数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="contactIDDict"></param>
        void MergeABFullSizeImageTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            #region 高分辨率图片
            // Unlike the thumbnail copy, an existing full-size image for the target id is
            // overwritten by an update, while a missing one is inserted.
            List<int> recordIdList = new List<int>();
            targetCmd.CommandText = "SELECT record_id FROM ABFullSizeImage";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        int tempdocid = Convert.ToInt32(reader["record_id"]);
                        if (!recordIdList.Contains(tempdocid))
                        {
                            recordIdList.Add(tempdocid);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Error:{0}", ex.ToString()));
                    }
                }
            }

            foreach (KeyValuePair<int, int> item in contactIDDict)
            {
                sourceCmd.CommandText = "SELECT ROWID, record_id, crop_x, crop_y, crop_width, data FROM ABFullSizeImage where record_id=@record_id;";

                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);
                try
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (!recordIdList.Contains(item.Value))
                            {
                                targetCmd.CommandText = "insert into ABFullSizeImage( record_id, crop_x, crop_y, crop_width, data) \r\n                                                values( @record_id, @crop_x, @crop_y, @crop_width, @data)";
                                targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                                targetCmd.Parameters.AddWithValue("@crop_x", reader["crop_x"]);
                                targetCmd.Parameters.AddWithValue("@crop_y", reader["crop_y"]);
                                targetCmd.Parameters.AddWithValue("@crop_width", reader["crop_width"]);
                                targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                                targetCmd.ExecuteNonQuery();
                            }
                            else
                            {
                                targetCmd.CommandText = "update ABFullSizeImage set crop_x=@crop_x, crop_y=@crop_y, crop_width=@crop_width, data=@data where record_id=@record_id";
                                targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                                targetCmd.Parameters.AddWithValue("@crop_x", reader["crop_x"]);
                                targetCmd.Parameters.AddWithValue("@crop_y", reader["crop_y"]);
                                targetCmd.Parameters.AddWithValue("@crop_width", reader["crop_width"]);
                                targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }

                    recordIdList.Add(item.Value);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Error:{0}", ex.ToString()));
                }
            }
            #endregion
        }
        #endregion

        #region 收藏夹数据还原
        /// <summary>
        /// 收藏夹插入删除数据到手机数据库
        /// </summary>
        public void InsertRecovertDeletedData(List<ContactModel> deletedList)
        {
            // Inserts recovered contacts into the main database inside one transaction, with the
            // same trigger drop and recreate as InsertRecoverData. CloseDBCon(true) runs even when
            // the open failed or the list was null.
            LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted contact .");
            if (OpenDBCon(dbPath, true) && deletedList != null)
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                {
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                    {
                        try
                        {
                            int limitABPersonINSERTAfterInsert = 0;
                            int limitABPersonUpdateAfterInsert = 0;
                            int limitABPersonLinkUpdate = 0;
                            int limitABPersonLinkInsert = 0;
                            if (version.Major >= 9)
                            {
                                //UpdatePersonUponLinkInsertionTrigger
                                limitABPersonINSERTAfterInsert = UpdatePersonUponLinkInsertionTrigger_Trigger(targetCmd, true);
                                //UpdatePersonUponLinkUpdateTrigger
                                limitABPersonUpdateAfterInsert = UpdatePersonUponLinkUpdateTrigger_Trigger(targetCmd, true);
                                //UpdatePersonLinkField
                                limitABPersonLinkUpdate = UpdatePersonLinkField_Trigger(targetCmd, true);
                                //InitializePersonLinkField
                                limitABPersonLinkInsert = InitializePersonLinkField_Trigger(targetCmd, true);
                            }
                            //批量插入
                            foreach (ContactModel item in deletedList)
                            {
                                // Each contact's failure is caught inside InsertToContactRecords,
                                // so one bad contact is skipped without rolling back the others.
                                InsertToContactRecords(item, targetCmd);
                            }

                            if (version.Major >= 9)
                            {
                                if (limitABPersonLinkUpdate >= 0)
                                {
                                    //UpdatePersonLinkField
                                    UpdatePersonLinkField_Trigger(targetCmd, false);
                                }

                                if (limitABPersonLinkInsert >= 0)
                                {
                                    //InitializePersonLinkField
                                    InitializePersonLinkField_Trigger(targetCmd, false);
                                }

                                if (limitABPersonINSERTAfterInsert >= 0)
                                {
                                    //UpdatePersonUponLinkInsertionTrigger
                                    UpdatePersonUponLinkInsertionTrigger_Trigger(targetCmd, false);
                                }

                                if (limitABPersonUpdateAfterInsert >= 0)
                                {
                                    //UpdatePersonUponLinkUpdateTrigger
                                    UpdatePersonUponLinkUpdateTrigger_Trigger(targetCmd, false);
                                }
                            }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // DelSuccessCount is reset because a rollback removes every contact
                            // counted so far.
                            DelSuccessCount = 0;
                            transaction.Rollback();
                            LogMessager.WriteInfo(string.Format("insert deleted contact data failed.stack:{0}message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                }
            }

            CloseDBCon(true);
            LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted contact end .");
        }

        /// <summary>
        /// 插入数据到联系人记录
        /// </summary>
        /// <param name="item">待插入对象</param>
        /// <param name="targetCmd">Command</param>
        void InsertToContactRecords(ContactModel item, SQLiteCommand targetCmd)
        {
            // Inserts one recovered contact as a new ABPerson row with its details. No duplicate
            // check is made here; duplicates were filtered when the contact was recovered.
            int rowId = 0;
            string abpersonInsertSql = @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData,AlternateBirthday,MapsData)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName, @guid, @PhonemeData,@AlternateBirthday,@MapsData)";
            string abpersonInsertSql1 =
                @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName, @guid, @PhonemeData)";
            string abpersonInsertSql2 = @"insert into ABPerson ( First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName)
                                        values( @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName)";
            // The ABStore row count picks StoreID below: a count of 2 gives 1, and any other count
            // gives 0.
            targetCmd.CommandText = "select count(rowid) from ABStore";
            object storeRow = targetCmd.ExecuteScalar();
            if (version.Major >= 8)
            {
                targetCmd.CommandText = abpersonInsertSql;
            }
            else if (version.Major == 7)
            {
                targetCmd.CommandText = abpersonInsertSql1;
            }
            else if (version.Major < 7)
            {
                targetCmd.CommandText = abpersonInsertSql2;
            }

            try
            {
                // Empty name parts are stored as NULL rather than "".
                if (string.IsNullOrEmpty(item.FirstName))
                {
                    targetCmd.Parameters.AddWithValue("@First", DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@First", item.FirstName);
                }

                if (string.IsNullOrEmpty(item.LastName))
                {
                    targetCmd.Parameters.AddWithValue("@Last", DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Last", item.LastName);
                }

                if (string.IsNullOrEmpty(item.MiddleName))
                {
                    targetCmd.Parameters.AddWithValue("@Middle", DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Middle", item.MiddleName);
                }
                // Most columns stay NULL, because a recovered contact carries only its name parts
                // and details.
                targetCmd.Parameters.AddWithValue("@FirstPhonetic", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@MiddlePhonetic", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@LastPhonetic", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Organization", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Department", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Note", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Kind", 0);
                targetCmd.Parameters.AddWithValue("@Birthday", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@JobTitle", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Nickname", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Prefix", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@Suffix", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@FirstSort", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@LastSort", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@CreationDate", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ModificationDate", DBNull.Value);

                // When all name parts are empty, the derived ContactName, for example a filtered
                // phone number, is stored as CompositeNameFallback so the person still has a
                // displayable name.
                if (string.IsNullOrEmpty(item.FirstName) && string.IsNullOrEmpty(item.MiddleName) && string.IsNullOrEmpty(item.LastName))
                {
                    targetCmd.Parameters.AddWithValue("@CompositeNameFallback", item.ContactName);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@CompositeNameFallback", DBNull.Value);
                }

                targetCmd.Parameters.AddWithValue("@ExternalIdentifier", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ExternalModificationTag", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ExternalUUID", DBNull.Value);
                if (Convert.ToInt32(storeRow) == 1)
                {
                    targetCmd.Parameters.AddWithValue("@StoreID", 0);
                }
                else if (Convert.ToInt32(storeRow) == 2)
                {
                    targetCmd.Parameters.AddWithValue("@StoreID", 1);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@StoreID", 0);
                }
                targetCmd.Parameters.AddWithValue("@DisplayName", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ExternalRepresentation", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@FirstSortSection", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@LastSortSection", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@FirstSortLanguageIndex", 0);
                targetCmd.Parameters.AddWithValue("@LastSortLanguageIndex", 0);
                targetCmd.Parameters.AddWithValue("@PersonLink", -1);
                targetCmd.Parameters.AddWithValue("@ImageURI", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@IsPreferredName", 1);

                // From major 7 on, a new uppercase GUID is generated; AlternateBirthday and
                // MapsData are NULL from major 8.
                if (version.Major >= 7)
                {
                    targetCmd.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString().ToUpper());
                    targetCmd.Parameters.AddWithValue("@PhonemeData", DBNull.Value);
                    if (version.Major >= 8)
                    {
                        targetCmd.Parameters.AddWithValue("@AlternateBirthday", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@MapsData", DBNull.Value);
                    }
                }

                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    DelSuccessCount++;
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object result = targetCmd.ExecuteScalar();
                    if (result != null)
                    {
                        // The new rowid links the details written next. It stays 0 if the
                        // read-back returned null.
                        rowId = Convert.ToInt32(result);
                    }

                    #region 插入其他表的数据
                    //插入abmultivalue

                    if (item.ContactDetailList != null && item.ContactDetailList.Count > 0)
                    {
                        InsertABMultiValueRecord(rowId, item.ContactDetailList, targetCmd);
                    }


                    #endregion
                }
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("InsertToContactRecords method failed.Message:"+ex.ToString());
            }
        }

        /// <summary>
        /// 插入联系人详情
        /// </summary>
        /// <param name="newABPersonRowID">联系人插入成功后返回的rowid</param>
        /// <param name="contactDetailList">详情列表</param>
        void InsertABMultiValueRecord(int newABPersonRowID, List<ContactDetailModel> contactDetailList, SQLiteCommand targetCmd)
        {
            // Every detail is labelled Other. The label row is found by its text or inserted if
            // missing; if the read-back still fails, label id 1 is used.
            int otherIDInMultiValueLabel = 1;
            targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
            targetCmd.Parameters.AddWithValue("@value", "_$!<Other>!$_");
            // The scalar query runs twice on this line. A DBNull or null result both count as "not
            // found".
            object resultOtherID = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
            if (resultOtherID != null)
            {
                otherIDInMultiValueLabel = Convert.ToInt32(resultOtherID);
            }
            else
            {
                targetCmd.CommandText = "insert into ABMultiValueLabel(value)values(@value)";
                targetCmd.Parameters.AddWithValue("@value", "_$!<Other>!$_");
                targetCmd.ExecuteNonQuery();
                targetCmd.CommandText = "select rowid from ABMultiValueLabel where value=@value";
                targetCmd.Parameters.AddWithValue("@value", "_$!<Other>!$_");
                object tresultOtherID = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                if (tresultOtherID != null)
                {
                    otherIDInMultiValueLabel = Convert.ToInt32(tresultOtherID);
                }
            }


            string abmutiValueInsertSql = @"insert into ABMultiValue( record_id, property, identifier, label, value, guid) 
                                                            values( @record_id, @property, @identifier, @label, @value, @guid)";
            string abmutiValueInsertSql1 = @"insert into ABMultiValue( record_id, property, identifier, label, value) 
                                                            values( @record_id, @property, @identifier, @label, @value)";

            for (int i = 0; i < contactDetailList.Count; i++)
            {
                int abmultivalueRowID = 0;
                try
                {
                    object street_entryKey = null;
                    // An address is stored as a multivalue with a NULL value plus one entry under
                    // the "Street" key. If the target has no such key, the address is skipped.
                    if (contactDetailList[i].Property == 5)
                    {
                        targetCmd.CommandText = "select rowid from ABMultiValueEntryKey where value=@value";
                        targetCmd.Parameters.AddWithValue("@value", "Street");

                        street_entryKey = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                        if (street_entryKey == null)
                        {
                            continue;
                        }
                    }

                    #region 查询target联系人对应的ABMultiValue
                    // The next identifier for this person and property is found the same way as in
                    // InsertABMutiValueTable; the first one gets 0.
                    targetCmd.CommandText = "SELECT max(identifier) FROM ABMultiValue where record_id=@record_id and property=@property";
                    targetCmd.Parameters.AddWithValue("@record_id", newABPersonRowID);
                    targetCmd.Parameters.AddWithValue("@property", contactDetailList[i].Property);
                    object identifierResult = Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar();
                    int identifier = 0;
                    if (identifierResult != null)
                    {
                        identifier = Convert.ToInt32(identifierResult) + 1;
                    }

                    if (version.Major >= 7)
                    {
                        targetCmd.CommandText = abmutiValueInsertSql;
                    }
                    if (version.Major < 7)
                    {
                        targetCmd.CommandText = abmutiValueInsertSql1;
                    }
                    targetCmd.Parameters.AddWithValue("@record_id", newABPersonRowID);
                    // A property of 0 is stored as 3, so a detail without a code becomes a phone.
                    if (contactDetailList[i].Property == 0)
                    {
                        targetCmd.Parameters.AddWithValue("@property", 3);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@property", contactDetailList[i].Property);
                    }
                    targetCmd.Parameters.AddWithValue("@identifier", identifier);
                    targetCmd.Parameters.AddWithValue("@label", otherIDInMultiValueLabel);
                    if (contactDetailList[i].Property != 5)
                    {
                        targetCmd.Parameters.AddWithValue("@value", contactDetailList[i].Value);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@value", DBNull.Value);
                    }

                    if (version.Major >= 7)
                    {
                        targetCmd.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString().ToUpper());
                    }
                    if (targetCmd.ExecuteNonQuery() > 0)
                    {
                        targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                        // A null rowid result becomes 0, because Convert.ToInt32 of a null object
                        // returns 0. The last-four row or address entry then points at 0.
                        abmultivalueRowID = Convert.ToInt32(Convert.IsDBNull(targetCmd.ExecuteScalar()) ? null : targetCmd.ExecuteScalar());
                    }
                    #endregion

                    #region 插入abphonelastfour表
                    // Phones get an ABPhoneLastFour row: "5551234567" stores "4567". Unlike the
                    // merge path, a value of four characters or fewer stores "".
                    if (contactDetailList[i].ContentType == ContactContentType.Phone)
                    {
                        string lastFour = "";
                        if (contactDetailList[i].Value.Length > 4)
                        {
                            lastFour = contactDetailList[i].Value.Substring(contactDetailList[i].Value.Length - 4, 4);
                        }
                        targetCmd.CommandText = "insert into ABPhoneLastFour(multivalue_id, value) values(@multivalue_id, @value)";
                        targetCmd.Parameters.AddWithValue("@multivalue_id", abmultivalueRowID);
                        targetCmd.Parameters.AddWithValue("@value", lastFour);
                        targetCmd.ExecuteNonQuery();
                    }

                    // The whole address text goes into the Street entry of the new multivalue,
                    // which is why the value was stored as NULL above.
                    if (contactDetailList[i].Property == 5)
                    {
                        targetCmd.CommandText = "insert into ABMultiValueEntry(parent_id,key,value)values(@parent_id,@key,@value)";
                        targetCmd.Parameters.AddWithValue("@parent_id", abmultivalueRowID);
                        targetCmd.Parameters.AddWithValue("@key", Convert.ToInt32(street_entryKey));
                        targetCmd.Parameters.AddWithValue("@value", contactDetailList[i].Value);
                        targetCmd.ExecuteNonQuery();
                    }
                    #endregion
                }
                catch(Exception ex)
                {
                    LogMessager.WriteInfo("InsertABMultiValueRecord method failed.Message:"+ex.ToString());
                }
            }
        }
        #endregion
    }
}
