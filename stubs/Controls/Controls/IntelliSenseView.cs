// Part of the stand-in for the platform: the list that pops up under a text box to complete what is typed
// (IntelliSenseView of the controls library); it tells with Done which entry was picked (none when cancelled).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IntelliSenseEventArgs : EventArgs
    {
        public IntelliSenseEventArgs(IntelliSenseItem selectedItem)
        {
            SelectedItem = selectedItem;
        }

        /// <summary>The entry picked, null when the list was closed without a choice.</summary>
        public IntelliSenseItem SelectedItem { get; private set; }
    }

    public delegate void IntelliSenseEventHandler(object sender, IntelliSenseEventArgs e);

    public class IntelliSenseView
    {
        private Control _owner;
        private Form _popup;
        private ListBox _list;

        public event IntelliSenseEventHandler Done;

        /// <summary>Fills the list with the entries (sorted) for the control the text is typed in.</summary>
        public void Initialize(Control owner, IntelliSenseItem[] items)
        {
            _owner = owner;
            _list = new ListBox();
            _list.Dock = DockStyle.Fill;
            _list.DisplayMember = "MainText";
            IntelliSenseItem[] sorted = (IntelliSenseItem[])(items ?? new IntelliSenseItem[0]).Clone();
            Array.Sort(sorted, (a, b) => a.CompareTo(b));
            _list.Items.AddRange(sorted);
            if (_list.Items.Count > 0)
                _list.SelectedIndex = 0;
            _list.DoubleClick += (s, e) => Finish(_list.SelectedItem as IntelliSenseItem);
            _list.KeyDown += OnListKeyDown;
        }

        /// <summary>Shows the list at pt (in the owner's client coordinates), nWidth pixels wide, owned by the owner's form;
        /// typing goes on in the owner. A list without entries shows nothing; the list closes when the focus leaves the owner.</summary>
        public void Show(Point pt, int nWidth)
        {
            if (_list.Items.Count == 0)
                return;
            _popup = new Form();
            _popup.FormBorderStyle = FormBorderStyle.None;
            _popup.ShowInTaskbar = false;
            _popup.StartPosition = FormStartPosition.Manual;
            _popup.TopMost = true;
            _popup.Controls.Add(_list);
            _popup.Location = _owner != null ? _owner.PointToScreen(pt) : pt;
            _popup.Size = new Size(Math.Max(nWidth, 100), Math.Min(8, Math.Max(1, _list.Items.Count)) * _list.ItemHeight + 4);
            _popup.Show(_owner != null ? _owner.FindForm() : null);
            // The shown form takes the focus (Mono shows no form without activating it): it goes back to the owner.
            if (_owner != null)
            {
                _owner.Focus();
                _owner.LostFocus += OnLostFocus;
            }
            _list.LostFocus += OnLostFocus;
        }

        /// <summary>The focus leaving the owner (or the list), but for a click into the list, closes the list without a choice.</summary>
        private void OnLostFocus(object sender, EventArgs e)
        {
            if (_popup != null && !_popup.Bounds.Contains(Control.MousePosition))
                Close(true);
        }

        /// <summary>Selects the first entry whose text begins with stToken (case ignored); with bExact only an
        /// entry whose text is stToken. Where none fits, the selection stays.</summary>
        public void SetSelection(string stToken, bool bExact)
        {
            if (_list == null || stToken == null)
                return;
            for (int i = 0; i < _list.Items.Count; i++)
            {
                IntelliSenseItem item = _list.Items[i] as IntelliSenseItem;
                string stText = item != null ? item.MainText : null;
                if (stText != null && (bExact ? string.Equals(stText, stToken, StringComparison.OrdinalIgnoreCase)
                    : stText.StartsWith(stToken, StringComparison.OrdinalIgnoreCase)))
                {
                    _list.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>Closes the list; bCancel closes it without a choice, else the selected entry is taken.</summary>
        public void Close(bool bCancel)
        {
            Finish(bCancel || _list == null ? null : _list.SelectedItem as IntelliSenseItem);
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
                Finish(_list.SelectedItem as IntelliSenseItem);
            else if (e.KeyCode == Keys.Escape)
                Finish(null);
        }

        private void Finish(IntelliSenseItem item)
        {
            if (_popup != null)
            {
                _popup.Close();
                _popup = null;
                if (_owner != null)
                    _owner.LostFocus -= OnLostFocus;
            }
            if (Done != null)
                Done(this, new IntelliSenseEventArgs(item));
        }
    }
}
