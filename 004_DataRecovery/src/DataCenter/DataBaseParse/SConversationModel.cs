using System.Collections.Generic;

namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// One Skype conversation with its messages.
    /// </summary>
    public class SConversationModel
    {
        public int Sid { get; set; }
        public string Identity { get; set; }
        public int Type { get; set; }
        public string Displayname { get; set; }
        public string Creator { get; set; }
        public int MyStatus { get; set; }
        public string LastMsgText { get; set; }
        public byte[] ChatImage { get; set; }

        /// <summary>
        /// The text a search matches: the display name, lower case.
        /// </summary>
        public string SearchName
        {
            get { return (Displayname ?? "").ToLower(); }
        }

        private List<SMessageModel> _smessageModelList = new List<SMessageModel>();
        public List<SMessageModel> SmessageModelList
        {
            get { return _smessageModelList; }
            set { _smessageModelList = value; }
        }
    }
}
