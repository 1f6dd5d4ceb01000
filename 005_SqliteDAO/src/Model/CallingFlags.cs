namespace SqliteDAO.Model
{
    /// <summary>
    /// Unkonw is 0, so an unset field defaults to it.
    /// </summary>
    public enum CallingFlags
    {
        Unkonw,//未知
        MissedCall,//未接来电
        IncomingCall,//呼入
        OutgoingCall,//呼出
        CanceledCall,//取消呼出
        MissedFaceTime,//错过的FaceTime
        IncomingFaceTime,//来电FaceTime
        OutgoingFaceTime,//呼出FaceTime
        CanceledFacetime//取消呼出FaceTime
    }
}
