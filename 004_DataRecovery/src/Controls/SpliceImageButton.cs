/*
 * A WPF Button subclass that exposes icon and color settings as dependency properties for its
 * style or template to bind. Colors are hex strings and the icon is a path string, not brushes or
 * image sources. The static constructor makes WPF look up a default style keyed to this type
 * instead of Button's. Every property is registered with AffectsRender, so a change triggers a
 * redraw. Only IconImage has a change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.Controls
{
    public class SpliceImageButton : Button
    {
        #region 2013-10-28 新增属性设置

        /// <summary>
        /// Defaults to an empty string; ImageSourceChanged runs on each change of value, not for
        /// the default.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty = DependencyProperty.Register("IconImage",
                                                                                                    typeof (string), typeof (SpliceImageButton),
                                                                                                    new FrameworkPropertyMetadata(@"",
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                                                  ImageSourceChanged));

        public static readonly DependencyProperty IconVisibilityProperty = DependencyProperty.Register("IconVisibility",
                                                                                                       typeof (Visibility),
                                                                                                       typeof (SpliceImageButton),
                                                                                                       new FrameworkPropertyMetadata(
                                                                                                           Visibility.Visible,
                                                                                                           FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Color values are stored as strings such as "#000000", so the template must convert them,
        /// typically through a binding, before using them as brushes.
        /// </summary>
        public static readonly DependencyProperty EffectColorProperty = DependencyProperty.Register("EffectColor",
                                                                                                    typeof (string),
                                                                                                    typeof (SpliceImageButton),
                                                                                                    new FrameworkPropertyMetadata("#000000",
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The default must be the double 30.0: Register rejects a default whose type differs from
        /// the property type, so an int 30 would throw when the type is first initialized.
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty = DependencyProperty.Register("ButtonHeight", typeof (double), typeof (SpliceImageButton), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This property and the three after it hold hex color strings for the button background;
        /// which visual state uses each one is decided by the template that binds them.
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty = DependencyProperty.Register("DefaultBackground",
                                                                                                          typeof (string),
                                                                                                          typeof (SpliceImageButton),
                                                                                                          new FrameworkPropertyMetadata(
                                                                                                              "#13bb86",
                                                                                                              FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground",
                                                                                                             typeof (string),
                                                                                                             typeof (SpliceImageButton),
                                                                                                             new FrameworkPropertyMetadata(
                                                                                                                 "#16d398",
                                                                                                                 FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PressedBackgroundProperty = DependencyProperty.Register("PressedBackground",
                                                                                                          typeof (string),
                                                                                                          typeof (SpliceImageButton),
                                                                                                          new FrameworkPropertyMetadata(
                                                                                                              "#11ae7c",
                                                                                                              FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DisabledBackgroundProperty = DependencyProperty.Register("DisabledBackground",
                                                                                                           typeof (string),
                                                                                                           typeof (SpliceImageButton),
                                                                                                           new FrameworkPropertyMetadata(
                                                                                                               "#c6c6c6",
                                                                                                               FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Without this override the button would take Button's default style, and the properties
        /// above would have no template using them.
        /// </summary>
        static SpliceImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpliceImageButton),
                                                     new FrameworkPropertyMetadata(
                                                         typeof (SpliceImageButton)));
        }

        /// <summary>
        /// 图标图片路径
        /// </summary>
        public string IconImage
        {
            // XAML and bindings set the value through SetValue directly, bypassing these CLR
            // wrappers, so logic added to a setter here would not run for them.
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }

        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }

        public String EffectColor
        {
            get { return (String)GetValue(EffectColorProperty); }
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
                // A value cleared to null skips the lookup.
                if(e.NewValue!=null)
                {
                    // The returned stream is not stored.
                    Application.GetResourceStream(new System.Uri("pack://application:,,,"+(string)e.NewValue));
                }

            }
            catch (Exception)
            {
                
            }


        }

        public string DefaultBackground
        {
            get { return (string)GetValue(DefaultBackgroundProperty); }
            set { SetValue(DefaultBackgroundProperty, value); }
        }

        public string MouseOverBackground
        {
            get { return (string)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public string PressedBackground
        {
            get { return (string)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }

        public string DisabledBackground
        {
            get { return (string)GetValue(DisabledBackgroundProperty); }
            set { SetValue(DisabledBackgroundProperty, value); }
        }

        #endregion
    }
}
