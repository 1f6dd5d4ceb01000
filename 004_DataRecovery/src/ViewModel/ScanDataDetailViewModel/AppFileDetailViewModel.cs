/*
 * Loads the files of one app into a bindable list, lets the view filter that list by deleted state
 * or by file name, and exports the files. Both constructors start a background thread that runs
 * GetData, which fills DataList on the UI dispatcher and keeps a full copy in _sourceData. Every
 * later rebuild of DataList is followed by ComputeAppFileCount and then SetTitleName, because the
 * title is built from the count text. AppFileViewModel holds one file's bindable fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows;
using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using DeviceConnector;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
	/**
   * @description:APP文件ViewModel，对应APP文件界面
   * @version:1.0
   * time:2019-09-16
   */
	public class AppFileDetailViewModel : ViewModelBase
	{
		/**
       * @description:构造函数，接受SinggleAppViewModel对象，并对其他属性初始化
       * @param:model-SinggleAppViewModel类对象
       */
		public AppFileDetailViewModel(SinggleAppViewModel model)
		{
			// This constructor leaves sFTPClient null and scanDataType at its default, and Recover
			// passes both values on to the exporter.
			this.sourceDataModel = model;
			this.appModel = model;
			// The thread starts at once and reaches Application.Current.Dispatcher, so a running
			// WPF application is required.
			Thread threadGetData = new Thread(() => GetData());
			threadGetData.Start();
		}

		public AppFileDetailViewModel(SinggleAppViewModel appModel, SFTPClient sFTPClient, ScanDataType scanDataType)
		{
			this.appModel = appModel;
			this.sFTPClient = sFTPClient;
			this.scanDataType = scanDataType;
			this.sourceDataModel = appModel;
			Thread threadGetData = new Thread(() => GetData());
			threadGetData.Start();
		}


		#region Method
		/// <summary>
		/// 从AppModel对象里得到APP对象
		/// </summary>
		private void GetData()
		{
			// A null or empty FilesList leaves DataList and the count text unchanged, but the
			// title is still set.
			if (sourceDataModel.FilesList != null && sourceDataModel.FilesList.Count > 0)
			{
				// Invoke blocks until the UI thread finishes, so ComputeAppFileCount below sees
				// the refilled list.
				Application.Current.Dispatcher.Invoke(() =>
				{
					DataList.Clear();
					foreach (AppFileViewModel fileVm in sourceDataModel.FilesList)
					{
						DataList.Add(fileVm);
					}
					// _sourceData is refreshed only here, so a name search always runs over every
					// file, even after a deleted-state filter.
					_sourceData.Clear();
					_sourceData.AddRange(DataList);
				});
				ComputeAppFileCount();      //计算文件大小和数量 
			}
			SetTitleName();
		}

		/// <summary>
		/// A dataType of -1 keeps entries with IsDeleteData set and 1 keeps the rest. For example,
		/// with three files of which one is deleted, -1 lists one and 1 lists two. Any other value
		/// leaves DataList empty.
		/// </summary>
		private void GetRecoverData(int dataType)
		{
			if (sourceDataModel.FilesList != null && sourceDataModel.FilesList.Count > 0)
            {
				Application.Current.Dispatcher.Invoke(() =>
				{
					DataList.Clear();
					foreach (AppFileViewModel fileVm in sourceDataModel.FilesList)
					{
						if (dataType == -1)
                        {
							if (fileVm.IsDeleteData)
								DataList.Add(fileVm);
						}
						else if (dataType == 1)
						{
							if (!fileVm.IsDeleteData)
								DataList.Add(fileVm);
						}				
					}
				});
				ComputeAppFileCount();
			}
			SetTitleName();
		}

		private void ShowRecoverDataType(object p)
		{
			// The command parameter may be a string such as "-1". A null parameter converts to 0
			// and reloads everything, and values other than 0, 1 and -1 do nothing.
			int dataType = Convert.ToInt32(p);
			if (dataType == 0)
			{
				GetData();
				return;
			}
			if (dataType == 1)
			{
				GetRecoverData(dataType);
				return;
			}
			if (dataType == -1)
			{
				GetRecoverData(dataType);
				return;
			}
		}

		//恢复APP文件数据
		private void Recover()
        {
            // Export goes ahead only when the program is registered and an export path is chosen;
            // otherwise the method returns with nothing shown.
            bool isRegister = CommonTool.CheckProgramIsRegister();
            if (isRegister)
            {
			string exportPath = CommonTool.GetExportPath();
				if (!string.IsNullOrEmpty(exportPath))
				{
					ProgressWindow progressWind = new ProgressWindow();
					progressWind.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
					progressWind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					FileExpoter fileExpoter = new FileExpoter(scanDataType, GenerateEnum.Other, this, exportPath, sFTPClient);
					ExportProgressViewModel exportProgress = new ExportProgressViewModel(fileExpoter, progressWind);
					progressWind.DataContext = exportProgress;
					// ShowDialog blocks until the progress window is closed.
					progressWind.ShowDialog();
				}
			}
		}
		#endregion
		#region Field&&Properties
		/// <summary>
		/// This holds the same object as appModel in both constructors.
		/// </summary>
		public SinggleAppViewModel sourceDataModel;
		private List<AppFileViewModel> _sourceData = new List<AppFileViewModel>();            //存储当前所有的APP文件
		private string _appFileCount = "";
		public string AppFileCount
		{
			get { return _appFileCount; }
			set { _appFileCount = value; }
		}
		private long _totalFileSize = 0;
		public long TotalFileSize
		{
			get { return _totalFileSize; }
			set { _totalFileSize = value; }
		} 
		private ObservableCollection<AppFileViewModel> _dataList = new ObservableCollection<AppFileViewModel>();
		public ObservableCollection<AppFileViewModel> DataList
		{
			get { return _dataList; }
			set
			{
				_dataList = value;
				base.OnPropertyChanged("FileList");
			}
		}

		private string _recordSearch = "";
		private object searchObject = new object();
		/// <summary>
		/// 查找相关的APP文件
		/// </summary>
		public void SearchContactData(string searchText)
		{
			// Until GetData has filled _sourceData, a search does nothing.
			if (_sourceData == null || _sourceData.Count == 0)
				return;
			try
			{
				// The lock serializes searches that run at the same time, and _recordSearch keeps
				// the latest text.
				Monitor.Enter(searchObject);
				_recordSearch = searchText;
				if (string.IsNullOrEmpty(searchText))
				{
					// Clearing the text restores the full list only when the counts differ. For
					// example, after a filter shows 1 of 3 files, the counts are 1 and 3, so the
					// list is restored.
					if (_sourceData.Count != DataList.Count)
						ResetContactData();
					return;
				}
				// Matching works on a copy and ignores case, so "IMG" matches "img_01.jpg".
				List<AppFileViewModel> sourceData = _sourceData.ToList();
				List<AppFileViewModel> FindContacts = sourceData.FindAll(delegate (AppFileViewModel vm)
				{
					return !string.IsNullOrEmpty(vm.FileName) && vm.FileName.ToLower().Contains(searchText.ToLower());
				});
				Application.Current.Dispatcher.Invoke(() =>
				{
					DataList.Clear();
					// When nothing matches, the list stays cleared and the count text becomes "0
					// item".
					if (FindContacts != null && FindContacts.Count > 0)
					{
						foreach (AppFileViewModel messRe in FindContacts)
						{
							DataList.Add(messRe);
						}
						ComputeAppFileCount();
					}
					else
					{
						if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
							Application.Current.Dispatcher.Invoke(() => ResetContactData());
						else
							ComputeAppFileCount();
					}
				});
                SetTitleName();
			}
			finally
			{
				Monitor.Exit(searchObject);
			}
		}

		private void ResetContactData()
		{
			// DataList is cleared once, and then each item is added in its own dispatcher call
			// before the totals are recomputed.
			Application.Current.Dispatcher.Invoke(() =>
			{
				DataList.Clear();
			});
			foreach (var item in _sourceData)
			{
				Application.Current.Dispatcher.Invoke(() => DataList.Add(item));
			}
			ComputeAppFileCount();
			SetTitleName();
		}
		#endregion


		private ICommand _recoverCommand = null;

		public ICommand RecoverCommand
		{
			get
			{
				return new RelayCommand(delegate (object param)
				{
					this.Recover();
				});
			}
			set
			{
				_recoverCommand = value;
			}
		}

		/// <summary>
		/// 计算该扫描类型的总数据长
		/// </summary>
		private void ComputeAppFileSize()
		{
			// The total is reset and then summed over the visible list. For example, sizes 1024
			// and 2048 give 3072.
			if (TotalFileSize != 0)
				TotalFileSize = 0;
			foreach (var item in DataList)
			{
				AppFileViewModel app = item;
				TotalFileSize += app.AppSize;
			}
		}
		/// <summary>
		/// 计算该扫描类型的文件数量
		/// </summary>
		private void ComputeAppFileCount()
		{
			if (AppFileCount != "")
				AppFileCount = "";
			ComputeAppFileSize();
			// The text is the count, the localized "item_id" resource, a comma, and the size text
			// for TotalFileSize; an empty list instead gets the fixed text "0 item".
			AppFileCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + " ," + CommonTool.GetFileSizeString(TotalFileSize, 1);
			if (DataList.Count == 0)
				AppFileCount = "0 item";
		}


		private SinggleAppViewModel appModel;
		private SFTPClient sFTPClient;
		private ScanDataType scanDataType;
		private void SetTitleName()
        {
			// TitleName comes from the base class and reads AppFileCount, so it must be set after
			// the count is computed.
			TitleName = appModel.AppName + " (" + AppFileCount + ")";
		}

		private ICommand _showRecoverDataTypeCommand = null;

		public ICommand ShowRecoverDataTypeCommand
		{
			get
			{
				// Each read of the property builds a new RelayCommand that forwards its parameter
				// to ShowRecoverDataType.
				return new RelayCommand(delegate (object param)
				{
					this.ShowRecoverDataType(param);
				});
			}
			set
			{
				_showRecoverDataTypeCommand = value;
			}
		}

		public List<AppFileViewModel> GetSelectedAppFileVMs()
		{
			List<AppFileViewModel> selectedAppFileVMs = new List<AppFileViewModel>();
			// Only DataList is walked, so under a filter only the ticked entries that are visible
			// are returned.
			foreach (AppFileViewModel appFileViewModelVM in DataList)
            {
				if (appFileViewModelVM.IsSelected)
					selectedAppFileVMs.Add(appFileViewModelVM);
            }
			return selectedAppFileVMs;
		}
	}

	/// <summary>
	/// APP文件ViewModel
	/// </summary>
	public class AppFileViewModel : DataViewModelBase
	{
		/// <summary>
		/// Each setter stores its value and raises a change notice under that property's own name.
		/// </summary>
		private string _appkey = "";

		public string Appkey
		{
			get { return _appkey; }
			set
			{
				_appkey = value;
				base.OnPropertyChanged("Appkey");
			}
		}

		private string _fileName = "";

		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				base.OnPropertyChanged("FileName");
			}
		}

		private string _fileSize = "";
		public string FileSize
		{
			get { return _fileSize; }
			set
			{
				_fileSize = value;
				base.OnPropertyChanged("FileSize");
			}
		}
		/// <summary>
		/// This numeric size is what ComputeAppFileSize adds up; FileSize is a separate text field.
		/// </summary>
		private long _appSize = 0;
		public long AppSize
		{
			get { return _appSize; }
			set
			{
				_appSize = value;
				base.OnPropertyChanged("AppSize");
			}
		}

		private string _filePath = "";
		public string FilePath
		{
			get { return _filePath; }
			set
			{
				_filePath = value;
				base.OnPropertyChanged("FilePath");
			}
		}
		private AppFileType _fileType = AppFileType.Other;
		public AppFileType FileType
		{
			get { return _fileType; }
			set
			{
				_fileType = value;
				base.OnPropertyChanged("FileType");
			}
		}
		private BitmapSource _fileIcon = null;
		public BitmapSource FileIcon
		{
			get { return _fileIcon; }
			set
			{
				// Assigning the same bitmap reference again raises no notice.
				if (value == _fileIcon)
					return;
				_fileIcon = value;
				base.OnPropertyChanged("FileIcon");
			}
		}


		public AppFileViewModel() { }
	}
}
