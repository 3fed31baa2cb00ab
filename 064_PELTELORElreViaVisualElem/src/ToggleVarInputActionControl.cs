/*
 * A WinForms editor for the toggle variable, made of a text box and an input-assistant button.
 * InitializeIntellisense replaces them once with a single-line IEC text editor whose IntelliSense
 * is bound to a project and an object. The ToggleVariable property and the selection methods use
 * whichever editor is active, so callers see the same text either way. InitializeBounds fits the
 * control into a node rectangle and removes the label.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using VisuGenerated = PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	public class ToggleVarInputActionControl : UserControl, IInputActionControl
	{
		private Label label1;
		private TextBox _tbVar;
		private ISingleLineIECTextEditor _iecTextEd;
		private Guid _gdObject;
        private System.Windows.Forms.Button _btnInputAssistant;
        private int _nProjectHandle;

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToggleVarInputActionControl));
            this.label1 = new System.Windows.Forms.Label();
            this._tbVar = new System.Windows.Forms.TextBox();
            this._btnInputAssistant = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _tbVar
            // 
            resources.ApplyResources(this._tbVar, "_tbVar");
            this._tbVar.Name = "_tbVar";
            // 
            // _btnInputAssistant
            // 
            resources.ApplyResources(this._btnInputAssistant, "_btnInputAssistant");
            this._btnInputAssistant.Name = "_btnInputAssistant";
            this.Controls.Add(_btnInputAssistant);
            this.Controls.Add(this._tbVar);
            this.Controls.Add(this.label1);
            this.Name = "ToggleVarInputActionControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		
		public ToggleVarInputActionControl()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Only the first call replaces the controls. Later calls, even with another project or
		/// object, change nothing.
		/// </summary>
		public void InitializeIntellisense(int nProjectHandle, Guid gdObject)
		{
            if (_iecTextEd == null)
            {
                _iecTextEd = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbVar, _btnInputAssistant, CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, gdObject), new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback), nProjectHandle, gdObject);
                _nProjectHandle = nProjectHandle;
                _gdObject = gdObject;
            }
		}
		
		public string ToggleVariable
		{
			get
			{
                if (_iecTextEd != null)
                    return _iecTextEd.Text;
                else
				    return _tbVar.Text;
			}
			
			set
			{
                // Null is stored as an empty string.
                string val = value != null ? value : String.Empty;
                if (_iecTextEd != null)
                    _iecTextEd.Text = val;
                else
				    _tbVar.Text = val;
			}
		}

        #region IInputActionControl Members

        /// <summary>
        /// Example: a 200×20 node gives a 24×20 button at x = 176 and a text box at 0,0 sized
        /// 176×20.
        /// </summary>
        public void InitializeBounds(System.Drawing.Rectangle nodeBounds, System.Drawing.Rectangle viewBounds)
        {
            this.Controls.Remove(label1);
            this.Bounds = nodeBounds;
            _btnInputAssistant.Size = new Size(24, nodeBounds.Height);
            _btnInputAssistant.Location = new Point(nodeBounds.Width - _btnInputAssistant.Size.Width, 0);
            _tbVar.Bounds = new Rectangle(0, 0, nodeBounds.Width - _btnInputAssistant.Bounds.Width, nodeBounds.Height);
        }

        /// <summary>
        /// Splits the packed value into start and length and selects that range in the active
        /// editor.
        /// </summary>
        public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
        {
            Int32 nStart;
            Int32 nLength;
            ControlPositionHelper.SplitPosition(lPositionOffset, out nStart, out nLength);
            Focus();
            if (_iecTextEd != null)
            {
                _iecTextEd.Select(nStart, nLength);
            }
            else 
            {
                _tbVar.Focus();
                _tbVar.Select(nStart, nLength);
            }
        }

        /// <summary>
        /// Reads the text box selection first; when the IEC editor exists, its selection replaces
        /// it. Start and length are then packed into one value.
        /// </summary>
        public long GetPositionOffset(System.Windows.Forms.Control control)
        {
            Int32 nStart = _tbVar.SelectionStart;
            Int32 nLength = _tbVar.SelectionLength;
            if (_iecTextEd != null)
            {
                nStart = _iecTextEd.SelectionStart;
                nLength = _iecTextEd.SelectionLength;
            }
            return ControlPositionHelper.CombinePosition(nStart, nLength);
        }


        #endregion

        #region additionalProperties

        /// <summary>
        /// Passes the project handle and object stored at initialization, so completions resolve in
        /// that context.
        /// </summary>
        private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, false);
        }
        #endregion

    }
}
