using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.Controls
{
    /// <summary>
    /// A text button: ButtonText is shown as its content.
    /// </summary>
    public class FontButtonControl
        : Button
    {
        public static DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(FontButtonControl), new PropertyMetadata("", OnButtonTextChanged));

        public string ButtonText
        {
            get
            {
                return (string)GetValue(ButtonTextProperty);
            }
            set
            {
                SetValue(ButtonTextProperty, value);
            }
        }

        private static void OnButtonTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((FontButtonControl)sender).Content = e.NewValue;
        }
    }
}
