/*
 * Edits a variable's conversion text in a property-view cell: the editor builds a panel holding a
 * single-line IEC text editor plus an insert button and a delete button, and reads the result back
 * from that panel. The panel's Tag carries the edited value, and both buttons' Tags point back at
 * the panel, so the click handlers and AcceptEdit find the editor and the wrapper through these
 * references. The insert button opens the input assistant for a conversion and writes its choice
 * into both the editor and the wrapper. The delete button clears both. The factory hands out one
 * shared editor bound to a project handle and an owning object.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Holds only the project handle and owning object GUID; per-edit state lives on the panel
    /// built by BeginEdit, so one instance can serve several cells.
    /// </summary>
    public class ConversionForVariableEditorTreeTableViewEditor : IPropertyViewEditor
    {
        private Guid _gdObject;
        private int _nProjectHandle;

        public ConversionForVariableEditorTreeTableViewEditor( int nProjectHandle, Guid objectGuid ) {
            _gdObject = objectGuid;
            _nProjectHandle = nProjectHandle;
        }

        /// <summary>
        /// Expects the panel from BeginEdit, whose first child is the text editor. The wrapper is
        /// updated in place with the typed text. An empty conversion returns the bare Variable
        /// rather than the wrapper, so the cell drops the conversion entirely.
        /// </summary>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control) {
            VariableWithConversion variableWrapper = control.Tag as VariableWithConversion;
            ISingleLineIECTextEditor _editor = control.Controls[0] as ISingleLineIECTextEditor;
            if(variableWrapper != null && _editor != null) {
                variableWrapper.Conversion = _editor.Text;
                if(variableWrapper.Conversion == string.Empty)
                    return variableWrapper.Variable;

                return variableWrapper;
            }
            return null;
        }

        /// <summary>
        /// cImmediate of '\0' means editing began without a keystroke, so the existing conversion
        /// is shown and selected. Otherwise the typed character replaces the text and the caret is
        /// placed after it.
        /// </summary>
        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete) {
            if (nodeDescription == null) {
                throw new ArgumentNullException("nodeDescription");
            }
            object objectValue = nodeDescription.Value;
            string stConversion = null;
            VariableWithConversion variableWrapper = null;
            // Any other value leaves variableWrapper null, so the buttons later find no wrapper on
            // the panel and do nothing.
            if (objectValue is IVariableWithConversion) {
                variableWrapper = (VariableWithConversion)objectValue;
                stConversion = variableWrapper.Conversion;
            }

            Panel panel = new Panel();
            panel.Bounds = nodeDescription.Bounds;
            // Insets the panel by one pixel. For node bounds 200x20 the panel becomes 199x19, the
            // insert button sits at x = 199 - 48 - 4 = 147, the delete button at 199 - 24 - 2 =
            // 173, and the editor is 199 - 24 - 24 - 4 = 147 wide.
            panel.Bounds = new Rectangle(panel.Bounds.X + 1, panel.Bounds.Y + 1, panel.Bounds.Width - 1, panel.Bounds.Height - 1);
            Button insertButton = new Button();
            insertButton.FlatStyle = FlatStyle.Standard;
            insertButton.Text = "...";
            insertButton.Size = new Size(24, panel.Bounds.Height);
            insertButton.Location = new Point(panel.Bounds.Width - 2 * insertButton.Size.Width - 4, 0);
            insertButton.Font = nodeDescription.Font;
            insertButton.Click += new EventHandler(OnButtonClick);

            Button deleteButton = new Button();
            deleteButton.FlatStyle = FlatStyle.Standard;
            deleteButton.Image =
                SystemInstances.Engine.ResourceManager.GetBitmap(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.DeleteDynamicArrayNode.ico");
            deleteButton.Size = new Size(24, panel.Bounds.Height);
            deleteButton.Location = new Point(panel.Bounds.Width - deleteButton.Size.Width - 2, 0);
            deleteButton.Font = nodeDescription.Font;
            deleteButton.Click += new EventHandler(DeleteButton_Click);

            ISingleLineIECTextEditor _editor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
            _editor.BackColor = nodeDescription.BackColor;
            _editor.Bounds = new Rectangle(0, 0, panel.Bounds.Width - insertButton.Bounds.Width - deleteButton.Bounds.Width - 4, panel.Bounds.Height);
            _editor.Font = nodeDescription.Font;
            _editor.ForeColor = nodeDescription.ForeColor;
            _editor.Text = (cImmediate == '\0') ? stConversion == null ? string.Empty : stConversion : cImmediate.ToString();
            _editor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
            if (cImmediate == '\0')
                _editor.SelectAll();
            else
                _editor.Select(1, 0);

            panel.Tag = objectValue;
            deleteButton.Tag = panel;
            insertButton.Tag = panel;
            // The editor must be added first: AcceptEdit and both button handlers read it back
            // from Controls[0].
            panel.Controls.Add(_editor.Control);
            panel.Controls.Add(insertButton);
            panel.Controls.Add(deleteButton);
            return panel;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex) {
            return false;
        }

        /// <summary>
        /// The sender is the button, passed both as dialog owner and as the control whose Tag leads
        /// to the panel.
        /// </summary>
        public void DeleteButton_Click(object sender, System.EventArgs e) {
            PerformDeleteButtonClick(sender as Control, sender as Control);
        }

        public void OnButtonClick(object sender, System.EventArgs e) {
            PerformInsertButtonClick(sender as Control, sender as Control);
        }


        /// <summary>
        /// Asks the input assistant service for a conversion in the context of the handle and
        /// repository given by GetIntellisenseContext. Any exception from that lookup or the dialog
        /// is swallowed, and focus returns to the editor either way. A null result (dialog
        /// cancelled) leaves the text unchanged.
        /// </summary>
        public Control PerformInsertButtonClick(IWin32Window owner, Control control) {
            if (control == null) {
                return null;
            }
            Panel panel = control.Tag as Panel;
            ISingleLineIECTextEditor _editor = panel.Controls[0] as ISingleLineIECTextEditor;
            VariableWithConversion variableWrapper = panel.Tag as VariableWithConversion;
            if ((_editor == null) || (variableWrapper == null)) {
                return null;
            }
            if (SystemInstances.Engine.Projects.PrimaryProject == null) {
                return null;
            }
            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
            Guid actApp = prj.ActiveApplication;
            try {
                int nHandle;
                Guid guidRepository;
                InputAssistantUtilities.GetIntellisenseContext(
                    _nProjectHandle, _gdObject, out nHandle, out guidRepository);
                                
                IInputAssistantService _service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
                // A negative context handle falls back to the primary project's handle.
                int n = (nHandle >= 0) ? nHandle : SystemInstances.Engine.Projects.PrimaryProject.Handle;
                Debug.Assert(_service != null);
                string stConversion = _service.Invoke(
                    InputAssistantUtilities.FillConversionCategory(_nProjectHandle, _gdObject), null, null, null, null, null, n, guidRepository, owner);
                if (stConversion != null) {
                    _editor.Text = stConversion;
                    variableWrapper.Conversion = stConversion;
                }
            }
            catch {
                
            }
            _editor.Control.Focus();
            return null;
        }

        /// <summary>
        /// Clears the conversion on both the wrapper and the editor, so a following AcceptEdit
        /// returns the bare Variable. Focus moves to the panel's parent, the hosting view, rather
        /// than staying in the cleared editor. Returns the panel.
        /// </summary>
        public Control PerformDeleteButtonClick(IWin32Window owner, Control control) {
            if(control == null)
                return null;
            if(SystemInstances.Engine.Projects.PrimaryProject == null)
                return null;
            Panel pnlName = control.Tag as Panel;
            VariableWithConversion variableWrapper = pnlName.Tag as VariableWithConversion;
            if(variableWrapper != null)
                variableWrapper.Conversion = string.Empty;
            
            ISingleLineIECTextEditor _editor = pnlName.Controls[0] as ISingleLineIECTextEditor;
            if(_editor != null)
                _editor.Text = string.Empty;

            if(control.Parent.Parent != null)
                control.Parent.Parent.Focus();
            return pnlName;            
        }

        /// <summary>
        /// Supplies completion items for the typed access path, limited to the conversion category
        /// for this project and object.
        /// </summary>
        private void EditorIntelliSenseItemsCallback(
            string stAccessPath, out Icon[] icons, 
            out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate) {
            InputAssistantUtilities.EditorConversionIntelliSenseItemsCallback(
                stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate,
                _nProjectHandle, _gdObject, false, InputAssistantUtilities.FillConversionCategory(_nProjectHandle, _gdObject));
        }
    }

    /// <summary>
    /// Builds the editor once in the constructor and returns that same instance for every requested
    /// GUID.
    /// </summary>
    public class ConversionForVariableEditorFactory : IPropertyViewEditorFactory
    {
        private ConversionForVariableEditorTreeTableViewEditor _editor;

        public ConversionForVariableEditorFactory(int nProjectHandle, Guid owningObjectGuid)
        {
            _editor = new ConversionForVariableEditorTreeTableViewEditor(nProjectHandle, owningObjectGuid);
        }

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }

    }
}
