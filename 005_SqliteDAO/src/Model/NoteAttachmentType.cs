namespace SqliteDAO.Model
{
    /// <summary>
    /// Unkown is 2, not 0, so an unset field reads as Image.
    /// </summary>
    public enum NoteAttachmentType
    {
        Image,//图片
        Draw,//绘图(手绘)
        Unkown//未知
    }
}
