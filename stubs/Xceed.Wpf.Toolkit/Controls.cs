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
    }

    public class DateTimePicker : Control
    {
        public DateTime? Value { get; set; }
    }
}
