using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// The side-by-side view of an application's content in the project (left) and on the PLC (right)
    /// that ApplicationContentDialog embeds (written here: no part held it). Each side lists the text of
    /// its content; a side without content stays empty.
    /// </summary>
    internal class ApplicationContentDiffView
    {
        private readonly SplitContainer _split = new SplitContainer();
        private readonly TextBox _left = CreateTextBox();
        private readonly TextBox _right = CreateTextBox();
        private IApplicationContent _leftContent;
        private IApplicationContent _rightContent;

        internal ApplicationContentDiffView()
        {
            _split.Panel1.Controls.Add(_left);
            _split.Panel2.Controls.Add(_right);
        }

        private static TextBox CreateTextBox()
        {
            return new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        }

        internal Control EmbeddedControl
        {
            get { return _split; }
        }

        internal void Initialize(IApplicationContent leftContent, IApplicationContent rightContent)
        {
            _leftContent = leftContent;
            _rightContent = rightContent;
        }

        /// <summary>Shows both contents again (bFull: also the parts that are equal).</summary>
        internal void UpdateContents(bool bFull)
        {
            _left.Text = _leftContent != null ? _leftContent.ToString() : string.Empty;
            _right.Text = _rightContent != null ? _rightContent.ToString() : string.Empty;
        }
    }
}
