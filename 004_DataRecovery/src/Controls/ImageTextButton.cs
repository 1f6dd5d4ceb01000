/*
 * Extends a WPF button with image-path properties for the normal, hover, pressed and disabled
 * states, an image width and height, and a text value. Each is a dependency property, so it can be
 * bound and styled. The static constructor points the default style key at this type, so the
 * control's template comes from a style defined for ImageTextButton rather than from Button's.
 * Changing any image path triggers ImageSourceChanged, which resolves that path as an application
 * pack resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.Controls
{
    public class ImageTextButton : Button
    {
        #region DependencyPropertys
        /// <summary>
        /// The default image size is 120 wide by 40 high. AffectsRender makes a change redraw the
        /// control.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
               DependencyProperty.Register("ImageWidth",
               typeof(double),
               typeof(ImageTextButton),
               new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageHeightProperty =
                DependencyProperty.Register("ImageHeight",
                typeof(double),
                typeof(ImageTextButton),
                new FrameworkPropertyMetadata(40.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The image properties hold paths as strings, not ImageSource objects, and default to an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage",
            typeof(string),
            typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty HoverImageProperty =
          DependencyProperty.Register("HoverImage",
          typeof(string),
          typeof(ImageTextButton),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty PressedImageProperty =
           DependencyProperty.Register("PressedImage",
           typeof(string),
           typeof(ImageTextButton),
           new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty DisabledImageProperty =
         DependencyProperty.Register("DisabledImage",
         typeof(string),
         typeof(ImageTextButton),
         new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty ButtonTextValueProperty =
           DependencyProperty.Register("ButtonTextValue",
           typeof(string),
           typeof(ImageTextButton),
           new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Constructor
        /// <summary>
        /// Without this override the control would keep Button's default style, whose template
        /// knows none of the extra properties.
        /// </summary>
        static ImageTextButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageTextButton), new FrameworkPropertyMetadata(typeof(ImageTextButton)));
        }
        #endregion

        #region Properties
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set
            {
                SetValue(NormalImageProperty, value);
            }
        }

        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                Application.GetResourceStream(new Uri("pack://application:,,," + e.NewValue));

            }
            else Application.GetResourceStream(new Uri("pack://application:,,," + e.OldValue));
        }

        public string ButtonTextValue
        {
            get { return (string)GetValue(ButtonTextValueProperty); }
            set { SetValue(ButtonTextValueProperty, value); }
        }
        #endregion
       
    }
}
