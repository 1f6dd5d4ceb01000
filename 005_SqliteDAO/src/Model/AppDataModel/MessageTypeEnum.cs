/*
 * Lists the kinds of message content, from plain text to files.
 */
namespace SqliteDAO.Model.AppDataModel
{
    public enum MessageTypeEnum
    {
        Text, Image, Video, Recording,Contact, ShareLocation, File
    }
}
