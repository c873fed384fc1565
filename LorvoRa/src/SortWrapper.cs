/*
 * Pairs a ListViewItem with the index of the column to sort on, so an ArrayList of wrappers can be
 * ordered by that sub-item's text. The nested comparer compares the two texts with
 * String.CompareTo and negates the result for descending order.
 */
using System;
using System.Windows.Forms;
using System.Collections;
 
namespace LorvoRa
{
	/// <summary>
	/// Summary description for SortWrapper.
	/// </summary>
    public class SortWrapper
    {
        internal ListViewItem _sortItem;
        internal int _sortColumn;
 
        public SortWrapper(ListViewItem Item, int iColumn)
        {
            _sortItem = Item;
            _sortColumn = iColumn;
        }
 
        public string Text { get { return _sortItem.SubItems[_sortColumn].Text; } }
 
        #region SortComparer class
        public class SortComparer : IComparer
        {
            private bool _ascending;
            public SortComparer(bool asc) { _ascending = asc; }
 
            public int Compare(Object x, Object y)
            {
                // Here's how we get at the instance data of the objects we're 
                // supposedly comparing
                SortWrapper lviX = (SortWrapper)x;
                SortWrapper lviY = (SortWrapper)y;
 
                String sX = lviX._sortItem.SubItems[lviX._sortColumn].Text;
                String sY = lviY._sortItem.SubItems[lviY._sortColumn].Text;
                // Example: "apple" against "banana" is negative when ascending and positive when
                // descending.
                return sX.CompareTo(sY) * (_ascending ? 1 : -1);
            }
        } // class SortComparer
        #endregion
	}
}
