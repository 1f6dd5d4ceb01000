namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// One Skype message: type 61 is text (Bodyxml), the others carry an attachment.
    /// </summary>
    public class SMessageModel
    {
        public int Id { get; set; }
        public string Author { get; set; }
        public string FromDisplayname { get; set; }
        public double TimeStamp { get; set; }
        public int Type { get; set; }
        public int SendStatus { get; set; }
        public string Bodyxml { get; set; }
        public SMsgAttachmentModel Attachment { get; set; }

        /// <summary>
        /// True for a message the account received, one whose author isn't the account.
        /// </summary>
        public bool CheckIsRead(string skypeName)
        {
            return Author != skypeName;
        }

        public SMsgAttachmentModel GetMsgAttachmentItem()
        {
            return Attachment;
        }
    }

    /// <summary>
    /// A Skype message's attached file.
    /// </summary>
    public class SMsgAttachmentModel
    {
        public string FileName { get; set; }
        public string LocalfilePath { get; set; }
    }
}
