namespace SqliteDAO.Model
{
    /// <summary>
    /// Other is 3, not 0, so an unset field reads as CameroRoll.
    /// </summary>
    public enum PhotoType
    {
        CameroRoll,//相机胶卷
        PhotoStream,//照片流
        PhotoLibrary,//照片库
        Other,//不属于上述三种
    }
}
