/*
 * File-transfer status codes 0, 1 and 2: none, hunk and last hunk.
 */
namespace DeviceConnector.Backup
{
    enum device_link_file_status_t
    {
        DEVICE_LINK_FILE_STATUS_NONE,
        DEVICE_LINK_FILE_STATUS_HUNK,
        DEVICE_LINK_FILE_STATUS_LAST_HUNK
    }
}
