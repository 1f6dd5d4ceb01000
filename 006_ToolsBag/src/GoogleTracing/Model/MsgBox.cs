/*
 * Serializable pair of a tracking type and its messages. The constructor copies msgList into a new
 * List, so later changes to the caller's list do not show here.
 */
namespace ToolsBag.GoogleTracing.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Msg列表，未增加各种field
    /// </summary>
    [Serializable]
    public class MsgBox
    {
        public trackingType_t _type;
        public IList<Msg> _msgList;
        public MsgBox(trackingType_t type, IList<Msg> msgList)
        {
            _type = type;
            _msgList = new List<Msg>(msgList);
        }
    }
}
