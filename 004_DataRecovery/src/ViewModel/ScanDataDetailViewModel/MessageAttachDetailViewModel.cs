/*
 * Lists the attachments a scan found and exports the chosen ones. The constructor fills both
 * _sourceData, the full list, and _dataList, the one bound to the view. SearchContactData rewrites
 * only _dataList, so selections are read from _sourceData and items hidden by a search still
 * count. RecoverCommand hands this view model to a FileExpoter and shows the export in a modal
 * ProgressWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using DataRecovery.ViewModel.ContentViewModel;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// The message attachments a scan found (the AttachViewModel items of its DataTypeModel), with
    /// search and the export of the chosen ones.
    /// </summary>
    public class MessageAttachDetailViewModel : ViewModelBase
    {
        private DataTypeModel _dataTypeModel;
        private List<AttachViewModel> _sourceData;
        private ObservableCollection<AttachViewModel> _dataList = new ObservableCollection<AttachViewModel>();

        public MessageAttachDetailViewModel(DataTypeModel model)
        {
            _dataTypeModel = model;
            // Items of other types in the model's list are skipped.
            _sourceData = model.DataDetailList.OfType<AttachViewModel>().ToList();
            foreach (AttachViewModel item in _sourceData)
            {
                _dataList.Add(item);
            }
        }

        public ObservableCollection<AttachViewModel> DataList
        {
            get { return _dataList; }
        }

        public List<AttachViewModel> GetSelectedAttachViewModels()
        {
            return _sourceData.Where(a => a.IsSelected).ToList();
        }

        /// <summary>
        /// Shows the attachments whose name holds the text; all of them for an empty text.
        /// </summary>
        public void SearchContactData(string searchText)
        {
            // An empty text shows the full list again. Otherwise null or empty names never match,
            // and each name is lowered before the Contains test, e.g. 'IMG_0001.JPG' matches
            // 'img_0'.
            List<AttachViewModel> found = string.IsNullOrEmpty(searchText) ? _sourceData
                : _sourceData.Where(a => !string.IsNullOrEmpty(a.AttachName) && a.AttachName.ToLower().Contains(searchText)).ToList();
            // The bound collection is changed on the UI thread through the dispatcher, so the
            // search may be called from another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _dataList.Clear();
                foreach (AttachViewModel item in found)
                {
                    _dataList.Add(item);
                }
            }));
        }

        /// <summary>
        /// Exports the chosen attachments, behind the licence check.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Checked before the licence test, so an empty choice only shows the notice.
                    if (GetSelectedAttachViewModels().Count == 0)
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                        return;
                    }
                    // When this returns false, nothing is exported.
                    if (CommonTool.CheckProgramIsRegister())
                    {
                        FileExpoter expoter = new FileExpoter(ScanDataType.MessageAttachment, GenerateEnum.Other, this, CommonTool.GetExportPath());
                        ProgressWindow progress = new ProgressWindow();
                        progress.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                        progress.DataContext = new ExportProgressViewModel(expoter, progress);
                        // ShowDialog blocks until the progress window closes.
                        progress.ShowDialog();
                    }
                });
            }
        }
    }
}
