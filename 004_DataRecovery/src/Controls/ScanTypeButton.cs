/*
 * Defines a WPF button for choosing a scan type, exposing icon path, label, checked state, scan
 * text, background brush and scan-text visibility as dependency properties for its template to
 * bind to. Every property is registered with AffectsRender, so a change causes the control to
 * re-render. The static constructor points the default style key at this type, so the control's
 * look comes from a style keyed to ScanTypeButton rather than the plain Button style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataRecovery.Controls
{
    public class ScanTypeButton : Button
    {
        #region IconImage


        /// <summary>
        /// Holds an icon path relative to the application's resources, default empty; changes are
        /// routed through ImageSourceChanged.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage",
                                        typeof(string),
                                        typeof(ScanTypeButton),
                                        new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public string IconImage
        {
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region TypeContent


        /// <summary>
        /// Label text for the scan type, empty by default.
        /// </summary>
        public static readonly DependencyProperty TypeContentProperty =
            DependencyProperty.Register("TypeContent",
                                        typeof(string),
                                        typeof(ScanTypeButton),
                                        new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string TypeContent
        {
            get { return (string)GetValue(TypeContentProperty); }
            set { SetValue(TypeContentProperty, value); }
        }

        #endregion

        #region IsChecked


        /// <summary>
        /// Checked state defined on this control, since Button has none; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked",
                                        typeof(bool),
                                        typeof(ScanTypeButton),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        #endregion

        #region ScanText


        /// <summary>
        /// Secondary scan text whose visibility is governed separately by ScanTextVisibility.
        /// </summary>
        public static readonly DependencyProperty ScanTextProperty =
            DependencyProperty.Register("ScanText",
                                        typeof(string),
                                        typeof(ScanTypeButton),
                                        new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string ScanText
        {
            get { return (string)GetValue(ScanTextProperty); }
            set { SetValue(ScanTextProperty, value); }
        }

        #endregion

        #region ScanBackgroud


        /// <summary>
        /// Background brush for the scan area; null by default, so the template decides what to
        /// show when it is unset.
        /// </summary>
        public static readonly DependencyProperty ScanBackgroudProperty =
            DependencyProperty.Register("ScanBackgroud",
                                        typeof(SolidColorBrush),
                                        typeof(ScanTypeButton),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public SolidColorBrush ScanBackgroud
        {
            get { return (SolidColorBrush)GetValue(ScanBackgroudProperty); }
            set { SetValue(ScanBackgroudProperty, value); }
        }

        #endregion

        #region ScanTextVisibility


        /// <summary>
        /// Defaults to Collapsed, so ScanText stays hidden until this is set to Visible.
        /// </summary>
        public static readonly DependencyProperty ScanTextVisibilityProperty =
           DependencyProperty.Register("ScanTextVisibility",
                                       typeof(Visibility),
                                       typeof(ScanTypeButton),
                                       new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsRender));

        public Visibility ScanTextVisibility
        {
            get { return (Visibility)GetValue(ScanTextVisibilityProperty); }
            set { SetValue(ScanTextVisibilityProperty, value); }
        }

        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up a style keyed by typeof(ScanTypeButton);
        /// without it the control would render with the ordinary Button template.
        /// </summary>
        static ScanTypeButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScanTypeButton),
                        new FrameworkPropertyMetadata(typeof(ScanTypeButton)));
        }
    }
}
