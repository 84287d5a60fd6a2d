/*
 * Adds the sort hooks that BindingList leaves off. Sorting reorders the list in place by the
 * chosen property's values and keeps the property and direction, which bound grids read back to
 * show the sort.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MiveMex.Support
{
    /// <summary>
    /// A BindingList that grids can sort by clicking a column header: the items are reordered
    /// by the chosen property.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection;

        public SortableBindingList() { }

        /// <summary>
        /// BindingList wraps the given list without copying it, so sorting reorders the caller's
        /// list too.
        /// </summary>
        public SortableBindingList(IList<T> list) : base(list) { }

        public SortableBindingList(IEnumerable<T> itens) : base(itens.ToList()) { }

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override PropertyDescriptor SortPropertyCore => sortProperty;
        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Values are compared with the default object comparer, so the property type must be
            // comparable; OrderBy is stable, so equal values keep their order.
            var itens = Items.ToList();
            var ordenados = direction == ListSortDirection.Ascending
                ? itens.OrderBy(x => prop.GetValue(x)).ToList()
                : itens.OrderByDescending(x => prop.GetValue(x)).ToList();
            // Items is the inner list and raises no change events, so grids learn of the new order
            // only from the single Reset raised below.
            Items.Clear();
            foreach (var item in ordenados)
                Items.Add(item);
            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Only the sort state is cleared; the items keep their sorted order.
        /// </summary>
        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
