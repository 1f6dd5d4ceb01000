/*
 * Operation codes numbered from 1, so EXCUTE_CLOUD is 8 and 0 matches no member.
 */
namespace DeviceConnector.Backup
{
    public enum ExcuteEnum
    {
        EXCUTE_BACKUP = 1,
        EXCUTE_RESTORE,
        EXCUTE_INFO,
        EXCUTE_LIST,
        EXCUTE_UNBACK,
        EXCUTE_CHANGEPW,
        EXCUTE_LEAVE,
        EXCUTE_CLOUD
    }
}
