/*
 * Checks that a backup's manifest database is consistent: for every row of its files table, the
 * stored fileID must equal the lowercase hex SHA-1 of domain + "-" + relativePath. CheckBackup
 * finds the manifest, opens it with System.Data.SQLite, reads the rows and calls GetHash for each
 * one. Every mismatch is logged, and one backup-failure analytics action is sent if any row
 * mismatched. All messages go through WriteLog, which adds a common prefix.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ToolsBag.GoogleTracing;

namespace SqliteDAO.Utility
{
    public class BackupCheckTool
    {
        public void CheckBackup(string backupPath)
        {
            // A null, empty or missing folder returns at once without logging anything.
            if (string.IsNullOrEmpty(backupPath) || !Directory.Exists(backupPath))
            {
                return;
            }
            string manifestDbPath = Path.Combine(backupPath, "Manifest.db");
            // Manifest.db is preferred and Manifest.mbdb is tried only when it is absent; if
            // neither exists, the method ends without a log entry.
            if (!File.Exists(manifestDbPath))
            {
                manifestDbPath = Path.Combine(backupPath, "Manifest.mbdb");
            }
            if (File.Exists(manifestDbPath))
            {
                this.WriteLog("check backup is available: path-" + backupPath);
                bool isInvalid = false;
                // The connection is assigned before Open, so if Open throws, conn is still
                // non-null and the query block runs; that failure lands in the second catch and is
                // logged there.
                SQLiteConnection conn = null;
                try
                {
                    conn = new SQLiteConnection("Data Source = " + manifestDbPath + "; Version = 3;");
                    conn.Open();
                }
                catch (Exception error)
                {
                    this.WriteLog("open database failed: message-" + error.Message);
                }
                if (conn != null)
                {
                    try
                    {
                        using (SQLiteCommand command = new SQLiteCommand(conn))
                        {
                            command.CommandText = "select fileID, domain,relativePath from files";
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // fileID is lowercased because GetHash emits lowercase
                                        // hex. A NULL column arrives as DBNull, whose text is
                                        // empty, so such a row fails the comparison.
                                        string id = reader["fileID"]?.ToString().ToLower();
                                        string domainStr = reader["domain"]?.ToString();
                                        string relativePathStr = reader["relativePath"]?.ToString();
                                        // Example: domain "HomeDomain" and relativePath
                                        // "Library/a.db" are hashed as the single string
                                        // "HomeDomain-Library/a.db".
                                        string md5Text = GetHash(domainStr + "-" + relativePathStr);
                                        if (id != md5Text)
                                        {
                                            isInvalid = true;
                                            this.WriteLog(domainStr + "-" + relativePathStr + ": id-" + id + "; read id-" + md5Text);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        this.WriteLog("query database failed: message-" + error.Message);
                    }
                    conn.Close();
                }
                // Only one analytics action is sent per check, however many rows mismatched.
                if (isInvalid)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.BackupFailure, "Backup Verification", "Has Wrong Record", null, false);
                }
                this.WriteLog($"check backup is available: {!isInvalid}");
            }
        }

        /// <summary>
        /// SHA-1 yields 20 bytes, each written as two lowercase hex digits by "x2" (byte 10 becomes
        /// "0a"), which gives a 40-character string; any exception is logged and the empty string
        /// is returned instead.
        /// </summary>
        public string GetHash(string str)
        {
            string md5Text = "";
            try
            {
                SHA1CryptoServiceProvider md5 = new SHA1CryptoServiceProvider();
                byte[] input = System.Text.Encoding.UTF8.GetBytes(str);
                byte[] output = md5.ComputeHash(input);
                string md5Str = "";
                for (int i = 0; i < output.Length; i++)
                    md5Str += output[i].ToString("x2");
                md5Text = md5Str.ToLower();
            }
            catch (Exception error)
            {
                this.WriteLog("get md5 failed: message-" + error.Message);
            }
            return md5Text;
        }

        private void WriteLog(string msg)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("<Check iOS Backup> " + msg);
        }
    }
}
