// Part of the stand-in for the platform: the tree table view's column header clicks and its clearing.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView
    {
        private ColumnClickEventHandler _columnClick;
        private MouseEventHandler _columnRClick;
        private bool _bHeaderEventsAttached;

        /// <summary>A column header was clicked (left).</summary>
        public event ColumnClickEventHandler ColumnClick
        {
            add { AttachHeaderEvents(); _columnClick += value; }
            remove { _columnClick -= value; }
        }

        /// <summary>A column header was clicked with the right button (point in the view's coordinates).</summary>
        public event MouseEventHandler ColumnRClick
        {
            add { AttachHeaderEvents(); _columnRClick += value; }
            remove { _columnRClick -= value; }
        }

        private void AttachHeaderEvents()
        {
            if (_bHeaderEventsAttached)
                return;
            _bHeaderEventsAttached = true;
            _listView.ColumnClick += (s, e) => _columnClick?.Invoke(this, e);
            // The list view raises no header right click: a right click above the first row counts as one.
            _listView.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && _listView.GetItemAt(e.X, e.Y) == null)
                    _columnRClick?.Invoke(this, e);
            };
        }

        /// <summary>Drops the view's nodes (the model stays).</summary>
        public void Clear()
        {
            _listView.Items.Clear();
            _nodes.Clear();
            _viewNodes.Clear();
        }
    }
}
