/*
 * For a multi-binding, returns a percentage of a size, e.g. size 400 and "25" give 400 * (25 /
 * 100) = 100.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Integrador.View
{
    public class PercentageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is double) || !(values[1] is string))
            {
                return Binding.DoNothing;
            }
            double tamanho = (double)values[0];
            // Parsed with the thread's current culture, not the culture argument.
            double percent = double.Parse((string)values[1]);
            // Zero size or zero percent leaves the target unchanged.
            if (values.Length == 2 && tamanho != 0 && percent != 0)
            {
                return tamanho * (percent / 100);
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
