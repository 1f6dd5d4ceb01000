/*
 * A WPF Button subclass whose look is driven by dependency properties: an icon path, icon
 * visibility, an effect color, a height, a background color for each of the normal, hover, pressed
 * and disabled states, and link text. Colors are held as hex strings such as "#13bb86" rather than
 * brushes. Every property is registered with AffectsRender, so a change invalidates rendering. The
 * static constructor redirects the default style key to this type.
 */
namespace DataRecovery.Controls
{
    using System;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;
    using Utilities;

    public class JumpiCloudButton : Button
    {
        /// <summary>
        /// Defaults to the empty string; any change of value runs ImageSourceChanged.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
                    DependencyProperty.Register("IconImage", typeof(string), typeof(JumpiCloudButton),
                    new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty IconVisibilityProperty =
                    DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(JumpiCloudButton),
                    new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EffectColorProperty =
                    DependencyProperty.Register("EffectColor", typeof(string), typeof(JumpiCloudButton),
                    new FrameworkPropertyMetadata("#000000", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The default must be written as the double 30.0, because WPF checks metadata defaults
        /// against the registered type and an int 30 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty =
                    DependencyProperty.Register("ButtonHeight", typeof(double), typeof(JumpiCloudButton),
                    new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 背景色
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty =
               DependencyProperty.Register("DefaultBackground", typeof(string), typeof(JumpiCloudButton),
               new FrameworkPropertyMetadata("#13bb86", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 鼠标悬浮背景色
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(string), typeof(JumpiCloudButton),
            new FrameworkPropertyMetadata("#16d398", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 点击时背景色
        /// </summary>
        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.Register("PressedBackground", typeof(string), typeof(JumpiCloudButton),
            new FrameworkPropertyMetadata("#11ae7c", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 禁用时背景色
        /// </summary>
        public static readonly DependencyProperty DisabledBackgroundProperty =
            DependencyProperty.Register("DisabledBackground", typeof(string), typeof(JumpiCloudButton),
            new FrameworkPropertyMetadata("#c6c6c6", FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Defaults to the empty string and, unlike IconImage, has no change callback.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty =
                    DependencyProperty.Register("LinkText", typeof(string), typeof(JumpiCloudButton),
                    new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        static JumpiCloudButton()
        {
            // Without this override the control would keep Button's default style key and pick up
            // the stock Button style instead of one keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(JumpiCloudButton), new FrameworkPropertyMetadata(typeof(JumpiCloudButton)));
        }

        /// <summary>
        /// CLR wrapper only; XAML and bindings set IconImageProperty directly through the property
        /// system, so logic added to this getter or setter would be bypassed.
        /// </summary>
        public string IconImage
        {
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }

        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }

        public string EffectColor
        {
            get { return (string)GetValue(EffectColorProperty); }
            set { SetValue(EffectColorProperty, value); }
        }

        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    Application.GetResourceStream(new Uri("pack://application:,,," + e.NewValue));
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public string DefaultBackground
        {
            get
            {
                return (string)GetValue(DefaultBackgroundProperty);
            }
            set
            {
                SetValue(DefaultBackgroundProperty, value);
            }
        }

        /// <summary>
        /// 鼠标悬浮背景色
        /// </summary>
        public string MouseOverBackground
        {
            get
            {
                return (string)GetValue(MouseOverBackgroundProperty);
            }
            set
            {
                SetValue(MouseOverBackgroundProperty, value);
            }
        }

        /// <summary>
        /// 点击时背景色
        /// </summary>
        public string PressedBackground
        {
            get
            {
                return (string)GetValue(PressedBackgroundProperty);
            }
            set
            {
                SetValue(PressedBackgroundProperty, value);
            }
        }

        /// <summary>
        /// 禁用时背景色
        /// </summary>
        public string DisabledBackground
        {
            get
            {
                return (string)GetValue(DisabledBackgroundProperty);
            }
            set
            {
                SetValue(DisabledBackgroundProperty, value);
            }
        }

        public string LinkText
        {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }
    }
}
