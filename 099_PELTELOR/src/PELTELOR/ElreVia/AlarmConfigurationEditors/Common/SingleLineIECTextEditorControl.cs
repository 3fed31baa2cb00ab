/*
 * Hosts a single-line IEC text editor component inside a user control, next to a button that opens
 * the input assistant. The designer builds a placeholder text box, the button and a border text
 * box. InitializeIntellisense then creates the editor through ComponentManager, copies the
 * placeholder's bounds, text, font and colors onto it, and swaps it in for the placeholder. After
 * that call the control forwards text, selection, focus and callbacks to the editor and feeds its
 * IntelliSense list from an IIntelliSenseBuilder. While the control is disabled, the editor is
 * hidden and its text is shown in the border box.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
	public class SingleLineIECTextEditorControl : UserControl
	{
		/// <summary>
		/// Width of the input assistant button. SetBounds and SetIECTextEditorBounds reserve this
		/// width, plus BUTTON_SPACE gaps, to the right of the text area.
		/// </summary>
		internal const int BUTTON_WIDTH = 23;
		internal const int BUTTON_SPACE = 6;

		/// <summary>
		/// Created only by InitializeIntellisense and null until then. In that state Text,
		/// SelectionStart, SelectionLength and SetUserInputCallback fall back to an empty string,
		/// zero or no effect.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEditor;
        /// <summary>
        /// Project handle and application object GUID stored by InitializeIntellisense and later
        /// passed to the input assistant and the IntelliSense builder.
        /// </summary>
        private int _iProjectHandle;
        private Guid _applObjectGuid;
        private IInputAssistantCategory[] _intelliSenseCategories;
        private System.Windows.Forms.ToolTip _toolTip;
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox _tbIecTextEditorPlaceholder;
        private System.Windows.Forms.Button _btLaunchInputAssistant;
        private System.Windows.Forms.TextBox _tbBorder;

		public SingleLineIECTextEditorControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            EnabledChanged += new EventHandler(SingleLineIECTextEditorControl_EnabledChanged);
		}

        /// <summary>
        /// Swaps which control shows the text. When enabled, the editor is visible over a white
        /// border box. When disabled, the editor is hidden and its current text and font are copied
        /// into the border box, which takes the disabled table background color. Before
        /// initialization the border box receives an empty string.
        /// </summary>
        private void SingleLineIECTextEditorControl_EnabledChanged(object sender, EventArgs e)
        {
            string stText = string.Empty;
            Font font = null;

            if (Enabled)
            {
                if (_iecTextEditor != null)
                {
                    _iecTextEditor.Control.Visible = true;               
                }

                if (_tbBorder != null)
                {
                    _tbBorder.BackColor = Color.White;
                }
            }
            else
            {
                if (_iecTextEditor != null)
                {
                    _iecTextEditor.Control.Visible = false;
                    stText = _iecTextEditor.Text;
                    font = _iecTextEditor.Font;
                }

                if (_tbBorder != null)
                {
                    _tbBorder.BackColor = AlarmObjectEditorView.DISABLED_TABLE_BACKGROUND_COLOR;                    
                                  
                    _tbBorder.Text = stText;
                    
                    if (font != null)
                    {
                        _tbBorder.Font = font;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes the handler only when the editor implements ISingleLineIECTextEditor3. Before
        /// InitializeIntellisense, or with an editor lacking that interface, nothing is attached
        /// and no error is raised.
        /// </summary>
        internal void AttachEventHandler(EventHandler eventHandler)
        {
            if (_iecTextEditor is ISingleLineIECTextEditor3)
            {
                ISingleLineIECTextEditor3 iecEditor3 = (ISingleLineIECTextEditor3)_iecTextEditor;
                iecEditor3.TextChanged += new EventHandler(eventHandler);
            }
        }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories)
        {
            // Runs only once: later calls find the editor already created and are ignored,
            // including any new project handle, object GUID or category lists they pass.
            if (_iecTextEditor == null)
            {
                _intelliSenseCategories = intelliSenseCategories;
                _iecTextEditor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SINGLE_LINE_IEC_TEX_EDITOR);
                _iecTextEditor.InputAssistantCategories = inputAssistantCategories;
                _iecTextEditor.SetIntelliSenseItemsCallback(new PELTELOR.ElreVia.IECTextEditor.IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));

                // When the editor supports ISingleLineIECTextEditor6, it is told not to accept Tab
                // as input.
                if (_iecTextEditor is ISingleLineIECTextEditor6)
                {
                    ((ISingleLineIECTextEditor6)_iecTextEditor).AcceptsTab = false;
                }                

                Rectangle iecTextEditorBounds = _tbIecTextEditorPlaceholder.Bounds;
                // Insets the editor 2 pixels on every side of the placeholder. For example, a
                // placeholder at (10, 5, 200, 20) yields an editor at (12, 7, 196, 16), leaving
                // room for the border box around it.
                Rectangle rect = new Rectangle(iecTextEditorBounds.X + 2, _tbIecTextEditorPlaceholder.Bounds.Y + 2, _tbIecTextEditorPlaceholder.Bounds.Width - 4, _tbIecTextEditorPlaceholder.Bounds.Height - 4);
                _iecTextEditor.Bounds = rect;
                _iecTextEditor.Text = _tbIecTextEditorPlaceholder.Text;
                _iecTextEditor.Font = (Font)_tbIecTextEditorPlaceholder.Font;
                _iecTextEditor.ForeColor = _tbIecTextEditorPlaceholder.ForeColor;
                _iecTextEditor.BackColor = _tbIecTextEditorPlaceholder.BackColor;

                if (_btLaunchInputAssistant != null)
                {
                    _btLaunchInputAssistant.FlatStyle = FlatStyle.Standard;
                    _btLaunchInputAssistant.Text = "...";
                    _btLaunchInputAssistant.Click += new EventHandler(OnButtonClick);                    
                }

                //needed if instance of these controls is accessed multiple times
                _iecTextEditor.Control.TabIndex = 0;
                _btLaunchInputAssistant.TabIndex = 1;

                // The placeholder's parent is this control, so the editor takes the placeholder's
                // place in Controls. The removed placeholder object is still read afterwards for
                // its bounds.
                _tbIecTextEditorPlaceholder.Parent.Controls.Add(_iecTextEditor.Control);
                _tbIecTextEditorPlaceholder.Parent.Controls.Remove(_tbIecTextEditorPlaceholder);

                _iecTextEditor.Control.BringToFront();

                _tbBorder.Bounds = _tbIecTextEditorPlaceholder.Bounds;

                _iProjectHandle = iProjectHandle;
                _applObjectGuid = applObjectGuid;
            }
        }

        /// <summary>
        /// Requires InitializeIntellisense to have run, since the editor is used without a null
        /// check. For bounds (0, 0, 150, 22), the border gets (0, 0, 150, 22), the editor (2, 2,
        /// 146, 18), and the button X 156, Y 0, width 23, height 21. The button's X is bounds.Width
        /// plus BUTTON_SPACE and does not include bounds.X.
        /// </summary>
        internal void SetIECTextEditorBounds(Rectangle bounds)
        {
            _tbBorder.Bounds = bounds;

            Rectangle rect = new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, bounds.Height - 4);
            _iecTextEditor.Bounds = rect;
            _iecTextEditor.Control.BringToFront();

            Rectangle buttnBounds = _btLaunchInputAssistant.Bounds;
            buttnBounds.Y = bounds.Y;
            buttnBounds.Height = bounds.Height - 1;
            buttnBounds.Width = BUTTON_WIDTH;
            buttnBounds.X = bounds.Width + BUTTON_SPACE;
            _btLaunchInputAssistant.Bounds = buttnBounds;
        }

        /// <summary>
        ///  The width of the textbox is added to the right and the subclass
        ///  has to control the width internaly!
        /// </summary>
        internal void SetBounds(Rectangle bounds)
        {
            base.Bounds = bounds;

            Rectangle rectangle = Rectangle.Empty;

            if (_iecTextEditor == null)
            {
                rectangle = _tbIecTextEditorPlaceholder.Bounds;
                // Only the width changes; position and height are kept. For a bounds width of 300,
                // the editor (or the placeholder before initialization) gets 300 - 23 - 6 - 6 =
                // 265. The border box below gets 300 - 23 - 6 - 2 = 269, which is 4 pixels wider
                // and matches the 2-pixel inset on each side.
                rectangle.Width = bounds.Width - BUTTON_WIDTH - BUTTON_SPACE - BUTTON_SPACE;
                _tbIecTextEditorPlaceholder.Bounds = rectangle;
            }
            else
            {
                rectangle = _iecTextEditor.Control.Bounds;
                rectangle.Width = bounds.Width - BUTTON_WIDTH - BUTTON_SPACE - BUTTON_SPACE;
                _iecTextEditor.Control.Bounds = rectangle;
            }
            rectangle = _tbBorder.Bounds;
            rectangle.Width = bounds.Width - BUTTON_WIDTH - BUTTON_SPACE - 2;
            _tbBorder.Bounds = rectangle;
        }


        internal System.Windows.Forms.Button LaunchInputAssistantButton
        {
            get
            {
                return _btLaunchInputAssistant;
            }
        }

        private void OnButtonClick(object sender, System.EventArgs e)
        {  
            // The assistant opens only with a loaded primary project; a negative project handle
            // stands for the primary project.
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int projectHandle = _iProjectHandle;

                if (projectHandle < 0)
                {
                    projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                }

                IInputAssistantService inputAssistantService = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(Guids.INPUT_ASSISTANT_SERVICE);

                if (inputAssistantService != null)
                {
                    // Opens the input assistant with the editor's own categories, the resolved
                    // project handle, the object GUID, and the clicked button as owner window.
                    string inputAssistantText = inputAssistantService.Invoke(_iecTextEditor.InputAssistantCategories, null, null, null, null, null, projectHandle, _applObjectGuid, (IWin32Window)sender);
                    // A null result leaves the text unchanged. Any other result replaces the whole
                    // text rather than inserting at the caret, and the caret is then placed after
                    // the last character. Focus returns to the editor in both cases.
                    if (inputAssistantText != null)
                    {
                        this.Text = inputAssistantText;                        
                        _iecTextEditor.Select(Text.Length, 0);
                    }
                    _iecTextEditor.Control.Focus();
                }
            }
        }

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleLineIECTextEditorControl));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbIecTextEditorPlaceholder = new System.Windows.Forms.TextBox();
            this._btLaunchInputAssistant = new System.Windows.Forms.Button();
            this._tbBorder = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _tbIecTextEditorPlaceholder
            // 
            resources.ApplyResources(this._tbIecTextEditorPlaceholder, "_tbIecTextEditorPlaceholder");
            this._tbIecTextEditorPlaceholder.Name = "_tbIecTextEditorPlaceholder";
            // 
            // _btLaunchInputAssistant
            // 
            resources.ApplyResources(this._btLaunchInputAssistant, "_btLaunchInputAssistant");
            this._btLaunchInputAssistant.Name = "_btLaunchInputAssistant";
            this._btLaunchInputAssistant.UseVisualStyleBackColor = true;
            // 
            // _tbBorder
            // 
            resources.ApplyResources(this._tbBorder, "_tbBorder");
            this._tbBorder.Name = "_tbBorder";
            // 
            // SingleLineIECTextEditorControl
            // 
            this.Controls.Add(this._tbIecTextEditorPlaceholder);
            this.Controls.Add(this._btLaunchInputAssistant);
            this.Controls.Add(this._tbBorder);
            resources.ApplyResources(this, "$this");
            this.Name = "SingleLineIECTextEditorControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region public methods / properties

        public override string Text
        {
            // Reads and writes the editor's text instead of the UserControl's own Text. Before
            // initialization the getter returns an empty string and the setter does nothing.
            get
            {
                string text = string.Empty;

                if (_iecTextEditor != null)
                {
                    text = _iecTextEditor.Text;
                }

                return text;
            }
            set
            {
                // Null is stored as an empty string, and any exception the editor throws while
                // setting the text is swallowed.
                try
                {
                    if (_iecTextEditor != null)
                    {
                        if (value == null)
                        {
                            _iecTextEditor.Text = string.Empty;
                        }
                        else
                        {
                            _iecTextEditor.Text = value;
                        }
                    }
                }

                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Requires an initialized editor, because Control is dereferenced before Select's
        /// exception guard.
        /// </summary>
        internal void Focus(short sPositionOffset, int iLength)
        {
            _iecTextEditor.Control.Focus();
            Select(sPositionOffset, iLength);
        }

        public void SelectAll()
        {
            _iecTextEditor.SelectAll();
        }

        internal void Select(int nStart, int nLength)
        {
            try
            {
                int iTextLength = _iecTextEditor.Text.Length;

                // Selects the range only when it ends strictly before the end of the text;
                // otherwise the whole text is selected. For text "abc", Select(1, 1) selects "b",
                // while Select(1, 2), which ends exactly at length 3, selects all. Any exception
                // is swallowed, including the one from a null editor before initialization.
                if ((nStart + nLength) < iTextLength)
                {
                    _iecTextEditor.Select(nStart, nLength);
                }
                else
                {
                    _iecTextEditor.SelectAll();
                }
            }
            catch
            {
            }
        }

        internal void SetCursorToEnd()
        {
            // Places the caret after the last character with nothing selected.
            int iTextLength = _iecTextEditor.Text.Length;
            _iecTextEditor.Select(iTextLength, 0);
        }

        internal int SelectionStart 
        {
            get
            {
                if (_iecTextEditor == null)
                {
                    return 0;
                }

                return _iecTextEditor.SelectionStart;
            }
        }

        internal int SelectionLength
        {
            get
            {
                if (_iecTextEditor == null)
                {
                    return 0;
                }

                return _iecTextEditor.SelectionLength;
            }
        }

        internal void SetUserInputCallback(UserInputCallback callback)
        {
            if (_iecTextEditor != null)
            {
                _iecTextEditor.SetUserInputCallback(callback);
            }
        }

        /// <summary>
        /// Called by the editor to fill its IntelliSense list for stAccessPath. A new builder is
        /// created on every call and given the categories stored by InitializeIntellisense. The
        /// stored project handle is passed as it is, without the primary-project substitution done
        /// for the button.
        /// </summary>
        private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            bIncludeKeywordsIfAppropriate = false;

            icons = null;
            texts = null;
            descriptions = null;

            IIntelliSenseBuilder intelliSenseBuilder = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance(Guids.INTELLISENSE_BUILDER);
            intelliSenseBuilder.Categories = _intelliSenseCategories;
            string stAccessName = string.Empty;

            IInputAssistantItem[] intelliSenseItems = intelliSenseBuilder.GetItems(stAccessPath, _iProjectHandle, _applObjectGuid);

            // When the builder returns null, all three out arrays stay null. Otherwise they are
            // parallel, with one entry per item in the builder's order.
            if (intelliSenseItems != null)
            {
                List<Icon> iconsList = new List<Icon>(intelliSenseItems.Length);
                List<string> textsList = new List<string>(intelliSenseItems.Length);
                List<string> descriptionsList = new List<string>(intelliSenseItems.Length);

                for (int i = 0; i < intelliSenseItems.Length; i++)
                {
                    iconsList.Add((Icon)intelliSenseItems[i].Icon);
                    textsList.Add(intelliSenseItems[i].Name);
                    // The description stays empty unless the item implements IInputAssistantItem2
                    // and has a non-null Comment.
                    string stDescription = string.Empty;
                    if (intelliSenseItems[i] is IInputAssistantItem2)
                    {
                        IInputAssistantItem2 item = (IInputAssistantItem2)intelliSenseItems[i];
                        if (item.Comment != null)
                        {
                            stDescription = item.Comment;
                        }
                    }

                    descriptionsList.Add(stDescription);
                }

                icons = iconsList.ToArray();
                texts = textsList.ToArray();
                descriptions = descriptionsList.ToArray();
            }
            
            return;
        }

    }
}
