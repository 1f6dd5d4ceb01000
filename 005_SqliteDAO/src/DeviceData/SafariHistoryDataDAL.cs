/*
 * Reads Safari browsing history from a History.db taken from a backup path or given directly,
 * producing a list of visits and a list of deleted records recovered from the database. One of the
 * two Init methods must run first to set dbPath, which every query then opens. QueryDataBaseData
 * fills SafariHistoryList, folding repeat visits into one entry. QueryDataBaseDelData picks the
 * table and columns through QueryCareTableModel, then hands GetResultJson to the shared
 * deleted-data scanner as the callback that turns each recovered row into a model. Deleted records
 * whose URL already appears in either list are dropped, so running the live query first lets it
 * filter deleted results.
 */
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Safari浏览器历史记录（History.db）：读取历史记录和已删除的记录
    /// </summary>
    public class SafariHistoryDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Set by the constructor; when it is null, isOverTenVersion is left as it was.
        /// </summary>
        private Version _iOSVersion;

        public List<SafariHistoryModel> SafariHistoryList { get; set; }

        public List<SafariHistoryModel> SafariHistoryDelItemList { get; set; }

        public List<SafariHistoryModel> AddSafariHistoryItem { get; set; }

        public delegate void AnalysisProgressHanlder(SafariHistoryModel historyItem);

        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Key naming the history database; InitNormalDataBase sets it before the backup lookup
        /// that uses it.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// Path of the database file that every query opens; it stays empty until an Init method
        /// sets it.
        /// </summary>
        public string dbPath = "";

        public SafariHistoryDataDAL(Version iOSVersion)
        {
            this._iOSVersion = iOSVersion;
        }

        #region IDataBase Member

        public bool InitNormalDataBase(string backupPath)
        {
            this.dbKeyName = DataBaseKeyName.SAFARIHISTORY_DB_NAME;
            if (this._iOSVersion != null)
            {
                // Only the major version counts, so 10.0 and later set the flag.
                this.isOverTenVersion = this._iOSVersion.Major >= 10;
            }
            dbPath = BackupChangeDataBase(DBTypeEnum.SafariHistory, backupPath, dbKeyName);
            // Succeeds only if a path came back and that file is on disk.
            return !string.IsNullOrEmpty(dbPath) && File.Exists(dbPath);
        }

        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            // A null map, or one without a SafariHistory entry, fails. Otherwise the mapped path
            // is used as given, with no file check.
            if (dictPath == null || !dictPath.ContainsKey(DBTypeEnum.SafariHistory))
            {
                return false;
            }
            dbPath = dictPath[DBTypeEnum.SafariHistory];
            return true;
        }

        /// <summary>
        /// 查询历史记录：每条访问记录（history_visits）连同它的网址（history_items）
        /// </summary>
        public bool QueryDataBaseData()
        {
            // The list is created once and kept across calls, so new rows join whatever earlier
            // calls left in it.
            if (SafariHistoryList == null)
            {
                SafariHistoryList = new List<SafariHistoryModel>();
            }
            LogMessager.WriteInfo("---------Query Safari History Data-----------");
            if (!OpenDBCon(dbPath, true))
            {
                return false;
            }
            // If either table is missing, the query is skipped and the method still returns true
            // with whatever the list holds.
            if (this.CheckTableExist("history_items") && this.CheckTableExist("history_visits"))
            {
                // Each visit joins its item for the URL and counts. The two left joins follow
                // redirect_source to the source visit and its item's URL, giving a null source_url
                // when there is none. Ascending visit_time order matters for the merge below.
                string sql = "select i.id,i.url,i.domain_expansion,i.visit_count,i.daily_visit_counts,v.title,v.visit_time,v.redirect_source,v.redirect_destination,s.url as source_url "
                    + "from history_visits v join history_items i on v.history_item=i.id "
                    + "left join history_visits sv on v.redirect_source=sv.id left join history_items s on sv.history_item=s.id order by v.visit_time";
                using (SQLiteCommand cmd = new SQLiteCommand(sql, this.dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Lets the caller pause or skip between rows. A skip ends the loop,
                            // but the connection is still closed and true returned.
                            this.CheckSuspendThread();
                            if (this.IsSkip)
                                break;
                            SafariHistoryModel data = new SafariHistoryModel();
                            // Missing values get sentinels: -1 for ids, "--" for the URL, 1 for
                            // the visit count and 0 for the visit time.
                            data.RowId = reader["id"] != DBNull.Value ? Convert.ToInt32(reader["id"]) : -1;
                            data.RedirectDistinationUrl = reader["url"] != DBNull.Value ? reader["url"].ToString() : "--";
                            data.DomainExpansion = reader["domain_expansion"] != DBNull.Value ? reader["domain_expansion"].ToString() : "";
                            data.VisitCount = reader["visit_count"] != DBNull.Value ? Convert.ToInt32(reader["visit_count"]) : 1;
                            // A value that is not a blob becomes null through the as cast.
                            data.DailiyVisitCount = reader["daily_visit_counts"] as byte[];
                            // A null or empty title leaves Title at the model's default, so
                            // untitled visits to one URL still fold together.
                            if (reader["title"] != DBNull.Value && !string.IsNullOrEmpty(reader["title"].ToString()))
                            {
                                data.Title = reader["title"].ToString();
                            }
                            data.LastVisitDate = reader["visit_time"] != DBNull.Value ? Convert.ToDouble(reader["visit_time"]) : 0;
                            data.RedirectSourceId = reader["redirect_source"] != DBNull.Value ? Convert.ToInt32(reader["redirect_source"]) : -1;
                            data.RedirectDestinationId = reader["redirect_destination"] != DBNull.Value ? Convert.ToInt32(reader["redirect_destination"]) : -1;
                            data.RedirectSourceUrl = reader["source_url"] != DBNull.Value ? reader["source_url"].ToString() : "";

                            // 同一网址同一标题的多次访问只保留最后一次
                            SafariHistoryModel same = SafariHistoryList.Find(h => h.RedirectDistinationUrl == data.RedirectDistinationUrl && h.Title == data.Title);
                            if (same != null)
                            {
                                // Rows arrive in visit_time order, so the kept entry ends with its
                                // latest visit time while its other fields stay from the earliest
                                // visit. For example, visits at 100 and 250 give one entry with
                                // LastVisitDate 250.
                                same.LastVisitDate = data.LastVisitDate;
                                continue;
                            }
                            SafariHistoryList.Add(data);
                            // Progress is raised only for new entries, not for merged repeats.
                            if (AnalysisProgressEvent != null)
                            {
                                AnalysisProgressEvent(data);
                            }
                        }
                    }
                }
            }
            this.CloseDBCon(true);
            LogMessager.WriteInfo("Get Safari History data count:" + SafariHistoryList.Count);
            return true;
        }

        public override T QueryCompareSimplifyData<T>()
        {
            // No simplified compare data is built for this table; the type's default is returned.
            return default(T);
        }

        /// <summary>
        /// Uses history_items as the table to scan. The url column's index becomes careColumnArray
        /// for the scanner, and tableDelModels lists the four columns a recovered row is mapped
        /// from; the result is true only if both lookups found columns.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            bool isok = false;
            if (this.OpenDBCon(dbPath, true))
            {
                base.tableName = "history_items";
                List<TableModel> careList = base.QueryTableColumnIndex(new List<string> { "url" }, base.tableName);
                if (careList != null && careList.Count > 0)
                {
                    base.careColumnArray = careList.Select(t => t.Cid).ToArray();
                    base.careLen = careList.Count;
                    this.tableDelModels = base.QueryTableColumnIndex(new List<string> { "url", "domain_expansion", "visit_count", "daily_visit_counts" }, base.tableName);
                    isok = this.tableDelModels != null && this.tableDelModels.Count > 0;
                }
                this.CloseDBCon(true);
            }
            return isok;
        }

        /// <summary>
        /// 查询已删除的历史记录
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            if (SafariHistoryDelItemList == null)
            {
                SafariHistoryDelItemList = new List<SafariHistoryModel>();
            }
            if (this.QueryCareTableModel())
            {
                // The scanner gets the database, table and url column index and calls
                // GetResultJson with its findings; its return value becomes this method's.
                return DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, this.GetResultJson, base.careColumnArray, base.careLen);
            }
            return false;
        }

        /// <summary>
        /// 把找到的删除记录（每条一组列）转成历史记录
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return;
            DelDataSingleStand del = DelDataSingleStand.CreateInstence();
            // Each dictionary value is one recovered row's list of columns; the keys are not used.
            var jsonModels = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (jsonModels == null)
                return;
            foreach (var columnList in jsonModels.Values)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                    break;
                var current = new SafariHistoryModel() { IsDeleteData = true };
                // For each wanted column, the value whose columnIndex matches its cid is converted
                // from hex text. It is written to the property whose PropertyMappingAttribute
                // name, lowercased, equals the column name; a type mismatch leaves that property
                // unset.
                foreach (var item in tableDelModels)
                {
                    var tempColumn = columnList.Find(t => t.columnIndex == item.Cid);
                    var tempValue = tempColumn != null ? del.ConvertColumnHexTextToObject(tempColumn, true) : null;
                    if (tempValue == null)
                        continue;
                    foreach (var p in current.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        var attribute = p.GetCustomAttributes(typeof(PropertyMappingAttribute), true).FirstOrDefault() as PropertyMappingAttribute;
                        if (attribute != null && attribute.MatchName.ToLower() == item.Name)
                        {
                            if (del.CheckPropertyTypeIsEqual(p, tempValue))
                            {
                                // String values pass through FilterTextContent before being set.
                                p.SetValue(current, p.PropertyType == typeof(string) ? CommonTool.FilterTextContent(tempValue.ToString()) : tempValue, null);
                            }
                            break;
                        }
                    }
                }
                // Rows with no recovered URL, or with the "--" placeholder, are dropped.
                if (string.IsNullOrEmpty(current.RedirectDistinationUrl) || current.RedirectDistinationUrl == "--")
                    continue;
                // A record is kept only if its URL is in neither list; unlike the live query, the
                // title is not compared.
                if (SafariHistoryDelItemList.Find(h => h.RedirectDistinationUrl == current.RedirectDistinationUrl) == null
                    && (SafariHistoryList == null || SafariHistoryList.Find(h => h.RedirectDistinationUrl == current.RedirectDistinationUrl) == null))
                {
                    SafariHistoryDelItemList.Add(current);
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(current);
                    }
                }
            }
            // Logs the list's running total after each callback.
            LogMessager.WriteInfo("Get deleted Safari History data count:" + SafariHistoryDelItemList.Count);
        }

        #endregion
    }
}
