/*
 * Lists MediaInfo stream kinds; MediaDllTool passes each member's numeric value, with General as
 * 0.
 */
namespace ToolsBag.MediaInfo
{
    /// <summary>
    /// MediaInfo的流类型，值与MediaInfo库一致
    /// </summary>
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu
    }
}
