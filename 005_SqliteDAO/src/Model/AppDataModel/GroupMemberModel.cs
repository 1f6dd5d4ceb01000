/*
 * Plain data holder for one member of a group chat: an integer key, an admin flag, a chat-session
 * key, a contact name and a member identifier. The string fields start as empty strings rather
 * than null.
 */
using SqliteDAO;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// v3
    /// WhatsAPP Group Member
    /// </summary>
    public class GroupMemberModel
    {
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }

        /// <summary>
        /// Kept as the raw int from the column named in its summary; nothing here restricts it to 0
        /// or 1.
        /// </summary>
        private int _isAdmin;
        /// <summary>
        /// ZISADMIN
        /// </summary>
        public int IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        /// <summary>
        /// Holds only a session key as an int; nothing in this class resolves it to a session.
        /// </summary>
        private int _chatSession;
        /// <summary>
        /// ZCHATSESSION
        /// </summary>
        public int ChatSession
        {
            get { return _chatSession; }
            set { _chatSession = value; }
        }

        private string _contactName = "";
        /// <summary>
        /// ZCONTACTNAME
        /// </summary>
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        private string _memberJid = "";
        /// <summary>
        /// ZMEMBERJID
        /// </summary>
        public string MemberJid
        {
            get { return _memberJid; }
            set { _memberJid = value; }
        }

    }
}
