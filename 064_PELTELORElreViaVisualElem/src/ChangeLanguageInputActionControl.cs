using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem.InputAssistant;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// External visu library content: Control for ChangeLanguageInputAction.
    /// </summary>
    public partial class ChangeLanguageInputActionControl : UserControl, IInputActionControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeLanguageInputActionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the input assistant.
        /// </summary>
        private void _btnInputAssistant_Click(object sender, EventArgs e)
        {
            // The assistant offers project languages and library languages as categories.
            IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
            IInputAssistantCategory[] categories =
                new IInputAssistantCategory[]
                {
                    (IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(InputAssistantGuids.ProjectLanguages),
                    (IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(InputAssistantGuids.LibraryLanguages),
                 };

            string result = service.Invoke(categories
                                            , null  // no formatter at all: use default formatter provided by IInputAssistantEntry.GetFormattedDisplayText.
                                            , null
                                            , null
                                            , null
                                            , null
                                            , SystemInstances.Engine.Projects.PrimaryProject.Handle
                                            , Guid.Empty
                                            , this);

            // A null result leaves the current text unchanged.
            if (result != null)
            {
                _tbVar.Text = result;
            }
        }

        #region IInputActionControl Members

        /// <summary>
        /// The language
        /// </summary>
        public string Language
        {
            get
            {
                return _tbVar.Text;
            }
            set
            {
                _tbVar.Text = value;
            }
        }

        /// <summary>
        /// Initializes the bounds of the control.
        /// </summary>
        /// <param name="nodeBounds">Bounds of the element node.</param>
        /// <param name="viewBounds">Bounds of the view.</param>
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            // For in-place editing the label is removed, so only the text box and the button fill
            // the node.
            this.Controls.Remove(this.label1);
            this.Bounds = nodeBounds;

            // The button is 24 pixels wide and pinned to the right edge, and the text box takes
            // the rest. For a 200x20 node, the button sits at x=176 and the text box is 176 wide.
            _btnInputAssistant.Size = new Size(24, nodeBounds.Height);
            _btnInputAssistant.Location = new Point(nodeBounds.Width - _btnInputAssistant.Size.Width, 0);

            _tbVar.Bounds = new Rectangle(0, 0, nodeBounds.Width - _btnInputAssistant.Bounds.Width, nodeBounds.Height);
        }

        /// <summary>
		/// Positions the cursor in the draw control.
		/// </summary>
		/// <param name="lPositionOffset">Position offset inside the text box.</param>
		/// <param name="control">Control containing the text box.</param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            // The position packs the selection start and the selection length. GetPositionOffset
            // builds the same pair, so the two methods round-trip.
            int nOffset = 0, nOffsetInLine = 0;
            ControlPositionHelper.SplitPosition(lPositionOffset, out nOffset, out nOffsetInLine);
            this.Focus();
            _tbVar.Focus();
            _tbVar.Select(nOffset, nOffsetInLine);
        }

        /// <summary>
		/// Gets the absolute position of cursor in the draw control.
		/// </summary>
		/// <param name="control">Control containing the text box.</param>
		/// <returns>Position offset inside the text box.</returns>
        public long GetPositionOffset(Control control)
        {
            // The selection length goes into the second slot, mirroring how SetPositionOffset
            // reads it.
            int nOffset = _tbVar.SelectionStart;
            int nOffsetInLine = _tbVar.SelectionLength;

            return ControlPositionHelper.CombinePosition(nOffset, nOffsetInLine);
        }
        #endregion
    }
}
