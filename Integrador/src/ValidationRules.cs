/*
 * Form validation for WPF bindings. Validate pushes each TextBox's text or ComboBox's selected
 * value to its source, which runs the binding's ValidationRules, then reports success only if no
 * listed control has a validation error. StringRule and IntRule are such rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Integrador
{
    public static class Validation
    {
        public static bool Validate(ref Control[] controls)
        {
            foreach (var control in controls)
            {
                if (control is TextBox)
                {
                    var binding = control.GetBindingExpression(TextBox.TextProperty);
                    binding.UpdateSource();
                }
                else if (control is ComboBox)
                {
                    var binding = control.GetBindingExpression(ComboBox.SelectedValueProperty);
                    binding.UpdateSource();
                }
            }

            // Every control in the array is checked, including types skipped above.
            return !controls.Any(x => System.Windows.Controls.Validation.GetHasError(x));
        }
    }

    public class StringRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null, blank, or any value containing "_" fails, so "12_4" is rejected. A non-string
            // value throws on the cast.
            if (string.IsNullOrWhiteSpace((string)value)
                || (new Regex("_").IsMatch((string)value)))
            {
                return new ValidationResult(false, "Favor informar os dados");
            }
            return new ValidationResult(true, null);
        }
    }

    public class IntRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null and 0 both fail. A boxed value of another type, such as long, throws
            // InvalidCastException.
            if (((int?)value).GetValueOrDefault() == 0)
            {
                return new ValidationResult(false, "Favor informar os dados");
            }
            return new ValidationResult(true, null);
        }
    }
}
