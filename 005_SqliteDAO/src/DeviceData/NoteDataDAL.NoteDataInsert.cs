/*
 * Copies note-related rows from a source SQLite notes database into a target one, then patches the
 * target's bookkeeping so the copied rows link up. Each helper sets CommandText on a
 * caller-supplied SQLiteCommand, binds named parameters and executes it: sourceCmd reads from the
 * source and targetCmd writes to the target. The caller owns both commands and their connections.
 * Entity numbers come from Z_PRIMARYKEY by entity name, and Z_MAX there is raised after inserts.
 * The shared _iosVersion field picks between two table and column layouts, split at major version
 * 10.
 */
using SqliteDAO.Interface;
using SqliteDAO.Utility;
using System;
using System.Data.SQLite;
using System.Data.Common;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Points the attachment row attachId in ZICCLOUDSYNCINGOBJECT at its owning note by
        /// writing noteId into ZNOTE.
        /// </summary>
        private void UpdateAttachNoteCloumn(int attachId, int noteId, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZNOTE=@ZNOTE where Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@Z_PK", attachId);
            targetCmd.Parameters.AddWithValue("@ZNOTE", noteId);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies the body of source note item into the target's ZICNOTEDATA as a row owned by
        /// newNoteID. It then points the target note row at the new row and stores icloudState
        /// there. snipStr is used only when the source body cannot be parsed.
        /// </summary>
        private void InsertZICNOTEDATARecords(int item, int newNoteID, int icloudState, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string snipStr)
        {
            // The target's entity number for ICNoteData is read once and bound on every inserted
            // row; the source row's own Z_ENT is not copied.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNoteData'";
            object obj = targetCmd.ExecuteScalar();

            // The subquery follows the source note's ZNOTEDATA column to its data row.
            sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            sourceCmd.Parameters.AddWithValue("@z_pk", item);   //等于note pk
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.CommandText = "insert into ZICNOTEDATA( Z_ENT,Z_OPT,ZNOTE,ZDATA) values( @Z_ENT,@Z_OPT,@ZNOTE,@ZDATA)";
                    targetCmd.Parameters.AddWithValue("@Z_ENT", obj);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);

                    object newNoteBlob = sourceReader["ZDATA"];

                    // A body counts as unreadable only when it is a byte array and
                    // AnalysisNoteData returns null or empty. A null or non-array value such as
                    // DBNull keeps isRead true and is copied as it is.
                    bool isRead = true;
                    if (newNoteBlob != null && newNoteBlob is Byte[] && string.IsNullOrEmpty(NoteDataManager.AnalysisNoteData((Byte[])newNoteBlob, true)))  //没解析出来
                    {
                        isRead = false;
                    }

                    if (isRead)
                    {
                        targetCmd.Parameters.AddWithValue("@ZDATA", sourceReader["ZDATA"]);
                    }
                    else
                    {
                        // An unreadable body is rebuilt from the preview text, or from the literal
                        // Error when snipStr is empty. For example, snipStr "Shopping list"
                        // becomes content built from that string, then compressed with ZipHelper.
                        string contentStr = "Error";
                        if (!string.IsNullOrEmpty(snipStr))   //预览
                        {
                            contentStr = snipStr;
                        }
                        Byte[] contentbyte = NoteDataManager.WirteNoteDateToContent(contentStr);
                        // Compression is skipped when WirteNoteDateToContent returns null.
                        if (contentbyte != null)
                        {
                            contentbyte = ZipHelper.Compress(contentbyte);
                        }
                        targetCmd.Parameters.AddWithValue("@ZDATA", contentbyte);
                    }

                    // The key bookkeeping below runs only after a successful insert, so a failed
                    // insert leaves the note without a data link.
                    if (targetCmd.ExecuteNonQuery() > 0)
                    {
                        // The new row's key is found by its owner rather than by last row id.
                        // ExecuteScalar takes the first match, so when several rows belong to
                        // newNoteID, the first one returned is used.
                        targetCmd.CommandText = "select z_pk from ZICNOTEDATA where ZNOTE=@ZNOTE";
                        targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
                        int A_MAX = Convert.ToInt32(targetCmd.ExecuteScalar());

                        // Setting Z_MAX for ICNoteData to that key makes the recorded highest key
                        // cover the new row.
                        targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                        targetCmd.Parameters.AddWithValue("@Z_MAX", A_MAX);
                        targetCmd.Parameters.AddWithValue("@Z_NAME", "ICNoteData");
                        targetCmd.ExecuteNonQuery();

                        // One update both links the target note to its new data row and records
                        // its cloud state.
                        targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZCLOUDSTATE=@ZCLOUDSTATE,znotedata=@znotedata WHERE Z_PK=@Z_PK";
                        targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", icloudState);
                        targetCmd.Parameters.AddWithValue("@znotedata", A_MAX);
                        targetCmd.Parameters.AddWithValue("@Z_PK", newNoteID);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the body of target note newNoteID with the raw ZDATA of source note item.
        /// Unlike the insert path, it has no parse check and no fallback text. If no ZICNOTEDATA
        /// row for newNoteID exists, the update changes nothing.
        /// </summary>
        private void UpdateZICNOTEDATARecords(int item, int newNoteID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            sourceCmd.Parameters.AddWithValue("@z_pk", item);   //等于note pk
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.CommandText = "update ZICNOTEDATA set ZDATA=@ZDATA where ZNOTE=@ZNOTE";
                    targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZDATA", sourceReader["ZDATA"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores contentbyte as given, with no compression here, in every ZICNOTEDATA row owned by
        /// newNoteID.
        /// </summary>
        private void UpdateNewZICNOTEDATARecords(int item, int newNoteID, Byte[] contentbyte, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "update ZICNOTEDATA set ZDATA=@ZDATA where ZNOTE=@ZNOTE";
            targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
            targetCmd.Parameters.AddWithValue("@ZDATA", contentbyte);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets only ZCLOUDSTATE on the target note row and leaves its ZNOTEDATA link untouched.
        /// </summary>
        private void UpdateZICLOUDSTATE(int newNoteID, int icloudState, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZCLOUDSTATE=@ZCLOUDSTATE WHERE Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", icloudState);
            targetCmd.Parameters.AddWithValue("@Z_PK", newNoteID);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds a join row that places note noteId in folder defaultfolderID.
        /// </summary>
        private void Insert12NOTESRecord(int noteId, SQLiteCommand targetCmd)
        {
            // Major version 10 and up uses Z_11NOTES with Z_11FOLDERS/Z_8NOTES; lower versions,
            // such as 9, use Z_12NOTES with Z_12FOLDERS/Z_9NOTES.
            if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = "insert into Z_11NOTES (Z_11FOLDERS, Z_8NOTES)values(@Z_11FOLDERS, @Z_8NOTES)";

                targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
            }
            else
            {
                targetCmd.CommandText = "insert into Z_12NOTES (Z_12FOLDERS, Z_9NOTES)values(@Z_12FOLDERS, @Z_9NOTES)";
                targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
            }

            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Puts noteId in defaultfolderID whether or not it already has a folder link. A count of
        /// existing links chooses between update and insert, and the single ExecuteNonQuery at the
        /// end runs whichever statement was chosen.
        /// </summary>
        private void Update12NOTESRecord(int noteId, SQLiteCommand targetCmd)
        {
            if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = "select Count(*) from Z_11NOTES where Z_8NOTES=@Z_8NOTES";
                targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
            }
            else
            {
                targetCmd.CommandText = "select Count(*) from Z_12NOTES where Z_9NOTES=@Z_9NOTES";
                targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
            }

            // A count above zero repoints every existing link row for the note. A note with two
            // link rows therefore ends up with two rows naming the default folder.
            if (Convert.ToInt32(targetCmd.ExecuteScalar()) > 0)
            {
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.CommandText = "update Z_11NOTES set Z_11FOLDERS=@Z_11FOLDERS where Z_8NOTES=@Z_8NOTES";
                    targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
                }
                else
                {
                    targetCmd.CommandText = "update Z_12NOTES set Z_12FOLDERS=@Z_12FOLDERS where Z_9NOTES=@Z_9NOTES";
                    targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
                }
            }
            else
            {
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.CommandText = "insert into Z_11NOTES (Z_11FOLDERS, Z_8NOTES)values(@Z_11FOLDERS, @Z_8NOTES)";

                    targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
                }
                else
                {
                    targetCmd.CommandText = "insert into Z_12NOTES (Z_12FOLDERS, Z_9NOTES)values(@Z_12FOLDERS, @Z_9NOTES)";
                    targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
                }
            }
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Links attachment attachId to preview previewKey in the Z_4PREVIEWIMAGES join table. An
        /// exception from the insert is logged and not rethrown, so the caller continues.
        /// </summary>
        private void Insert4PREVIEWIMAGESRecord(int attachId, int previewKey, SQLiteCommand targetCmd)
        {
            LogMessager.WriteInfo("----Step----:Merge  Z_4PREVIEWIMAGES table");
            targetCmd.CommandText = "insert into Z_4PREVIEWIMAGES (Z_4ATTACHMENTS, Z_5PREVIEWIMAGES)values(@Z_4ATTACHMENTS, @Z_5PREVIEWIMAGES)";
            try
            {
                targetCmd.Parameters.AddWithValue("@Z_4ATTACHMENTS", attachId);
                targetCmd.Parameters.AddWithValue("@Z_5PREVIEWIMAGES", previewKey);
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo(exp.ToString());
            }
        }

        /// <summary>
        /// Writes attachId into ZATTACHMENT of row previewKey, pointing the preview object back at
        /// its attachment.
        /// </summary>
        private void UpdateZATTACHMENT(int attachId, int previewKey, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZATTACHMENT=@ZATTACHMENT WHERE Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@ZATTACHMENT", attachId);
            targetCmd.Parameters.AddWithValue("@Z_PK", previewKey);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates a ZICCLOUDSTATE row for object noteId and returns its rowid. It returns 0 when
        /// nothing was inserted or when an exception was caught and logged. z_ent selects the
        /// preset values, and currentzent is stored as the owner's entity number.
        /// </summary>
        private int InsertCommonICloudState(SQLiteCommand targetCmd, int noteId, int z_ent, int currentzent)
        {
            int icloudstate = 0;
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICCloudState'";
            object obj = targetCmd.ExecuteScalar();
            try
            {
                // The owner entity column is Z2_CLOUDSYNCINGOBJECT from major version 10 and
                // Z3_CLOUDSYNCINGOBJECT below it. The parameter bound further down uses the same
                // version test, so the two stay in step.
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z2_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                else
                {
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z3_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z3_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                targetCmd.Parameters.AddWithValue("@Z_ENT", obj);

                // Z_OPT is 2 for media, 1 for previews and 4 for anything else, attachments
                // included.
                if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                }
                else if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 4);
                }

                // Worked case: z_ent equal to attachZENT gives Z_OPT 4 and ZCURRENTLOCALVERSION 6.
                // A value matching none of the three fields gives 4 and 20.
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 0);
                }
                else if (z_ent == attachZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 6);
                }
                else if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 2);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 20);
                }

                // 8. zincloud: 0 
                targetCmd.Parameters.AddWithValue("@ZINCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZLATESTVERSIONSYNCEDTOCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZCLOUDSYNCINGOBJECT", noteId);
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.Parameters.AddWithValue("@Z2_CLOUDSYNCINGOBJECT", currentzent);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z3_CLOUDSYNCINGOBJECT", currentzent);
                }
                // Previews get a null local version date; every other kind gets the current time
                // from ConvertCurrentToHightTime.
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", Tools.ConvertCurrentToHightTime());
                }

                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    // LAST_INSERT_ROWID is scoped to the connection, so it returns the row just
                    // inserted through targetCmd's connection.
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    icloudstate = Convert.ToInt32(targetCmd.ExecuteScalar());

                    // Z_MAX for ICCloudState is recomputed from the table's highest key rather
                    // than taken from the returned rowid.
                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZICCLOUDSTATE) WHERE Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudState");
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("Insert ZICCLOUDSTATE Failed.Message:" + exp.Message);
            }
            return icloudstate;
        }
    }
}
