/*
 * Declares the value sets that label tracing events. CategoryEnum gives the category, EventAction
 * the action, and ActionEnum the area an operation belongs to, with two further enums typing
 * message records. Because category names are sent as text, renaming a CategoryEnum member changes
 * the reported data.
 */
namespace ToolsBag.GoogleTracing
{
    /// <summary>
    /// 统计事件的类别（ec）；名字中的下划线发送时换成空格
    /// </summary>
    public enum CategoryEnum
    {
        UserAction,
        BackupFailure,
        ComperDeviceWith,
        FindBackup,
        TO_CHRISTMAS,
        TO_CHRISTMAS_END
    }

    /// <summary>
    /// 统计事件的动作（ea），TracingUserAction把它换成发送的动作和标签
    /// </summary>
    public enum EventAction
    {
        FirstLauch,
        Open,
        Exit,
        Buy,
        Register,
        RegisterBtn,
        AdAnnoy,
        CloseAdAnnoy,
        ContinuePreviewData,
        Switch,
        Click,
        ClickChooseBroser,
        ClickATIRecommend,
        CompareWithATI,
        Start,
        Finish,
        Stop,
        ErrorEvent
    }

    /// <summary>
    /// 操作所在的类别
    /// </summary>
    public enum ActionEnum
    {
        ActionNone,
        ToComputer
    }

    /// <summary>
    /// 消息类型（Msg、MsgBox记录用）
    /// </summary>
    public enum trackingType_t
    {
    }

    /// <summary>
    /// 消息字段（Msg记录用）
    /// </summary>
    public enum trackingField_t
    {
    }
}
