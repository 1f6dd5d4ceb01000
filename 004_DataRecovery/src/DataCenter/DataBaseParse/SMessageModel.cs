namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// One Skype message.
    /// </summary>
    public class SMessageModel
    {
    }
}
