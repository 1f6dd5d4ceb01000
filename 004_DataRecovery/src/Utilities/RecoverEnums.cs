/*
 * Declares three enums: the recovery mode, the kinds of data a scan covers, and the formats an
 * export can be written in.
 */
namespace DataRecovery.Utilities
{
    /// <summary>
    /// 恢复模式
    /// </summary>
    public enum RecoverType
    {
        /// <summary>
        /// Set by the main window's device button, and by ConnectViewModel when a connected device
        /// opens the prepare view.
        /// </summary>
        Device,
        /// <summary>
        /// Chosen by the iTunes backup button, which lists local backups.
        /// </summary>
        Backup,
        /// <summary>
        /// Chosen by the iCloud button.
        /// </summary>
        iCloud,
        Advance,
        Normal,
        Other
    }

    /// <summary>
    /// 扫描的数据类型
    /// </summary>
    public enum ScanDataType
    {
        Contact,
        Message,
        MessageAttachment,
        CallHistory,
        Note,
        Calendar,
        Reminder,
        SafariBookmark,
        SafariHistory,
        VoiceMail,
        VoiceMome,
        CameraRoll,
        PhotoStream,
        PhotoLibrary,
        WhatsApp,
        WhatsAppAttachment,
        Skype,
        SkypeAttachment,
        iBook,
        AudioBook,
        Music,
        Video,
        Playlist,
        Ringtone,
        AppPhoto,
        AppVideo,
        AppAudio,
        AppDocument,
        AppClone,
        iCloudDrive
    }

    /// <summary>
    /// 导出格式
    /// </summary>
    public enum GenerateEnum
    {
        Csv,
        Html,
        Txt,
        Vcf,
        Other,
        None
    }
}
