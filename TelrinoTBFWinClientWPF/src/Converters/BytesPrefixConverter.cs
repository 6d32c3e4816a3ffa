/*
 * Converts a byte count to text for WPF bindings. It divides by 1024 until the value falls below
 * 1024 or the largest unit is reached, then formats it with at most one decimal. Converting back
 * is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Telrino.TBF.WinClientWPF.Converters
{
    /// <summary>
    /// Shows a byte count with a binary prefix, e.g. 1572864 as "1.5 MB".
    /// </summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class BytesPrefixConverter : IValueConverter
    {
        private static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double size = System.Convert.ToDouble(value);
            int unit = 0;
            // The unit cap keeps the index in range, so 2 PB stays as 2048 TB; Math.Abs lets
            // negative counts scale too.
            while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:0.#} {1}", size, Units[unit]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
