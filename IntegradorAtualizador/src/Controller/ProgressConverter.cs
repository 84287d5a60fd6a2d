/*
 * Turns a numeric progress value into a 0–1 fraction for binding, dividing it by the Maximum of
 * the ProgresBar given as the converter parameter; converting back is not supported.
 */
using IntegradorAtualizador.View.Control;
using System;
using System.Globalization;
using System.Windows.Data;

namespace IntegradorAtualizador.Controller
{
    public class ProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var progress = (double)value;
                var progressBar = parameter as ProgresBar;
                if (progressBar != null)
                {
                    // Example: a value of 50 with Maximum 100 returns 0.5.
                    return progress / progressBar.Maximum;
                }
            }
            // A value that is not a double, or a parameter that is not a ProgresBar, yields the
            // boxed int 0.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
