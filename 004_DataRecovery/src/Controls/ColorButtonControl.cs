/*
 * Defines a button type that carries three extra brush values for its normal, hover and pressed
 * looks, each stored as a dependency property so that XAML can set, bind or style it. The class
 * only stores these values. Nothing in it switches the background between them; that is left to
 * whatever template or style reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataRecovery.Controls
{
    internal class ColorButtonControl
        : Button
    {
        /// <summary>
        /// Each property is registered with empty metadata, so it has no default and reads as null
        /// until it is set.
        /// </summary>
        public static DependencyProperty NormalBackgroundProperty = DependencyProperty.Register("NormalBackground", typeof(Brush), typeof(ColorButtonControl), new PropertyMetadata());
        public static DependencyProperty HoverBackgroundProperty = DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(ColorButtonControl), new PropertyMetadata());
        public static DependencyProperty PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(ColorButtonControl), new PropertyMetadata());

        public Brush NormalBackground
        {
            get
            {
                return (Brush)GetValue(NormalBackgroundProperty);
            }
            set
            {
                SetValue(NormalBackgroundProperty, value);
            }
        }
        public Brush HoverBackground
        {
            get
            {
                return (Brush)GetValue(HoverBackgroundProperty);
            }
            set
            {
                SetValue(HoverBackgroundProperty, value);
            }
        }
        public Brush PressedBackground
        {
            get
            {
                return (Brush)GetValue(PressedBackgroundProperty);
            }
            set
            {
                SetValue(PressedBackgroundProperty, value);
            }
        }
    }
}
