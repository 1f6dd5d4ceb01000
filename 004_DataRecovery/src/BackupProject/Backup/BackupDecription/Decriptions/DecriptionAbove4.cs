/*
 * Decrypts files from an encrypted device backup folder whose Manifest.plist carries a keybag. The
 * constructor reads the manifest into a Keybag. VerifyPassword must then unlock it and store the
 * password, because DoDecription refuses to run without one. Record metadata comes from
 * mbdb.ReadMBDB; it is loaded on first use and kept in mbFileRecordList. DoDecription filters
 * records down to camera files, message attachments and a fixed set of database files and sorts
 * them into subfolders, while DecryptByDomain and DecryptSingleFile pick records by domain prefix
 * or by backup path. All these routes end in an extraction routine that strips the per-file
 * wrapped key, unwraps it through the keybag and AES-CBC decrypts the file.
 */
using System;
using ToolsBag.BackupTools;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DeviceConnector;
using ToolsBag.Tool;
using ToolsBag.Plist;

namespace BackupProject.Backup.BackupDecription.Decriptions
{
    public class DecriptionAbove4:AbstractDecription
    {
        /// <summary>
        /// Null until CheckRecordList or DecryptSingleFile(string) loads it; after that every call
        /// on this instance reuses it, so a changed backup folder is not reread.
        /// </summary>
        private List<MBFileRecord> mbFileRecordList;
        /// <summary>
        /// Built from the manifest dictionary only when Manifest.plist exists and parses. While it
        /// is null, VerifyPassword returns false and CheckBasicInfo stops DoDecription.
        /// </summary>
        private Keybag kb;

        /// <summary>
        /// The output root is always the application-data path plus "Files", whatever backup folder
        /// is given. The manifest and keybag are read here; the record list is read later.
        /// </summary>
        public DecriptionAbove4(string backupDirPath)
        { 
            this.targetDir = Path.Combine(Tools.GetAPPDATAPath(), "Files");
            this.backupFileDir = backupDirPath;
            GetManifestAndKeybag();
        }

        /// <summary>
        /// Unlocks the keybag with the passcode, and an exception counts as a wrong password. The
        /// password field is set only on success and is cleared on failure, so a failed retry after
        /// a good one also blocks DoDecription.
        /// </summary>
        public override bool VerifyPassword(string password)
        {
            if (kb == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            bool isVerify=false;
            try
            {
                isVerify = kb.UnlockBackupKeybagWithPasscode(password);
            }
            catch (Exception)
            {
                isVerify = false;
            }

            if (isVerify)
            {
                this.password = password;
            }
            else
            {
                this.password = "";
            }
            return isVerify;
        }

        /// <summary>
        /// Runs in this order: CheckBasicInfo, CheckRecordList, BuildTragetDir (which wipes the
        /// output subfolders), PrepareProgressInfo, then ExtractFileByDomain. Each branch that
        /// returns normally raises the completed event once, so listeners are told even when
        /// nothing was extracted.
        /// </summary>
        public override void DoDecription()
        {
            if (CheckBasicInfo())
            {
                if (!CheckRecordList())
                {
                    OnProgressCompletedEvent();
                    return;
                }
                BuildTragetDir();
                List<MBFileRecord> mbfileRecordList = PrepareProgressInfo();
                if (mbfileRecordList != null && mbfileRecordList.Count > 0)
                {
                    ExtractFileByDomain(mbfileRecordList);
                    OnProgressCompletedEvent();
                }
                else
                {
                    OnProgressCompletedEvent();
                }
            }
            else
            {
                OnProgressCompletedEvent();
            }
        }

        /// <summary>
        /// Unlike DoDecription, this checks no password. It writes every record whose domain starts
        /// with domainName into one flat folder named after it, so two records with the same file
        /// name overwrite each other.
        /// </summary>
        public void DecryptByDomain(string domainName)
        {
            if (!CheckRecordList())
            {
                this.OnProgressCompletedEvent();
                return;
            }
            // This is a prefix match: "Media" selects any domain that begins with those letters.
            // The query is lazy, so each Count() call reruns the filter.
            IEnumerable<MBFileRecord> selectRecordList = mbFileRecordList.Where(m => m.Domain.StartsWith(domainName));
            if (selectRecordList != null && selectRecordList.Count() > 0)
            {
                totalFiles = selectRecordList.Count();
                currentFile = 0;
                Directory.CreateDirectory(Path.Combine(targetDir, domainName));
                foreach (MBFileRecord record in selectRecordList)
                {
                    currentFile++;
                    // Once progressBreaked is set, the loop still runs to the end, counting
                    // records but extracting and reporting nothing more.
                    if (!this.progressBreaked)
                    {
                        ExtractSingleFile(record, Path.Combine(targetDir, domainName));
                        OnProgressMessageEvent(record.Path);
                        OnProgressDetailEvent(currentFile, totalFiles);
                    }
                }
            }
            OnProgressCompletedEvent();
        }

        /// <summary>
        /// Passes the enum member's name as the domain prefix.
        /// </summary>
        public void DecryptByDomain(FileDomain domain)
        {
            DecryptByDomain(domain.ToString());
        }
        
        /// <summary>
        /// this function is used to extract single file via the source path
        /// </summary>
        /// <param name="sourePath">s</param>
        /// <returns>true(successed) or false(failed)</returns>
        public bool DecryptSingleFile(string sourePath)
        {
            if (string.IsNullOrEmpty(sourePath))
            {
                return false;
            }
            if (this.mbFileRecordList == null)
            {
                try
                {
                    this.mbFileRecordList = mbdb.ReadMBDB(this.backupFileDir);
                }
                catch
                {
                    this.mbFileRecordList = null;
                }
            }
            if (this.mbFileRecordList == null || this.mbFileRecordList.Count < 1)
            {
                return false;
            }
            // This is an exact, case-sensitive string comparison of the backup folder joined with
            // the record key, so sourePath must be built the same way. For example, folder "D:\bk"
            // with key "k1" matches only "D:\bk\k1".
            IEnumerable<MBFileRecord> temp = mbFileRecordList.Where(m => Path.Combine(this.backupFileDir, m.key) == sourePath);
            if (temp != null && temp.Count() > 0)
            {
                MBFileRecord selectedRecord = temp.First();
                // Returns true once a record is found, even if extraction then skips the file
                // because its source is missing or its key cannot be unwrapped.
                DecryptSingleFile(selectedRecord);
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// The output name is the last segment of the record path, placed under
        /// targetDir\SingleFile.
        /// </summary>
        public void DecryptSingleFile(MBFileRecord record)
        {
            Directory.CreateDirectory(Path.Combine(this.targetDir, "SingleFile"));
            ExtractSingleFile(record, Path.Combine(this.targetDir, "SingleFile"));
        }

        /// <summary>
        /// Writes to targetPath exactly. Its folder must already exist, because File.Create does
        /// not create directories.
        /// </summary>
        public void DecryptSingleFile(MBFileRecord record,string targetPath)
        {
            ExtractSingleFileTotargetFile(record, targetPath);
        }

        #region Basic Information
        /// <summary>
        /// Reads Manifest.plist from the backup folder. If the plist's root object is not a
        /// Dictionary&lt;string, object&gt;, the cast throws out of the constructor.
        /// </summary>
        private void GetManifestAndKeybag()
        {
            if (!string.IsNullOrEmpty(this.backupFileDir))
            {
                string manifestFilePath = Path.Combine(this.backupFileDir, "Manifest.plist");
                if (System.IO.File.Exists(manifestFilePath))
                {
                    manifestDic = (Dictionary<string, object>)PListReadWrite.readPlist(manifestFilePath);
                    if (manifestDic != null)
                    {
                        kb = new Keybag(manifestDic);
                    }
                }
            }
        }

        /// <summary>
        /// Gate for DoDecription: it needs the manifest, the keybag, a password stored by a
        /// successful VerifyPassword, and a target path. A failure to create the target folder is
        /// swallowed, and the method still returns true.
        /// </summary>
        private bool CheckBasicInfo()
        {
            if (this.manifestDic == null)
            {
                return false;
            }
            if (this.kb == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.password))
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.targetDir))
            {
                return false;
            }
            if (!Directory.Exists(this.targetDir))
            {
                try
                {
                    Directory.CreateDirectory(this.targetDir);
                }
                catch
                { }
            }

            return true;
                
            
        }
        #endregion

        #region DecryptByDomain
        /// <summary>
        /// Builds the list that DoDecription extracts and adds one to the inherited totalFiles for
        /// each pick. Returns null when no records are loaded; otherwise it returns a list, which
        /// may be empty.
        /// </summary>
        private List<MBFileRecord> PrepareProgressInfo()
        {
            if (this.mbFileRecordList != null && this.mbFileRecordList.Count > 0)
            {
                List<MBFileRecord> extractList = new List<MBFileRecord>();
                foreach (MBFileRecord record in mbFileRecordList)
                {
                    // Skips any record whose domain contains "AppDomain", any directory, and
                    // anything that is not a regular file. Of the rest, it keeps paths containing
                    // the camera or SMS attachment folders, plus paths ending with one of seven
                    // database file names. For example, "Library/SMS/sms.db" is kept but
                    // "Library/SMS/sms.db-wal" is not.
                    if ((!record.Domain.Contains("AppDomain")) && !record.is_directory() && record.is_regular_file())
                    {
                        if (record.Path.Contains("DCIM/100APPLE"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.Contains("Library/SMS/Attachments"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/SMS/sms.db"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/Notes/notes.sqlite"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/Voicemail/voicemail.db"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/Safari/Bookmarks.db"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/Calendar/Calendar.sqlitedb"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/CallHistory/call_history.db"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                        if (record.Path.EndsWith("Library/AddressBook/AddressBook.sqlitedb"))
                        {
                            totalFiles++;
                            extractList.Add(record);
                            continue;
                        }
                    }
                }
                return extractList;
            }
            return null;
        }

        /// <summary>
        /// Routes each record using the same tests in the same order as PrepareProgressInfo: camera
        /// files go to CameraRoll, attachments to MessageAttachments, and every database to
        /// SqliteFiles. Progress events fire for each record even if no branch matched.
        /// </summary>
        private void ExtractFileByDomain(List<MBFileRecord> fileRecordList)
        {
            if (fileRecordList != null && fileRecordList.Count > 0)
            {
                foreach (MBFileRecord record in fileRecordList)
                {
                    // Incremented before the cancel check, so currentFile reaches the list size
                    // even after progressBreaked stops the work.
                    currentFile++;
                    if (!this.progressBreaked)
                    {
                        if (record.Path.Contains("DCIM/100APPLE"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "CameraRoll"));
                        }
                        else
                            if (record.Path.Contains("Library/SMS/Attachments"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "MessageAttachments"));
                        }
                        else
                                if (record.Path.EndsWith("Library/SMS/sms.db"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                            if (record.Path.EndsWith("Library/Notes/notes.sqlite"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                            if (record.Path.EndsWith("Library/Voicemail/voicemail.db"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                            if (record.Path.EndsWith("Library/Safari/Bookmarks.db"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                            if (record.Path.EndsWith("Library/Calendar/Calendar.sqlitedb"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                                if (record.Path.EndsWith("Library/CallHistory/call_history.db"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        else
                                    if (record.Path.EndsWith("Library/AddressBook/AddressBook.sqlitedb"))
                        {
                            ExtractSingleFile(record, Path.Combine(targetDir, "SqliteFiles"));
                        }
                        OnProgressMessageEvent(record.Path);
                        OnProgressDetailEvent(currentFile, totalFiles);
                    }
                }
            }
        }
        #endregion

        #region Extract Single File
        /// <summary>
        /// Derives the output name from the record path, passes it through ReplaceSpecialChar and
        /// joins it to targetDir. Returns without writing when the name is empty or when the source
        /// file stored under record.key is missing.
        /// </summary>
        private void ExtractSingleFile(MBFileRecord record, string targetDir)
        {
            string targetFileName = GetRecordName(record);
            if (string.IsNullOrEmpty(targetFileName))
            {
                return;
            }
            targetFileName = ReplaceSpecialChar(targetFileName);
            targetFileName = Path.Combine(targetDir, targetFileName);
            string sourceFilePath = Path.Combine(this.backupFileDir, record.key);
            if (!System.IO.File.Exists(sourceFilePath))
            {
                return;
            }

            using (FileStream plainIn = System.IO.File.OpenRead(sourceFilePath))
            {
                // File.Create replaces any existing file with that name.
                using (FileStream plainOut = System.IO.File.Create(targetFileName))
                {
                    AES_CBC cbc = null;
                    // Records without an Encryption_Key are copied unchanged.
                    if (record.Encryption_Key != null && kb != null)
                    {
                       
                            // The first four bytes are skipped and the rest is the wrapped key;
                            // for example, a 44-byte Encryption_Key gives 40 bytes to unwrap. A
                            // key shorter than four bytes makes the array size negative, which
                            // throws.
                            int len = record.Encryption_Key.Length - 4;
                            byte[] key = new byte[len];
                            Array.Copy(record.Encryption_Key, 4, key, 0, len);

                            // Unwrapping relies on the keybag unlocked in VerifyPassword and on
                            // the record's ProtectionClass.
                            byte[] unwrapedkey = kb.UnwrapKeyForClass(record.ProtectionClass, key);

                            if (unwrapedkey == null || unwrapedkey.Length == 0)
                            {
                                // Returning here leaves the output file, which has already been
                                // created, empty.
                                return;
                            }
                            cbc = new AES_CBC(unwrapedkey, AES_CBC.ZERO_IV);
                        
                    }
                    byte[] placeholderData = null;
                    while (true)
                    {
                        // The buffer holds the whole file, so one pass normally reads everything.
                        // For example, a 1,000-byte file gives 1,000 bytes, then the next read
                        // returns 0 and ends the loop.
                        byte[] data = new byte[(int)plainIn.Length];
                        int bytesRead = plainIn.Read(data, 0, data.Length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        if (cbc != null)
                        {
                            // The decrypted array replaces the buffer and is written in full,
                            // whatever length DecryptCBC returns.
                            placeholderData = cbc.DecryptCBC(data, bytesRead);
                            data = placeholderData;

                        }
                        
                        plainOut.Write(data, 0, data.Length);
                        plainOut.Flush();
                    }

                }
            }

        }

        /// <summary>
        /// Uses the same decryption as ExtractSingleFile, but writes to the given path with no name
        /// derivation or character replacement.
        /// </summary>
        private void ExtractSingleFileTotargetFile(MBFileRecord record, string targetPath)
        {
            
            string sourceFilePath = Path.Combine(this.backupFileDir, record.key);
            if (!System.IO.File.Exists(sourceFilePath))
            {
                return;
            }

           
            using (FileStream plainIn = System.IO.File.OpenRead(sourceFilePath))
            {
                using (FileStream plainOut = System.IO.File.Create(targetPath))
                {
                    AES_CBC cbc = null;
                    if (record.Encryption_Key != null && kb != null)
                    {
                        
                            int len = record.Encryption_Key.Length - 4;
                            byte[] key = new byte[len];
                            Array.Copy(record.Encryption_Key, 4, key, 0, len);

                            byte[] unwrapedkey = kb.UnwrapKeyForClass(record.ProtectionClass, key);

                            if (unwrapedkey == null || unwrapedkey.Length == 0)
                            {
                                return;
                            }
                            cbc = new AES_CBC(unwrapedkey, AES_CBC.ZERO_IV);
                        
                    }
                    byte[] placeholderData = null;
                    while (true)
                    {
                        byte[] data = new byte[(int)plainIn.Length];
                        int bytesRead = plainIn.Read(data, 0, data.Length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        if (cbc != null)
                        {
                            placeholderData = cbc.DecryptCBC(data, bytesRead);
                            data = placeholderData;

                        }
                        
                        plainOut.Write(data, 0, data.Length);
                        plainOut.Flush();
                    }

                }
            }

        }
        #endregion

        #region Build Tragettory
        /// <summary>
        /// Deletes and recreates eight output subfolders under targetDir, so output from an earlier
        /// run is removed. Only CameraRoll, MessageAttachments and SqliteFiles are filled by
        /// ExtractFileByDomain.
        /// </summary>
        private void BuildTragetDir()
        {
            if (!string.IsNullOrEmpty(this.targetDir))
            {
                BuildDir("CameraRoll");
                BuildDir("PhotoStream");
                BuildDir("PhotoLibrary");
                BuildDir("AppPhotos");
                BuildDir("AppVideos");
                BuildDir("MessageAttachments");
                BuildDir("AppDocument");
                BuildDir("SqliteFiles");
            }
        }
        #endregion

        private bool CheckRecordList()
        {
            // Loads records from the backup folder when none are held. A read failure leaves the
            // list null, and the method returns false.
            if (this.mbFileRecordList == null || this.mbFileRecordList.Count < 0)
            {
                try
                {
                    this.mbFileRecordList = mbdb.ReadMBDB(this.backupFileDir);
                }
                catch
                {
                    this.mbFileRecordList = null;
                }
            }
            if (this.mbFileRecordList != null && this.mbFileRecordList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the folder with its contents, then recreates it. Both steps swallow errors, so
        /// locked files can survive and a failed creation goes unnoticed.
        /// </summary>
        private void BuildDir(string dirPath)
        {
            string targetPath = Path.Combine(targetDir, dirPath);
            if (Directory.Exists(targetPath))
            {
                try
                {
                    DirectoryInfo info = new DirectoryInfo(targetPath);
                    info.Delete(true);
                }
                catch
                {

                }
            }
            try
            {
                Directory.CreateDirectory(targetPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the text after the last '/'; for example, "Media/DCIM/100APPLE/IMG_0001.JPG"
        /// gives "IMG_0001.JPG". A path without '/' is returned as is, and an empty path gives "".
        /// </summary>
        private string GetRecordName(MBFileRecord record)
        {
            string recordPath = record.Path;
            if (string.IsNullOrEmpty(recordPath)) return "";
            if (!recordPath.Contains("/"))
            {
                return recordPath;
            }
            else 
            {
                return recordPath.Substring(recordPath.LastIndexOf("/") + 1);
            }
        }
    }
}
