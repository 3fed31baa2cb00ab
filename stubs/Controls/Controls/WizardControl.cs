// Part of the stand-in for the platform: the control of a wizard, which shows one of its pages above a
// row of buttons (Back, Next, Finish, Cancel, Close, Help, Update) and reports their clicks
// (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>
    /// Shows one page of its collection in a panel above a right-to-left row of seven buttons, and
    /// raises an event for each button click. Pages added through WizardPages are docked, hidden
    /// and placed in the panel. Setting SelectedIndex hides the page shown before, then shows and
    /// selects the new one and raises WizardPageEnter; an index set before its page exists takes
    /// effect once a page is inserted at that index. Back and Next raise their cancellable events
    /// first, and move one page only when no handler cancelled and the target index lies within the
    /// pages. Each button's shown state is kept in its Tag, so Get reports Invisible for any button
    /// that was never Set, or was Set to Hidden or Invisible.
    /// </summary>
    public class WizardControl : UserControl
    {
        public enum Status
        {
            Enabled,
            Disabled,
            Visible,
            Hidden,
            Invisible
        }

        public class WizardPageCollection : Collection<WizardPage>
        {
            private readonly WizardControl _owner;

            internal WizardPageCollection(WizardControl owner)
            {
                _owner = owner;
            }

            public void AddRange(WizardPage[] pages)
            {
                foreach (WizardPage page in pages)
                    Add(page);
            }

            protected override void InsertItem(int index, WizardPage item)
            {
                base.InsertItem(index, item);
                item.Dock = DockStyle.Fill;
                item.Visible = false;
                _owner._pagePanel.Controls.Add(item);
                // The first page, or the page at the index selected before the pages came, is shown.
                if (_owner._nSelectedIndex < 0 || _owner._nSelectedIndex == index)
                    _owner.SelectedIndex = Math.Max(0, _owner._nSelectedIndex);
            }

            protected override void RemoveItem(int index)
            {
                _owner._pagePanel.Controls.Remove(this[index]);
                base.RemoveItem(index);
                if (_owner._nSelectedIndex >= Count)
                    _owner.SelectedIndex = Count - 1;
                else if (_owner._nSelectedIndex == index)
                    _owner.SelectedIndex = index;
            }
        }

        private readonly Panel _pagePanel = new Panel();
        private readonly PictureBox _pictureBox = new PictureBox();
        private readonly Label _titleLabel = new Label();
        private readonly FlowLayoutPanel _buttonPanel = new FlowLayoutPanel();
        private readonly Button _backButton = new Button();
        private readonly Button _nextButton = new Button();
        private readonly Button _finishButton = new Button();
        private readonly Button _cancelButton = new Button();
        private readonly Button _closeButton = new Button();
        private readonly Button _helpButton = new Button();
        private readonly Button _updateButton = new Button();
        private readonly WizardPageCollection _pages;
        private int _nSelectedIndex = -1;
        private WizardPage _shownPage;

        public WizardControl()
        {
            _pages = new WizardPageCollection(this);
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            _buttonPanel.Height = 36;
            _buttonPanel.Padding = new Padding(4);
            AddButton(_helpButton, "&Help", (s, e) => HelpClick?.Invoke(this, e));
            AddButton(_closeButton, "&Close", (s, e) => CloseClick?.Invoke(this, e));
            AddButton(_cancelButton, "Cancel", (s, e) => CancelClick?.Invoke(this, e));
            AddButton(_finishButton, "&Finish", (s, e) => FinishClick?.Invoke(this, e));
            AddButton(_updateButton, "&Update", (s, e) => UpdateClick?.Invoke(this, e));
            AddButton(_nextButton, "&Next >", (s, e) => Move(NextClick, +1));
            AddButton(_backButton, "< &Back", (s, e) => Move(BackClick, -1));
            _titleLabel.Dock = DockStyle.Top;
            _titleLabel.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            _titleLabel.Height = 24;
            _titleLabel.Visible = false;
            _pictureBox.Dock = DockStyle.Left;
            _pictureBox.Width = 0;
            _pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            _pagePanel.Dock = DockStyle.Fill;
            Controls.Add(_pagePanel);
            Controls.Add(_pictureBox);
            Controls.Add(_titleLabel);
            Controls.Add(_buttonPanel);
        }

        private void AddButton(Button button, string stText, EventHandler click)
        {
            button.Text = stText;
            button.Click += click;
            _buttonPanel.Controls.Add(button);
        }

        /// <summary>Moves by nStep pages unless a handler of the click cancels.</summary>
        private void Move(CancelEventHandler handler, int nStep)
        {
            CancelEventArgs e = new CancelEventArgs();
            handler?.Invoke(this, e);
            if (!e.Cancel && _nSelectedIndex + nStep >= 0 && _nSelectedIndex + nStep < _pages.Count)
                SelectedIndex = _nSelectedIndex + nStep;
        }

        public WizardPageCollection WizardPages
        {
            get { return _pages; }
        }

        /// <summary>
        /// The index of the page shown, -1 when there is none. An index set before its page is
        /// added (as the designer does) is shown when the page comes.
        /// </summary>
        public int SelectedIndex
        {
            get { return _nSelectedIndex; }
            set
            {
                if (value < -1)
                    throw new ArgumentOutOfRangeException("value");
                if (_shownPage != null)
                {
                    _shownPage.Visible = false;
                    _shownPage.Selected = false;
                    _shownPage = null;
                }
                _nSelectedIndex = value;
                if (value >= 0 && value < _pages.Count)
                {
                    _shownPage = _pages[value];
                    WizardPage page = _pages[value];
                    page.Selected = true;
                    page.Visible = true;
                    page.BringToFront();
                    _pictureBox.Visible = !page.FullPage && _pictureBox.Image != null;
                    WizardPageEnter?.Invoke(page, this);
                }
            }
        }

        public Image Picture
        {
            get { return _pictureBox.Image; }
            set
            {
                _pictureBox.Image = value;
                _pictureBox.Width = value == null ? 0 : Math.Min(value.Width, 164);
            }
        }

        public string Title
        {
            get { return _titleLabel.Text; }
            set
            {
                _titleLabel.Text = value;
                _titleLabel.Visible = !string.IsNullOrEmpty(value);
            }
        }

        public Status EnableBackButton { get { return Get(_backButton); } set { Set(_backButton, value); } }
        public Status EnableNextButton { get { return Get(_nextButton); } set { Set(_nextButton, value); } }
        public Status EnableFinishButton { get { return Get(_finishButton); } set { Set(_finishButton, value); } }
        public Status EnableCancelButton { get { return Get(_cancelButton); } set { Set(_cancelButton, value); } }
        public Status EnableCloseButton { get { return Get(_closeButton); } set { Set(_closeButton, value); } }
        public Status EnableHelpButton { get { return Get(_helpButton); } set { Set(_helpButton, value); } }
        public Status EnableUpdateButton { get { return Get(_updateButton); } set { Set(_updateButton, value); } }

        private static Status Get(Button button)
        {
            if (!(button.Tag is bool) || !(bool)button.Tag)
                return Status.Invisible;
            return button.Enabled ? Status.Enabled : Status.Disabled;
        }

        private static void Set(Button button, Status status)
        {
            bool bShown = status != Status.Hidden && status != Status.Invisible;
            button.Tag = bShown;
            button.Visible = bShown;
            if (status == Status.Enabled || status == Status.Disabled)
                button.Enabled = status == Status.Enabled;
        }

        public event CancelEventHandler BackClick;
        public event CancelEventHandler NextClick;
        public event EventHandler FinishClick;
        public event EventHandler CancelClick;
        public event EventHandler CloseClick;
        public event EventHandler HelpClick;
        public event EventHandler UpdateClick;
        public event WizardPageEnterEventHandler WizardPageEnter;
    }

    public delegate void WizardPageEnterEventHandler(WizardPage wp, WizardControl wc);
}
