/*
 * Serializable triple of tracking field, slot id and its value.
 */
namespace ToolsBag.GoogleTracing.Model
{
    using System;
    [Serializable]
    public class Msg
    {
        public trackingField_t field;
        public int slot_id;
        public string value;
    }
}
