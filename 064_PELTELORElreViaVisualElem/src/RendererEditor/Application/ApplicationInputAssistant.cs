/*
 * Offers the project's applications to the input assistant and edits a property that names one of
 * them. The category builds one item per application stub found in the requesting project; each
 * item's qualified name joins the full application name and the object guid with '|'. The
 * tree-table editor puts a single-line text editor and a '...' button in a panel. The button opens
 * the assistant on the available-applications category, splits the returned text back into name
 * and guid, and writes both into the NameGuidObject kept as the panel's Tag. AcceptEdit instead
 * resolves typed text to an application by looking it up by full name in the project.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.InputAssistant;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;

using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using ApplicationObj = PELTELOR.ElreVia.ApplicationObject;
using DeviceObj = PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Application
{
  /// <summary>
  /// Item for one application: the display name is the full application name, and the stub supplies
  /// the guid used in QualifiedName.
  /// </summary>
  internal sealed class ApplicationInputAssistantItem : IInputAssistantItem
  {
    private IMetaObjectStub _mosApplication;
    private string _stQualifiedName = string.Empty;

    #region CTor
    internal ApplicationInputAssistantItem(string stQualifiedName, IMetaObjectStub mosApplication)
    {
      _stQualifiedName = stQualifiedName;
      _mosApplication = mosApplication;
    }
    #endregion

    #region IInputAssistantItem Members

    public string Comment
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Items are keyed by Name; if an entry with the same name is already present, it is kept and
    /// this item is not added.
    /// </summary>
    public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
    {
      if (!items.ContainsKey(Name))
        items[Name] = this;
    }

    public bool Selectable
    {
      get { return true; }
    }

    public string HtmlDocumentation
    {
      get { return null; }
    }

    public IInputAssistantItem[] GetItems()
    {
      return null;
    }
    #endregion

    #region IInputAssistantDescription Members

    public string Name
    {
      get { return _stQualifiedName; }
    }

    public string Type
    {
      get { return null; }
    }

    public Icon Icon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ApplicationSmall.ico"); }
    }

    /// <summary>
    /// Builds 'name|guid', with the guid in its default text form without braces.
    /// PerformButtonClick splits the assistant result on '|' and accepts only exactly two parts, so
    /// a name that itself contains '|' yields more parts and is not taken over.
    /// </summary>
    public string QualifiedName
    {
      get { return _stQualifiedName + "|" + _mosApplication.ObjectGuid; }
    }
    #endregion
  }

  [TypeGuidAttribute("{44872AE4-8066-4D0B-B00E-636ADD4D7724}")]
  public class ApplicationInputAssistantCategory : IInputAssistantCategory
  {
    /// <summary>
    /// Component id handed to ComponentManager to create the object manager utilities; the renderer
    /// and both editors in this namespace create the utilities through this same field.
    /// </summary>
    internal static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid(0x41892ae0, 0x6612, 0x4007, 0x99, 0x31, 0xdd, 0x54, 0x40, 0x13, 0x76, 0x5f);
    private string m_stName = VisualElem.Strings.Applications;

    /// <summary>
    /// The structured-view flag is not used; the list is rebuilt from the project on every call.
    /// </summary>
    public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
    {
      return CollectItems(nProjectHandle, objectGuid);
    }

    public string Name
    {
      get { return m_stName; }
      set { m_stName = value; }
    }

    /// <summary>
    /// Runs the full collection, so it costs as much as GetItems; the empty array returned for an
    /// empty object guid counts as empty.
    /// </summary>
    public bool IsEmpty(int nProjectHandle, Guid objectGuid)
    {
      IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
      return items == null || items.Length == 0;
    }

    public bool Sorted
    {
      get { return false; }
    }

    public bool EnableStructuredView
    {
      get { return false; }
    }

    /// <summary>
    /// Returns an empty array, not null, when the requesting object guid is empty. Otherwise it
    /// asks the object manager utilities for every stub of application type in the requesting
    /// project and wraps each one in an item named by its full application name, in the order the
    /// utilities return them.
    /// </summary>
    private ApplicationInputAssistantItem[] CollectItems(int nRequestingProjHandle, Guid gdRequestingObj)
    {
      ApplicationInputAssistantItem[] aret = null;
      Guid guidEmpty = Guid.Empty;

      //if we have no Object Guid we cannot identify the project the requesting object belongs to 
      if (guidEmpty.Equals(gdRequestingObj))
      {
        aret = new ApplicationInputAssistantItem[0];
      }
      else
      {
        //Check if Requesting object exists
        IMetaObjectStub mosRequestingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nRequestingProjHandle, gdRequestingObj);
        IObjectManagerUtilities3 iOmu = ComponentManager.Singleton.CreateInstance(ApplicationInputAssistantCategory.OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
        List<IMetaObjectStub> allApplications = iOmu.GetAllMetaObjectStubs(nRequestingProjHandle, typeof(ApplicationObj.IApplicationObject));
        List<ApplicationInputAssistantItem> allApplicationsList = new List<ApplicationInputAssistantItem>();
        foreach (IMetaObjectStub application in allApplications)
        {
          allApplicationsList.Add(new ApplicationInputAssistantItem(iOmu.GetFullApplicationName(application), application));
        }

        aret = new ApplicationInputAssistantItem[allApplicationsList.Count];
        allApplicationsList.CopyTo(aret);
      }

      return aret;
    }
  }

  /// <summary>
  /// Property editor for an application reference held as a NameGuidObject. The panel built by
  /// BeginEdit has the text editor as its first child and the button as its second, and the other
  /// members reach the editor through Controls[0].
  /// </summary>
  internal class InputAssistantApplicationTreeTableViewEditor : PropertyView.IPropertyViewEditor3, IInputAssistantTarget
  {
    private int _nProjectHandle = -1;
    private Guid _gdObject = Guid.Empty;

    #region CTor
    internal InputAssistantApplicationTreeTableViewEditor(int nProjectHandle, Guid objectGuid)
    {
      _nProjectHandle = nProjectHandle;
      _gdObject = objectGuid;
    }
    #endregion

    #region PropertyView.IPropertyViewEditor3 Members

    /// <summary>
    /// Lays out a panel over the cell, with a 24-pixel-wide button at the right edge and the text
    /// editor filling the rest. For a 200 by 20 cell, the button sits at x 176 and the editor is
    /// 176 wide.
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
      button.Size = new Size(24, container.Bounds.Height);
      button.Location = new Point(container.Bounds.Width - button.Size.Width, 0);
      button.Font = nodeDescription.Font;
      button.Click += new EventHandler(OnButtonClick);

      // Typing in the editor is assisted by the expression categories for this project and object,
      // while the '...' button opens only the applications category.
      ISingleLineIECTextEditor editor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(VisualElem.Guids.SingleLineIECTextEditor); 
      editor.InputAssistantCategories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
      editor.BackColor = nodeDescription.BackColor;
      editor.Bounds = new Rectangle(0, 0, container.Bounds.Width - button.Bounds.Width, container.Bounds.Height);
      editor.Font = nodeDescription.Font;
      editor.ForeColor = nodeDescription.ForeColor;
      editor.Text = string.Empty;
      // A cImmediate of 0 means editing started without a typed key, so the current value is shown
      // and fully selected. Otherwise the typed character replaces the value and the caret is
      // placed after it.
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

      // The original value object stays on the panel; AcceptEdit and PerformButtonClick change it
      // in place when it is a NameGuidObject.
      container.Tag = objValue;

      // The click handler finds the panel through the button's Tag.
      button.Tag = container;
      // The editor must be added first, because AcceptEdit, the position methods, the focus
      // handler and GetEditor all read it as Controls[0].
      container.Controls.Add(editor.Control);
      container.Controls.Add(button);
      return container;
    }



    /// <summary>
    /// Returns null unless the panel's Tag is a NameGuidObject and its first child is the editor.
    /// Otherwise the same object is returned, with its fields set from the typed text.
    /// </summary>
    public object AcceptEdit(PropertyView.IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
    {
      NameGuidObject ngo = control.Tag as NameGuidObject;
      ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;

      if (ngo != null && editor != null)
      {
        // Empty text clears both the guid and the name.
        if (string.IsNullOrEmpty(editor.Text))
        {
          ngo.Guid = Guid.Empty;
          ngo.Name = string.Empty;
          return ngo;
        }
        string stFullQualifiedName = editor.Text;
        IObjectManagerUtilities3 iOmu = ComponentManager.Singleton.CreateInstance(ApplicationInputAssistantCategory.OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
        // Device and application types are passed to FindObject as its deny list for the lookup by
        // full name.
        List<Type> denyList = new List<Type>();
        denyList.Add(typeof(DeviceObj::IDeviceObject));
        denyList.Add(typeof(ApplicationObj::IApplicationObject));

        IMetaObjectStub foundObject = iOmu.FindObject(_nProjectHandle, typeof(ApplicationObj::IApplicationObject), stFullQualifiedName, denyList);
        // For an unknown name, the guid is cleared but Name keeps its previous value. An empty
        // guid is what ApplicationRenderer marks with its problem icon.
        if (foundObject == null)
        {
          ngo.Guid = Guid.Empty;
          return ngo;
        }
        else
        {
          ngo.Guid = foundObject.ObjectGuid;

          IMetaObjectStub currentObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _gdObject);
          // When the found application is a parent of the edited object, the name is left empty
          // while the found guid is kept.
          if (iOmu.HasParent(currentObject, foundObject))
          {
            ngo.Name = string.Empty;
            return ngo;
          }
        }

        ngo.Name = stFullQualifiedName;
        return ngo;
      }

      return null;
    }


    public bool OneClickEdit(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
    {
      return false;
    }



    /// <summary>
    /// Restores a selection that ControlPositionHelper packed into one long; GetPositionOffset
    /// produces the matching value.
    /// </summary>
    public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
    {
      ISingleLineIECTextEditor editor = control.Controls[0] as ISingleLineIECTextEditor;

      int iFirst = 0, iLen = 0;
      Controls.Controls.ControlPositionHelper.SplitPosition(lPositionOffset, out iFirst, out iLen);

      if (editor != null)
      {
        editor.Select(iFirst, iLen);
      }
    }



    /// <summary>
    /// Falls back to start 0 and length 0 when the first child is not the editor.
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

      return Controls.Controls.ControlPositionHelper.CombinePosition(iSelStart, iSelLength);
    }
    #endregion

    #region Event handling
    /// <summary>
    /// The panel passes focus on to its first child so that keystrokes reach the text editor.
    /// </summary>
    private void OnPanelGotFocus(object sender, EventArgs e)
    {
      ISingleLineIECTextEditor editor = ((System.Windows.Forms.Control)sender).Controls[0] as ISingleLineIECTextEditor;
      if (editor != null)
        editor.Control.Focus();
    }


    /// <summary>
    /// The sender is the button, which serves both as the dialog owner and as the control whose Tag
    /// leads to the panel.
    /// </summary>
    private void OnButtonClick(object sender, EventArgs e)
    {
      PerformButtonClick(sender as System.Windows.Forms.Control, sender as System.Windows.Forms.Control);
    }

    /// <summary>
    /// Completion items come from the shared helper, using this editor's project handle and object
    /// guid.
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
    /// Does its work only while a primary project is loaded, the editor is found and the panel
    /// holds a NameGuidObject. It opens the input assistant restricted to the
    /// available-applications category. A non-null result that splits into exactly two parts sets
    /// the editor text and Name from the first part and the guid from the second. The method always
    /// returns null.
    /// </summary>
    public System.Windows.Forms.Control PerformButtonClick(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Control control)
    {
      if (control != null)
      {
        System.Windows.Forms.Panel panel = control.Tag as System.Windows.Forms.Panel;
        ISingleLineIECTextEditor editor = panel.Controls[0] as ISingleLineIECTextEditor;
        NameGuidObject ngo = panel.Tag as NameGuidObject;

        if (editor != null && ngo != null && SystemInstances.Engine.Projects.PrimaryProject != null)
        {
        IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
          IInputAssistantCategory[] availApplicationCategory = new IInputAssistantCategory[] { (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(VisualElem.InputAssistantCategoryGuids.AvailableApplications) };
        string stResult = service.Invoke(availApplicationCategory, null, null, null, null, null, _nProjectHandle, _gdObject, owner);
        if (stResult != null)
        {
            string[] arrNameAndObjectHandle = stResult.Split(new char[] { '|' });
          if (arrNameAndObjectHandle != null && arrNameAndObjectHandle.Length == 2)
          {
            editor.Text = arrNameAndObjectHandle[0];
              ngo.Name = arrNameAndObjectHandle[0];

            try
            {
                // The guid text is wrapped in braces before parsing; text that does not parse
                // leaves the guid empty.
                ngo.Guid = new Guid("{" + arrNameAndObjectHandle[1] + "}");
              }
              catch { ngo.Guid = Guid.Empty; }
            }
          }
          // Focus returns to the editor whether or not the dialog produced a usable result.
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
    /// The control is the panel itself or the button, whose Tag is the panel. Any other control
    /// yields null, and callers then treat the text as empty.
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
  /// Creates one editor in its constructor and returns that same instance for every requested guid,
  /// so all edits through this factory share its project handle and object guid.
  /// </summary>
  internal sealed class InputAssistantApplicationEditorFactory : PropertyView.IPropertyViewEditorFactory
  {
    private InputAssistantApplicationTreeTableViewEditor _editor = null;

    public InputAssistantApplicationEditorFactory(int nProjectHandle, Guid owningObjectGuid)
    {
      _editor = new InputAssistantApplicationTreeTableViewEditor(nProjectHandle, owningObjectGuid);
    }

    #region PropertyView.IPropertyViewEditorFactory Members

    public PropertyView.IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
    {
      return _editor;
    }
    #endregion
  }
}
