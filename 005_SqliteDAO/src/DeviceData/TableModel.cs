/*
 * Holds one column description (its index, name and type), used to find column positions by name
 * and to map recovered column values onto model properties.
 */
namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 表的一列（PRAGMA table_info的一行）：列号、小写的列名和类型
    /// </summary>
    public class TableModel
    {
        private int _cid;
        private string _name = "";
        private string _type = "";

        public int Cid
        {
            get { return _cid; }
            set { _cid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
