/*
 * Reads voicemail records from an iOS-style backup database and copies chosen voicemail rows from
 * a source backup into a target one. For reading, InitNormalDataBase (or InitDFUDataBase) sets
 * dbPath, and the normal path also sets the backup file records and currentPath. QueryDataBaseData
 * then opens the database, fills VoiceMailList through QueryData and closes it again. QueryData
 * keeps only rows whose .amr audio file GetVoiceMailDBPath can find on disk, and raises
 * AnalysisProgressEvent for each kept row. For merging, GetSourceBackupInfo builds sourceDBPath
 * from dbKeyName, which is set only in InitNormalDataBase, so that call has to come first.
 * InsertRecoverData then copies rows by ROWID inside one transaction and records old-to-new audio
 * file names in voiceMailAttaList.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using ToolsBag.BackupTools;
using ToolsBag.SysLog;

using SqliteDAO.Interface;
using SqliteDAO.Model;
using System.Data.SQLite;
namespace SqliteDAO.DeviceData
{
    public class VoiceMailDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Target backup version given to the constructor. It chooses the insert column set and the
        /// receiver value in InsertRecoverData.
        /// </summary>
        private Version _version;
        /// <summary>
        /// Source backup version, set by GetSourceBackupInfo. It decides the source folder layout
        /// and which select is used.
        /// </summary>
        public Version _sourceVersion;

        /// <summary>
        /// Backup file key of the voicemail database. It is combined with the backup folder to
        /// locate the database file.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// Must be non-null before QueryData runs, because QueryData adds to it without creating
        /// it. QueryDataBaseData creates it when needed.
        /// </summary>
        public List<VoiceMailModel> VoiceMailList { get; set; }

        public string dbPath = "";
        public string sourceDBPath = "";

        /// <summary>
        /// Backup file records. GetVoiceMailDBPath searches them to map a voicemail to its stored
        /// file key.
        /// </summary>
        public List<MBFileRecord> mbFileRecords;
        public string currentPath = "";

        /// <summary>
        /// Maps a source audio name such as "/42.amr" to the name the copied row's audio should
        /// have in the target, such as "/15.amr". Each key is stored once.
        /// </summary>
        public Dictionary<string, string> voiceMailAttaList = new Dictionary<string, string>();

        public List<VoiceMailModel> AddVoiceMailItems { get; set; }

        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public VoiceMailDataDAL(Version version)
        {
            _version = version;
        }

        public List<VoiceMailModel> QueryData()
        {
            LogMessager.WriteInfo("--------------Query VoiceMail Datas---------------");
            if (CheckTableExist("voicemail"))
            {
                // Reads every column, because the optional ones (callback_num, date, duration,
                // trashed_date, expiration) are read by name below.
                using (var cmd = new SQLiteCommand("select * from voicemail", dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // CheckSuspendThread is called before each row, and IsSkip stops
                                // the loop. Rows collected before the stop stay in VoiceMailList.
                                CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }

                                VoiceMailModel item = new VoiceMailModel();

                                // Text columns default to "" and rowid defaults to 0. The numeric
                                // columns below are set only when their value is non-empty, so an
                                // empty value leaves the model's default in place.
                                item.RowId = reader["rowid"] != null ? Convert.ToInt32(reader["rowid"]) : 0;
                                item.Sender = reader["sender"] != null ? reader["sender"].ToString() : "";
                                item.RemoteUid = reader["remote_uid"] != null ? reader["remote_uid"].ToString() : "";
                                item.Flags = reader["flags"] != null ? reader["flags"].ToString() : "";
                                item.Token = reader["token"] != null ? reader["token"].ToString() : "";

                                if (reader["callback_num"] != null && !string.IsNullOrEmpty(reader["callback_num"].ToString()))
                                {
                                    item.CallbackNum = reader["callback_num"].ToString();
                                }
                                if (reader["date"] != null && !string.IsNullOrEmpty(reader["date"].ToString()))
                                {
                                    item.Date = Convert.ToDouble(reader["date"]);
                                }
                                if (reader["duration"] != null && !string.IsNullOrEmpty(reader["duration"].ToString()))
                                {
                                    item.Duration = Convert.ToDouble(reader["duration"]);
                                }
                                if (reader["trashed_date"] != null && !string.IsNullOrEmpty(reader["trashed_date"].ToString()))
                                {
                                    item.TrashedDate = Convert.ToDouble(reader["trashed_date"]);
                                }
                                if (reader["expiration"] != null && !string.IsNullOrEmpty(reader["expiration"].ToString()))
                                {
                                    item.Expiration = Convert.ToDouble(reader["expiration"]);
                                }

                                this.GetVoiceMailDBPath(item);

                                // A row with no audio file found on disk is dropped. Both the list
                                // and the final count in the log include only rows with a file.
                                if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
                                {
                                    VoiceMailList.Add(item);

                                    if (AnalysisProgressEvent != null)
                                    {
                                        AnalysisProgressEvent(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("VoiceMail row count is empty.");
                        }
                    }
                }
            }
            LogMessager.WriteInfo("Get VoiceMail data count:" + VoiceMailList.Count.ToString());
            LogMessager.WriteInfo("--------------Query VoiceMail Datas End---------------");

            return VoiceMailList;
        }

        /// <summary>
        /// Resolves a voicemail to its audio file in the backup. It fills FilePath, FileName and
        /// FileSize only when a record and a file on disk are both found. Otherwise it leaves the
        /// model unchanged.
        /// </summary>
        public void GetVoiceMailDBPath(VoiceMailModel voicemail)
        {
            string realDir = "";

            MBFileRecord temp = null;
            string domainName = "HomeDomain";
            // The lookup is by remote_uid first, then by rowid. The leading slash keeps "/5.amr"
            // from matching "/15.amr" when the path is tested with EndsWith.
            string fileName = "/" + voicemail.RemoteUid + ".amr";
            if (mbFileRecords != null && mbFileRecords.Count > 0)
            {
                temp = mbFileRecords.Find(m => m.Domain == domainName && m.Path.EndsWith(fileName));
            }
            if (temp == null)
            {
                fileName = "/" + voicemail.RowId.ToString() + ".amr";
                if (mbFileRecords != null && mbFileRecords.Count > 0)
                {
                    temp = mbFileRecords.Find(m => m.Domain == domainName && m.Path.EndsWith(fileName));
                }
            }
            if (temp != null && !string.IsNullOrEmpty(currentPath))
            {
                //1.直接在当前路径下的
                realDir = Path.Combine(currentPath, temp.key);
                if (!File.Exists(realDir))
                {
                    //2.两层文件嵌套的
                    realDir = Path.Combine(Path.Combine(currentPath, temp.key.Substring(0, 2)), temp.key);
                }

                // The second candidate uses the first two characters of the key as a subfolder,
                // for example key "abcd" resolves to currentPath/ab/abcd. Only a path that really
                // exists is stored.
                if (File.Exists(realDir))
                {
                    FileInfo file = new FileInfo(realDir);

                    voicemail.FilePath = realDir;
                    // FileName keeps the record's path inside the backup, while FilePath is the
                    // real location on disk.
                    voicemail.FileName = temp.Path;
                    voicemail.FileSize = file.Length;
                }
            }
        }

        /// <summary>
        /// Prepares the target backup for reading. It returns true only when BackupChangeDataBase
        /// yields a path that exists.
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            if (_version != null)
            {
                if (_version.Major >= 10)
                {
                    // This value is set from _version, but the Manifest.db check below sets
                    // isOverTenVersion again either way, so the file's presence decides the final
                    // value.
                    this.isOverTenVersion = true;
                }
                else
                {
                    this.isOverTenVersion = false;
                }
            }

            dbKeyName = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";

            // A backup folder with Manifest.db has its file records read from that database,
            // filtered to HomeDomain. Without it, they are read with mbdb.ReadMBDB.
            if (System.IO.File.Exists(Path.Combine(backupPath, "Manifest.db")))
            {
                isOverTenVersion = true;

                mbFileRecords = CreateManifestMBDBObject(backupPath, "HomeDomain");
            }
            else
            {
                isOverTenVersion = false;

                mbFileRecords = mbdb.ReadMBDB(backupPath);
            }

            currentPath = backupPath;

            dbPath = BackupChangeDataBase(DBTypeEnum.VoiceMail, backupPath, dbKeyName);

            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the database path straight from the dictionary. It returns false for a null
        /// dictionary or a missing VoiceMail entry, and does not check that the file exists.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.VoiceMail))
            {
                dbPath = dictPath[DBTypeEnum.VoiceMail];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true even when the connection cannot be opened. In that case VoiceMailList is
        /// left as it was.
        /// </summary>
        public bool QueryDataBaseData()
        {
            if (this.OpenDBCon(dbPath, true))
            {
                if (VoiceMailList == null)
                {
                    VoiceMailList = new List<VoiceMailModel>();
                }
                this.QueryData();
                this.CloseDBCon(true);
            }

            return true;
        }

        public bool QueryDataBaseDelData()
        {
            return false;
        }
        
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }
        public override bool QueryCareTableModel()
        {
            return false;
        }

        /// <summary>
        /// Builds the source database path from the backup folder and dbKeyName. The file's
        /// existence is not checked, so the result is true whenever the combined path is non-empty.
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            LogMessager.WriteInfo("---------Get voicemail backup info----------");

            _sourceVersion = sourceVersion;           

            bool success = false;
            // Source backups of major version 10 and up keep files in a subfolder named after the
            // first two characters of the key, for example key "abcd" gives
            // sourcebackupPath/ab/abcd. Older ones keep the file directly in the folder.
            if (_sourceVersion.Major >= 10)
            {
                string sourceBackupPath = Path.Combine(sourcebackupPath, dbKeyName.Substring(0, 2));
                sourceDBPath = Path.Combine(sourceBackupPath, dbKeyName);
            }
            else
            {
                sourceDBPath = Path.Combine(sourcebackupPath, dbKeyName);
            }

            if (!string.IsNullOrEmpty(sourceDBPath))
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Copies the voicemail rows whose source ROWIDs are in keyList into the target database,
        /// as one transaction. Any exception rolls back every copied row and resets SuccessCount to
        /// 0.
        /// </summary>
        public void InsertRecoverData(List<int> keyList)
        {
            LogMessager.WriteInfo("InsertRecoverData method,start insert compare voicemail .");

            List<int> keyReplaceIds = keyList;

            // The source is opened with false and the target with true. The matching CloseDBCon
            // calls below use the same flags.
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath, true))
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                        {
                            using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction())
                            {                                
                                string sql = "";
                                // Source databases below major version 12 are read without the
                                // receiver column.
                                if (_sourceVersion.Major < 12)
                                {
                                    sql = @"SELECT ROWID,remote_uid,date,token,sender,callback_num,duration,expiration,trashed_date,flags FROM voicemail where ROWID=@ROWID";
                                }
                                else
                                {
                                    sql = @"SELECT ROWID,remote_uid,date,token,sender,callback_num,duration,expiration,trashed_date,flags,receiver FROM voicemail where ROWID=@ROWID";
                                }
                                

                                string insert_sql = "";
                                if (_version != null)
                                {
                                    // Targets at major version 12 or above also get a receiver
                                    // column, which is bound to an empty string below.
                                    if (_version.Major < 12)
                                    {
                                        insert_sql = @"Insert into voicemail(remote_uid,date,token,sender,callback_num,duration,expiration,trashed_date,flags) 
                                values(@remote_uid,@date,@token,@sender,@callback_num,@duration,@expiration,@trashed_date,@flags)";
                                    }
                                    else
                                    {
                                        insert_sql = @"Insert into voicemail(remote_uid,date,token,sender,callback_num,duration,expiration,trashed_date,flags,receiver) 
                                values(@remote_uid,@date,@token,@sender,@callback_num,@duration,@expiration,@trashed_date,@flags,@receiver)";
                                    }
                                }
                                sourceCmd.CommandText = sql;
                                try
                                {
                                    foreach (int key in keyReplaceIds)
                                    {
                                        // The parameters are cleared on every iteration so the
                                        // named parameter holds only the current key.
                                        sourceCmd.Parameters.Clear();
                                        sourceCmd.Parameters.AddWithValue("@ROWID", key);

                                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                CheckSuspendThread();

                                                // The target parameters are cleared for each row, so
                                                // only this row's values are bound.
                                                targetCmd.Parameters.Clear();
                                                targetCmd.Parameters.AddWithValue("@remote_uid", reader["remote_uid"]);
                                                targetCmd.Parameters.AddWithValue("@date", reader["date"]);
                                                targetCmd.Parameters.AddWithValue("@token", reader["token"]);
                                                targetCmd.Parameters.AddWithValue("@sender", reader["sender"]);
                                                string filename = "/" + reader["remote_uid"].ToString() + ".amr";
                                                // A null callback number is replaced by the sender,
                                                // so the copied row always has a callback value when
                                                // the source has a sender.
                                                targetCmd.Parameters.AddWithValue("@callback_num", (reader["callback_num"] != DBNull.Value ? reader["callback_num"] : reader["sender"]));
                                                targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                                                targetCmd.Parameters.AddWithValue("@expiration", reader["expiration"]);
                                                targetCmd.Parameters.AddWithValue("@trashed_date", reader["trashed_date"]);
                                                targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);

                                                if (_version.Major >= 12)
                                                {
                                                    targetCmd.Parameters.AddWithValue("@receiver", "");
                                                }

                                                // CommandText is set again for every row, because
                                                // after each successful insert it is switched to the
                                                // LAST_INSERT_ROWID select.
                                                targetCmd.CommandText = insert_sql;
                        
                                                if (targetCmd.ExecuteNonQuery() > 0)
                                                {
                                                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                                    int id = Convert.ToInt32(targetCmd.ExecuteScalar());
                                                    // The copied row's audio is renamed after its new
                                                    // rowid. For example, source row 7 with remote_uid
                                                    // 42, inserted as id 15, maps both "/42.amr" and
                                                    // "/7.amr" to "/15.amr". These are the two names
                                                    // GetVoiceMailDBPath tries.
                                                    string replaceFileName = "/" + id.ToString() + ".amr";
                                                    if (!voiceMailAttaList.ContainsKey(filename))
                                                    {
                                                        voiceMailAttaList.Add(filename, replaceFileName);
                                                    }
                                                    else
                                                    {
                                                        // When a name is already mapped, the first mapping
                                                        // is kept and the clash is only logged.
                                                        LogMessager.WriteInfo(string.Format("filename:{0},source path:{1};current path:{2}",filename, voiceMailAttaList[filename], replaceFileName));
                                                    }

                                                    filename = "/" + key.ToString() + ".amr";
                                                    if (!voiceMailAttaList.ContainsKey(filename))
                                                    {
                                                        voiceMailAttaList.Add(filename, replaceFileName);
                                                    }
                                                    else
                                                    {
                                                        LogMessager.WriteInfo(string.Format("filename:{0},source path:{1};current path:{2}", filename, voiceMailAttaList[filename], replaceFileName));
                                                    }

                                                    // SuccessCount counts each inserted row. It only
                                                    // keeps its value if the whole batch commits.
                                                    SuccessCount += 1;
                                                }
                                            }
                                        }
                                    }
                                    tran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    SuccessCount = 0;

                                    LogMessager.WriteInfo("----Error----:Merge insert voicemail error:" + ex.StackTrace.ToString() + ex.Message);
                                    
                                    tran.Rollback();
                                }
                            }
                        }
                    }
                }
                this.CloseDBCon(true);
            }
            // The source connection is closed whether or not it was opened successfully.
            this.CloseDBCon(false);

            LogMessager.WriteInfo("InsertRecoverData method,insert compare voicemail end.");
        }

        /// <summary>
        /// Callback signature for AnalysisProgressEvent. QueryData calls it once for each voicemail
        /// whose audio file was found.
        /// </summary>
        public delegate void AnalysisProgressHanlder(VoiceMailModel voicemailItem);
    }
}
