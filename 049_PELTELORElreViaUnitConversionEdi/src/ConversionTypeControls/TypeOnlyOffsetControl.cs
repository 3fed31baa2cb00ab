/*
 * A user control for editing one offset expression in the unit conversion editor, tied to a host
 * editor passed in at construction. When the user edits the text, the change is turned into an
 * undoable action on the first selected conversion, or the text is reverted. The `_bDuringLoad`
 * flag separates programmatic text changes from user edits. It is set through `DuringLoad` by the
 * owning conversion type, or inside `OffsetValExpressionChanged`.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.UnitConversionEditor.Common;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Bug in FxCop flag Microsoft.Design.UserControl as a class with high complexity")]
  public partial class TypeOnlyOffsetControl : UserControl
  {

    #region Var

    private IConversionTypeControlHost _Hosteditor;
    /// <summary>
    /// While true, `_OffsetVal_TextChanged` ignores text changes, so filling the editor from code
    /// does not record an undo action.
    /// </summary>
    private bool _bDuringLoad;
    #endregion

    public TypeOnlyOffsetControl(IConversionTypeControlHost Hosteditor)
    {
      InitializeComponent();
      this._Hosteditor = Hosteditor;
    }

    internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid)
    {
      // This also attaches the `TextChanged` handler, so edits are only tracked after intellisense
      // has been set up.
      _OffsetVal.InitializeIntellisense(iProjectHandle, applObjectGuid, InputAssistantHelper.NumericLimitExpressionInputAssistant, InputAssistantHelper.NumericLimitExpressionIntelliSense, true, string.Empty);
      _OffsetVal.AttachEventHandler(new EventHandler(this._OffsetVal_TextChanged));
    }

    internal void SetFocusToPosition(int iPos)
    {
      // There is only one editable position, so focus always goes to the offset editor.
      this._OffsetVal.Focus();
    }

    internal int GetSelection()
    {
      // The value 1 matches the offset position index used by `TypeOnlyOffsetObject`, and -1 means
      // nothing is selected.
      if (this._OffsetVal.Focused)
      {
        return 1;
      }
      return -1;
    }

    private void _OffsetVal_TextChanged(object sender, EventArgs e)
    {
      if (!_bDuringLoad)
      {
        ConversionTableNode CurrentEditedConversion = null;
        UnitConversionEditor tabcontrol = _Hosteditor as UnitConversionEditor;
        ConversionTableNode[] selectedNodes = tabcontrol.SelectedNodes;
        if (selectedNodes != null && selectedNodes.Length > 0)
        {
          CurrentEditedConversion = selectedNodes[0];
          if (CurrentEditedConversion != null)
          {
            TypeOnlyOffsetObject oldConversionTypeValues = (TypeOnlyOffsetObject)CurrentEditedConversion.Conversion.ConversionType;
            // The old values are cloned so the undo action keeps the previous offset intact next
            // to the new one.
            TypeOnlyOffsetObject newConversionTypeValues = (TypeOnlyOffsetObject)oldConversionTypeValues.Clone();
            newConversionTypeValues.Offset = _OffsetVal.Text;
            IUnitConversionObject m_Owner = tabcontrol.GetConversionObject(false);
            if (m_Owner != null)
            {
              IUnitConversionBase oConversion = m_Owner.GetConversion(CurrentEditedConversion.Conversion.ConversionName);
              if (oConversion != null)
              {
                IUndoableAction oldUndoAction = new TypeControlUndoAction(CurrentEditedConversion, oldConversionTypeValues, newConversionTypeValues, _Hosteditor);
                _Hosteditor.ExecuteUndoAction(oldUndoAction);
              }
              else
              {
                // No conversion exists under the node's name, so the editor text goes back to the
                // stored offset without firing another edit.
                OffsetValExpressionChanged(oldConversionTypeValues.Offset);
              }
            }
          }
        }
      }
    }

    public string Offset
    {
      get
      {
        if (this._OffsetVal != null)
        {
          return this._OffsetVal.Text;
        }
        return null;
      }
      set
      {
        // A null offset is shown as an empty editor.
        string val = value == null ? string.Empty : value;
        if (this._OffsetVal != null)
        {
          this._OffsetVal.Text = val;
        }
      }
    }

    public bool DuringLoad
    {
      set
      {
        this._bDuringLoad = value;
      }
    }

    internal void OffsetValExpressionChanged(string stExpression)
    {
      this._bDuringLoad = true;
      // try/finally makes sure the flag is cleared even if setting the text throws, so later user
      // edits are still tracked.
      try
      {
        this._OffsetVal.Text = stExpression;
      }
      finally
      {
        _bDuringLoad = false;
      }
    }
  }
}
