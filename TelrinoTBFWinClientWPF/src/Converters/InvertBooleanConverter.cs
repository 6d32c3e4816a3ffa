/*
 * Negates a bool in both directions of a WPF binding, so the target shows the opposite of the
 * source flag and writes the opposite back.
 */
using System;
using System.Windows.Data;

namespace Telrino.TBF.WinClientWPF.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // The cast throws if the bound value is null or not a bool.
            var boolValue = (bool)value;
            return (!boolValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            bool boolValue = (bool)value;
            return (!boolValue);
        }
    }
}
