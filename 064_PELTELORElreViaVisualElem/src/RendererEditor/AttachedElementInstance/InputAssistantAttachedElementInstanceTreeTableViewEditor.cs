#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.InputAssistant;

using PELTELOR.ElreVia.Core.LanguageModel;

#endregion

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance
{
	/// <summary>
	/// This class implements the <see cref="IPropertyViewEditor"/> as well as the <see cref="IInputAssistantTarget"/> interface.
	/// It is the access point for the rich editing and value assistance of an attached element instance.
	/// </summary>
    internal class InputAssistantAttachedElementInstanceTreeTableViewEditor : IPropertyViewEditor3 , IInputAssistantTarget
	{
        #region Fields

		/// <summary>
		/// the <see cref="Guid"/> of the visu element holding the element property 
		/// ( form, group, frame or visu manager ).
		/// </summary>
        private Guid _gdObject;
		/// <summary>
		/// the project handle of the project holding the element property.
		/// </summary>
        private int _nProjectHandle;

        /// <summary>
        /// Interface name matched against the last dotted segment of each interface a variable's
        /// type declares, ignoring case.
        /// </summary>
        private readonly string _stInterfaceToImplement;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        /// <param name="nProjectHandle">The handle of the project.</param>
        /// <param name="objectGuid">The parent object <see cref="Guid"/>.</param>
        /// <param name="stInterfaceToImplement">The name of interface to implement.</param>
        internal InputAssistantAttachedElementInstanceTreeTableViewEditor(int nProjectHandle, Guid objectGuid,
            string stInterfaceToImplement)
        {
            // The project handle and object guid scope every category and IntelliSense lookup this
            // editor makes.
            _nProjectHandle = nProjectHandle;
            _gdObject = objectGuid;
            this._stInterfaceToImplement = stInterfaceToImplement;
        }

        #endregion

        #region Implementation of IPropertyViewEditor methods & properties

        /// <summary>
        /// Start the Editing Mode with a special control.
        /// </summary>
        /// <param name="nodeDescription">Deccribes the node which should be modified.</param>
        /// <param name="nColumnIndex">Describes the column which should be modified.</param>
        /// <param name="cImmediate">First cahracter to appear in the editor.</param>
        /// <param name="bEditComplete">out parameter. Pass true if the editing is complete.</param>
        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate,
            ref bool bEditComplete)
        {
            #region Check Arguments

            // The argument check comes before any control is created, so a null node leaves
            // nothing half built.
            if (nodeDescription == null)
            {
                throw new ArgumentNullException("nodeDescription");
            }

            #endregion

            object oValue = nodeDescription.Value;

            // The panel holds the text editor and a "..." button. Other members find both through
            // Controls[0] and the button's Tag.
            Panel panel = new Panel();
            panel.Bounds = nodeDescription.Bounds;
            panel.GotFocus += OnPanelGotFocus;
            
            //CreateButton
            Button buttonEditor = new Button();
            buttonEditor.FlatStyle = FlatStyle.Standard;
            buttonEditor.Text = "...";
            // The button is 24 pixels wide and fills the full row height. It sits at the right
            // edge of the panel.
            buttonEditor.Size = new Size(24, panel.Bounds.Height);
            buttonEditor.Location = new Point(panel.Bounds.Width - buttonEditor.Size.Width, 0);
            buttonEditor.Font = (Font)nodeDescription.Font;
            buttonEditor.Click += OnButtonClick;

            //create IntelliSense-Control from factory
            ISingleLineIECTextEditor editor =
                (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(
                    Guids.SingleLineIECTextEditor);
            
            //Implement IInputAssistant for typing
            editor.InputAssistantCategories = GetInputAssistantCategories();

            //set bounds of the control
            editor.BackColor = nodeDescription.BackColor;
            // The editor takes the remaining width. For example, a 200 pixel panel gives 176
            // pixels to the editor, and the button starts at X = 176.
            editor.Bounds = new Rectangle(0,0, panel.Bounds.Width - buttonEditor.Bounds.Width, panel.Bounds.Height);
            editor.Font = nodeDescription.Font;
            editor.ForeColor = nodeDescription.ForeColor;
            editor.Text = string.Empty;

            // A '\0' means editing began without a keystroke, so the current value is shown. A
            // typed character replaces the value instead.
            if (cImmediate == '\0')
            {
                if (oValue != null)
                {
                    editor.Text = oValue.ToString();
                }
            }
            else
            {
                editor.Text = cImmediate.ToString();
            }
            editor.SetIntelliSenseItemsCallback(EditorIntelliSenseItemsCallback);

            // With no keystroke, everything is selected so the next key overwrites it. Otherwise
            // the caret goes after the typed character so typing continues.
            if (cImmediate == '\0')
            {
                editor.SelectAll();
            }
            else
            {
                editor.Select(1, 0);
            }

            // The panel keeps the original value. Later steps act only while this Tag is a string.
            panel.Tag = oValue;
            buttonEditor.Tag = panel;
            
            // The order of adding matters: the editor must be Controls[0]. The focus handler,
            // AcceptEdit and the position methods all read index 0.
            panel.Controls.Add(editor.Control);
            panel.Controls.Add(buttonEditor);

            return panel;
        }

        /// <summary>
        /// Accept the current edit.
        /// </summary>
        /// <param name="nodeDescription">Deccribes the node which should be modified.</param>
        /// <param name="control"> The special control.</param>
        /// <returns>The modified value of the node.</returns>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            // The typed text is returned only when the panel's Tag is a string. For any other
            // starting value, the result is null.
            string stText = control.Tag as string;

            ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;

            if (stText != null && editor != null)
            {
                return editor.Text;
            }

            return null;
        }

        /// <summary>
        /// Return true if Editing should be started with one click.
        /// </summary>
        /// <param name="nodeDescription">Deccribes the node which should be modified.</param>
        /// <param name="nColumnIndex">Describes the column which should be modified.</param>
        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
           return false;
        }

        /// <summary>
        /// Sets the cursor position in the Editor.
        /// </summary>
        /// <param name="lPositionOffset">Specifies where the cursor should be.</param>
        /// <param name="control">The editor control.</param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;
            int iOffset = 0;
            int iLength = 0;
            // The long packs offset and length together. It is split even when no editor is found,
            // and then nothing is selected.
            ControlPositionHelper.SplitPosition(lPositionOffset, out iOffset, out iLength);
            if (editor != null)
            {
                editor.Select(iOffset, iLength);
            }
        }

        /// <summary>
        /// Gets the current cursor position of the editor.
        /// </summary>
        /// <param name="control">The editor control.</param>
        public long GetPositionOffset(Control control)
        {
            ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;
            int iOffset = 0;
            int iLength = 0;
            if (editor != null)
            {
                iOffset = editor.SelectionStart;
                iLength = editor.SelectionLength;
            }

            // With no editor, this combines offset 0 and length 0.
            return ControlPositionHelper.CombinePosition(iOffset, iLength);
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Gives the focus to the text editor.
        /// </summary>
        private void OnPanelGotFocus(object sender, EventArgs e)
        {
            // Focus is forwarded so that keys go to the text editor rather than the bare panel.
            ISingleLineIECTextEditor editor = ((Control)sender).Controls[0] as ISingleLineIECTextEditor;
            if (editor != null)
            {
                editor.Control.Focus();
            }
        }

        /// <summary>
        /// Event handler. Is called when user clicks on "..." for Input Assistant.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            // The clicked button serves as both the dialog owner and the control. Its Tag leads
            // back to the panel.
            PerformButtonClick(sender as Control, sender as Control);
        }

        /// <summary>
        /// Is called by the line IEC text editor to get the intli sense items.
        /// </summary>
        private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts,
            out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts,
				out descriptions, out bIncludeKeywordsIfAppropriate, this._nProjectHandle, this._gdObject, false);

            // Attached element instances are offered only at the top level, when no access path
            // has been typed yet.
            if (string.IsNullOrEmpty(stAccessPath))
            {
                AttachedElementInstanceInputAssistantCategory attachedElementInstanceInputAssistantCategory =
                    new AttachedElementInstanceInputAssistantCategory(_stInterfaceToImplement);
                IInputAssistantItem[] inputAssistantItems =
                    attachedElementInstanceInputAssistantCategory.GetItems(false, _nProjectHandle, _gdObject);

                if (inputAssistantItems != null && inputAssistantItems.Length > 0)
                {
                    // The three lists stay parallel. Each instance adds one icon, one name and an
                    // empty description. The general items then follow after the instances.
                    List<Icon> cat = new List<Icon>();
                    List<string> catText = new List<string>();
                    List<string> catDescriptions = new List<string>();
                    for (int j = 0; j < inputAssistantItems.Length; j++)
                    {
                        cat.Add((Icon)inputAssistantItems[j].Icon);
                        catText.Add(inputAssistantItems[j].Name);
                        catDescriptions.Add(String.Empty);
                    }
                    cat.AddRange(icons);
                    catText.AddRange(texts);
                    catDescriptions.AddRange(descriptions);
                    icons = cat.ToArray();
                    texts = catText.ToArray();
                    descriptions = catDescriptions.ToArray();
                }
            }
        }
        
        #endregion

        #region Implementation of IInputAssistantTarget methods & properties

        /// <summary>
        /// Returns the FunctionBlockArgumentsFormatter object
        /// </summary>        
        public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter => null;

        /// <summary>
        /// Returns the available categories of this Editor.
        /// </summary>
        /// <returns><see cref="IInputAssistantCategory"/>[]</returns>
        public IInputAssistantCategory[] GetInputAssistantCategories()
        {
            // The configured expression categories come first, and the attached element instance
            // category is appended last.
            IInputAssistantCategory[] categoriesFromConfiguration = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
            List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();
            categories.AddRange(categoriesFromConfiguration);
            categories.Add(new AttachedElementInstanceInputAssistantCategory(_stInterfaceToImplement));
            return categories.ToArray();
        }

        /// <summary>
        /// Called when the input assistant session has completed and text has been inserted
        /// into the target. Used for modifying the input text if neccessary.
        /// </summary>
        /// <param name="stText">The current text of the target.</param>
        public void InputAssistantCompleted(string stText)
        {
            // do nothing
        }

        /// <summary>
        /// Returns the ActionArgumentsFormatter object
        /// </summary>        
        public IInputAssistantArgumentsFormatter ActionArgumentsFormatter => null;

        /// <summary>
        /// Returns the ProgramArgumentsFormatter object
        /// </summary>
        public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter => null;

        /// <summary>
        /// Returns true if input assistance is available with the current context, otherwise false.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>
        /// Returns the MethodArgumentsFormatter object
        /// </summary>
        public IInputAssistantArgumentsFormatter MethodArgumentsFormatter => null;

        /// <summary>
        /// Returns the FunctionArgumentsFormatter object
        /// </summary>
        public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter => null;

        /// <summary>
        /// Perform the actions that are neccessary if the edit controls button has been clicked.
        /// This method must be called manually in case there is no button available as part
        /// of the current edit control an it has been decided to call this method anyway. In
        /// this case this method can pass the second parameter as <c>null</c>.
        /// </summary>
        /// <param name="owner">
        /// The owner of a pesumably showing message box or modal dialog. Can be 
        /// <c>null</c> if not available or not neccessary.
        /// </param>
        /// <param name="control">The edit control that holds the edited value.</param>
        /// <returns>The edit control that contains the return value</returns>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        {
            // A null control (no button) makes this a no-op that returns null.
            if (control != null)
            {
                //Get Editor
                Panel panel = control.Tag as Panel;
                // The control must be the button, whose Tag is the panel. The editor is then the
                // panel's first child.
                ISingleLineIECTextEditor edt = panel.Controls[0] as ISingleLineIECTextEditor;
                string value = panel.Tag as string;

                // The dialog opens only when the panel's Tag holds a string and a primary project
                // exists.
                if (edt != null && value != null)
                {
                    if (SystemInstances.Engine.Projects.PrimaryProject != null)
                    {
                        IInputAssistantService service =
                            (IInputAssistantService)ComponentManager.Singleton.CreateInstance(
                                InputAssistantGuids.Service);
                        //InputAssistant für Variablen
                        IVariablesInputAssistantCategory cat =
                            (IVariablesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(VARIABLES);

                        //Variablen Selektieren
                        _signatures = null;
                        // The cache is cleared before each dialog, so the first variable callback
                        // rebuilds the signature table from the current compile state.
                        cat.CallbackVariable = OnCallNotifiableFBInstanceInputAssistantCallback;
                        
                        // The dialog offers element instances first and then variables filtered by
                        // the callback.
                        IInputAssistantCategory[] cats = new IInputAssistantCategory[]
                        {
                            new AttachedElementInstanceInputAssistantCategory(_stInterfaceToImplement),
                            cat
                        };

                        // A null result leaves both the text and the panel's Tag unchanged.
                        string stNewText = service.Invoke(cats, null, null, null, null, null, _nProjectHandle, this._gdObject,
                            owner);

                        //edit nach inputassistantaufruf
                        if (stNewText != null)
                        {
                            // The Tag is updated along with the text so AcceptEdit sees a string
                            // even if the original value was not one.
                            panel.Tag = stNewText;
                            edt.Text = stNewText;
                        }


                        // Focus returns to the editor whether or not a value was chosen.
                        edt.Control.Focus();
                    }
                }
            }

            return null;
        }

        #endregion

        #region Implementation of IPropertyViewRenderer methods & properties

        /// <summary>
        /// Returns true if the value of the cell can be edited in the cell.
        /// </summary>
        /// <param name="control">The edit control that holds the edited value.</param>
        /// <returns>true If the value of the cell can be edited in the cell, otherwise false.</returns>
        public bool IsTextEditable(Control control)
        {
            return true;
        }

        /// <summary>
        /// Returns the string to be displayed when the cell is not in in-place edit mode.
        /// </summary>
        /// <param name="control">The edit control that holds the edited value.</param>
        /// <returns>The string to be displayed when the cell is not in in-place edit mode.</returns>
        public string ConvertToString(Control control)
        {
            ISingleLineIECTextEditor editor = this.GetEditor(control);

            if (editor == null)
            {
                return string.Empty;
            }

            return editor.Text;
        }

        /// <summary>
        /// Returns the control to the default value.
        /// </summary>
        /// <param name="stText">The default value as string.</param>
        /// <param name="control">The edit control that is holding the edited value.</param>
        public void ConvertFromString(string stText, Control control)
        {
            ISingleLineIECTextEditor editor = this.GetEditor(control);

            if (editor != null)
            {
                editor.Text = stText;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns the IECTextEditor within the edit control.
        /// </summary>
        /// <param name="control">The control that represents the edit control.</param>
        private ISingleLineIECTextEditor GetEditor(Control control)
        {
            ISingleLineIECTextEditor editor = null;
            Panel panel = null;

            if (control != null)
            {
                // Works for the button, whose Tag is the panel, and for the panel itself. Any other
                // control, or a panel with no children, yields null, and callers treat null as "no editor".
                panel = control.Tag as Panel ?? control as Panel;
            }
            if (panel != null)
            {
                if (panel.Controls.Count > 0)
                {
                    editor = panel.Controls[0] as ISingleLineIECTextEditor;
                }
            }
            return editor;
        }

        /// <summary>
        /// Requires _signatures to be filled. An unknown type name returns false with a null base
        /// expression.
        /// </summary>
        private bool ImplementsInterface(string stType, out IExpression baseExpression)
        {
            baseExpression = null;
            ISignature foundTypeSignature = null;
            //Type not found
            if (!_signatures.TryGetValue(stType, out foundTypeSignature))
            {
                return false;
            }

            ISignature2 signature2 = foundTypeSignature as ISignature2;

            // The base expression is handed back even when no interface matches, so the caller can
            // walk up the inheritance chain.
            baseExpression = signature2.BaseExpression;

            //Check for interface
            bool interfaceFound = false;
            if (signature2.InterfaceExpressions != null && 0 < signature2.InterfaceExpressions.Length)
            {
                int nIndex = 0;
                while (!interfaceFound && nIndex < signature2.InterfaceExpressions.Length)
                {
                    string stCurrentInterface = signature2.InterfaceExpressions[nIndex].ToString();

                    // Only the last dot-separated part is compared, ignoring case. For example,
                    // "Lib.IFoo" matches "ifoo".
                    if (_stInterfaceToImplement.Equals(stCurrentInterface.Split('.').Last(),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        interfaceFound = true;
                    }
                    else
                    {
                        nIndex++;
                    }
                }
            }
            return interfaceFound;
        }

        /// <summary>
        /// Decides per variable whether the variables dialog lists it. True means the variable's
        /// type or one of its base types implements the interface.
        /// </summary>
        private bool OnCallNotifiableFBInstanceInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            if (_signatures == null)
            {
                var lmm = (ILanguageModelManager4) SystemInstances.LanguageModelMgr;
                ISignature[] sl = lmm.AllPrecompiledSignatures(true, true);

                // Lookups ignore case. When two signatures share an OrgName, the first one kept
                // wins and later ones are skipped.
                _signatures = new Dictionary<string, ISignature>(StringComparer.OrdinalIgnoreCase);

                if (sl != null)
                {
                    for (int i = 0; i < sl.Length; i++)
                    {
                        if (!_signatures.ContainsKey(sl[i].OrgName))
                        {
                            _signatures.Add(sl[i].OrgName, sl[i]);
                        }
                    }
                }
            }

            // Pointer variables and variables marked as properties are never offered.
            if (variable.GetFlag(VarFlag.Pointer) || variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                return false;
            }

            IExpression baseExpression = null;
            if (ImplementsInterface(variable.Type.ToString(), out baseExpression))
            {
                return true;
            }

            // Walks base types one level at a time. The walk ends at the first match, at a type
            // with no base, or at a base type missing from the table.
            while (baseExpression != null)
            {
                ISignature foundTypeSignature = null;
                if (!_signatures.TryGetValue(baseExpression.ToString(), out foundTypeSignature))
                {
                    break;
                }
                if (ImplementsInterface(baseExpression.ToString(), out baseExpression))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Use to check for types of variables which implement an interface
        /// </summary>
        private Dictionary<string, ISignature> _signatures;

        /// <summary>
        /// Component id used to create the variables category in PerformButtonClick.
        /// </summary>
        private static readonly Guid VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");

        #endregion
    }
}
