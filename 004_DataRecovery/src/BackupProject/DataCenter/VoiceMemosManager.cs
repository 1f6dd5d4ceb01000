/*
 * Reads voice-memo rows from the ZRECORDING table of a SQLite database and finds a local copy of
 * each recording's audio file. The connection helpers come from the base class. The constructor
 * reads the recover mode from the main window view model once and creates a nested temp folder.
 * QueryData opens the connection and reads each row. It then resolves RealPath in one of two ways:
 * by matching the file name against the manifest entries, or, in Advance mode, by downloading the
 * file over SFTP into that temp folder. Finally it closes the connection.
 */
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.Utilities;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ToolsBag.SysLog;
using ToolsBag.BackupTools;

namespace BackupProject.DataCenter
{
    public class VoiceMemosManager : AbstractDataDB
    {
        /// <summary>
        /// Searched by file path during QueryData; the FileBackUpPath of the first matching entry
        /// becomes a row's local file.
        /// </summary>
        private List<ManifestDataModel> _manifestDatas;
        private SFTPClient _sftpClient;
        /// <summary>
        /// Stays Other when no main window view model exists; it is read only in the constructor,
        /// so later changes in the window don't reach this instance.
        /// </summary>
        private RecoverType _recoverType = RecoverType.Other;
        private string _voicemomePath = "";

        public VoiceMemosManager(string dbPath, List<ManifestDataModel> manifestDatas, SFTPClient sftpClient)
            : base(dbPath)
        {
            var mainWindowManager = MainWindowManager.getInstence();
            if (mainWindowManager.MainWindowViewModelObj != null)
            {
                _recoverType = mainWindowManager.MainWindowViewModelObj.recoverType;
            }
            _manifestDatas = manifestDatas;
            _sftpClient = sftpClient;
            // The temp folder is created here, whatever the mode, so directory errors surface from
            // the constructor rather than from QueryData.
            _voicemomePath = GetVoiceMomeTempFolder();
            LogMessager.WriteInfo("--------------Query VoiceMemos Datas---------------");

        }
        /// <summary>
        /// Builds the system temp path, then calriVio, PhoneRescue and VoiceMomes beneath it, one
        /// level at a time, creating each level that is missing, and returns the deepest path.
        /// </summary>
        private string GetVoiceMomeTempFolder()
        {
            string tempPath = Path.GetTempPath();
            tempPath = Path.Combine(tempPath, "calriVio");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            tempPath = Path.Combine(tempPath, "PhoneRescue");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            tempPath = Path.Combine(tempPath, "VoiceMomes");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Returns null, not an empty list, when the connection fails to open, the table is missing
        /// or the table has no rows; otherwise it returns one model per row kept.
        /// </summary>
        public List<VoiceMemosModel> QueryData()
        {
            List<VoiceMemosModel> voiceMemosModelList = null;
            if (OpenDBCon())
            {
                if (CheckTableExist("ZRECORDING"))
                {
                    // Column order matters: ZDATE and ZDURATION are read below by ordinal 1 and 2.
                    string sqlQuery = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH from ZRECORDING";
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlQuery, dbConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // The list exists only once rows are present, which is why an
                                // empty table still yields null.
                                voiceMemosModelList = new List<VoiceMemosModel>();
                                while (reader.Read())
                                {
                                    VoiceMemosModel voiceMemosModel = new VoiceMemosModel();

                                    voiceMemosModel.ZPK = reader["Z_PK"] != null ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    // A NULL ZDATE is read as an empty nullable double, which formats
                                    // to an empty string, so the test below skips it.
                                    var date = reader.IsDBNull(1) ? (double?)null : reader.GetDouble(1);
                                    if (!string.IsNullOrEmpty(date.ToString()))
                                    {
                                        // Date and Duration keep their default of 0 when the
                                        // column is NULL.
                                        voiceMemosModel.Date = reader.GetDouble(1);
                                    }
                                    var temp=reader.IsDBNull(2) ? (double?)null : reader.GetDouble(2);
                                    if (!string.IsNullOrEmpty(temp.ToString()))
                                    {
                                        voiceMemosModel.Duration = reader.GetDouble(2);
                                    }
                                    // A DBNull value formats to an empty string, so Path and Name
                                    // become "" for NULL columns.
                                    voiceMemosModel.Path = reader["ZPATH"] != null ? reader["ZPATH"].ToString() : "";
                                    string recordName = reader["ZCUSTOMLABEL"] != null ? reader["ZCUSTOMLABEL"].ToString() : "";
                                    voiceMemosModel.Name = recordName;
                                    // For example, a Path of
                                    // "/var/mobile/Media/Recordings/abc.m4a" gives "abc.m4a",
                                    // which is then matched against manifest paths containing
                                    // "/Recordings/abc.m4a".
                                    string fileName = Path.GetFileName(voiceMemosModel.Path);
                                    // Device, Backup, iCloud and the enum default all take the manifest
                                    // route. Rows whose backup file cannot be found are skipped
                                    // and are left out of the result.
                                    if (_recoverType==RecoverType.Device||_recoverType==default(RecoverType)||_recoverType==RecoverType.Backup||_recoverType==RecoverType.iCloud)
                                    {
                                        var mmList = _manifestDatas.FindAll(m => m.FilePath.Contains("/Recordings/" + fileName));
                                        if (mmList != null && mmList.Count > 0)
                                        {
                                            // FindAll returns an empty list, never null, when
                                            // nothing matches; only the first match is used when
                                            // several entries contain the name.
                                            voiceMemosModel.RealPath = mmList.First().FileBackUpPath;
                                        }
                                        if (string.IsNullOrEmpty(voiceMemosModel.RealPath)) continue;
                                        if (!File.Exists(voiceMemosModel.RealPath)) continue;
                                    }
                                    else
                                    {
                                        // In any other mode the row is kept with an empty
                                        // RealPath.
                                        if(_recoverType==RecoverType.Advance)
                                        {
                                            if (_sftpClient==null)
                                            {
                                                // Without a client the loop stops entirely: this row
                                                // and all rows after it are dropped, while rows
                                                // added earlier stay in the list.
                                                break;
                                            }
                                            // Every occurrence of "var" is replaced, so
                                            // "/var/mobile/Media/Recordings/x.m4a" becomes
                                            // "/mnt2/mobile/Media/Recordings/x.m4a".
                                            string newPath = voiceMemosModel.Path.Replace("var","mnt2");
                                            // If the remote file is missing, the row is still
                                            // added with an empty RealPath.
                                            if (_sftpClient.Exsit(newPath))
                                            {
                                                string realPath="";
                                                bool isSuccess = false;
                                                string name = System.IO.Path.GetFileName(newPath);
                                                try
                                                {
                                                    // The local copy is named by the bare file name
                                                    // only, so two recordings with the same name land on
                                                    // the same local path.
                                                    realPath = System.IO.Path.Combine(_voicemomePath, name);
                                                    _sftpClient.DownloadFile(newPath, realPath);
                                                    isSuccess = true;
                                                }
                                                catch (Exception exception)
                                                {
                                                    isSuccess = false;
                                                    // A failed download is only logged, and the row is
                                                    // kept with RealPath empty.
                                                    LogMessager.WriteInfo(string.Format("download file from sftp error!---StackTrace:{0}---Message:{1}",exception.StackTrace,exception.Message));
                                                }

                                                if (isSuccess)
                                                {
                                                    voiceMemosModel.RealPath = realPath;
                                                }

                                            }
                                        }
                                    }


                                    voiceMemosModelList.Add(voiceMemosModel);
                                }
                            }
                        }
                    }

                }
                // The connection is closed only when it was opened.
                CloseDBCon();
            }
            LogMessager.WriteInfo("--------------Query VoiceMemos Datas End---------------");

            return voiceMemosModelList;
        }

        /// <summary>
        /// With no label, returns the text after the last '/' in path, e.g. "/a/b.m4a" gives
        /// "b.m4a"; when the result is empty, a localized resource string is returned instead.
        /// </summary>
        private string GetName(string recordName, string path)
        {
            string name = "";

            if (string.IsNullOrEmpty(recordName))
            {
                if (!string.IsNullOrEmpty(path))
                {
                    name = path.Substring(path.LastIndexOf('/') + 1);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(path))
                {
                    int findIndex = path.LastIndexOf('.');
                    if (findIndex >= 0)
                    {
                        name += path.Substring(findIndex);
                    }
                }
            }
            if (string.IsNullOrEmpty(name))
            {
                name = LanguageResManager.GetResourceValue("text_Common_id_12");
            }
            return name;
        }
    }

    /// <summary>
    /// One ZRECORDING row plus the resolved local file: Path is the path stored in the database,
    /// and RealPath stays "" until QueryData finds or downloads the file.
    /// </summary>
    public class VoiceMemosModel
    {
        private int _zpk;
        private string _path = "";
        private string _realPath = "";
        private string _name = "";
        private double _date;
        private double _duration;

        /// <summary>
        /// 主键
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }
        /// <summary>
        /// 语音备忘录路径
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        /// <summary>
        /// 语音备忘录实际路径
        /// </summary>
        public string RealPath
        {
            get { return _realPath; }
            set { _realPath = value; }
        }
        /// <summary>
        /// 语音备忘录名字
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// 创建日期
        /// </summary>
        public double Date
        {
            get { return _date; }
            set { _date = value; }
        }
        /// <summary>
        /// 语音备忘录时长
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
    }
}
