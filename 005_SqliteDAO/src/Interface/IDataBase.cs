/*
 * Lists the database types the reader knows. It also declares a contract for loading them from a
 * backup folder or from a per-type path map, and then querying current and deleted rows.
 */
using System.Collections.Generic;

namespace SqliteDAO.Interface
{
    public enum DBTypeEnum
    {
        Contact,
        ContactHead,
        SMS,
        SMSWal,
        SMSShm,
        CallHistory,
        Notes,
        NotesLow,
        VoiceMemos,
        VoiceMemosWal,
        VoiceMemosShm,
        SafariHistory,
        Calendar,
        Bookmark,
        VoiceMail,
        Photo,
        PhotoWal,
        PhotoShm,
        iBook,
        PurchasesiBook,
        WhatsApp,
        Line,
        Kik,
        AppDocument,
        AppPhoto,
        AppAudio
    }


    public interface IDataBase
    {
        bool InitNormalDataBase(string backupPath);
        /// <summary>
        /// Keys are DBTypeEnum values, so each database type maps to at most one path.
        /// </summary>
        bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath);

        bool QueryDataBaseData();
        bool QueryDataBaseDelData();
    }
}
