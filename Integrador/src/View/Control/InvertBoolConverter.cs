/*
 * Two-way binding converter that negates a boolean in both directions, for example binding
 * IsEnabled to the opposite of a flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Integrador.View.Control
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only bool targets are allowed; a value that is not a bool fails at the unboxing
            // below instead.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }
    }
}
