namespace BackupProject.DataCenter
{
    /// <summary>
    /// The databases DataTypeHelper knows the backup paths of.
    /// </summary>
    public enum DataType
    {
        Contact,
        SMS,
        CallHistory,
        Notes,
        VoiceMemos,
        SafariHistory,
        Calendar,
        Bookmark,
        VoiceMail,
        Photo
    }
}
