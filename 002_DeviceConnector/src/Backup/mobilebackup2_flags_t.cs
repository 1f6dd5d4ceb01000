/*
 * Bit flags run from bit 1 (value 2) to bit 11 (value 2048), and bit 0 is unused. Flags combine
 * with bitwise OR, so system files plus reboot gives 2 | 4 = 6.
 */
namespace DeviceConnector.Backup
{
    enum mobilebackup2_flags_t
    {
        FLAG_RESTORE_SYSTEM_FILES = 1 << 1,
        FLAG_RESTORE_REBOOT = 1 << 2,
        FLAG_RESTORE_COPY_BACKUP = 1 << 3,
        FLAG_RESTORE_SETTINGS = 1 << 4,
        FLAG_RESTORE_REMOVE_ITEMS = 1 << 5,
        FLAG_ENCRYPTION_ENABLE = 1 << 6,
        FLAG_ENCRYPTION_DISABLE = 1 << 7,
        FLAG_ENCRYPTION_CHANGEPW = 1 << 8,
        FLAG_FORCE_FULL_BACKUP = 1 << 9,
        FLAG_CLOUD_ENABLE = 1 << 10,
        FLAG_CLOUD_DISABLE = 1 << 11
    };
}
