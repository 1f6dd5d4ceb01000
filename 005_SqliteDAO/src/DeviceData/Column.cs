/*
 * Data contract for one recovered column value. The JSON member names equal the property names, so
 * DataContractJsonSerializer can fill it. The data member holds hex text that DelDataSingleStand
 * converts according to vKind.
 */
using System.Runtime.Serialization;

namespace SqliteDAO.DeviceData
{
    [DataContract]
    public class Column
    {
        /// <summary>
        /// 列号
        /// </summary>
        /// <returns></returns>

        [DataMember(Name = "columnIndex")]
        public int columnIndex { set; get; }
        /// <summary>
        /// 数据类型
        /// </summary>
        /// <returns></returns>

        [DataMember(Name = "vKind")]
        public VKIND vKind { set; get; }
        /// <summary>
        /// 该字段值在磁盘上的实际长度
        /// </summary>
        /// <returns></returns>

        [DataMember(Name = "byteSize")]
        public int byteSize { set; get; }

        [DataMember(Name = "findSize")]
        public int findSize { set; get; }
        /// <summary>
        /// 数据库字段值
        /// </summary>
        /// <returns></returns>

        [DataMember(Name = "data")]
        public string data { set; get; }

    }
}
