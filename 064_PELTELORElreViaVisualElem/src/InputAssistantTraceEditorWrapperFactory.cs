/*
 * Edits a trace reference in a property-view cell, using a panel that holds a single-line IEC text
 * editor and a "..." button. Choosing a trace through the input assistant dialog writes the
 * returned name and GUID into the NameGuidObject stored in the panel's Tag. AcceptEdit then hands
 * that same object back. The editor also acts as an input-assistant target offering expression
 * categories. It saves and restores the caret as a single packed position value, and converts the
 * cell to and from plain text. The factory returns one shared editor bound to a project handle and
 * an owning object.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
    public class InputAssistantTraceTreeTableViewEditor : IPropertyViewEditor3, IPropertyViewEditor2, IInputAssistantTarget
    {
        private Guid _gdObject;
        private int _nProjectHandle;

        public InputAssistantTraceTreeTableViewEditor(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _gdObject = objectGuid;
        }

        /// <summary>
        /// The initial text is the value's ToString, which for a NameGuidObject is its name. A
        /// typed first character replaces it and leaves the caret after that character.
        /// </summary>
        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (nodeDescription == null)
            {
                throw new ArgumentNullException("nodeDescription");
            }
            object objectValue = nodeDescription.Value;

            Panel panel = new Panel();
            panel.Bounds = nodeDescription.Bounds;
            // Focus given to the panel is passed on to the text editor in OnPanelGotFocus.
            panel.GotFocus += new EventHandler(OnPanelGotFocus);

            Button button = new Button();
            button.FlatStyle = FlatStyle.Standard;
            button.Text = "...";
            button.Size = new Size(24, panel.Bounds.Height);
            button.Location = new Point(panel.Bounds.Width - button.Size.Width, 0);
            button.Font = nodeDescription.Font;
            button.Click += new EventHandler(OnButtonClick);

            ISingleLineIECTextEditor _editor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
            _editor.InputAssistantCategories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
            _editor.BackColor = nodeDescription.BackColor;
            _editor.Bounds = new Rectangle(0, 0, panel.Bounds.Width - button.Bounds.Width, panel.Bounds.Height);
            _editor.Font = nodeDescription.Font;
            _editor.ForeColor = nodeDescription.ForeColor;
            _editor.Text = (cImmediate == '\0') ? objectValue == null ? string.Empty : objectValue.ToString() : cImmediate.ToString();
            _editor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
            if (cImmediate == '\0')
                _editor.SelectAll();
            else
                _editor.Select(1, 0);

            panel.Tag = objectValue;
            button.Tag = panel;
            // Added first so that Controls[0] is the editor for every method that looks it up.
            panel.Controls.Add(_editor.Control);
            panel.Controls.Add(button);
            return panel;
        }

        /// <summary>
        /// Returns the Tag object itself, as the button's dialog left it; the editor's text is not
        /// read here. A value that is not a NameGuidObject yields null.
        /// </summary>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            NameGuidObject traceName = control.Tag as NameGuidObject;
            ISingleLineIECTextEditor _editor = control.Controls[0] as ISingleLineIECTextEditor;
            if (traceName != null && _editor != null)
            {
                return traceName;
            }
            return null;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Unpacks the offset and length that GetPositionOffset combined into one long, and
        /// restores them as the editor's selection.
        /// </summary>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            ISingleLineIECTextEditor _editor = control.Controls[0] as ISingleLineIECTextEditor;
            int nOffset = 0;
            int nLength = 0;
            ControlPositionHelper.SplitPosition(lPositionOffset, out nOffset, out nLength);
            if (_editor != null)
                _editor.Select(nOffset, nLength);
        }

        /// <summary>
        /// Packs the current selection start and length into one long; with no editor found, the
        /// packed value is built from 0 and 0.
        /// </summary>
        public long GetPositionOffset(Control control)
        {
            ISingleLineIECTextEditor _editor = control.Controls[0] as ISingleLineIECTextEditor;
            int nOffset = 0;
            int nLength = 0;
            if (_editor != null)
            {
                nOffset = _editor.SelectionStart;
                nLength = _editor.SelectionLength;
            }

            return ControlPositionHelper.CombinePosition(nOffset, nLength);
        }

        private void OnPanelGotFocus(object sender, EventArgs e)
        {
            ISingleLineIECTextEditor _editor = ((Control)sender).Controls[0] as ISingleLineIECTextEditor;
            if (_editor != null)
                _editor.Control.Focus();
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            PerformButtonClick(sender as Control, sender as Control);
        }

        private void EditorIntelliSenseItemsCallback(
            string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate,
                _nProjectHandle, _gdObject, false);
        }

        /// <summary>
        /// Each of the five argument-formatter properties in this class returns null, so the
        /// assistant inserts chosen items without argument formatting.
        /// </summary>
        public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the same context-bound expression categories that BeginEdit assigns to the text
        /// editor.
        /// </summary>
        public IInputAssistantCategory[] GetInputAssistantCategories()
        {
            IInputAssistantCategory[] categories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
            return categories;
        }

        public void InputAssistantCompleted(string stText)
        {
           
        }

        public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
        {
            get
            {
                return null;
            }
        }

        public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
        {
            get
            {
                return null;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
        {
            get
            {
                return null;
            }
        }

        public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Offers only available project traces. The dialog's result must have the form "name|guid
        /// digits", split on '|' into exactly two parts. For example, "Trace1|&lt;32 hex digits
        /// with dashes&gt;" sets the name to Trace1 and the GUID from the braced digits. A result
        /// with no '|' or with more than one leaves the editor and the object unchanged.
        /// </summary>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        {
            if (control == null)
            {
                return null;
            }
            Panel panel = control.Tag as Panel;
            ISingleLineIECTextEditor _editor = panel.Controls[0] as ISingleLineIECTextEditor;
            NameGuidObject traceNameGuidObject = panel.Tag as NameGuidObject;
            if ((_editor == null) || (traceNameGuidObject == null))
            {
                return null;
            }

            if (SystemInstances.Engine.Projects.PrimaryProject == null)
            {
                return null;
            }

            IInputAssistantService _service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
            IInputAssistantCategory[] eligibleCategories = new IInputAssistantCategory[1] 
                    { (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableTracesProject) };

            string stName = _service.Invoke(eligibleCategories, null, null, null, null, null, _nProjectHandle, _gdObject, owner);
            if (stName != null)
            {
                string[] stArgument = stName.Split(new char[] { '|' });
                if (stArgument != null && stArgument.Length == 2)
                {
                    _editor.Text = stArgument[0];
                    traceNameGuidObject.Name = stArgument[0];
                    try
                    {
                        // The braces are added here, so the result carries bare GUID digits. If
                        // parsing fails, the name is still kept and the GUID is set to Guid.Empty.
                        traceNameGuidObject.Guid = new Guid("{" + stArgument[1] + "}");
                    }
                    catch
                    {
                        traceNameGuidObject.Guid = Guid.Empty;
                    }
                }
            }
            _editor.Control.Focus();
            return null;
        }

        #region IPropertyViewEditor3 Members

        public bool IsTextEditable(System.Windows.Forms.Control control)
        {
            return true;
        }

        public string ConvertToString(System.Windows.Forms.Control control)
        {
            // Expects the editing panel itself, or a control whose Tag is the panel, as the button's
            // is; anything else yields an empty string.
            Panel panel = control as Panel ?? (control != null ? control.Tag as Panel : null);
            ISingleLineIECTextEditor _editor = (panel != null && panel.Controls.Count > 0) ? panel.Controls[0] as ISingleLineIECTextEditor : null;
            if (_editor == null)
                return string.Empty;

            return _editor.Text;
        }

        public void ConvertFromString(string stText, System.Windows.Forms.Control control)
        {
            // Accepts the same two control shapes as ConvertToString and ignores anything else.
            Panel panel = control as Panel ?? (control != null ? control.Tag as Panel : null);
            ISingleLineIECTextEditor _editor = (panel != null && panel.Controls.Count > 0) ? panel.Controls[0] as ISingleLineIECTextEditor : null;
            if (_editor != null)
                _editor.Text = stText;
        }

        #endregion
    }

    /// <summary>
    /// Builds the editor once and returns that instance for every requested GUID.
    /// </summary>
    public class InputAssistantTraceEditorFactory : IPropertyViewEditorFactory
    {
        private InputAssistantTraceTreeTableViewEditor _editor;

        public InputAssistantTraceEditorFactory(int nProjectHandle, Guid owningObjectGuid)
        {
            _editor = new InputAssistantTraceTreeTableViewEditor(nProjectHandle, owningObjectGuid);
        }

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }
    }
}
