/*
 * Gathers fixed string keys that name device databases and plists, plus an enumeration of value
 * kinds for stored cells. Neither type holds state or logic, so other code reads these members
 * directly.
 */
namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Every member is a const, so its value is copied into each assembly that uses it at compile
    /// time. Changing a value here means rebuilding those assemblies as well.
    /// </summary>
    public static class DataBaseKeyName
    {
        public const string MESSAGE_DB_NAME = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";//短信中Key 生成Hash
        public const string SAFARIHISTORY_DB_NAME = "e74113c185fd8297e140cfcf9c99436c5cc06b57";
        public const string SAFARIHISTORY_PLIST_NAME = "ed50eadf14505ef0b433e0c4a380526ad6656d3a";
        public const string SAFARIHISTORY_LOW_PLIST_NAME = "1d6740792a2b845f4c1e6220c43906d7f0afe8ab";
        public const string NOTE_DB_NAME = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        /// <summary>
        /// Several sources have two or more keys, such as old and new notes or call history, normal
        /// and low photos, and order or temp variants for chat apps. Nothing in this class chooses
        /// between them.
        /// </summary>
        public const string NEW_Note_DB_NAME = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
        public const string OLD_CALLHISTORY_DB_NAME = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        public const string NEW_CALLHISTORY_DB_NAME = "5a4935c78a5255723f707230a451d79c540d2741";
        public const string CONTACT_DB_NAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        public const string CONTACT_HEADER_DB_NAME = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        public const string BOOKMARK_DB_NAME = "d1f062e2da26192a6625d968274bfda8d07821e4";
        public const string CALENDAR_DB_NAME = "2041457d5fe04d39d0ab481178355df6781e6858";
        public const string VOICEMAIL_DB_NAME = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        public const string PHOTOS_DB_NAME = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
        public const string LowPHOTOS_DB_NAME = "bedec6d42efe57123676bfa31e98ab68b713195f";
        public const string VOICEMEMO_DB_NAME = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
        public const string HIGHTVOICEMEMO_DB_NAME = "d772584b01fa324f5e88f2775869130f56a46e02";
        public const string WHATSAPP_DB_NAME = "7c7fba66680ef796b916b067077cc246adacf01d";
        public const string WHATSAPP_ORDER_DB_NAME = "1b6b187a1b60b9ae8b720c79e2c67f472bab09c0";
        public const string Line_DB_NAME = "179e739eea0b294bd3aef1d806245e8a8a2e2bf3";
        public const string Line_ORDER_DB_NAME = "cc4b5419ad710c59306b578978a704106bc82ce5";
        public const string Line_Temp_DB_NAME = "6e14c5d25756aabb20e0f54e6484533093d27909";

    }

    /// <summary>
    /// No values are assigned, so the ordinals follow declaration order from VNULL = 0 to RESERVED
    /// = 5. Reordering the members changes any stored or compared numbers.
    /// </summary>
    public enum VKIND
    {
        VNULL, /* invalid or NULL value */
        VINT, /* integer value */
        VFLOAT, /* floating point value */
        BLOBEX, /* binary blob value */
        TEXT, /* string (utf-8) value */
        RESERVED /* reserved value (array, dictionary, data, etc.) */
    }
}
