// Part of the stand-in for the platform: the single-line IEC text editor (TypeGuid {CAA263F7-...}) that
// dialogs create by its TypeGuid: a plain text box here (no syntax colouring, IntelliSense or input assistant).
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.IECTextEditor
{
    [TypeGuid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}")]
    public class SingleLineIECTextEditor : ISingleLineIECTextEditor6, ISingleLineIECTextEditor2, ISingleLineIECTextEditor3
    {
        private readonly TextBox _textBox = new TextBox();
        private UserInputCallback _userInputCallback;

        public SingleLineIECTextEditor()
        {
            _textBox.KeyDown += (s, e) => { if (KeyDown != null) KeyDown(this, e); };
            _textBox.TextChanged += (s, e) => { if (TextChanged != null) TextChanged(this, e); };
            _textBox.KeyPress += (s, e) => { if (_userInputCallback != null && _userInputCallback(e.KeyChar == '\r' ? '\n' : e.KeyChar)) e.Handled = true; };
        }

        public Control Control { get { return _textBox; } }

        public event System.EventHandler TextChanged;

        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        public Rectangle Bounds
        {
            get { return _textBox.Bounds; }
            set { _textBox.Bounds = value; }
        }

        public Font Font
        {
            get { return _textBox.Font; }
            set { _textBox.Font = value; }
        }

        public Color ForeColor
        {
            get { return _textBox.ForeColor; }
            set { _textBox.ForeColor = value; }
        }

        public Color BackColor
        {
            get { return _textBox.BackColor; }
            set { _textBox.BackColor = value; }
        }

        public int SelectionStart { get { return _textBox.SelectionStart; } }

        public int SelectionLength { get { return _textBox.SelectionLength; } }

        /// <summary>Kept; the text box offers no input assistant.</summary>
        public IInputAssistantCategory[] InputAssistantCategories { get; set; }

        public void Select(int nStart, int nLength)
        {
            _textBox.Select(nStart, nLength);
        }

        public void SelectAll()
        {
            _textBox.SelectAll();
        }

        /// <summary>The text box offers no IntelliSense, so the callback is not asked.</summary>
        public void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback)
        {
        }

        /// <summary>The callback is asked for each character typed (Enter comes as a line feed).</summary>
        public void SetUserInputCallback(UserInputCallback callback)
        {
            _userInputCallback = callback;
        }

        public bool ReadOnly
        {
            get { return _textBox.ReadOnly; }
            set { _textBox.ReadOnly = value; }
        }

        public bool AcceptsEnter { get; set; }

        public bool AcceptsTab
        {
            get { return _textBox.AcceptsTab; }
            set { _textBox.AcceptsTab = value; }
        }

        public bool AcceptsEscape { get; set; }

        public event KeyEventHandler KeyDown;
    }
}
