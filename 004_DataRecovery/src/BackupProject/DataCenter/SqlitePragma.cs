/*
 * Holds one column's description as a plain property bag: an integer column id plus name, search
 * name and type strings. Nothing is validated or converted on set. The string fields start as
 * empty strings, so an object that was never filled in returns "" rather than null.
 */
using System;

namespace BackupProject.DataCenter
{
    public class SqlitePragma
    {
        private int _columnId;
        /// <summary>
        /// Each string field starts empty, so a getter returns null only if a caller has assigned
        /// null.
        /// </summary>
        private string _name = "";
        private string _searchName = "";
        private string _type = "";

        /// <summary>
        /// 列id
        /// </summary>
        public int ColumnId
        {
            get
            {
                return _columnId;
            }

            set
            {
                _columnId = value;
            }
        }
        /// <summary>
        /// 列名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// 搜索列名称
        /// </summary>
        public string SearchName
        {
            get
            {
                return _searchName;
            }

            set
            {
                _searchName = value;
            }
        }
        /// <summary>
        /// 列类型
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }
    }
}
