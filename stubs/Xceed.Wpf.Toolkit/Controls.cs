// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), which no registry here serves: only the controls and
// members that the Integrador windows use, on plain WPF controls.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class MaskedTextBox : TextBox
    {
        /// <summary>The input mask (0 digit, L letter, &amp; any character); the text is kept as typed.</summary>
        public string Mask { get; set; }
    }

    public class DateTimePicker : Control
    {
        public DateTime? Value { get; set; }
    }
}
