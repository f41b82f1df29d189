/*
 * Colors a standing-wave-ratio value for display: values below SwrValues.LOW_LIMIT (2.0) give a
 * light green brush, values below HIGH_LIMIT (4.0) give yellow, and anything else gives red; a
 * null value yields no brush.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace STool_WPF
{
    class SwrValues
    {
        public static readonly double LOW_LIMIT = 2.0;
        public static readonly double HIGH_LIMIT = 4.0;
        public static readonly double MAXIMUM = 8.0;
    }

    public class SwrValueToColorConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
			if(value != null)
			{
				var inputData = (double)value;
				if (inputData < SwrValues.LOW_LIMIT)
					return new SolidColorBrush(Colors.LightGreen);
				if (inputData < SwrValues.HIGH_LIMIT)
					return new SolidColorBrush(Colors.Yellow);

				return new SolidColorBrush(Colors.Red);
			}
            return null;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; binding back from a brush to a number is not supported.
            throw new NotSupportedException();
        }
    }
}
