/*
 * Represents one dialog parameter as a leaf row of a three-column tree table. The name column
 * shows a type icon plus the parameter's name, the type column shows the variable's declared type,
 * and the value column holds text the user enters. The five icons are loaded once for the whole
 * type in the static constructor and shared by every row. The table reads cells through GetValue
 * and checks IsEditable. It writes edits back through SetValue, which stores the text and tells
 * the owning model that this row changed.
 */
namespace PELTELOR.ElreVia.VisualElem
{
  using System;
  using System.Drawing;
  
  using PELTELOR.ElreVia.Core.LanguageModel;
  using static PELTELOR.ElreVia.Core.SystemInstances;
  using PELTELOR.ElreVia.VisualObject;

  using PELTELOR.ElreVia.Controls.Controls;
  using PELTELOR.ElreVia.Core;

  internal sealed class DialogParameterTreeTableNode :
    PELTELOR.ElreVia.Controls.Controls.ITreeTableNode
  {
    /// <summary>
    /// Column indexes used by GetValue, IsEditable and SetValue. Only the value column index is
    /// internal, so code outside the class can address the editable cell.
    /// </summary>
    private const int COLIDX_NAME = 0
      ,                COLIDX_TYPE = 1;
    internal const int COLIDX_VALUE = 2;

    // the icons we need to show in the tree table view to indicate the variable type
    private static readonly Image s_imageVarInOut;
    private static readonly Image s_imageVarInput;
    private static readonly Image s_imageVarOutput;
    private static readonly Image s_imageVar;
    private static readonly Image s_imageVarInOutDialog;

    // textual value set by user
    private string _stValue;

    /// <summary>
    /// Runs once before the type is first used. Each icon is looked up by its embedded resource
    /// name and converted to a bitmap, so GetValue can hand out the same shared images for every
    /// row without loading them again.
    /// </summary>
    static DialogParameterTreeTableNode()
    {
      // Convert these icons to images
      Icon iconVarInOut = SystemInstances.Engine.ResourceManager.GetIcon
        (
          typeof(DialogParameterTreeTableNode),
          "PELTELOR.ElreVia.VisualElem.Resources.VarInOutSmall.ico"
        );
      Icon iconVarInput = SystemInstances.Engine.ResourceManager.GetIcon
        (
          typeof(DialogParameterTreeTableNode),
          "PELTELOR.ElreVia.VisualElem.Resources.VarInputSmall.ico"
        );
      Icon iconVarOutput = SystemInstances.Engine.ResourceManager.GetIcon
        (
          typeof(DialogParameterTreeTableNode),
          "PELTELOR.ElreVia.VisualElem.Resources.VarOutputSmall.ico"
        );
      Icon iconVar = SystemInstances.Engine.ResourceManager.GetIcon
        (
          typeof(DialogParameterTreeTableNode),
          "PELTELOR.ElreVia.VisualElem.Resources.VarSmall.ico"
        );
      Icon iconVarInOutDialog = SystemInstances.Engine.ResourceManager.GetIcon
        (
          typeof(DialogParameterTreeTableNode),
          "PELTELOR.ElreVia.VisualElem.Resources.VarInOutDialog.ico"
        );

      s_imageVarInOut = Bitmap.FromHicon(iconVarInOut.Handle);
      s_imageVarInput = Bitmap.FromHicon(iconVarInput.Handle);
      s_imageVarOutput = Bitmap.FromHicon(iconVarOutput.Handle);
      s_imageVar = Bitmap.FromHicon(iconVar.Handle);
      s_imageVarInOutDialog = Bitmap.FromHicon(iconVarInOutDialog.Handle);
    }

    /// <summary>
    /// holds dialog parameter. name and type are taken from the interface variable
    /// </summary>
    /// <param name="visualInterfaceVariable">an in, out or inout variable</param>
    internal DialogParameterTreeTableNode
    (
      IVisualInterfaceVariable visualInterfaceVariable,
      ITreeTableModel owningModel)
    {
      _visualInterfaceVariable = visualInterfaceVariable;
      _owningModel = owningModel;
    }

    internal string ParameterName
    {
      get
      {
        string orgName = null;

        // A variable that also implements IVisualInterfaceVariable1 shows its OrgName; any other
        // variable falls back to Name.
        if (_visualInterfaceVariable is IVisualInterfaceVariable1) {
          orgName = ((IVisualInterfaceVariable1) _visualInterfaceVariable).OrgName;
        } else {
          orgName = _visualInterfaceVariable.Name;
        }

        return orgName;
      }
    }

    internal Operator ParameterType
    {
      get
      {
        return _visualInterfaceVariable.VariableType;
      }
    }

    internal string ParameterValue
    {
      // Never returns null: a value that was never set, or was set to null, reads as an empty
      // string.
      get
      {
        if (null == _stValue)
          return string.Empty;

        return _stValue;
      }
      // Setting the value here does not notify the owning model, unlike an edit that arrives
      // through SetValue.
      set
      {
        _stValue = value;
      }
    }

    #region ITreeTableNode Members

    /// <summary>
    /// The node is always a leaf: it has no children and no parent, and the child operations return
    /// nothing useful (false, 0, null, -1) or do nothing.
    /// </summary>
    public bool HasChildren
    {
      get { return false; }
    }

    public int ChildCount
    {
      get { return 0; }
    }

    public ITreeTableNode GetChild(int nIndex)
    {
      return null;
    }

    public int GetIndex(ITreeTableNode node)
    {
      return -1;
    }

    public object GetValue(int nColumnIndex)
    {
      object resultValue = null;

      switch (nColumnIndex)
      {
        case COLIDX_NAME:
          Image imageType = null;

          // Picks the icon for the variable kind. A VariableType not listed here leaves imageType
          // null, and that null is passed on in the cell data.
          switch (_visualInterfaceVariable.VariableType)
          {
            case Operator.Input:
              imageType = s_imageVarInput;
              break;

            case Operator.InOutDialog:
              imageType = s_imageVarInOutDialog;
              break;
            
            case Operator.InOut:
              imageType = s_imageVarInOut;
              break;

            case Operator.Output:
              imageType = s_imageVarOutput;
              break;

            case Operator.VarKeyWord:
              imageType = s_imageVar;
              break;
          }

          resultValue = new IconLabelTreeTableViewCellData
          (
            imageType,
            ParameterName
          );

          break;

        case COLIDX_TYPE:
          resultValue = _visualInterfaceVariable.Type;
          break;

        case COLIDX_VALUE:
          resultValue = ParameterValue;
          break;

        // Any column index other than 0, 1 or 2 yields the placeholder text instead of throwing.
        default:
          resultValue = "???";
          break;
      }

      return resultValue;
    }

    public bool IsEditable(int nColumnIndex)
    {
      // Only column 2 accepts edits; the name and type columns are read-only.
      return (COLIDX_VALUE == nColumnIndex);
    }

    public ITreeTableNode Parent
    {
      get { return null; }
    }

    public void SetValue(int nColumnIndex, object value)
    {
      // Non-string values, null and edits to other columns are ignored without any notification.
      // After the text is stored, the owning model raises a change event carrying this node, so
      // listeners learn which row changed.
      if ((COLIDX_VALUE == nColumnIndex) && (null != value) && (value is string))
      {
        _stValue = (string)value;
        _owningModel.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
      }
    }

    public void SwapChildren(int nIndex1, int nIndex2)
    {
    }

    #endregion

    #region private variables
    /// <summary>
    /// Source of the row's name, kind and type; it is set in the constructor and never replaced.
    /// </summary>
    private IVisualInterfaceVariable
      _visualInterfaceVariable;

    /// <summary>
    /// Model that SetValue notifies after a user edit.
    /// </summary>
    private ITreeTableModel
      _owningModel;

    #endregion
  }
}
