/*
 * Holds plain string settings for one package, each starting as an empty string, and derives from
 * them whether ramdisk entry is possible: either a local directory is present or both a source URL
 * and an MD5 value are set.
 */
using System.IO;
namespace DataRecovery.Ipsw
{
	public class IpswInfo
	{
		private string _url = "";

		private string _md5 = "";

		private string _zipName = "";

		private string _fileDirectory = "";

		private string _ipswFolderName = "";

		private string _downloadLoacalPath = "";

		private string _deviceType = "";

		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		public string Md5
		{
			get
			{
				return _md5;
			}
			set
			{
				_md5 = value;
			}
		}

		public string ZipName
		{
			get
			{
				return _zipName;
			}
			set
			{
				_zipName = value;
			}
		}

		public string FileDirectory
		{
			get
			{
				return _fileDirectory;
			}
			set
			{
				_fileDirectory = value;
			}
		}

		public string IpswFolderName
		{
			get
			{
				return _ipswFolderName;
			}
			set
			{
				_ipswFolderName = value;
			}
		}

		public string DownloadLoacalPath
		{
			get
			{
				return _downloadLoacalPath;
			}
			set
			{
				_downloadLoacalPath = value;
			}
		}

		public string DeviceType
		{
			get
			{
				return _deviceType;
			}
			set
			{
				_deviceType = value;
			}
		}

		public bool CanEnterRamdisk
		{
			get
			{
				// The directory is checked on disk at every read, so the result can change if the
				// folder is created or deleted between reads.
				if (!string.IsNullOrEmpty(FileDirectory) && Directory.Exists(FileDirectory))
				{
					return true;
				}
				// Reached when no directory is usable; both values are tested only for emptiness,
				// so Url set with Md5 empty gives false.
				if (!string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(Md5))
				{
					return true;
				}
				return false;
			}
		}
	}
}
