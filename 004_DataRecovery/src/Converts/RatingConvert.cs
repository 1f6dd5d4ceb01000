/*
 * Turns a numeric rating into a row of star images for display in a WPF binding. It returns an
 * empty string when there is nothing to draw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace DataRecovery.Converts
{
    public class RatingConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int rating = (int)value;
                // Values of 20 or more are treated as a 0–100 scale and reduced to whole stars, so
                // 60 gives 3 and 39 gives 1. Values from 1 to 19 are used directly as a star
                // count.
                if (rating >= 20)
                {
                    rating = rating / 20;
                }
                if (rating == 0)
                {
                    return "";    //  No star
                }

                // A fresh panel and fresh 12-pixel images are built on every conversion, one for
                // each star, all loaded from the same packed resource.
                WrapPanel wrap = new WrapPanel();
                for (int i = 0; i < rating; i++)
                {
                    Image star = new Image();
                    star.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/star.png"));
                    star.Width = 12;
                    star.Height = 12;
                    wrap.Children.Add(star);
                }
                return wrap;
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
