using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// The control to configure the input action
	/// </summary>
	public class STSnippetInputActionControl : UserControl 
        , IInputActionControl
		, IInputActionControlHasVariableSize
    {
        #region Construction & Destruction

        /// <summary>
        /// A single provider shared by all instances. It only yields documents of action objects
        /// with an ST implementation.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STSnippetTextDocumentProvider();
		private static readonly Guid GUID_IECTEXTEDITOR = new Guid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}");

		private IIECTextEditor _iecEd;
		private STSnippetEditor _editor;

		/// <summary>c'tor</summary>
		public STSnippetInputActionControl()
		{
			if(_iecEd == null)
			{
				_editor = new STSnippetEditor();
				// The cast throws if the created component is not an IIECTextEditor. The assert
				// below only checks for null in debug builds.
				_iecEd = (IIECTextEditor)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTEDITOR);
				Debug.Assert(_iecEd != null);
				if(_iecEd is IIECTextEditor4)
				    ((IIECTextEditor4)_iecEd).ControlReturnForNewline = true; // else "enter" triggers the dialog
                // Order matters: the text editor is initialized with the pseudo editor, then the
                // pseudo editor receives the text editor, and then the view reloads.
                _iecEd.Initialize(_editor, null, null, TEXT_DOCUMENT_PROVIDER, MonitoringMode.MonitoringModeSupported, true);

                _editor.Initialize(_iecEd);
				((IEditor)_iecEd).Reload();
			}
            // This must run after the text editor exists, because it docks and adds the editor's
            // control.
            InitializeComponent();
		}
		#endregion  Construction & Destruction

        #region Init

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // iecTextEditor
            // 
            ((IView)_iecEd).Control.Dock = DockStyle.Fill;
            this.Controls.Add(((IView)_iecEd).Control);
            this.Name = "STSnippetInputActionControl";
            this.Size = new System.Drawing.Size(296, 344);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Init

		#region IStTextInputActionControl Members

		/// <summary>
		/// Content of the ST snippet.
		/// </summary>
		public string STContent
		{
			set
			{
				_editor.Implementation.TextDocument.Text = value;
                // The line offset is 2 for multi-line snippets and 1 for single-line ones.
                // Positions are shifted by it in both directions.
                _iIdOffset = _editor.Implementation.TextDocument.LineCount > 1 ? 2 : 1;
                ((IEditor)_iecEd).Reload();
			}
			get 
			{ 
                return _editor.Implementation.TextDocument.Text;
			}
		}

		#endregion

        #region IInputActionControl Members

        /// <summary>
        /// Places the control and the embedded editor within the view.
        /// </summary>
        /// <param name="nodeBounds">Bounds of the origin</param>
        /// <param name="viewBounds">Bounds of the view</param>
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            this.Location = new Point(20, 30);
            // Sits 20 px from the left and 30 px from the top. Width is the node's right edge
            // minus 40, e.g. X 100 and width 300 give 360. Height is the view height minus 60.
            this.Size = new Size(nodeBounds.X + nodeBounds.Width - 40, viewBounds.Height - 60);

            this.BackColor = Color.Gray;
            Control control = ((IView)_iecEd).Control;
            // The inset of 1 px and the size reduced by 2 leave a one-pixel gray frame from the
            // control's BackColor.
            control.Location = new Point(1, 1);
            control.Size = new Size(nodeBounds.X + nodeBounds.Width - 40-2, viewBounds.Height - 60-2);

        }

        /// <summary>
        /// Selects the text at the position specified in <paramref name="lPositionOffset"/>
        /// in the IEC text editor.
        /// </summary>
        /// <param name="lPositionOffset">Position and selection length encoded by
        /// <see cref="ControlPositionHelper.CombinePosition"/>. The upper 16 bits of the position
        /// hold the line, shifted by the line offset of the snippet; the lower 16 bits hold the character.</param>
        /// <param name="control">Caller's owner, not null.</param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
			int lPosition, nLength;
			ControlPositionHelper.SplitPosition(lPositionOffset, out lPosition, out nLength);
            int line = (int)((lPosition & 0xFFFF0000L) >> 16) + _iIdOffset;
            short character = (short)(lPosition & 0xFFFF);
			long lPosPT = PositionHelper.CombinePosition(line, character);
			((IEditorView)_iecEd).Select(lPosPT, nLength);
		}

        /// <summary>
        /// Retrieves the position and length of the selection in the IEC text editor.
        /// </summary>
        /// <param name="control">The caller's owner.</param>
        /// <returns>The selected position and length encoded by <see cref="ControlPositionHelper.CombinePosition"/>.
        /// The upper 16 bits of the position hold the line reduced by the line offset of the snippet;
        /// the lower 16 bits hold the character.</returns>
        public long GetPositionOffset(Control control)
        {
			long lPositionOffset;
            int lSelectionLength;
            ((IEditorView)_iecEd).GetSelection(out lPositionOffset, out lSelectionLength);

            short iLineOS;
            // After the split, lPositionOffset holds the part that goes into the upper 16 bits and
            // iLineOS the lower 16 bits.
            PositionHelper.SplitPosition(lPositionOffset, out lPositionOffset, out iLineOS);
            int lSourcePosition = (iLineOS);
            int lLinePosition = (int) ((lPositionOffset - _iIdOffset) & 0xFFFF) << 16;
            lSourcePosition = lSourcePosition | lLinePosition;
			return ControlPositionHelper.CombinePosition(lSourcePosition, lSelectionLength);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Stays 0 until STContent is first set.
        /// </summary>
        private int _iIdOffset = 0;
        #endregion
    }
}
