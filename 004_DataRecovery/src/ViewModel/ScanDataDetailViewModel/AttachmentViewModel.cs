/*
 * Holds one message attachment for display: a bitmap plus its horizontal alignment and margin.
 * Each of these raises a change notification through the base class's OnPropertyChanged, so bound
 * views refresh. A file path is kept alongside.
 */
using System;
using BackupProject.DataCenter;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class AttachmentViewModel : DataViewModelBase
    {
        private BitmapSource _attachmentSource;
        public BitmapSource AttachmentSource
        {
            get { return _attachmentSource; }
            set
            {
                _attachmentSource = value;
                OnPropertyChanged("AttachmentSource");
            }
        }

        private HorizontalAlignment _horizontalImage;
        public HorizontalAlignment HorizontalImage
        {
            get { return _horizontalImage; }
            set
            {
                _horizontalImage = value;
                OnPropertyChanged("HorizontalImage");
            }
        }

        private Thickness _imageMargin = new Thickness(0);
        public Thickness ImageMargin
        {
            get { return _imageMargin; }
            set
            {
                _imageMargin = value;
                OnPropertyChanged("ImageMargin");
            }
        }

        private String _filePath="";
        /// <summary>
        /// FilePath raises no change notification, so a view bound to it won't see changes made
        /// after binding. It starts as an empty string, not null.
        /// </summary>
        public String FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
    }
}
