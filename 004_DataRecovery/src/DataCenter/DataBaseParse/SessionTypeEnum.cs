namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// The values of a WhatsApp chat's SessionType (ZSESSIONTYPE).
    /// </summary>
    public static class SessionTypeEnum
    {
        public const int IndividualSession = 0;
        public const int GroupSession = 1;
        public const int StatusSession = 2;
    }
}
