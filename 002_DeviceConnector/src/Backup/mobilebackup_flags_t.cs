/*
 * Bit flags with values 1, 2 and 4 that combine with OR, so 1 | 4 gives 5.
 */
namespace DeviceConnector.Backup
{
    enum mobilebackup_flags_t
    {
        MB_RESTORE_NOTIFY_SPRINGBOARD	= (1 << 0),
	    MB_RESTORE_PRESERVE_SETTINGS	= (1 << 1),
	    MB_RESTORE_PRESERVE_CAMERA_ROLL	= (1 << 2)
    }
}
