/*
 * Holds data for feedback uploads: one class pairs a file path with the cancellation source for
 * its upload, and two data-contract classes give the key names that a data-contract serializer
 * reads and writes. No logic acts on these values here.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;

namespace DataRecovery.Utilities.FeedBack
{
    public class FBUploadModel
    {
        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public FBUploadModel(string filePath, CancellationTokenSource cancelToken)
        {
            FilePath = filePath;
            CancelToken = cancelToken;
        }

        public string FilePath
        {
            get;
            set;
        }

        public CancellationTokenSource CancelToken
        {
            get;
            set;
        }
    }

    [DataContract]
    public class Feedbackfile
    {
        [DataMember(Name = "file")]
        public string file { set; get; }

        [DataMember(Name = "title")]
        public string title { set; get; }

        [DataMember(Name = "body")]
        public string body { set; get; }

        /// <summary>
        /// The serialized key comes from the DataMember name, user_id, not from the property name.
        /// </summary>
        [DataMember(Name = "user_id")]
        public string useerid { set; get; }
    }

    [DataContract]
    public class FileModel
    {
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "url")]
        public string url { get; set; }
    }   
}
