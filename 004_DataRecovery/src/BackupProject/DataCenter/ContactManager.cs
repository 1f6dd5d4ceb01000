/*
 * Reads contacts from an address book SQLite database and a separate image database, then adds
 * records recovered from deleted space. QueryData is the entry point. It reads live ABPerson rows,
 * attaches each row's multi-value entries (phones, emails, addresses, dates, IM accounts, URLs,
 * related names) through QueryAllValue, and matches full-size images by row id. It then runs three
 * deleted-data passes over ABPerson, ABMultiValue and ABMultiValueEntry using the inherited
 * recovery helpers, and each pass appends to the same list. The label list loaded in the live pass
 * is shared state that the ABMultiValue pass reuses, so the live pass must run first for recovered
 * labels to get names.
 */
using System;
using SqliteDAO.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using SysLog = ToolsBag.SysLog;

namespace BackupProject.DataCenter
{
    /// <summary>
    /// iphone通讯录数据管理
    /// </summary>
    public class ContactManager : AbstractDataDB
    {
        /// <summary>
        /// label 集合， label值根据集合的下标索引获取
        /// </summary>
        private List<string> labelList;

        /// <summary>
        /// 图片数据库连接
        /// </summary>
        private SQLiteConnection imagedbConnection;
        /// <summary>
        /// 图片数据库路径
        /// </summary>
        private string imageDataPath = "";

        /// <summary>
        /// 通讯录
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="imageDataPath"></param>
        public ContactManager(string dbPath, string imageDataPath)
            : base(dbPath)
        {
            // The path is stored on the inherited field again here. imageDataPath may be empty, in
            // which case OpenImageDBCon returns false and no contact gets an image.
            this.dbPath = dbPath;
            this.imageDataPath = imageDataPath;
            SysLog.LogMessager.WriteInfo("---------Query Contact Datas----------");
        }

        /// <summary>
        /// 查询 
        /// </summary>
        /// <returns></returns>
        public List<ContactModel> QueryData()
        {
            // This stays null through the live query when the database cannot be opened, ABPerson
            // is missing, or it has no rows.
            List<ContactModel> modelList = null;
            // If the main database cannot be opened, the live read, multi-values and images are
            // all skipped, but the three deleted-data passes below still run.
            if (OpenDBCon())
            {
                if (CheckTableExist("ABPerson"))
                {
                    // Columns are read back by name, so their order in this select does not
                    // matter. rowid is selected because it is the key that abmultivalue.record_id
                    // and abfullsizeimage.record_id point at.
                    string sql = "select rowid,displayname,first,last,middle,nickname,organization,department,jobtitle,note,birthday from abperson";

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // With no rows the list is never created and stays null, which the
                            // checks below treat the same as an empty result.
                            if (reader.HasRows)
                            {
                                modelList = new List<ContactModel>();
                                while (reader.Read())
                                {
                                    ContactModel model = new ContactModel();
                                    // RowID is the join key for everything attached later:
                                    // QueryAllValue filters abmultivalue by it, and QueryImage
                                    // matches its text form against image record ids.
                                    model.RowID = reader["rowid"] != null ? Convert.ToInt32(reader["rowid"]) : 0;
                                    model.DisplayName = reader["displayname"] != null ? reader["displayname"].ToString() : "";
                                    model.FirstName = reader["first"] != null ? reader["first"].ToString() : "";
                                    model.MiddleName = reader["middle"] != null ? reader["middle"].ToString() : "";
                                    model.LastName = reader["last"] != null ? reader["last"].ToString() : "";
                                    model.NickName = reader["nickname"] != null ? reader["nickname"].ToString() : "";
                                    model.Company = reader["organization"] != null ? reader["organization"].ToString() : "";
                                    model.Department = reader["department"] != null ? reader["department"].ToString() : "";
                                    model.JobTitle = reader["jobtitle"] != null ? reader["jobtitle"].ToString() : "";
                                    model.Note = reader["note"] != null ? reader["note"].ToString() : "";
                                    // Conversion only happens for a non-empty birthday, so a
                                    // contact without one keeps the model's default BirthDay
                                    // value.
                                    if (reader["birthday"] != null && !string.IsNullOrEmpty(reader["birthday"].ToString()))
                                    {
                                        model.BirthDay = Convert.ToDouble(reader["birthday"]);
                                    }
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }

                // QueryAllValue runs its queries on dbConnection, so it has to happen here, before
                // CloseDBCon closes that connection.
                if (modelList != null && modelList.Count > 0)
                {
                    QueryAllValue(modelList);
                }
                // Runs while the connection is still open. QueryDeletedContact does not call
                // QueryTablePragma itself, so this is the only ABPerson call before its
                // SearchColumnsInfo lookup. The other two passes make their own calls for their
                // tables.
                QueryTablePragma("ABPerson");
                CloseDBCon();
            }
            if (modelList != null && modelList.Count > 0)
            {
                // Images come from a separate database with its own connection, so this step runs
                // after the main connection has been closed.
                QueryImage(modelList);
            }

            // An empty list replaces null so the deleted-data passes have a list to append to and
            // the caller never receives null.
            if (modelList == null)
            {
                modelList = new List<ContactModel>();
            }
            // The three passes append in this order: deleted people, then placeholder contacts for
            // deleted multi-values, then placeholder contacts for deleted addresses. Live contacts
            // stay first in the list.
            QueryDeletedContact(modelList);
            QueryDeletedMultiValue(modelList);
            QueryDeletedAddress(modelList);
            SysLog.LogMessager.WriteInfo("---------Query Contact Datas End----------");
            return modelList;
        }

        /// <summary>
        /// 查询所有的多值属性
        /// </summary>
        /// <param name="modelList"></param>
        private void QueryAllValue(List<ContactModel> modelList)
        {
            // Also stores the label list in the field, which QueryDeletedMultiValue reads later.
            // If this method never runs, that field stays null and every recovered label becomes
            // "Other".
            if (modelList != null && modelList.Count > 0)
            {
                //获取所有的labet的值
                labelList = GetAllLabel();

                int rowId = 0;
                string sql = "";
                // One query is issued per contact. For example, 300 live contacts cause 300
                // abmultivalue queries, plus nested entry queries for addresses and IM values.
                foreach (ContactModel m in modelList)
                {
                    rowId = m.RowID;
                    // RowID is an int, so the filter is a plain number, for example
                    // "record_id=42".
                    sql = string.Format("select uid, property,identifier,label,value from abmultivalue where record_id={0}", rowId);
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // The detail list is created only when the contact has multi-value
                                // rows. A contact with none keeps a null ContactDetailList.
                                if (m.ContactDetailList == null)
                                {
                                    m.ContactDetailList = new List<ContactDetailModel>();
                                }
                                while (reader.Read())
                                {
                                    ContactDetailModel valueModel = new ContactDetailModel();

                                    valueModel.UID = reader["uid"] != null ? reader["uid"].ToString() : "";
                                    valueModel.Value = reader["value"] != null ? reader["value"].ToString() : "";
                                    valueModel.Identifier = reader["identifier"] != null ? Convert.ToInt32(reader["identifier"]) : 0;
                                    // "Other" stays the label unless the stored label is a number
                                    // inside the loaded list's range.
                                    valueModel.Label = "Other";
                                    if (reader["label"] != null && !string.IsNullOrEmpty(reader["label"].ToString()))
                                    {
                                        // The stored label is a 1-based position in the label
                                        // list. For example, label 1 gives labelList[0], and label
                                        // 3 with only two labels loaded keeps "Other". Non-numeric
                                        // text makes Convert.ToInt32 throw, and nothing in this
                                        // method catches it.
                                        int index = Convert.ToInt32(reader["label"].ToString());
                                        if (labelList != null && index > 0 && index <= labelList.Count)
                                        {
                                            valueModel.Label = labelList[index - 1];
                                        }
                                    }

                                    int pro = reader["property"] != null ? Convert.ToInt32(reader["property"]) : 0;

                                    // The property code picks the content type. Only addresses (5)
                                    // and IM entries (13) need a second query, because their parts
                                    // live in abmultivalueentry.
                                    switch (pro)
                                    {
                                        case 3://电话号码
                                            valueModel.ContentType = ContactContentType.Phone;
                                            break;
                                        case 4://邮箱
                                            valueModel.ContentType = ContactContentType.Email;
                                            break;
                                        case 5://地址
                                            valueModel.ContentType = ContactContentType.Address;
                                            // The nested query runs on dbConnection while this
                                            // reader is still open on the same connection. It is
                                            // matched by the UID just read, so UID must be set
                                            // before this call.
                                            QueryAddressDetail(valueModel);
                                            break;
                                        case 12://周年纪念日
                                            valueModel.ContentType = ContactContentType.Anniversary;
                                            if (reader["value"] != null)
                                            {
                                                valueModel.Date = Convert.ToDouble(reader["value"]);
                                            }
                                            break;
                                        case 13://IM
                                            valueModel.ContentType = ContactContentType.IM;
                                            // Rewrites Value and Service from the entry rows, so
                                            // whatever abmultivalue held in value can be replaced
                                            // by the user name entry.
                                            QueryIMService(valueModel);
                                            break;
                                        case 22://URL
                                            valueModel.ContentType = ContactContentType.Url;
                                            break;
                                        case 23://相关人
                                            valueModel.ContentType = ContactContentType.Relation;
                                            break;
                                        // Any unlisted code is treated as a phone number; for
                                        // example, property 7 ends up with ContentType Phone.
                                        default:
                                            valueModel.ContentType = ContactContentType.Phone;
                                            break;
                                    }

                                    m.ContactDetailList.Add(valueModel);
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 获取所有标签
        /// </summary>
        /// <returns></returns>
        private List<string> GetAllLabel()
        {
            // The local list shadows the field of the same name. The caller assigns the result to
            // the field.
            List<string> labelList = new List<string>();
            // If the label table is missing, the list is empty, so every index check in the
            // callers fails and every label reads "Other".
            if (CheckTableExist("abmultivaluelabel"))
            {
                string label = "";
                string sql = "select * from abmultivaluelabel ";
                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Label rows are read through the "value" column. Rows are added
                                // in read order with no sorting, and that position is what the
                                // 1-based label index in the callers points at.
                                label = reader["value"] != null ? reader["value"].ToString() : "Other";
                                // Removes the wrapper around built-in label names; for example
                                // "_$!<Home>!$_" becomes "Home". Custom labels without the wrapper
                                // pass through unchanged.
                                label = label.Replace("_$!<", "").Replace(">!$_", "");
                                labelList.Add(label);
                            }
                        }
                    }
                }
            }
            return labelList;
        }

        /// <summary>
        /// 查询IM服务
        /// </summary>
        /// <param name="model"></param>
        private void QueryIMService(ContactDetailModel model)
        {
            if (model != null && CheckTableExist("abmultivalueentry"))
            {
                // Entries belong to a multi-value row through parent_id, which is compared with
                // that row's UID as a parameter.
                string sql = "select key,value from abmultivalueentry where parent_id=@parentId";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    cmd.Parameters.AddWithValue("@parentId", model.UID);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                int key = reader["key"] != null ? Convert.ToInt32(reader["key"]) : 0;
                                string value = reader["value"] != null ? reader["value"].ToString() : "";

                                // Key 6 supplies the account value, and every other key is written
                                // to Service. If several non-6 rows exist, the last one read is
                                // the Service that remains.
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

        /// <summary>
        /// 查询地址详情
        /// </summary>
        /// <param name="model"></param>
        private void QueryAddressDetail(ContactDetailModel model)
        {
            if (model != null && CheckTableExist("abmultivalueentry"))
            {
                // Uses the same parent_id lookup as QueryIMService. The abmultivalue value itself
                // is left in Value, and only the separate address parts are filled.
                string sql = "select key,value from abmultivalueentry where parent_id=@parentId";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    cmd.Parameters.AddWithValue("@parentId", model.UID);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                int key = reader["key"] != null ? Convert.ToInt32(reader["key"]) : 0;
                                string value = reader["value"] != null ? reader["value"].ToString() : "";
                                // Only keys 1, 2, 3, 4, 5 and 8 are mapped. Any other key, for
                                // example 6, is read but dropped. A repeated key overwrites the
                                // earlier part.
                                switch (key)
                                {
                                    case 1:
                                        model.Country = value;
                                        break;
                                    case 2:
                                        model.Street = value;
                                        break;
                                    case 3:
                                        model.PotalCode = value;
                                        break;
                                    case 4:
                                        model.City = value;
                                        break;
                                    case 5:
                                        model.State = value;
                                        break;
                                    case 8:
                                        model.CountryCode = value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询图片
        /// </summary>
        /// <param name="contactList"></param>
        private void QueryImage(List<ContactModel> contactList)
        {
            if (contactList != null && contactList.Count() > 0)
            {
                // Images are first collected into a lookup keyed by record_id text, so each
                // contact can be matched with one dictionary lookup instead of a query per
                // contact.
                Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();

                string sql;
                // If the image path is empty, missing or cannot be opened, the dictionary stays
                // empty and no contact gets an image.
                if (OpenImageDBCon())
                {
                    if (CheckImageTableExist("abfullsizeimage"))
                    {
                        sql = "select record_id, data from abfullsizeimage";

                        using (SQLiteCommand cmd = new SQLiteCommand(sql, imagedbConnection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Unlike the main queries, these checks compare with
                                        // DBNull.Value, so rows with a null id or null image data
                                        // are actually skipped.
                                        string recordId = reader["record_id"] != DBNull.Value ? reader["record_id"].ToString() : "";
                                        byte[] data = reader["data"] != DBNull.Value ? (byte[])reader["data"] : null;
                                        if (!string.IsNullOrEmpty(recordId) && data != null)
                                        {
                                            // When several images share one record_id, the first
                                            // row read is kept and later ones are ignored.
                                            if (!dic.ContainsKey(recordId))
                                            {
                                                dic.Add(recordId, data);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    CloseImageDBCon();
                }

                if (dic != null && dic.Count > 0)
                {
                    foreach (ContactModel m in contactList)
                    {
                        // Matching is done by text: RowID 42 looks up the key "42". Contacts
                        // without a matching image keep their existing Image value.
                        if (dic.ContainsKey(m.RowID.ToString()))
                        {
                            m.Image = dic[m.RowID.ToString()];
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 连接数据库,查询需要打开此数据库
        /// </summary>
        /// <returns>布尔值</returns>
        private bool OpenImageDBCon()
        {
            bool resInfo = false;
            // An empty path or a missing file returns false before any connection object is
            // created, so imagedbConnection keeps whatever it held before.
            if (string.IsNullOrEmpty(imageDataPath))
            {
                return false;
            }
            if (!File.Exists(imageDataPath))
            {
                return false;
            }
            try
            {
                // Opening an existing file path in this form gives QueryImage a connection that is
                // separate from the inherited dbConnection.
                imagedbConnection = new SQLiteConnection("Data Source=" + imageDataPath + ";Version=3;");
                imagedbConnection.Open();
                resInfo = true;
            }
            catch
            {
                // On an open failure, the connection is disposed and the field cleared, so
                // CheckImageTableExist sees null and reports the table as missing.
                imagedbConnection.Dispose();
                imagedbConnection = null;
                resInfo = false;
            }

            return resInfo;
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        private void CloseImageDBCon()
        {
            // The field still refers to the disposed connection after this call. The next
            // OpenImageDBCon replaces it with a new one.
            if (imagedbConnection != null)
            {
                imagedbConnection.Close();
                imagedbConnection.Dispose();
            }
        }

        /// <summary>
        /// 检测表格是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool CheckImageTableExist(string tableName)
        {
            if (imagedbConnection == null)
            {
                return false;
            }
            bool resInfo = false;
            // The name is matched with LIKE and surrounding wildcards, so any table whose name
            // contains the given text counts as existing. For example, "abfullsizeimage" is found
            // in a table named "abfullsizeimage_x".
            StringBuilder strSql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
            strSql.Append(tableName);
            strSql.Append("%'");
            using (SQLiteCommand cmd = new SQLiteCommand(strSql.ToString(), imagedbConnection))
            {
                // ExecuteScalar returns the first column of the first row, or null when no table
                // name matched, which leaves the result false.
                object obj = cmd.ExecuteScalar();
                if (obj != null)
                {
                    resInfo = true;
                }
            }
            return resInfo;
        }

        /// <summary>
        /// 查询已经删除的数据
        /// </summary>
        /// <param name="modelList"></param>
        public void QueryDeletedContact(List<ContactModel> modelList)
        {
            if (modelList == null)
            {
                modelList = new List<ContactModel>();
            }

            // Without a resolve path, no deleted data can be read, so the pass only logs and
            // returns.
            if (string.IsNullOrEmpty(resolvePath))
            {
                SysLog.LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            // rowid is not in this list, so recovered people keep the default RowID and are never
            // matched with images or multi-values.
            string[] columName = { "displayname", "first", "last", "middle", "nickname", "organization", "department", "jobtitle", "note", "birthday" };
            // The returned entries carry the column ids passed to SetValidRule. An empty result
            // ends the pass with a log line.
            List<SqlitePragma> sqlitePragmaList = SearchColumnsInfo(columName);
            if (sqlitePragmaList == null || sqlitePragmaList.Count <= 0)
            {
                SysLog.LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }

            string tableName = "ABPerson";

            // If the table is not ready, recovery is skipped, but the table and library cleanup at
            // the end of the method still runs.
            if (TableIsReady(tableName))
            {
                // SetValidRule is looked up by name from the loaded library and cast to its
                // delegate type. If that fails, the pass returns at once.
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setValidRule = dllInvoke.Invoke("SetValidRule", typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule))
                    as DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule;
                if (setValidRule == null)
                {
                    return;
                }

                foreach (SqlitePragma item in sqlitePragmaList)
                {
                    // Every searched ABPerson column gets an empty rule string and a null
                    // separator, unlike the other two passes, which pass specific values for some
                    // columns.
                    setValidRule(item.ColumnId, "", null);
                }

                // Recovered rows are read by a 1-based index up to this count, so the loop runs
                // from 1 through count inclusive.
                int count = GetTableRows(tableName);

                if (count > 0)
                {
                    for (int i = 1; i <= count; i++)
                    {
                        try
                        {
                            string firstName = GetTextColumnData(tableName, "first", i);
                            string lastName = GetTextColumnData(tableName, "last", i);
                            string middle = GetTextColumnData(tableName, "middle", i);
                            // NUL characters are removed from the name parts before the emptiness
                            // check, so a name made only of NULs counts as empty.
                            if (!string.IsNullOrEmpty(firstName))
                            {
                                firstName = firstName.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(lastName))
                            {
                                lastName = lastName.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(middle))
                            {
                                middle = middle.Replace("\0", "");
                            }

                            // A recovered row with no first, last or middle name is skipped, even
                            // if other columns such as organization or note have text.
                            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(middle))
                            {
                                continue;
                            }

                            ContactModel model = new ContactModel();
                            model.IsDeleteData = true;
                            model.DisplayName = GetTextColumnData(tableName, "displayname", i);
                            model.FirstName = firstName;
                            model.LastName = lastName;
                            model.MiddleName = middle;
                            model.NickName = GetTextColumnData(tableName, "nickname", i);
                            model.Company = GetTextColumnData(tableName, "organization", i);
                            model.Department = GetTextColumnData(tableName, "department", i);
                            model.JobTitle = GetTextColumnData(tableName, "jobtitle", i);
                            model.Note = GetTextColumnData(tableName, "note", i);
                            // Birthday is read with the 64-bit integer getter, not the double
                            // conversion used for live rows.
                            model.BirthDay = GetInt64ColumnData(tableName, "birthday", i);
                            modelList.Add(model);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one recovered row is logged and the loop moves on to
                            // the next index.
                            SysLog.LogMessager.WriteInfo(string.Format("query sigle ABPerson(delete) error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", tableName));
                }
            }

            // Cleanup runs whether or not the table was ready, so each pass frees what it loaded
            // before the next pass starts.
            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }

        /// <summary>
        /// 查询已经删除的数据 - 多值属性
        /// </summary>
        public void QueryDeletedMultiValue(List<ContactModel> modelList)
        {
            if (modelList == null)
            {
                modelList = new List<ContactModel>();
            }

            if (string.IsNullOrEmpty(resolvePath))
            {
                SysLog.LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            string tableName = "ABMultiValue";
            if (OpenDBCon())
            {
                QueryTablePragma(tableName);
                CloseDBCon();
            }

            string[] columName = { "record_id", "value", "identifier", "label", "property" };
            List<SqlitePragma> sqlitePragmaList = SearchColumnsInfo(columName);
            if (sqlitePragmaList == null || sqlitePragmaList.Count <= 0)
            {
                SysLog.LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }

            if (TableIsReady(tableName))
            {
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setValidRule = dllInvoke.Invoke("SetValidRule", typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule))
                    as DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule;

                foreach (SqlitePragma item in sqlitePragmaList)
                {
                    if (item.SearchName == "value")
                    {
                        // The value column gets a single-space rule. The property column gets the
                        // codes 3, 4, 12, 22 and 23 joined by "*", with "*" as the separator
                        // argument; these are the same codes the switch below handles explicitly.
                        setValidRule(item.ColumnId, " ", null);
                    }
                    else if (item.SearchName == "property")
                    {
                        setValidRule(item.ColumnId, "3*4*12*22*23 ", "*");
                    }
                    else
                    {
                        setValidRule(item.ColumnId, "", null);
                    }
                }

                int count = GetTableRows(tableName);

                if (count > 0)
                {
                    // Recovered rows are grouped by record_id, so all details of one deleted
                    // person end up on one placeholder contact.
                    Dictionary<int, ContactModel> dic = new Dictionary<int, ContactModel>();
                    for (int i = 1; i <= count; i++)
                    {
                        try
                        {
                            int recordId = GetInt32ColumnData(tableName, "record_id", i);
                            // Rows with record_id 0 or an empty value are skipped before any model
                            // is built.
                            if (recordId == 0)
                            {
                                continue;
                            }

                            string value = GetTextColumnData(tableName, "value", i);
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }

                            ContactDetailModel model = new ContactDetailModel();
                            model.RecordId = recordId;
                            model.Identifier = GetInt32ColumnData(tableName, "identifier", i);
                            model.Label = "Other";
                            // Uses the label list loaded by QueryAllValue, with the same 1-based
                            // rule. If that list was never loaded, the label stays "Other".
                            int index = GetInt32ColumnData(tableName, "label", i);
                            if (labelList != null && index > 0 && index <= labelList.Count)
                            {
                                model.Label = labelList[index - 1];
                            }
                            model.Value = value;

                            model.Property = GetInt32ColumnData(tableName, "property", i);
                            // There is no case for 5 or 13, so an address or IM row that reaches
                            // this point is classed as Phone, like any other unlisted code.
                            switch (model.Property)
                            {
                                case 3://电话号码
                                    model.ContentType = ContactContentType.Phone;
                                    break;
                                case 4://邮箱
                                    model.ContentType = ContactContentType.Email;
                                    break;
                                case 12://周年纪念日
                                    model.ContentType = ContactContentType.Anniversary;
                                    if (model.Value != null)
                                    {
                                        try
                                        {
                                            // A value that is not numeric leaves the anniversary
                                            // with Date 0 instead of stopping the row.
                                            model.Date = Convert.ToDouble(model.Value);
                                        }
                                        catch
                                        {
                                            model.Date = 0;
                                        }
                                    }
                                    break;
                                case 22://URL
                                    model.ContentType = ContactContentType.Url;
                                    break;
                                case 23://相关人
                                    model.ContentType = ContactContentType.Relation;
                                    break;
                                default:
                                    model.ContentType = ContactContentType.Phone;
                                    break;
                            }

                            // The first row for a record_id creates a placeholder contact whose
                            // first name comes from a language resource; later rows append to it.
                            // For example, record ids 7, 7 and 9 give two contacts, the first with
                            // two details. Grouping happens only within this pass, so a record_id
                            // that matches a live contact still makes a separate contact.
                            if (!dic.ContainsKey(recordId))
                            {
                                ContactModel contactModel = new ContactModel();
                                contactModel.FirstName = DataRecovery.Utilities.LanguageResManager.GetResourceValue("text_Common_id_12");
                                contactModel.IsDeleteData = true;
                                contactModel.ContactDetailList = new List<ContactDetailModel>();
                                contactModel.ContactDetailList.Add(model);
                                dic.Add(recordId, contactModel);
                            }
                            else
                            {
                                dic[recordId].ContactDetailList.Add(model);
                            }
                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo(string.Format("query sigle ABMultiValue(delete) error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }

                    }
                    // Placeholder contacts are added in the dictionary's enumeration order after
                    // all rows have been read.
                    if (dic != null && dic.Count > 0)
                    {
                        foreach (KeyValuePair<int, ContactModel> item in dic)
                        {
                            if (item.Value != null)
                            {
                                modelList.Add(item.Value);
                            }
                        }
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", tableName));
                }
            }

            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }

        /// <summary>
        /// 查询已经删除的地址数据
        /// </summary>
        private void QueryDeletedAddress(List<ContactModel> modelList)
        {
            if (modelList == null)
            {
                modelList = new List<ContactModel>();
            }

            if (string.IsNullOrEmpty(resolvePath))
            {
                SysLog.LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            string tableName = "ABMultiValueEntry";
            if (OpenDBCon())
            {
                QueryTablePragma(tableName);
                CloseDBCon();
            }

            string[] columName = { "parent_id", "key", "value" };
            List<SqlitePragma> sqlitePragmaList = SearchColumnsInfo(columName);
            if (sqlitePragmaList == null || sqlitePragmaList.Count <= 0)
            {
                SysLog.LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }

            if (TableIsReady(tableName))
            {
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setValidRule = dllInvoke.Invoke("SetValidRule", typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule))
                    as DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule;

                foreach (SqlitePragma item in sqlitePragmaList)
                {
                    if (item.SearchName == "key")
                    {
                        // The key column gets the list 1, 2, 3, 4, 5 and 8 joined by "*", which
                        // are the same keys the switch below maps to address parts.
                        setValidRule(item.ColumnId, "1*2*3*4*5*8", "*");
                    }
                    else if (item.SearchName == "value")
                    {
                        setValidRule(item.ColumnId, " ", null);
                    }
                    else
                    {
                        setValidRule(item.ColumnId, "", null);
                    }
                }

                int count = GetTableRows(tableName);

                if (count > 0)
                {
                    Dictionary<int, ContactDetailModel> dic = new Dictionary<int, ContactDetailModel>();
                    for (int i = 1; i <= count; i++)
                    {
                        try
                        {
                            // parent_id is not checked for 0 here, so rows with that id are
                            // grouped together like any other id.
                            int parentId = GetInt32ColumnData(tableName, "parent_id", i);
                            int key = GetInt32ColumnData(tableName, "key", i);
                            string value = GetTextColumnData(tableName, "value", i);
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }


                            // Entries are grouped by parent_id so that the country, street, city
                            // and similar parts of one address land on one ContactDetailModel. A later row
                            // with the same key overwrites the earlier part.
                            if (!dic.ContainsKey(parentId))
                            {
                                ContactDetailModel model = new ContactDetailModel();
                                dic.Add(parentId, model);
                            }
                            switch (key)
                            {
                                case 1:
                                    dic[parentId].Country = value;
                                    break;
                                case 2:
                                    dic[parentId].Street = value;
                                    break;
                                case 3:
                                    dic[parentId].PotalCode = value;
                                    break;
                                case 4:
                                    dic[parentId].City = value;
                                    break;
                                case 5:
                                    dic[parentId].State = value;
                                    break;
                                case 8:
                                    dic[parentId].CountryCode = value;
                                    break;
                                default:
                                    break;
                            }

                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo(string.Format("query sigle ValueModel-ABMultiValueEntry(delete) error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                    // An address group becomes a contact only if it has a country, street, city or
                    // state. A group holding only a postal code or country code is dropped.
                    if (dic != null && dic.Count > 0)
                    {
                        foreach (KeyValuePair<int, ContactDetailModel> item in dic)
                        {
                            if (item.Value != null)
                            {
                                if (!string.IsNullOrEmpty(item.Value.Country) || !string.IsNullOrEmpty(item.Value.Street)
                                    || !string.IsNullOrEmpty(item.Value.City) || !string.IsNullOrEmpty(item.Value.State))
                                {
                                    // Each recovered address gets its own placeholder contact with
                                    // the resource first name; it is not linked to any live or
                                    // recovered person.
                                    ContactModel model = new ContactModel();
                                    model.FirstName = DataRecovery.Utilities.LanguageResManager.GetResourceValue("text_Common_id_12");
                                    model.IsDeleteData = true;
                                    model.ContactDetailList = new List<ContactDetailModel>();
                                    model.ContactDetailList.Add(item.Value);
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", tableName));
                }
            }

            // Releases the table and library loaded for this last pass, after the grouped
            // addresses have been added to the list.
            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }


    }
}
