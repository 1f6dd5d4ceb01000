/*
 * Base class for restoring encrypted backups. Subclasses supply password checking and the restore
 * itself, and they share the directory, password, file-count and manifest fields declared here.
 * Progress is reported through four events: a text message, a file count, completion and
 * cancellation. Subclasses raise these only through the protected On... methods. CancelProgress
 * sets a flag that the restore logic can poll.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ToolsBag;

namespace BackupProject.Backup.BackupDecription.Decriptions
{
    /// <summary>
    /// 解密
    /// </summary>
    public abstract class AbstractDecription
    {
        /// <summary>
        /// Each event below is backed by a private delegate field of its own handler type. The add
        /// and remove accessors combine and detach handlers on that field, so outside code can
        /// subscribe but cannot invoke.
        /// </summary>
        public delegate void ProgressMessageHandle(string message);
        private ProgressMessageHandle _onProgressMessageHandle;
        //ProgressDetailEvent 中委托的定义
        public delegate void ProgressDetailHandle(int currentFile, int totalFiles);
        //ProgressDetailEvent
        private ProgressDetailHandle _onProgressDetailHandle;

        public delegate void ProgressCompletedHandle();
        private ProgressCompletedHandle _onProgressCompletedHandle;

        public delegate void ProgressCancelHandle();
        private ProgressCancelHandle _onProgressCancelHandle;

        public event ProgressMessageHandle ProgressMessageEvent
        {
            add { _onProgressMessageHandle += value; }
            remove { _onProgressMessageHandle -= value; }
        }

        public event ProgressDetailHandle ProgressDetailEvent
        {
            //注册事件
            add { _onProgressDetailHandle += value; }
            //取消事件
            remove { _onProgressDetailHandle -= value; }
        }

        public event ProgressCompletedHandle ProgressCompletedEvent
        {
            add { _onProgressCompletedHandle += value; }
            remove { _onProgressCompletedHandle -= value; }
        }

        public event ProgressCancelHandle ProgressCancelEvent
        {
            add { _onProgressCancelHandle += value; }
            remove { _onProgressCancelHandle -= value; }
        }

        /// <summary>
        /// These are working state for subclasses. The base class reads none of them and writes
        /// only progressBreaked, through CancelProgress.
        /// </summary>
        protected string targetDir = "";             //还原文件目标目录
        protected string backupFileDir = "";         //备份文件目录
        protected string password = "";              //密码
        protected int totalFiles;    //需要还原的文件数量
        protected int currentFile;   //已还原文件数量
        protected bool progressBreaked;        //进度窗体取消操作
        protected Dictionary<string, object> manifestDic;       //应用程序使用

        /// <summary>
        /// 指定密码解密
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public abstract bool VerifyPassword(string password);

        /// <summary>
        /// 执行还原
        /// </summary>
        public abstract void DoDecription();

        /// <summary>
        /// 替换掉特殊字符
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected string ReplaceSpecialChar(string path)
        {
            // Null or empty input is returned unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                // Backslashes are removed before forward slashes become backslashes, so every
                // backslash in the result comes from a '/'. For example, a/b\c:d becomes a/bc:d,
                // then a\bc:d, then a\bcd.
                path = path.Replace("\\", "");
                path = path.Replace("/", @"\");
                path = path.Replace(":", "");
                path = path.Replace("*", "");
                path = path.Replace("?", "");
                path = path.Replace("\"", "");
                path = path.Replace("<", "");
                path = path.Replace(">", "");
                path = path.Replace("|", "");
                // Control characters such as bell, backspace, form feed, newline, carriage return,
                // tabs and NUL are stripped as well.
                path = path.Replace("\a", "");
                path = path.Replace("\b", "");
                path = path.Replace("\f", "");
                path = path.Replace("\n", "");
                path = path.Replace("\r", "");
                path = path.Replace("\t", "");
                path = path.Replace("\v", "");
                path = path.Replace("\0", "");
            }
            return path;
        }

        /// <summary>
        /// 比较参数指定的两个字节数组是否相同
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        protected bool CompareBytes(byte[] b1, byte[] b2)
        {
            // Returns false if either array is null, even when both are.
            if (b1 == null || b2 == null) return false;

            if (b1.Length != b2.Length)
                return false;

            // Stops at the first differing byte. Two empty arrays compare as equal.
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 取消进度
        /// </summary>
        public void CancelProgress()
        {
            // Only sets the flag. No event is raised here, and any running restore sees the flag
            // only if it checks it.
            progressBreaked = true;
        }

        #region 触发事件
        protected void OnProgressDetailEvent(int currentfile, int totalfiles)
        {
            // The delegate field is null when no handler is subscribed, and invoking it would
            // throw. Handlers run synchronously on the caller's thread, in subscription order.
            if (_onProgressDetailHandle != null)
            {
                _onProgressDetailHandle(currentfile, totalfiles);
            }
        }

        protected void OnProgressCancelEvent()
        {
            if (_onProgressCancelHandle != null)
            {
                _onProgressCancelHandle();
            }
        }

        protected void OnProgressCompletedEvent()
        {
            if (_onProgressCompletedHandle != null)
            {
                _onProgressCompletedHandle();
            }
        }

        protected void OnProgressMessageEvent(string message)
        {
            if (_onProgressMessageHandle != null)
            {
                _onProgressMessageHandle(message);
            }
        }

        #endregion

    }

}
