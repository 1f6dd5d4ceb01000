/*
 * Backs a playlist tab for scanned media. When it is built, a background thread picks the playlist
 * entries out of the scan result's detail list, adds them to the bound PlaylistList on the UI
 * dispatcher and keeps a full copy in _sourceData. A search filters that copy by title and
 * rebuilds PlaylistList, and a reset copies the full set back. After either one, the size, count
 * text and tab title are recomputed in that order, because the title embeds the count and the
 * count embeds the size. Export picks an exporter by the main window's recover type and runs it
 * behind a modal progress window.
 */
using System;
using System.Collections.Generic;
using DataRecovery.ViewModel.ContentViewModel;
using System.Windows.Input;
using DataRecovery.Utilities;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using DataRecovery.DataCenter.DataBaseParse;
using DeviceConnector;
using System.Linq;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class PlaylistDetailViewModel : ViewModelBase
    {
        #region Define
        //Source Model
        private DataTypeModel sourceDataModel;
        //sftpClient
        private SFTPClient _sftpClient;

        /// <summary>
        /// Unfiltered playlists from the last GetData. Searches read from it and ResetContactData
        /// copies it back, so a search has no effect until it is filled.
        /// </summary>
        private List<MediaPlaylistViewModel> _sourceData = new List<MediaPlaylistViewModel>();

        /// <summary>
        /// Assigned from outside. When present, searches and resets select its first row; when
        /// null, that step is skipped.
        /// </summary>
        public ListView dataView;

        private string _playListCount = "";

        public string PlayListCount { get { return _playListCount; } set { _playListCount = value; } }

        private string _totalPlaylistSize = "";

        public string TotalPlaylistSize { get { return _totalPlaylistSize; } set { _totalPlaylistSize = value; } }

        private ObservableCollection<MediaPlaylistViewModel> _playlistList = new ObservableCollection<MediaPlaylistViewModel>();

        public ObservableCollection<MediaPlaylistViewModel> PlaylistList
        {
            get { return _playlistList; }
            set
            {
                _playlistList = value;
                OnPropertyChanged("PlaylistList");
            }
        }

        private ObservableCollection<MediaTrackViewModel> _trackList = new ObservableCollection<MediaTrackViewModel>();

        public ObservableCollection<MediaTrackViewModel> TrackList
        {
            get { return _trackList; }
            set
            {
                _trackList = value;
                OnPropertyChanged("TrackList");
            }
        }

        #region Recover List

        private ICommand _recoverCommand = null;

        /// <summary>
        /// Each read builds a new RelayCommand bound to Export.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.Export();
                });

            }
            set
            {
                _recoverCommand = value;
            }
        }

        /// <summary>
        /// Export
        /// </summary>
        private void Export()
        {
            // If the program is not registered, Export does nothing: the path lookup and the
            // notice only run on the registered branch.
            bool IsRegisterdSoft = CommonTool.CheckProgramIsRegister();
            if (IsRegisterdSoft == true)//注册成功
            {
                string path = CommonTool.GetExportPath();

                // An empty path shows the notice looked up by resource key instead of exporting.
                if (!string.IsNullOrEmpty(path))
                {
                    RecoverType currentRecoverType = MainWindowManager.getInstence().MainWindowViewModelObj.recoverType;
                    var device = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
                    
                    //new generate
                    FileExpoter generate = null;

                    // Advance mode exports through the SFTP client and Device mode without one.
                    // Any other mode returns before a window opens.
                    if (currentRecoverType == RecoverType.Advance)
                    {
                        generate = new FileExpoter(sourceDataModel.DataType, GenerateEnum.Other, this, path,_sftpClient);
                    }
                    else if (currentRecoverType == RecoverType.Device)
                    {
                        generate = new FileExpoter(sourceDataModel.DataType, GenerateEnum.Other, this, path);
                    }
                    else
                    {
                        return;
                    }

                    // The progress window is modal and owned by the main window, so Export blocks
                    // until it closes. Its view model gets both the exporter and the window.
                    ProgressWindow progressView = new ProgressWindow();
                    progressView.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                    progressView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ExportProgressViewModel progressViewModel = new ExportProgressViewModel(generate, progressView);
                    progressView.DataContext = progressViewModel;
                    progressView.ShowDialog();
                }
                else
                {
                    string content = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(content);
                }
            }
        }
        #endregion

        #endregion

        public PlaylistDetailViewModel(DataTypeModel model,SFTPClient sftpClient)
        {
            sourceDataModel = model;
            _sftpClient = sftpClient;

            // Loading runs off the UI thread so the constructor returns at once. Until it
            // finishes, _sourceData may be empty and searches return early.
            Thread getPlaylist = new Thread(() =>
            {
                this.GetData();
            });

            getPlaylist.Start();
        }


        private void GetData()
        {
            // With a null or empty detail list, the lists stay as they were and PlayListCount
            // keeps its empty text, so the title ends in " ()".
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // Bound collections are changed only through the dispatcher. Invoke waits, so each
                // clear or add completes before the loader thread goes on.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PlaylistList.Clear();
                    this._sourceData.Clear();
                }));

                foreach (var item in sourceDataModel.DataDetailList)
                {
                    // Entries of any other type in the detail list are skipped.
                    if (item is MediaPlaylistViewModel)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            PlaylistList.Add((MediaPlaylistViewModel)item);
                        }));
                    }
                }
                // Runs on the loader thread after every add has completed, so the snapshot holds
                // the same playlists in the same order.
                _sourceData.AddRange(PlaylistList);
               
                //update parameter
                ComputePlaylistCount();
            }
            //update the label when switch tab
            this.SetTitleName();
        }


        /// <summary>
        /// Sums the ByteCount of every track in the playlists currently shown, so after a search
        /// the size covers only the matches. For example, tracks of 1000 and 500 bytes give 1500,
        /// which is passed as a long to GetFileSizeString with 1 as its second argument.
        /// </summary>
        private void ComputePlaylistSize()
        {
            if (!string.IsNullOrEmpty(TotalPlaylistSize))
            {
                TotalPlaylistSize = "0 B";
            }
            uint totalSize = 0;
            foreach (MediaPlaylistViewModel playlist in PlaylistList)
            {
                MediaPlaylistViewModel playlistModel = playlist;
                ObservableCollection<MediaTrackViewModel> tracklistModel = playlistModel.TrackList;
                foreach (MediaTrackViewModel track in tracklistModel)
                {
                    MediaTrackViewModel trackModel = track;
                    if (trackModel.MediaSize.ByteCount != 0)
                    {
                        totalSize += trackModel.MediaSize.ByteCount;
                    }
                }
            }
            this.TotalPlaylistSize = CommonTool.GetFileSizeString((long)totalSize, 1);
        }

        /// <summary>
        /// Builds the count text from the shown list. No playlists give "0 item"; three give "3",
        /// the localized item word, a comma and the total size. The size is computed first because
        /// the text embeds it.
        /// </summary>
        private void ComputePlaylistCount()
        {
            if (!string.IsNullOrEmpty(PlayListCount))
            {
                PlayListCount = "";
            }
            if (this.PlaylistList.Count == 0)
            {
                PlayListCount = "0 item";

            }
            else
            {
                this.ComputePlaylistSize();
                PlayListCount = this.PlaylistList.Count + " " + LanguageResManager.GetResourceValue("item_id") + ", " + TotalPlaylistSize;
            }

        }

        /**
         * set the tab label(count)
         */
        private void SetTitleName()
        {
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_16") + " (" + this.PlayListCount + ")";
        }
        /// <summary>
        /// Get selected Items
        /// </summary>
        /// <returns></returns>
        internal List<MediaPlaylistViewModel> GetSelectedItems()
        {
            List<MediaPlaylistViewModel> playListModelList = new List<MediaPlaylistViewModel>();
            foreach (MediaPlaylistViewModel playlistModel in this.PlaylistList)
            {
                if (playlistModel.IsSelected)
                {
                    playListModelList.Add(playlistModel);
                }
            }
            return playListModelList;
        }

        #region Search
        /// <summary>
        /// Last search text, written under the lock on every call that gets past the early return.
        /// </summary>
        string _recordSearch = "";

        /// <summary>
        /// Serializes SearchContactData calls so two filters cannot rebuild PlaylistList at the
        /// same time.
        /// </summary>
        private object searchObject = new object();

        /*
         * Search playlists by title text
         */
        public void SearchContactData(string searchText)
        {
            // There is nothing to filter until GetData has filled the snapshot.
            if (_sourceData == null || _sourceData.Count == 0)
                return;
            lock (searchObject)
            {
                _recordSearch = searchText;

                if (string.IsNullOrEmpty(searchText))
                {
                    // Clearing the search restores the full list only when the shown count differs
                    // from the snapshot's count.
                    if (_sourceData.Count != this.PlaylistList.Count)
                    {
                        ResetContactData();
                    }
                }
                else
                {
                    List<MediaPlaylistViewModel> lists = Enumerable.ToList(_sourceData);
                    // Each title is lowercased before the Contains check, and searchText is used
                    // as passed. Null or empty titles never match. Filtering a copy leaves
                    // _sourceData untouched.
                    List<MediaPlaylistViewModel> FindContacts = lists.FindAll(d => !string.IsNullOrEmpty(d.Title) && d.Title.ToLower().Contains(searchText));
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.PlaylistList.Clear();
                        // With no matches, the shown list ends up empty.
                        if (FindContacts != null && FindContacts.Count > 0)
                        {
                            foreach (MediaPlaylistViewModel item in FindContacts)
                            {
                                this.PlaylistList.Add(item);
                            }
                        }
                        else//search data is null
                        {
                            //dispaly all data
                            if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                            {
                                ResetContactData();
                            }
                            else
                            {
                                this.PlaylistList.Clear();
                            }
                        }

                    }));

                    //update paramter
                    ComputePlaylistCount();
                    //default selected first item 
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (dataView != null)
                            dataView.SelectedIndex = 0;

                    }));
                    // The title is refreshed last so it shows the count just rebuilt above.
                    this.SetTitleName();

                }
            }

        }


        /// <summary>
        /// Refills PlaylistList from the snapshot with one dispatcher call per item, then selects
        /// the first row and recomputes the count and title in that order.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.PlaylistList.Clear();
            }));

            foreach (MediaPlaylistViewModel item in  _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PlaylistList.Add(item);
                }));
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //default selected first item
                if (dataView != null)
                    dataView.SelectedIndex = 0;


            }));

            ComputePlaylistCount();
            this.SetTitleName();
        }
        #endregion
    }
}
