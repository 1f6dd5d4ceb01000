/*
 * Wraps a native SQLite recovery library. A query validates the database path, table and callback,
 * and builds a temp file path and an error log path inside the error log folder. It then calls
 * Prepare, and GetResult only if Prepare succeeds, passing along the GetJson callback. The
 * conversion methods turn a Column's hex text into numbers, text or bytes by its kind.
 * CheckPropertyTypeIsEqual guards assignment to a reflected property. CreateInstence hands out one
 * shared instance.
 */
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using SqliteDAO.Utility;

namespace SqliteDAO.DeviceData
{
    public class DelDataSingleStand
    {

        private static DelDataSingleStand _instence;

        /// <summary>
        /// Native step run first with the database, log and temp paths; a false result stops the
        /// query before GetResult.
        /// </summary>
        [DllImport("SqliteLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Prepare(string path, string logPath, string tmp);

        /// <summary>
        /// Native query for one table. careColumnArray, careLen and both are forwarded unchanged
        /// from the public overloads.
        /// </summary>
        [DllImport("SqliteLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetResult(GetJson getJson, string logPath, string path, string tmp, string table_name, int[] careColumnArray, int careLen, bool both);

        public delegate void GetJson(string json);

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static DelDataSingleStand CreateInstence()
        {

            if (_instence == null)
            {
                _instence = new DelDataSingleStand();
                return _instence;
            }
            return _instence;
        }
        /// <summary>
        /// 其中包括使用删除模式和非删除模式
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="tableName"></param>
        /// <param name="getJson"></param>
        /// <param name="careColumnArray"></param>
        /// <param name="careLen"></param>
        /// <param name="both"></param>
        /// <returns></returns>
        public bool QueryDelData(string dbPath, string tableName, GetJson getJson, int[] careColumnArray, int careLen,bool both)
        {
            return QueryDelDataCommon(dbPath, tableName, getJson, careColumnArray, careLen, both);
        }
        /// <summary>
        /// 使用非删除模式
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="tableName"></param>
        /// <param name="getJson"></param>
        /// <param name="careColumnArray"></param>
        /// <param name="careLen"></param>
        /// <returns></returns>
        public bool QueryDelData(string dbPath, string tableName, GetJson getJson, int[] careColumnArray, int careLen)
        {
            // This overload always passes false for both.
            return QueryDelDataCommon(dbPath, tableName, getJson, careColumnArray, careLen, false);
        }
        /// <summary>
        /// 公共的查询方法 包含之前分离出来的两种查询方法
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="tableName"></param>
        /// <param name="getJson"></param>
        /// <param name="careColumnArray"></param>
        /// <param name="careLen"></param>
        /// <param name="both"></param>
        /// <returns></returns>
        private bool QueryDelDataCommon(string dbPath, string tableName, GetJson getJson, int[] careColumnArray, int careLen, bool both)
        {
            // A null or empty path or table name, or a missing callback, returns false before any
            // native call.
            if (string.IsNullOrEmpty(dbPath) || string.IsNullOrEmpty(tableName) || getJson == null)
            {
                return false;
            }
            if (!File.Exists(dbPath))
            {
                return false;
            }
            string tmp = "";
            // Without an error log folder nothing runs and the method returns false. With a folder
            // X, the temp file is X\tmpFile.txt and the log is X\errorLog.txt.
            string tmpLogPath = ToolsBag.Tool.Tools.GetErrorLogPath();
            if (!string.IsNullOrEmpty(tmpLogPath))
            {
                tmp = Path.Combine(tmpLogPath, "tmpFile.txt");
                tmpLogPath = Path.Combine(tmpLogPath, "errorLog.txt");
                // && short-circuits, so GetResult runs only after Prepare returns true. The
                // method's result is GetResult's return value.
                return Prepare(dbPath, tmpLogPath, tmp)
                    && GetResult(getJson, tmpLogPath, dbPath, tmp, tableName, careColumnArray, careLen, both);
            }
            return false;
        }
        /// <summary>
        /// 把查出来的每一列信息Column DataBase 转成正常字符串
        /// </summary>
        /// <param name="columnType"></param>
        /// <returns></returns>
        public object ConvertColumnHexTextToObject(Column columnType)
        {
            return CommonConvertHexTextMethod(columnType, false);
        }

        /// <summary>
        /// 把查出来的每一列信息Column DataBase 转成正常字符串 
        /// 带有isHexToByte 的参数用来选择 当Column为二进制的情况下 转的类型
        /// Tue true：转成byte[]
        /// flase  : 转成源有的方式
        /// </summary>
        /// <param name="columnType"></param>
        /// <param name="isHexToByte"></param>
        /// <returns></returns>
        public object ConvertColumnHexTextToObject(Column columnType,bool isHexToByte)
        {
            return CommonConvertHexTextMethod(columnType, isHexToByte);
        }
        /// <summary>
        /// 转出的值的类型与属性的类型相同时才可赋值
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool CheckPropertyTypeIsEqual(PropertyInfo property, object value)
        {
            // Compares exact runtime types, so an int value against an int? or long property gives
            // false. A null property or value also gives false.
            return property != null && value != null && property.PropertyType == value.GetType();
        }
        /// <summary>
        /// 公共转换的方式
        /// </summary>
        /// <param name="columnType"></param>
        /// <param name="isHexToByte"></param>
        /// <returns></returns>
        private object CommonConvertHexTextMethod(Column columnType,bool isHexToByte)
        {
            object result = null;
            // Kinds are tested in turn. RESERVED, VNULL and any kind not listed leave the result
            // null.
            if (columnType.vKind==VKIND.VINT)
            {
                result = CommonTool.ConvertHexToInt(columnType.data);
            }
            else if (columnType.vKind == VKIND.TEXT || columnType.vKind == VKIND.BLOBEX)
            {
                // Only BLOBEX can become bytes, and only when isHexToByte is true. TEXT, and
                // BLOBEX with false, go through text conversion, which is what the one-argument
                // overload always does.
                if (isHexToByte && columnType.vKind == VKIND.BLOBEX)
                {
                    result = CommonTool.ConvertHexToByte(columnType.data);

                }
                else {
                    result = CommonTool.ConvertHexToText(columnType.data);
                }
            }
            else if (columnType.vKind == VKIND.VFLOAT)
            {
                result = CommonTool.ConvertHexToDouble(columnType.data);
            }
            else if (columnType.vKind == VKIND.RESERVED || columnType.vKind == VKIND.VNULL)
            {
                result = null;
            }
            return result;
        }
    }
}
