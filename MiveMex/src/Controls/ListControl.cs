using System.Windows.Forms;

namespace MiveMex.Controls
{
    /// <summary>
    /// Raised when an item of a ListControl is picked. index is the item's position in the list;
    /// an item raising the event itself passes -1 and the list fills in the position.
    /// </summary>
    public delegate void SelectionChangedEventHandler(IListControlItem sender, int index);

    /// <summary>
    /// A row shown in a ListControl.
    /// </summary>
    public interface IListControlItem
    {
        event SelectionChangedEventHandler SelectionChanged;
    }

    /// <summary>
    /// Vertical list of row controls, in the order they were added. Picking a row makes it the
    /// Selected item and raises SelectionChanged with the row and its position.
    /// </summary>
    public class ListControl : FlowLayoutPanel
    {
        public event SelectionChangedEventHandler SelectionChanged;

        public IListControlItem Selected { get; set; }

        public ListControl()
        {
            this.FlowDirection = FlowDirection.TopDown;
            this.WrapContents = false;
        }

        public void Add(Control item)
        {
            if (item is IListControlItem listItem)
                listItem.SelectionChanged += Item_SelectionChanged;

            this.Controls.Add(item);
        }

        /// <summary>
        /// Removes and disposes every row and clears Selected.
        /// </summary>
        public void Clear()
        {
            this.Selected = null;
            while (this.Controls.Count > 0)
            {
                Control item = this.Controls[0];
                if (item is IListControlItem listItem)
                    listItem.SelectionChanged -= Item_SelectionChanged;
                this.Controls.RemoveAt(0);
                item.Dispose();
            }
        }

        private void Item_SelectionChanged(IListControlItem sender, int index)
        {
            this.Selected = sender;
            SelectionChanged?.Invoke(sender, this.Controls.IndexOf((Control)sender));
        }
    }
}
