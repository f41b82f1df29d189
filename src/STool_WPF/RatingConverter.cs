/*
 * Converts a numeric rating into onBrush or offBrush by comparing it with a threshold given as the
 * binding parameter. For example, rating 3 with parameter "4" gives offBrush. A null or
 * non-integer value or parameter gives Transparent.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace STool_WPF
{
    public class RatingConverter : IValueConverter
    {
        public Brush greenBrush { get; set; }
        public Brush yellowBrush { get; set; }
        public Brush orangeBrush { get; set; }
        public Brush redBrush { get; set; }
        public Brush onBrush { get; set; }
        public Brush offBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int rating = 0;
            int threshold = 0;
            if (value != null && parameter != null
                && int.TryParse(value.ToString(), out rating) && int.TryParse(parameter.ToString(), out threshold))
            {
                if (rating >= threshold)
                    return onBrush;
                return offBrush;
            }
            return Brushes.Transparent;
        }

        /// <summary>
        /// The conversion is one-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
