/*
 * Keeps one shared map from database type to file path, created lazily by CreateInstence. Callers
 * register a path per type, look it up later, and clear the map before registering paths afresh.
 */
using System.Collections.Generic;
using SqliteDAO.Interface;
using ToolsBag.SysLog;

namespace SqliteDAO.Utility
{
    public class DataCachesSingle
    {
        /// <summary>
        /// 当前对象的单对象
        /// </summary>
        private static DataCachesSingle _instence;

        /// <summary>
        /// 创建当前的单对象
        /// </summary>
        /// <returns></returns>
        public static DataCachesSingle CreateInstence()
        {
            // The instance is created on the first call only, so every caller shares the same path
            // map.
            if (_instence == null)
            {
                _instence = new DataCachesSingle();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }


        /// <summary>
        /// 数据库路径
        /// </summary>
        private Dictionary<DBTypeEnum, string> _dbPathDict = new Dictionary<DBTypeEnum, string>();
        /// <summary>
        /// 数据库路径
        /// </summary>
        public Dictionary<DBTypeEnum, string> DbPathDict
        {
            get { return _dbPathDict; }
            set { _dbPathDict = value; }
        }

        /// <summary>
        /// 添加业务需要的路径缓存到缓存的字典中
        /// </summary>
        /// <param name="dbTypeEnum"></param>
        /// <param name="dbPath"></param>
        public void AddDataBasePathToCaches(DBTypeEnum dbTypeEnum, string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath))
            {
                return;
            }

            // The first path stored for a type wins; later paths for that type are ignored until
            // ClearCaches, and null or empty paths are never stored.
            if (!DbPathDict.ContainsKey(dbTypeEnum))
            {
                DbPathDict.Add(dbTypeEnum, dbPath);
            }
        }

        /// <summary>
        /// 通过数据库类型找到数据路径
        /// </summary>
        /// <param name="dbTypeEnum"></param>
        /// <returns></returns>
        public string GetDataBasePath(DBTypeEnum dbTypeEnum)
        {
            // An unregistered type yields an empty string rather than null.
            if (DbPathDict.ContainsKey(dbTypeEnum))
            {
                return DbPathDict[dbTypeEnum];
            }
            return "";
        }


        public void ClearCaches()
        {
            if (DbPathDict.Count > 0)
            {
                DbPathDict.Clear();
            }
        }
    }
}
