/*
 * Lists attachment kinds, keeping LocalFile and File as separate values.
 */
namespace SqliteDAO.Model
{
    public enum AttachmentType
    {
        Video, Image, Voice,LocalFile, File
    }
}
