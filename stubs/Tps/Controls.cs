// Stand-in for the teach pendant's UI kit (a host program these machines lack): thin subclasses of
// the WinForms controls. Written from the library's callers; see README.
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using WinForms = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public enum SortOrder { None, Ascending, Descending }

    public class ColumnHeader : WinForms.ColumnHeader { }

    public class ComboBox : WinForms.ComboBox { }

    public class Button : WinForms.Button { }

    public class TpsLabel : WinForms.Label { }

    public class MainMenu : WinForms.MainMenu { }

    public class MenuItem : WinForms.MenuItem
    {
        public MenuItem() { }

        public MenuItem(string text) : base(text) { }
    }

    public static class TpsFont
    {
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
        public static readonly Font Font13 = new Font(FontFamily.GenericSansSerif, 13);
        public static readonly Font Font14b = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
    }

    public class ListViewItem : WinForms.ListViewItem
    {
        private bool _enabled = true;

        public ListViewItem() { }

        public ListViewItem(string text) : base(text) { }

        /// <summary>A disabled item is greyed and cannot be activated.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                ForeColor = value ? Color.Empty : Color.Gray;
            }
        }
    }

    /// <summary>A single-selection list whose items are the pendant's ListViewItems.</summary>
    public class ListView : WinForms.ListView
    {
        public ListView()
        {
            FullRowSelect = true;
            MultiSelect = false;
            Items = new ItemCollection(this);
        }

        public new ItemCollection Items { get; private set; }

        public bool ShowSelection
        {
            get { return !HideSelection; }
            set { HideSelection = !value; }
        }

        public bool ShowNumberOfItems { get; set; }

        public new SortOrder Sorting
        {
            get { return (SortOrder)base.Sorting; }
            set { base.Sorting = (WinForms.SortOrder)value; }
        }

        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; }
        }

        public int SelectedIndex
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
            set
            {
                foreach (WinForms.ListViewItem item in base.Items)
                    item.Selected = item.Index == value;
            }
        }

        public int TopItemIndex
        {
            get { return TopItem == null ? 0 : TopItem.Index; }
            set
            {
                if (value >= 0 && value < base.Items.Count)
                    EnsureVisible(value);
            }
        }

        protected override void OnItemActivate(EventArgs e)
        {
            if (SelectedItem != null && SelectedItem.Enabled)
                base.OnItemActivate(e);
        }

        public class ItemCollection : IEnumerable
        {
            private readonly ListView _owner;

            internal ItemCollection(ListView owner) { _owner = owner; }

            private WinForms.ListView.ListViewItemCollection Base { get { return ((WinForms.ListView)_owner).Items; } }

            public int Count { get { return Base.Count; } }

            public ListViewItem this[int index] { get { return (ListViewItem)Base[index]; } }

            public void Add(ListViewItem item) { Base.Add(item); }

            public void Clear() { Base.Clear(); }

            public IEnumerator GetEnumerator() { return Base.Cast<ListViewItem>().ToList().GetEnumerator(); }
        }
    }
}
