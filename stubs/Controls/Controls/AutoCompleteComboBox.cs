// Part of the stand-in for the platform: the combo box that completes typed text from its items.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class AutoCompleteComboBox : ComboBox
    {
        private string _stLastText = string.Empty;

        public AutoCompleteComboBox()
        {
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            AutoCompleteSource = AutoCompleteSource.ListItems;
        }

        /// <summary>Raised only where the text changes (Mono's combo box also raises it when its items are cleared).</summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (Text == _stLastText)
                return;
            _stLastText = Text;
            base.OnTextChanged(e);
        }

        /// <summary>Enter accepts the typed text (AcceptEdit), Escape drops it (CancelEdit).</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
                AcceptEdit?.Invoke(this, EventArgs.Empty);
            else if (e.KeyCode == Keys.Escape)
                CancelEdit?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler AcceptEdit;

        public event EventHandler CancelEdit;
    }
}
