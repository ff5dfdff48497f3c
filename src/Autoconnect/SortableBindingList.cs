/*
 * Adds in-place sorting to a BindingList, so a grid bound to it can sort by a column.
 * ApplySortCore reorders the wrapped list by the chosen property, records the property and
 * direction, and raises a Reset so bound controls redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VPN
{
    // A binding list that sorts by a column when the grid asks for it.
    public class SortableBindingList<T> : BindingList<T>
    {
        bool sorted;
        ListSortDirection direction;
        PropertyDescriptor property;

        public SortableBindingList(IList<T> list) : base(list)
        {
        }

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => sorted;
        protected override ListSortDirection SortDirectionCore => direction;
        protected override PropertyDescriptor SortPropertyCore => property;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection dir)
        {
            // BindingList exposes the list given to the constructor as Items, so this cast throws
            // unless that list is a List<T>; an array, for example, fails here.
            List<T> items = (List<T>)Items;
            // Comparer.Default compares the property values through IComparable, with null ordered
            // before any value.
            Comparison<T> compare = (a, b) => Comparer.Default.Compare(prop.GetValue(a), prop.GetValue(b));
            items.Sort(dir == ListSortDirection.Ascending ? compare : (a, b) => compare(b, a));
            property = prop;
            direction = dir;
            sorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Only the flag is cleared; the items keep the order the last sort gave them.
            sorted = false;
        }
    }
}
