/*
 * Reads notes and their attachments from SQLite databases in a device backup and fills the class's
 * NoteItemList, NoteDelItemList, NoteAttachmentItemList and iCloudCacheList.
 * QueryNewVersionNoteData works on dbConnection in passes. It collects the keys of notes found in
 * a trash folder, groups preview-image rows by attachment, reads each note and decodes its body,
 * matches attachment rows to notes and to backup files found through GetNoteChildDBPath, and then
 * hands two queries to QueryDeletaCachesData and QueryDeletedData. QueryLowVersionNoteData opens
 * the database at dblastPath and adds only notes whose title and content don't match anything
 * already in the lists. GetRecursionNote gathers file paths under a folder, and ReadiCloudDataBase
 * loads the download_file table of iCloudData.db in the backup folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag.BackupTools;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Runs every pass on the shared dbConnection, and each later pass depends on lists the
        /// earlier ones filled: deleteList and previewList are local, while the note and attachment
        /// lists are class members. All passes share one try block, so an exception in any of them
        /// is logged and the remaining passes are skipped, leaving the lists partly filled.
        /// </summary>
        private void QueryNewVersionNoteData()
        {
            LogMessager.WriteInfo("QueryNewVersionNoteData method start query note data.");
            // Holds the Z_PK values of notes found in a trash folder. The main note pass flags any
            // note in this list as deleted even when its own ZMARKEDFORDELETION column is not 1.
            List<Int32> deleteList = new List<int>();
            // One entry per attachment, built from Z_4PREVIEWIMAGES. Only the attachment branch
            // taken when isFn is false reads this list.
            List<PreviewImages> previewList = new List<PreviewImages>();
            // Holds the attachment id of the previous preview row, so that consecutive rows for
            // one attachment extend a single PreviewImages entry.
            Int32 imageRowId = 0;
            // Picks which column layout every later query and branch uses. It is true when
            // Z_11FOLDERS exists, and also when neither Z_11FOLDERS nor Z_12NOTES exists. It
            // selects Z_8NOTES over Z_9NOTES, ZCREATIONDATE1 over ZCREATIONDATE, and the
            // attachment query that includes ZATTACHMENT.
            bool isFn = false;
            try
            {
                // 最近删除 
                var ios11_14_deletedIdsSql = "SELECT Z_8NOTES FROM Z_11NOTES WHERE Z_11FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'TrashFolder-LocalAccount')";
                // The three trash queries differ in the join table and its columns
                // (Z_11NOTES/Z_8NOTES against Z_12NOTES/Z_9NOTES), in the identifier column they
                // filter on, and in the folder identifier they compare against.
                var ios9_deletedIdsSql = "SELECT Z_9NOTES FROM Z_12NOTES WHERE Z_12FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER6 = 'TrashFolder')";
                var older_deletedIdsSql = "SELECT Z_9NOTES FROM Z_12NOTES WHERE Z_12FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'TrashFolder-LocalAccount')";

                // Stays empty when neither Z_11FOLDERS nor Z_12NOTES exists. The trash pass is
                // then skipped, and deleteList stays empty.
                string deleteSql = "";
                // iOS 13：没有 Z_12NOTES 表了
                if (CheckTableExist("Z_11FOLDERS"))
                {
                    isFn = true;
                    deleteSql = ios11_14_deletedIdsSql;
                }
                else if (CheckTableExist("Z_12NOTES"))
                {
                    if (_iosVersion != null)
                    {
                        // Version equality compares all four parts. new Version("9.0.0") has Build
                        // 0 and Revision -1, so only a version parsed from exactly "9.0.0"
                        // matches. For example, 9.0 (Build -1) and 9.0.1 both fall to the older
                        // query.
                        if (_iosVersion == new Version("9.0.0"))// iOS 9.0
                        {
                            deleteSql = ios9_deletedIdsSql;
                        }
                        else
                        {
                            deleteSql = older_deletedIdsSql;
                        }
                    }
                    else
                    {
                        deleteSql = older_deletedIdsSql;
                    }
                }
                else
                {
                    // No trash query runs in this case, but the isFn column layout is still used
                    // for the note and attachment queries.
                    isFn = true;
                }

                if (!string.IsNullOrEmpty(deleteSql))
                {
                    using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                    {
                        command.CommandText = deleteSql;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int noteId = 0;
                                // The column read here must match the one selected by deleteSql.
                                // When isFn is true, deleteSql can only be the query that selects
                                // Z_8NOTES; otherwise it selects Z_9NOTES.
                                if (isFn)
                                {
                                    noteId = reader["Z_8NOTES"] != null ? Convert.ToInt32(reader["Z_8NOTES"]) : 0;
                                }
                                else
                                {
                                    noteId = reader["Z_9NOTES"] != null ? Convert.ToInt32(reader["Z_9NOTES"]) : 0;
                                }
                                // Keeps each id only once. Contains is a linear scan, so the later
                                // membership test costs one scan per note.
                                if (!deleteList.Contains(noteId))
                                {
                                    deleteList.Add(noteId);
                                }
                            }
                        }
                    }
                }


                //Z_4ATTACHMENTS，Z_5PREVIEWIMAGES
                var previewSql = "SELECT Z_4ATTACHMENTS,Z_5PREVIEWIMAGES FROM Z_4PREVIEWIMAGES";
                // Checks that the table exists before the query runs, so a database without it
                // leaves previewList empty instead of raising an error.
                if (CheckTableExist("Z_4PREVIEWIMAGES"))
                {
                    using (SQLiteCommand command = new SQLiteCommand(previewSql, dbConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Int32 attachementId = reader["Z_4ATTACHMENTS"] != System.DBNull.Value ? Convert.ToInt32(reader["Z_4ATTACHMENTS"]) : 0;
                                    Int32 imagesId = reader["Z_5PREVIEWIMAGES"] != System.DBNull.Value ? Convert.ToInt32(reader["Z_5PREVIEWIMAGES"]) : 0;
                                    // Rows with NULL or 0 in either column are skipped, so 0 never
                                    // becomes an attachment key in previewList.
                                    if (attachementId != 0 && imagesId != 0)
                                    {
                                        // Grouping only works when rows for one attachment are
                                        // read one after another. For example, rows (5,10),
                                        // (5,11), (7,12) give an entry for 5 with ShowImageId 10
                                        // and PreviewRowList [11], and an entry for 7 with
                                        // ShowImageId 12.
                                        if (attachementId != imageRowId)
                                        {
                                            var pModel = new PreviewImages();
                                            imageRowId = attachementId;
                                            pModel.AttachmentID = attachementId;
                                            pModel.ShowImageId = imagesId;
                                            previewList.Add(pModel);
                                        }
                                        else
                                        {
                                            // The first image id of an attachment becomes
                                            // ShowImageId; each later one is appended to the
                                            // PreviewRowList of the first entry that Find returns
                                            // for that attachment.
                                            previewList.Find(i => i.AttachmentID == attachementId).PreviewRowList.Add(imagesId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var sql = "";
                // Apart from the creation-date column, the two queries are the same. Both drop
                // rows with ZMARKEDFORDELETION = 1, and rows where it is NULL are dropped too,
                // because NULL != 1 is not true in SQL.
                if (isFn)
                {
                    sql = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1";
                }
                else
                {
                    sql = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1";
                }
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = sql;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Honors pause requests before each note. When IsSkip is set, the loop
                            // stops reading notes, but the attachment pass and the final passes
                            // still run on whatever was collected.
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }

                            NoteModel noteModelVM = new NoteModel();

                            int noteId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                            string snippet = reader["ZSNIPPET"] != DBNull.Value ? reader["ZSNIPPET"].ToString() : "";
                            string title = reader["ZTITLE1"] != DBNull.Value ? reader["ZTITLE1"].ToString() : "";
                            object dataValue = reader["ZDATA"];
                            // Ordinals 4 and 5 are the creation and modification date columns in
                            // the SELECT order. A NULL date becomes 0 before CommonTool formats
                            // it.
                            double createDate = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                            double modifyDate = reader.IsDBNull(5) ? 0 : reader.GetDouble(5);
                            noteModelVM.CreatDate = createDate;
                            noteModelVM.ModifyDate = modifyDate;
                            noteModelVM.RowId = noteId;
                            noteModelVM.NoteSnippet = snippet;
                            // A title that is empty or NULL in the database becomes "unknown
                            // title". A title made only of whitespace is not replaced and becomes
                            // empty after Trim.
                            noteModelVM.Title = !string.IsNullOrEmpty(title) ? title.Trim() : "unknown title";
                            noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                            noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);
                            // Only a blob value is decoded, with NoteDataManager.AnalysisNoteData.
                            // NULL or any other type leaves Content unset, so the fallback below
                            // applies.
                            if (dataValue != null && dataValue is byte[])
                            {
                                byte[] buff = dataValue as byte[];
                                var s = NoteDataManager.AnalysisNoteData(buff, true);
                                noteModelVM.Content = s;
                            }
                            // When no text was decoded, the title is shown as the content, and
                            // IsReadContent is set to false to record that the body was not read.
                            if (string.IsNullOrEmpty(noteModelVM.Content))
                            {
                                noteModelVM.IsReadContent = false;
                                noteModelVM.Content = noteModelVM.Title;
                            }
                            int isDelete = reader["ZMARKEDFORDELETION"] != DBNull.Value ? Convert.ToInt32(reader["ZMARKEDFORDELETION"]) : 0;
                            if (isDelete == 1)
                            {
                                noteModelVM.IsDeleteData = true;
                            }
                            // Trash membership from the first pass marks the note as deleted even
                            // though the query above only returned rows whose deletion flag is not
                            // 1.
                            if (deleteList.Contains(noteId))
                            {
                                noteModelVM.IsDeleteData = true;
                            }

                            if (noteModelVM.IsDeleteData)
                            {
                                // Deleted notes go to NoteDelItemList and are reported at once.
                                // Their attachments are never looked up, because the attachment
                                // pass searches only NoteItemList.
                                if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                {
                                    NoteDelItemList.Add(noteModelVM);
                                    if (AnalysisProgressEvent != null)
                                    {
                                        AnalysisProgressEvent(noteModelVM);
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                {
                                    // Live notes are not reported here. Their progress events fire
                                    // after the attachment pass, so each reported note already
                                    // carries its attachments.
                                    NoteItemList.Add(noteModelVM);
                                }
                            }
                        }
                    }
                }

                //通知附件
                var sqlattachaname = "select Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER4,ZCREATIONDATE,ZMODIFICATIONDATE1 from ZICCLOUDSYNCINGOBJECT where Z_ENT in(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachment' OR Z_NAME='ICMedia' OR Z_NAME='ICAttachmentPreviewImage')";
                // The three attachment queries select the same columns except for the identifier:
                // sqlattachaname reads ZIDENTIFIER4, and the identifier lookups later in this
                // method read ZIDENTIFIER4 under the same version test. The query named attachment
                // also selects ZATTACHMENT, which only the isFn branches read.
                var sqlattachment = "select Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1 from ZICCLOUDSYNCINGOBJECT where Z_ENT in(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachment' OR Z_NAME='ICMedia' OR Z_NAME='ICAttachmentPreviewImage')";
                var attachment = "select Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT from ZICCLOUDSYNCINGOBJECT where Z_ENT in(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachment' OR Z_NAME='ICMedia' OR Z_NAME='ICAttachmentPreviewImage')";
                using (var command = new SQLiteCommand(dbConnection))
                {
                    if (isFn)//iOS 11、12、13、14（没有 Z_12NOTES 表了
                    {
                        command.CommandText = attachment;
                    }
                    else
                    {
                        if (_iosVersion != null)
                        {
                            if (_iosVersion == new Version("9.0.0"))
                            {
                                command.CommandText = sqlattachaname;
                            }
                            else
                            {
                                command.CommandText = sqlattachment;
                            }
                        }
                        else
                        {
                            command.CommandText = sqlattachment;
                        }
                    }


                    using (var reader = command.ExecuteReader())
                    {
                        // Each attachment row goes through two phases. First it is attached
                        // directly to the note named in ZNOTE. If that fails, it is matched to an
                        // attachment already attached to some note, as that attachment's preview
                        // or media file.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }

                                // Set when phase one attached this row to its note; the continue
                                // below then skips phase two for the row.
                                bool isHaveParent = false;

                                int noteId = reader["ZNOTE"] != DBNull.Value ? Convert.ToInt32(reader["ZNOTE"]) : 0;
                                int mediaId = reader["ZMEDIA"] != DBNull.Value ? Convert.ToInt32(reader["ZMEDIA"]) : 0;
                                int rowId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                // Stays 0 when isFn is false, because only the query with
                                // ZATTACHMENT has that column.
                                int attachementId = 0;
                                if (isFn)// iOS 11\12 ...
                                {
                                    attachementId = reader["ZATTACHMENT"] != System.DBNull.Value ? Convert.ToInt32(reader["ZATTACHMENT"]) : 0;
                                }

                                // Phase one only looks in NoteItemList. A row whose ZNOTE is not a
                                // live note collected above, including a deleted one, falls
                                // through to phase two.
                                if (mediaId != 0 || noteId != 0)
                                {
                                    var vm = NoteItemList.Find(n => n.RowId == noteId);
                                    if (vm != null)
                                    {
                                        if (isFn)
                                        {
                                            var noteAttachment = new NoteAttachment();
                                            noteAttachment.NoteID = noteId;
                                            noteAttachment.RowID = rowId;
                                            noteAttachment.MediaId = mediaId;
                                            noteAttachment.ModifyDate = reader.IsDBNull(6) ? 0 : reader.GetDouble(6);
                                            // A row with a note but no media is treated as a
                                            // standalone image stored under its identifier and
                                            // named with ".jpg". If that backup file doesn't
                                            // exist, the whole row is dropped, because the
                                            // continue also skips phase two.
                                            if (mediaId == 0 && noteId != 0)
                                            {
                                                var identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                noteAttachment.Identifer = identifer;
                                                // The empty second argument asks for the path
                                                // derived from the identifier alone; the media
                                                // branch further down passes a file name instead.
                                                noteAttachment.BackUpFilePath = GetNoteChildDBPath(noteAttachment.Identifer, "");
                                                if (!File.Exists(noteAttachment.BackUpFilePath))
                                                {
                                                    continue;
                                                }
                                                noteAttachment.FileName = noteAttachment.Identifer + ".jpg";
                                                FileInfo fi = new FileInfo(noteAttachment.BackUpFilePath);
                                                if (fi != null)
                                                {
                                                    noteAttachment.FileSize = fi.Length;
                                                }
                                                noteAttachment.PreviewBackupPathList.Add(noteAttachment.BackUpFilePath);
                                                vm.AttachmentList.Add(noteAttachment);
                                                continue;
                                            }
                                            // A row with a media id is attached without a file.
                                            // Its file is filled in later, when the row whose Z_PK
                                            // equals this MediaId reaches the media branch of
                                            // phase two.
                                            vm.AttachmentList.Add(noteAttachment);
                                            isHaveParent = true;
                                        }
                                        else//低版本的都是匹配不到预览图的，但是还是加上去了附件
                                        {
                                            // An attachment is created only when previewList has
                                            // an entry for this row. Its PreviewId then links a
                                            // later preview row to it in phase two. A row with no
                                            // entry falls through to phase two itself.
                                            foreach (var preModel in previewList)
                                            {
                                                if (preModel.AttachmentID == rowId)
                                                {
                                                    var noteAttachment = new NoteAttachment();
                                                    noteAttachment.NoteID = noteId;
                                                    noteAttachment.RowID = rowId;
                                                    noteAttachment.MediaId = mediaId;
                                                    noteAttachment.PreviewId = preModel.ShowImageId;
                                                    noteAttachment.ModifyDate = reader.IsDBNull(6) ? 0 : reader.GetDouble(6);
                                                    // The attachment shares the same list object as the
                                                    // preview entry, so rows added to either one show up
                                                    // in both.
                                                    noteAttachment.PreviewRowList = preModel.PreviewRowList;
                                                    vm.AttachmentList.Add(noteAttachment);

                                                    isHaveParent = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (isHaveParent)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // Phase two scans every attachment of every live note and stops
                                // both loops at the first match. When isFn is true, a row matches
                                // either as a preview (its ZATTACHMENT equals the attachment's
                                // RowID) or as the media row (its Z_PK equals MediaId). Otherwise
                                // it matches by PreviewId or MediaId.
                                bool isHButHaveParentsID = false;//有父级，但是父级不在已知集合中
                                if (NoteItemList != null && NoteItemList.Count > 0)
                                {
                                    foreach (var noteModel in NoteItemList)
                                    {
                                        foreach (var noteAttachment in noteModel.AttachmentList)
                                        {
                                            var identifer = "";
                                            // iOS 13：没有 Z_12NOTES 表了
                                            if (isFn)
                                            {
                                                identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                // The first preview row of an attachment sets
                                                // PreviewId, the identifier, a ".png" file name and
                                                // the backup path. Any later preview row of the same
                                                // attachment only adds its row id and, if its file
                                                // exists, its path.
                                                if (noteAttachment.RowID == attachementId)
                                                {
                                                    if (noteAttachment.PreviewId == 0)
                                                    {
                                                        noteAttachment.PreviewId = rowId;
                                                        noteAttachment.Identifer = identifer;
                                                        noteAttachment.FileName = noteAttachment.Identifer + ".png";

                                                        long fileSize = 0;
                                                        noteAttachment.BackUpFilePath = GetNoteChildDBPath(noteAttachment.Identifer, "");
                                                        if (File.Exists(noteAttachment.BackUpFilePath))
                                                        {
                                                            FileInfo fi = new FileInfo(noteAttachment.BackUpFilePath);
                                                            if (fi != null)
                                                            {
                                                                fileSize = fi.Length;
                                                            }
                                                            noteAttachment.FileSize = fileSize;
                                                            // The attachment enters NoteAttachmentItemList only
                                                            // when the preview file exists. Otherwise
                                                            // BackUpFilePath stays set to a path that doesn't
                                                            // exist, and PreviewBackupPathList stays empty.
                                                            NoteAttachmentItemList.Add(noteAttachment);
                                                        }
                                                        else if (noteModel.AttachmentList == null)
                                                        {
                                                            noteModel.AttachmentList = new List<NoteAttachment>();
                                                        }

                                                        isHButHaveParentsID = true;
                                                        break;
                                                    }
                                                    noteAttachment.PreviewRowList.Add(rowId);

                                                    long fileSize2 = 0;
                                                    string dbpath = GetNoteChildDBPath(identifer, "");
                                                    if (!string.IsNullOrEmpty(dbpath) && File.Exists(dbpath))
                                                    {
                                                        // Name and identifier come from this preview only
                                                        // while the attachment has no backup path yet.
                                                        // FileSize is set to fileSize2, which is still 0 at
                                                        // this point.
                                                        if (string.IsNullOrEmpty(noteAttachment.BackUpFilePath))
                                                        {
                                                            noteAttachment.Identifer = identifer;
                                                            noteAttachment.FileName = identifer + ".png";
                                                            noteAttachment.FileSize = fileSize2;
                                                        }
                                                        noteAttachment.PreviewBackupPathList.Add(dbpath);
                                                    }

                                                    isHButHaveParentsID = true;
                                                    break;
                                                }
                                                else if (noteAttachment.MediaId == rowId)
                                                {
                                                    string filename = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                                    // A media row without a file name skips only this
                                                    // attachment. The inner loop goes on to the note's
                                                    // next attachment, so the row can still match
                                                    // another one.
                                                    if (string.IsNullOrEmpty(filename))
                                                    {
                                                        continue;
                                                    }
                                                    noteAttachment.FileName = filename;
                                                    long fileSize = 0;
                                                    // Media files are located from the identifier
                                                    // together with the stored file name, unlike
                                                    // previews, which are located from the identifier
                                                    // alone.
                                                    noteAttachment.BackUpFilePath = GetNoteChildDBPath(identifer, filename);
                                                    if (File.Exists(noteAttachment.BackUpFilePath))
                                                    {
                                                        FileInfo fi = new FileInfo(noteAttachment.BackUpFilePath);
                                                        if (fi != null)
                                                        {
                                                            fileSize = fi.Length;
                                                        }
                                                        noteAttachment.FileSize = fileSize;
                                                        // Each media attachment is added to
                                                        // NoteAttachmentItemList once; one already in the
                                                        // list is not added again.
                                                        if (NoteAttachmentItemList != null && !NoteAttachmentItemList.Contains(noteAttachment))
                                                        {
                                                            NoteAttachmentItemList.Add(noteAttachment);
                                                        }
                                                        // Adding the main file's path here means the final
                                                        // check treats this attachment as found, even though
                                                        // PreviewBackupPathList holds no separate preview.
                                                        noteAttachment.PreviewBackupPathList.Add(noteAttachment.BackUpFilePath);
                                                    }
                                                    else
                                                    {
                                                        if (noteModel.AttachmentList == null)
                                                        {
                                                            noteModel.AttachmentList = new List<NoteAttachment>();
                                                        }
                                                    }

                                                    isHButHaveParentsID = true;
                                                    break;
                                                }
                                            }
                                            else if (noteAttachment.PreviewId == rowId)//处理低版本备忘录（提取的二级菜单基本为预览，再寻找主图）
                                            {
                                                // The identifier column has to match the attachment
                                                // query chosen earlier, since ZIDENTIFIER4 is only
                                                // selected for a version equal to 9.0.0.
                                                if (_iosVersion != null)
                                                {
                                                    if (_iosVersion == new Version("9.0.0"))
                                                    {
                                                        noteAttachment.Identifer = reader["ZIDENTIFIER4"] != DBNull.Value ? reader["ZIDENTIFIER4"].ToString() : "";
                                                    }
                                                    else
                                                    {
                                                        noteAttachment.Identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                    }
                                                }
                                                else
                                                {
                                                    noteAttachment.Identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                }
                                                noteAttachment.FileName = noteAttachment.Identifer + ".png";


                                                long fileSize = 0;
                                                // The backup path is overwritten with the path
                                                // derived from this row's identifier, whatever phase
                                                // one had stored for the attachment.
                                                noteAttachment.BackUpFilePath = GetNoteChildDBPath(noteAttachment.Identifer, "");
                                                if (File.Exists(noteAttachment.BackUpFilePath))
                                                {
                                                    FileInfo fi = new FileInfo(noteAttachment.BackUpFilePath);
                                                    if (fi != null)
                                                    {
                                                        fileSize = fi.Length;
                                                    }
                                                    noteAttachment.FileSize = fileSize;
                                                    // Added only when the file exists. A missing file
                                                    // leaves a nonexistent BackUpFilePath and no preview
                                                    // path, so the final check counts the attachment as
                                                    // not found.
                                                    NoteAttachmentItemList.Add(noteAttachment);
                                                }
                                                else
                                                {
                                                    if (noteModel.AttachmentList == null)
                                                    {
                                                        noteModel.AttachmentList = new List<NoteAttachment>();
                                                    }
                                                }

                                                isHButHaveParentsID = true;
                                                break;
                                            }
                                            else if (noteAttachment.MediaId == rowId)//处理低版本备忘录（提取的二级菜单基本为预览，再寻找主图）
                                            {
                                                if (_iosVersion != null)
                                                {
                                                    if (_iosVersion == new Version("9.0.0"))
                                                    {
                                                        identifer = reader["ZIDENTIFIER4"] != DBNull.Value ? reader["ZIDENTIFIER4"].ToString() : "";
                                                    }
                                                    else
                                                    {
                                                        identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                    }
                                                }
                                                else
                                                {
                                                    identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                }
                                                // The identifier and the file name together locate
                                                // the media file in the backup.
                                                string filename = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                                long fileSize = 0;
                                                string dbpath = GetNoteChildDBPath(identifer, filename);
                                                if (!string.IsNullOrEmpty(dbpath) && File.Exists(dbpath))
                                                {
                                                    if (string.IsNullOrEmpty(noteAttachment.BackUpFilePath))
                                                    {
                                                        noteAttachment.Identifer = identifer;
                                                        noteAttachment.FileName = identifer + ".png";
                                                        // fileSize is never read from the file in this
                                                        // branch, so an attachment named here gets a size of
                                                        // 0.
                                                        noteAttachment.FileSize = fileSize;
                                                    }
                                                    noteAttachment.PreviewBackupPathList.Add(dbpath);
                                                }
                                                isHButHaveParentsID = true;
                                                break;
                                            }
                                        }
                                        // One match ends the search over notes as well, so a row
                                        // is linked to at most one attachment.
                                        if (isHButHaveParentsID)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //未找到附件的，将备忘录的附件清空
                foreach (var vm in NoteItemList)
                {
                    // An attachment counts as missing when it has no backup path or no preview
                    // path. The note's list is cleared only when every attachment is missing. For
                    // example, with two attachments where one has both paths, both are kept,
                    // including the missing one.
                    if (vm.AttachmentList.Count > 0)
                    {
                        var findNullList = vm.AttachmentList.FindAll(a => string.IsNullOrEmpty(a.BackUpFilePath) || a.PreviewBackupPathList.Count == 0);
                        if (findNullList.Count == vm.AttachmentList.Count)
                        {
                            vm.AttachmentList = new List<NoteAttachment>();
                        }
                    }
                }
                LogMessager.WriteInfo("QueryNewVersionNoteData method query note data count:" + NoteItemList.Count.ToString());

                // Progress events for live notes fire here, after every attachment pass has
                // finished.
                foreach (var vm in NoteItemList)
                {
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(vm);
                    }
                }
                // Selects note-data blobs whose ZNOTE isn't the key of any ICNote row in
                // ZICCLOUDSYNCINGOBJECT, and passes the query to QueryDeletaCachesData.
                var deletesql = "SELECT ZDATA,ZNOTE FROM ZICNOTEDATA WHERE ZDATA NOT NULL AND ZNOTE NOT IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote'))";
                QueryDeletaCachesData(deletesql);

                // This is the non-isFn note query with the filter reversed to ZMARKEDFORDELETION =
                // 1. It always reads ZCREATIONDATE, whatever the isFn layout, and is passed to
                // QueryDeletedData.
                deletesql = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION=1";
                QueryDeletedData(deletesql);
            }
            catch (Exception ex)
            {
                // Logs and stops. No pass after the failing one runs, and nothing is rethrown to
                // the caller.
                LogMessager.WriteInfo(string.Format("query hight note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Reads notes from the database at dblastPath on its own connection, and nothing runs when
        /// that path is empty. Each note it keeps is flagged IsDeleteData but is added to
        /// NoteItemList, not NoteDelItemList.
        /// </summary>
        private void QueryLowVersionNoteData()
        {
            LogMessager.WriteInfo("QueryLowVersionNoteData method start query note data.");
            // The left join keeps notes without a body, and ZCONTENT is then NULL. IFNULL turns a
            // NULL creation date into 0, and that expression is read by ordinal 3 because it has
            // no column name.
            var sql = @"SELECT A.Z_PK,ZDELETEDFLAG,ZTITLE,IFNULL(ZCREATIONDATE,0),ZMODIFICATIONDATE,ZCONTENT FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK";
            try
            {
                if (!string.IsNullOrEmpty(this.dblastPath))
                {
                    using (SQLiteConnection sqliteConnection = new SQLiteConnection("Data Source=" + this.dblastPath + ";Version=3;"))
                    {
                        sqliteConnection.Open();
                        using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
                        {
                            command.CommandText = sql;
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    CheckSuspendThread();
                                    if (IsSkip)
                                    {
                                        break;
                                    }

                                    NoteModel noteModelVM = new NoteModel();

                                    int noteId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    string title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";

                                    if (!string.IsNullOrEmpty(title))
                                    {
                                        // Line breaks are removed so that the title can be
                                        // compared with the titles already collected, just below.
                                        title = title.Trim().Replace("\n", "").Replace("\r", "");
                                    }

                                    // Any note already in NoteItemList with the same title makes
                                    // this row a duplicate. NoteDelItemList is not checked by
                                    // title. Notes whose title is empty compare equal to each
                                    // other, so only the first of them can be kept, and only if
                                    // NoteItemList holds no empty title.
                                    var vmList = NoteItemList.Where(n => n.Title == title);
                                    if (vmList != null && vmList.Count() > 0)
                                    {
                                        continue;
                                    }

                                    double createDate = 0;
                                    double modifyDate = 0;
                                    string content = "";

                                    // A row that fails conversion is logged and skipped on its
                                    // own, without ending the loop or the outer try.
                                    try
                                    {
                                        createDate = reader.IsDBNull(3) ? 0 : reader.GetDouble(3);
                                        modifyDate = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                                        content = reader["ZCONTENT"] != DBNull.Value ? reader["ZCONTENT"].ToString() : "";

                                        noteModelVM.RowId = noteId;
                                        noteModelVM.CreatDate = createDate;
                                        noteModelVM.ModifyDate = modifyDate;
                                        noteModelVM.Title = title;
                                        noteModelVM.Content = content;
                                        noteModelVM.IsDeleteData = true;
                                        noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                                        noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);
                                    }
                                    catch (Exception)
                                    {
                                        LogMessager.WriteInfo("Get Note createTime error.");
                                        continue;
                                    }

                                    if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                    {
                                        // Content is compared against both lists. For example, a
                                        // note whose content equals that of a note in
                                        // NoteDelItemList is not added, even when its title is
                                        // new.
                                        var findNoteList = NoteItemList.Find(d => d.Content == noteModelVM.Content);
                                        var findDelList = NoteDelItemList.Find(d => d.Content == noteModelVM.Content);
                                        if (findNoteList == null && findDelList == null)
                                        {
                                            NoteItemList.Add(noteModelVM);
                                            if (AnalysisProgressEvent != null)
                                            {
                                                AnalysisProgressEvent(noteModelVM);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The using block would also dispose of the connection; closing it first
                        // releases the file before the method returns.
                        sqliteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("query low note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Depth first: the files of folderPath are appended before the files of each subfolder, in
        /// the order Directory returns them. Nothing here catches exceptions, so a folder that
        /// can't be read stops the whole walk and reaches the caller.
        /// </summary>
        private void GetRecursionNote(string folderPath, ref List<string> fileList)
        {
            var fileArray = Directory.GetFiles(folderPath);
            if (fileArray != null && fileArray.Count() > 0)
            {
                fileList.AddRange(fileArray);
            }
            var dicArray = Directory.GetDirectories(folderPath);
            if (dicArray != null && dicArray.Count() > 0)
            {
                foreach (var folder in dicArray)
                {
                    GetRecursionNote(folder, ref fileList);
                }
            }
        }

        /// <summary>
        /// Reads iCloudData.db from the backup folder given by ManifestManager. Each row of
        /// download_file is appended to iCloudCacheList, and the list is never cleared here, so
        /// each call adds the rows again. There is no try block, so an open or query failure
        /// reaches the caller.
        /// </summary>
        private void ReadiCloudDataBase()
        {
            var backup = ManifestManager.CreateInstence().BackUpFolder;
            var iCloudDbPath = Path.Combine(backup, "iCloudData.db");

            using (SQLiteConnection sqliteConnection = new SQLiteConnection("Data Source=" + iCloudDbPath + ";Version=3;"))
            {
                sqliteConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sqliteConnection))
                {
                    command.CommandText = "select * from download_file";
                    SQLiteDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        var cacheModel = new iCloudCacheModel();
                        cacheModel.Domain = reader["Domain"] != System.DBNull.Value ? reader["Domain"].ToString() : "";
                        cacheModel.FileName = reader["FileName"] != System.DBNull.Value ? reader["FileName"].ToString() : "";
                        // Convert.ToInt32 throws OverflowException for a stored size above
                        // Int32.MaxValue, which ends the whole read.
                        cacheModel.FileSize = reader["FileSize"] != System.DBNull.Value ? Convert.ToInt32(reader["FileSize"]) : 0;
                        cacheModel.RelativePath = reader["RelativePath"] != System.DBNull.Value ? reader["RelativePath"].ToString() : "";
                        cacheModel.SavePath = reader["SavePath"] != System.DBNull.Value ? reader["SavePath"].ToString() : "";
                        iCloudCacheList.Add(cacheModel);
                    }
                }
                sqliteConnection.Close();
            }
        }
    }
}
