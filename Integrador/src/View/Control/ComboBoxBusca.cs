/*
 * ComboBox that skips OnSelectionChanged, and so the SelectionChanged event, while its item
 * collection is changing, so selection changes caused by adding, removing or replacing items reach
 * no handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;

namespace Integrador.View.Control
{
    public class ComboBoxBusca : ComboBox
    {
        bool ignore;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!ignore)
                base.OnSelectionChanged(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            ignore = true;
            // The finally resets the flag even if the base call throws; otherwise every later
            // selection change would be swallowed.
            try
            {
                base.OnItemsChanged(e);
            }
            finally
            {
                ignore = false;
            }
        }
    }
}
