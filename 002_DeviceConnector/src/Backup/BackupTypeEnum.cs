/*
 * ALL is 0, and WhatsApp is 4, so LINE, Kik and Viber become 5, 6 and 7.
 */
namespace DeviceConnector.Backup
{
    public enum BackupTypeEnum
    {
        ALL,
        WhatsApp = 4,
        LINE,
        Kik,
        Viber
    }
}
