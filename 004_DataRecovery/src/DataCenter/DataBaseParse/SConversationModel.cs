using System.Collections.Generic;

namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// One Skype conversation with its messages.
    /// </summary>
    public class SConversationModel
    {
    }
}
