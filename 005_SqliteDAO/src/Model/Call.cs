namespace SqliteDAO.Model
{
    /// <summary>
    /// ZCALLTYPE of a call record: 1 a phone call, 8 a FaceTime call
    /// </summary>
    public enum Call
    {
        CallType = 1,//电话
        FaceTimeType = 8//FaceTime
    }
}
