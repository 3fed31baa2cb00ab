/*
 * Edits an attached element instance property as plain text. BeginEdit puts a single-line text
 * editor and a '...' button in a panel. The button opens the input assistant on an
 * AttachedElementInstanceInputAssistantCategory for the configured interface and writes the chosen
 * instance name into the editor. AcceptEdit returns the editor's text as the new value, which is
 * the string the attached-instance renderer matches against instance names. The editor must stay
 * the panel's first child, since the other members reach it through Controls[0].
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using ObjectManagerUtilities = PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem.InputAssistant;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance
{
  /// <summary>
  /// Uses the same panel layout and focus handling as the application editor, but the value is a
  /// string rather than a NameGuidObject, so only the text is tracked.
  /// </summary>
  internal class InputAssistantAttachedElementInstanceTreeTableViewEditor : PropertyView.IPropertyViewEditor3, IInputAssistantTarget
  {
    private int _nProjectHandle = -1;
    private Guid _gdObject = Guid.Empty;
    private string _stInterfaceToImplement = string.Empty;

    #region CTor
    internal InputAssistantAttachedElementInstanceTreeTableViewEditor(int nProjectHandle, Guid objectGuid, string stInterfaceToImplement)
    {
      _nProjectHandle = nProjectHandle;
      _gdObject = objectGuid;
      _stInterfaceToImplement = stInterfaceToImplement;
    }
    #endregion

    #region PropertyView.IPropertyViewEditor3 Members

    /// <summary>
    /// Places a 24-pixel-wide button at the right edge and lets the editor fill the remaining
    /// width; a 200 by 20 cell gives an editor 176 wide with the button at x 176.
    /// </summary>
    public System.Windows.Forms.Control BeginEdit(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
    {
      if (nodeDescription == null)
        throw new ArgumentNullException("nodeDescription");

      object objValue = nodeDescription.Value;
      System.Windows.Forms.Panel container = new System.Windows.Forms.Panel();
      container.Bounds = nodeDescription.Bounds;
      container.GotFocus += new EventHandler(OnPanelGotFocus);
      System.Windows.Forms.Button button = new System.Windows.Forms.Button();
      button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
      button.Text = "...";
      button.Size = new System.Drawing.Size(24, container.Bounds.Height);
      button.Location = new System.Drawing.Point(container.Bounds.Width - button.Size.Width, 0);
      button.Font = nodeDescription.Font;
      button.Click += new EventHandler(OnButtonClick);

      ISingleLineIECTextEditor editor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(VisualElem.Guids.SingleLineIECTextEditor);
      // The text editor is assisted by the expression categories, while the '...' button uses only
      // the instance category.
      editor.InputAssistantCategories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
      editor.BackColor = nodeDescription.BackColor;
      editor.Bounds = new System.Drawing.Rectangle(0, 0, container.Bounds.Width - button.Bounds.Width, container.Bounds.Height);
      editor.Font = nodeDescription.Font;
      editor.ForeColor = nodeDescription.ForeColor;
      editor.Text = string.Empty;
      // A typed character that started the edit replaces the value, with the caret after it.
      // Without one, the current value is shown and fully selected.
      if (cImmediate == 0)
      {
        if (objValue != null)
          editor.Text = objValue.ToString();
      }
      else
        editor.Text = cImmediate.ToString();

      editor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));

      if (cImmediate == 0)
        editor.SelectAll();
      else
        editor.Select(1, 0);

      container.Tag = objValue;

      // The click handler reaches the panel through the button's Tag.
      button.Tag = container;
      // The editor is added before the button so that it is Controls[0].
      container.Controls.Add(editor.Control);
      container.Controls.Add(button);
      return container;
    }


    /// <summary>
    /// Controls[0] is the text editor's control, so the committed value is its text as typed, with
    /// no check that such an instance exists.
    /// </summary>
    public object AcceptEdit(PropertyView.IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
    {
      return control.Controls[0].Text;
    }


    public bool OneClickEdit(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
    {
      return false;
    }


    /// <summary>
    /// Selection start and length arrive packed into one long; ControlPositionHelper splits them,
    /// and GetPositionOffset packs them again.
    /// </summary>
    public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;

      int iFirst = 0, iLen = 0;
      ControlPositionHelper.SplitPosition(lPositionOffset, out iFirst, out iLen);

      if (editor != null)
      {
        editor.Select(iFirst, iLen);
      }
    }


    /// <summary>
    /// Returns the packed value of 0 and 0 when the first child is not the editor.
    /// </summary>
    public long GetPositionOffset(System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;
      int iSelStart = 0, iSelLength = 0;

      if (editor != null)
      {
        iSelStart = editor.SelectionStart;
        iSelLength = editor.SelectionLength;
      }

      return ControlPositionHelper.CombinePosition(iSelStart, iSelLength);
    }
    #endregion

    #region Event handling
    /// <summary>
    /// Passes panel focus on to the editor.
    /// </summary>
    private void OnPanelGotFocus(object sender, EventArgs e)
    {
      ISingleLineIECTextEditor editor = ((System.Windows.Forms.Control)sender).Controls[0] as ISingleLineIECTextEditor;
      if (editor != null)
        editor.Control.Focus();
    }


    /// <summary>
    /// The button is both the dialog owner and the control whose Tag holds the panel.
    /// </summary>
    private void OnButtonClick(object sender, EventArgs e)
    {
      PerformButtonClick(sender as System.Windows.Forms.Control, sender as System.Windows.Forms.Control);
    }

    /// <summary>
    /// Completion comes from the shared helper for this project and object.
    /// </summary>
    private void EditorIntelliSenseItemsCallback(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
    {
      InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, false);
    }
    #endregion

    #region IInputAssistantTarget Members

    public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
    {
      get { return null; }
    }

    public IInputAssistantCategory[] GetInputAssistantCategories()
    {
      return CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
    }

    public void InputAssistantCompleted(string stText)
    {
    }

    public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
    {
      get { return null; }
    }

    public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
    {
      get { return null; }
    }

    public bool IsEnabled
    {
      get { return true; }
    }

    public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
    {
      get { return null; }
    }

    public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
    {
      get { return null; }
    }

    #endregion

    #region IInputAssistantTextEditorTarget Members

    /// <summary>
    /// Does its work only while a primary project is loaded and the editor is found. A new category
    /// is built on each click with the stored interface name. A non-null result, which is the
    /// instance name since the item's qualified name is that name alone, replaces the editor text.
    /// Focus goes back to the editor either way, and the method always returns null.
    /// </summary>
    public System.Windows.Forms.Control PerformButtonClick(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Control control)
    {
      if (control != null)
      {
        System.Windows.Forms.Panel panel = control.Tag as System.Windows.Forms.Panel;
        ISingleLineIECTextEditor editor = panel.Controls[0] as ISingleLineIECTextEditor;

        if (editor != null && SystemInstances.Engine.Projects.PrimaryProject != null)
        {
          IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
          IInputAssistantCategory[] availAttachedElementInstances = new IInputAssistantCategory[] { new AttachedElementInstanceInputAssistantCategory(_stInterfaceToImplement) };
          string stResult = service.Invoke(availAttachedElementInstances, null, null, null, null, null, _nProjectHandle, _gdObject, owner);
          if (stResult != null)
          {
            editor.Text = stResult;
          }
          editor.Control.Focus();
        }
      }

      return null;
    }

    public bool IsTextEditable(System.Windows.Forms.Control control)
    {
      return true;
    }

    public string ConvertToString(System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = GetEditor(control);
      if (editor == null)
        return string.Empty;

      return editor.Text;
    }


    public void ConvertFromString(string stText, System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = GetEditor(control);
      if (editor != null)
        editor.Text = stText;
    }

    /// <summary>
    /// The panel itself, or a control whose Tag is the panel (i.e. the button), yields the editor.
    /// Anything else gives null, and callers use empty text.
    /// </summary>
    private ISingleLineIECTextEditor GetEditor(System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = null;
      System.Windows.Forms.Panel panel = null;
      if (control != null)
        panel = (control.Tag as System.Windows.Forms.Panel) ?? (control as System.Windows.Forms.Panel);

      if (panel != null && panel.Controls.Count > 0)
        editor = panel.Controls[0] as ISingleLineIECTextEditor;

      return editor;
    }
    #endregion
  }

  /// <summary>
  /// Returns the one editor built in the constructor for every guid, so all edits share its
  /// project, object and interface.
  /// </summary>
  internal sealed class InputAssistantAttachedElementInstanceEditorFactory : PropertyView.IPropertyViewEditorFactory
  {
    private InputAssistantAttachedElementInstanceTreeTableViewEditor _editor = null;

    public InputAssistantAttachedElementInstanceEditorFactory(int nProjectHandle, Guid owningObjectGuid, string stInterfaceToImplement)
    {
      _editor = new InputAssistantAttachedElementInstanceTreeTableViewEditor(nProjectHandle, owningObjectGuid, stInterfaceToImplement);
    }

    #region PropertyView.IPropertyViewEditorInfo Members

    public PropertyView.IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
    {
      return _editor;
    }
    #endregion
}

}
