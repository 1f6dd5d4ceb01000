/*
 * Maps a DataType value to the relative path of the database file that holds that kind of data
 * inside a device backup. Each case assigns one fixed path, and the method has no other logic.
 */
namespace BackupProject.DataCenter
{
    public class DataTypeHelper
    {
        public static string GetDataBasePath(DataType type)
        {
            // Any DataType without a case below falls through the switch, so the method returns
            // this empty string.
            string str = "";
            DataType type2 = type;
            switch (type2)
            {
                case DataType.Contact:
                    {
                        str = "Library/AddressBook/AddressBook.sqlitedb";
                        break;
                    }
                case DataType.SMS:
                    {
                        str = "Library/SMS/sms.db";
                        break;
                    }
                case DataType.CallHistory:
                    {
                        str = "Library/CallHistory/call_history.db";
                        break;
                    }
                case DataType.Notes:
                    {
                        str = "Library/Notes/notes.sqlite";
                        break;
                    }
                case DataType.VoiceMemos:
                    {
                        // Voice memos and photos sit under the Media tree, while the other types
                        // sit under Library.
                        str = "Media/Recordings/Recordings.db";
                        break;
                    }
                case DataType.SafariHistory:
                    {
                        // SafariHistory and Bookmark both resolve to this same Bookmarks.db file.
                        str = "Library/Safari/Bookmarks.db";
                        break;
                    }
                case DataType.Calendar:
                    {
                        str = "Library/Calendar/Calendar.sqlitedb";
                        break;
                    }
                case DataType.Bookmark:
                    {
                        str = "Library/Safari/Bookmarks.db";
                        break;
                    }
                case DataType.VoiceMail:
                    {
                        str = "Library/Voicemail/voicemail.db";
                        break;
                    }
                case DataType.Photo:
                    {
                        str = "Media/PhotoData/Photos.sqlite";
                        break;
                    }
            }
            return str;
        }
    }
}
