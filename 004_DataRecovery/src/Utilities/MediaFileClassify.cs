/*
 * Sorts a path by its extension into audio, video or image codes, and provides a Grid that shows a
 * custom or localized "no data" message once loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;

namespace DataRecovery.Utilities
{
    public class MediaFileClassify
    {
        public int GetFileType(string fullPath)
        {
            // Stays -1 when the path has no extension or the extension is in none of the lists.
            int fileType = -1;
            string extend = Path.GetExtension(fullPath);
            if (!string.IsNullOrEmpty(extend))
            {
                // The lowercased extension plus a semicolon is searched as a substring, e.g.
                // "Song.MP3" gives ".mp3;", which matches "*.mp3;" and yields 1; audio is checked
                // first, so ".rm", listed under audio and video, yields 1.
                if(audioFormat.Contains((extend.ToLower())+";"))
                {
                    fileType = 1;
                }
                else if(videoFormat.Contains((extend.ToLower())+";"))
                {
                    fileType = 2;
                }
                else if(imageFormat.Contains((extend.ToLower())+";"))
                {
                    fileType = 3;
                }
            }
            return fileType;
        }

        private string audioFormat = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;*.wav;*.wma;*.rm;*.mdi;*.flac;*.aac;*.ac3;*.amr;*.ape;*.ogg;*.aac;*.ac3;*.mka;";
        private string videoFormat = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;*.3gp;*.mpg;*.webm;";
        private string imageFormat = "*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tiff;";
    }
    public class NoDataTemplete : System.Windows.Controls.Grid
    {
      
        public static readonly DependencyProperty TipMessageProperty =
           DependencyProperty.Register("TipMessage", typeof(string), typeof(NoDataTemplete));

        public string TipMessage
        {
            get { return (string)GetValue(TipMessageProperty); }
            set { SetValue(TipMessageProperty, value); }
        }

        public NoDataTemplete()
        {
            this.Loaded += new RoutedEventHandler(NoDataTemplete_Loaded);
        }

        void NoDataTemplete_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TipMessage))
            {
                // Uses the resource text only when no message was set before loading.
                TipMessage = LanguageResManager.GetResourceValue("No_Data_Control_Text");
            }
            DataRecovery.View.CustomControl.NoDataControl noDataControl = new View.CustomControl.NoDataControl();
            // The message is copied here once, so later TipMessage changes don't reach the child.
            noDataControl.txtContent.Text = TipMessage;
            this.Children.Add(noDataControl);
        }
    }
}
