/*
 * Defines six value kinds, including null, integer, float, text and a reserved kind.
 */
namespace DataRecovery.DataCenter.SqliteRecovery
{
    public enum VKIND
    {
        VNULL,
        VINT,
        VFLOAT,
        BLOBEX,
        TEXT,
        RESERVED
    }
}
