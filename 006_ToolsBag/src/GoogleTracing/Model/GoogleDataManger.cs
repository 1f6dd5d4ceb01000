/*
 * Queues analytics requests as complete GET URLs and sends them in batches from a background
 * thread. CreateInstance must run first: it creates the singleton and the shared queue, and
 * through LoadDataFromFile it sets the cache path and restores messages saved to that file
 * earlier. SendMessageToGoogleAnalytics enqueues each message and then either writes the queue to
 * the cache file or starts a thread that drains the queue through SendMsgToGoogle. The thread
 * starts only when no send is running and ten seconds have passed or more than ten messages wait.
 * lockHelper guards instance creation and every locked queue access.
 */
namespace ToolsBag.GoogleTracing.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using ToolsBag.Tool;
    using ToolsBag.SysLog;
    /// <summary>
    /// 谷歌数据管理
    /// </summary>
    public class GoogleDataManger
    {
        /// <summary>
        /// 如果有两个实例，同时访问instance，可能造成对象构造两次
        /// 只有在instance为空的时候才需要加锁
        /// </summary>
        private static readonly object lockHelper = new object();

        /// <summary>
        /// Cache file path, set only by LoadDataFromFile; SerializeMsgToFile writes to it.
        /// </summary>
        private static string seriPath = "";

        private GoogleDataManger() { }

        /// <summary>
        /// 从序列化文件中读取数据
        /// </summary>
        private static void LoadDataFromFile()
        {
            // The cache file is deleted after its messages move into the queue. It is also deleted
            // when it fails to deserialize, so a bad file is not read again.
            seriPath = Path.Combine(Tools.GetSystemiMobieTempPath(), "data");
            BinarySerialize<Queue<string>> seri = new BinarySerialize<Queue<string>>();
            if (File.Exists(seriPath))
            {
                Queue<string> queue = null;
                try
                {
                    queue = seri.DeSerialize(seriPath);
                }
                catch(Exception ex)
                {
                    queue = null;
                    LogMessager.WriteInfo("google data serialize exception:" + ex.Message);
                }
                try
                {
                    if (queue != null && queue.Count > 0)
                    {
                        while (true)
                        {
                            if (queue.Count < 1)
                            {
                                break;
                            }
                            string tmpMsg = queue.Dequeue();
                            _googleMsgQueue.Enqueue(tmpMsg);
                        }
                    }
                    if (File.Exists(seriPath))
                    {
                        File.Delete(seriPath);
                    }
                }
                catch(Exception ex)
                {
                    LogMessager.WriteInfo("google data dequeue exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// volatile so the unlocked first null check in CreateInstance sees a fully published
        /// instance.
        /// </summary>
        private static volatile GoogleDataManger _instance = null;

        /// <summary>
        /// 最后一次发送的时间，用于控制是否一定时间发送一次或者发送消息条数达到限制发送一次
        /// </summary>
        private double lastTime = DateTime.Now.Ticks / (10 * 1000 * 1000.0);

        /// <summary>
        /// 添加成功后的时间
        /// </summary>
        private double currentTime;

        /// <summary>
        /// 未发送出去的消息队列
        /// </summary>
        private static Queue<string> _googleMsgQueue;

        /// <summary>
        /// Set to 1 when a send thread is started and back to 0 only after that thread finds the
        /// queue empty. While it is 1, later calls do not start another thread.
        /// </summary>
        AtomControl atomControl = new AtomControl();

        /// <summary>
        /// A send is triggered once the queue holds more than ten messages, that is on the
        /// eleventh.
        /// </summary>
        const int msgLimit = 10;

        /// <summary>
        /// Seconds since the last send after which the next message triggers a send. Times are
        /// DateTime ticks divided by 10,000,000, so 10,000,000 ticks make 1 second.
        /// </summary>
        const double durationSecond = 10;

        /// <summary>
        /// 创建单例对象，这里使用double check来优化
        /// </summary>
        /// <returns></returns>
        public static GoogleDataManger CreateInstance()
        {
            // The queue is created and restored from file only once, in the same locked step that
            // builds the instance.
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new GoogleDataManger();
                        _googleMsgQueue = new Queue<string>();
                        LoadDataFromFile();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 缓存消息到文件
        /// </summary>
        private void SerializeMsgToFile()
        {
            // Moves every queued message into a local queue under the lock, then serializes that
            // copy outside the lock. The file is written only when no cache file exists yet, and a
            // write failure is only logged.
            Queue<string> tmpQueue = new Queue<string>();
            lock (lockHelper)
            {
                while (true)
                {
                    if (_googleMsgQueue == null || _googleMsgQueue.Count < 1)
                    {
                        break;
                    }
                    string tmpMsg = _googleMsgQueue.Dequeue();
                    tmpQueue.Enqueue(tmpMsg);
                }
            }
            BinarySerialize<Queue<string>> seri = new BinarySerialize<Queue<string>>();
            if (!File.Exists(seriPath))
            {
                try
                {
                    seri.Serialize(tmpQueue, seriPath);
                }
                catch(Exception ex)
                {
                    LogMessager.WriteInfo("Serialize google analyse exception:" + ex.Message);
                }
            }            
        }

        /// <summary>
        /// 如果ukase为true，那么把积累在消息队列的消息缓存到文件。否则根据时间判断是否
        /// 可以发送消息，默认是每10秒种发送一次，或者积累消息超过一定的量整体发送
        /// </summary>
        /// <param name="parameters">谷歌格式全部的字段map：key是谷歌的统计占位符，value是相应的值</param>
        /// <param name="ukase">如果为true，将消息队列缓存到文件</param>
        public void SendMessageToGoogleAnalytics(Dictionary<string, string> parameters, bool ukase = false)
        {
            string googleMsg = WrapGoogleMessage(parameters);
            if (string.IsNullOrEmpty(googleMsg))
            {
                return;
            }
            // The message is queued first, so the ukase path below also persists it together with
            // everything still waiting.
            lock (lockHelper)
            {
                _googleMsgQueue.Enqueue(googleMsg);
            }
            currentTime = DateTime.Now.Ticks / (10 * 1000 * 1000.0);
            if (ukase)
            {
                SerializeMsgToFile();
                return;
            }
            // Example: with lastTime at 100.0 s, a message at 111.0 s starts a send because 11 >
            // 10. A message at 105.0 s waits unless more than ten messages are queued.
            if (atomControl.Control == 0)
            {
                if (ukase || currentTime - lastTime > durationSecond || _googleMsgQueue.Count > msgLimit)
                {
                    atomControl.Control = 1;
                    //更新最后访问谷歌服务器时间
                    lastTime = currentTime;
                    //发送消息交给新开的线程处理
                    new Thread(new ThreadStart(
                        () =>
                        {
                            // Each message is dequeued under the lock but sent outside it, so
                            // callers can keep enqueuing during the HTTP request. The flag is
                            // cleared only after the queue is found empty.
                            while(true)
                            {
                                string tmpMsg;
                                lock (lockHelper)
                                {
                                    if (_googleMsgQueue.Count < 1)
                                    {
                                        break;
                                    }
                                    tmpMsg = _googleMsgQueue.Dequeue();
                                }
                                SendMsgToGoogle(tmpMsg);
                            }
                            atomControl.Control = 0;
                        }))
                    {
                        Name = "google-send-tracker"
                    }.Start();
                }
            }            
        }

        /// <summary>
        /// 包装谷歌分析的消息格式
        /// </summary>
        /// <param name="parameters">谷歌格式全部的字段map：key是谷歌的统计占位符，value是相应的值</param>
        /// <returns></returns>
        private string WrapGoogleMessage(Dictionary<string, string> parameters)
        {
            // The result is the base URL, then the fixed parameters, then "&key=value" for each
            // entry, with keys and values appended as given. For example {ec: Home, ea: Click}
            // adds "&ec=Home&ea=Click".
            StringBuilder msgBuilder = new StringBuilder();
            // Measurement Protocol collect endpoint, or the tracker that DATARECOVERY_TRACKER_URL
            // names. The whole event travels in the query string of a GET.
            msgBuilder.Append(Environment.GetEnvironmentVariable("DATARECOVERY_TRACKER_URL") ?? "https://www.google-analytics.com/collect?");
            //获取下定值的消息
            string fixedParameters = CommonFixedInfo.GetInstance().GetFixedParameters();
            msgBuilder.Append(fixedParameters);
            foreach (string key in parameters.Keys)
            {
                msgBuilder.Append("&");
                msgBuilder.Append(key);
                msgBuilder.Append("=");
                msgBuilder.Append(parameters[key]);
            }
            return msgBuilder.ToString();
        }

        /// <summary>
        /// 发送一条消息到谷歌服务器
        /// </summary>
        /// <param name="googleMsgCell">消息文本</param>
        public void SendMsgToGoogle(string googleMsgCell)
        {
            // Issues a GET for the full URL and ignores the response body. A failed request is
            // only logged, and the message, already dequeued by the caller, is not queued again.
            if (string.IsNullOrEmpty(googleMsgCell))
            {
                return;
            }
            WebClient client = null;
            try
            {
                client = new WebClient();
                client.DownloadString(googleMsgCell);
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("Request google analyse exception:" + ex.Message);
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
            }
        }  
    }
}
