/*
 * Base for classes that compare a backup data set with a device data set and queue backup entries
 * for adding to the device; it holds both data-access objects and the size of the resulting queue.
 */
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    public abstract class AbstractMediator
    {
        private int _compareDataCount;
        /// <summary>
        /// 比较数据的总数量
        /// </summary>
        public int CompareDataCount
        {
            get { return _compareDataCount; }
            set { _compareDataCount = value; }
        }

        /// <summary>
        /// Set once by the constructor; subclasses keep their own typed references to the same
        /// objects, and the calendar subclass casts these back to its own type.
        /// </summary>
        protected AbstractData BackupAbstractData;
        protected AbstractData DeviceAbstractData;

        public AbstractMediator(AbstractData backupAbstract,AbstractData deviceAbstract)
        {
            BackupAbstractData = backupAbstract;
            DeviceAbstractData = deviceAbstract;
        }
        /// <summary>
        /// 解析设备数据，并且去重
        /// </summary>
        /// <returns></returns>
        public abstract bool AnalysisRepeatData();
        /// <summary>
        /// 解析备份数据，并且去重
        /// </summary>
        /// <returns></returns>
        public abstract bool BackupAnalysisCompareRepeatData();
    }
}
