/*
 * A conversion type that adds a single offset expression to a variable. The offset is stored as a
 * string that defaults to "0" and is serialized. The type creates a `TypeOnlyOffsetControl`:
 * `Load` and `Update` push the offset into the control with `DuringLoad` set so no undo action is
 * recorded, and `Save` reads the control text back. Code generation produces an addition, and the
 * revert expression produces the matching subtraction. Both tag the offset with source position 1.
 * That same position index drives the error-position members (labels, content, focus and
 * selection), so messages can point at the offset editor.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.Core.Messages;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.UnitConversionEditor.Common;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
  [Serializable()]
  [StorageVersion("3.5.4.0")]
  [TypeGuid("{4C19FAC7-CFF7-481B-89FF-895D9CF85E05}")]
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "More than 50 classes are needed")]
  public class TypeOnlyOffsetObject : GenericObject2, IConversionType, ICloneable, IConversionTypeGeneratesSTCode, IConversionTypeUsesErrorPosition, IConversionTypeReplacer
  {

    #region Var

    [DefaultSerialization("Offset")]
    [StorageVersion("3.5.4.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    private string _offset = "0";

    /// <summary>
    /// This is the only position this type exposes, and the control's `GetSelection` reports 1 for
    /// it.
    /// </summary>
    static readonly int _OffsetPos = 1;
    #endregion

    #region Constructor

    public TypeOnlyOffsetObject()
    {
    }

    #endregion

    #region public members

    public string Offset
    {
      get { return _offset; }
      set { _offset = value; }
    }


    #endregion

    #region Interactions

    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "Bug in FxCop")]
    public System.Windows.Forms.Control CreateControl(IConversionTypeControlHost Hosteditor)
    {
      return new TypeOnlyOffsetControl(Hosteditor);
    }

    public string TypeSettingsInfo()
    {
      string output = string.Empty;
      if (!string.IsNullOrEmpty(_offset))
      {
        // For example, offset "5" gives "+ 5", while a null or empty offset gives an empty string.
        output = string.Format("+ {0}", _offset);
      }
      return output;
    }

    #endregion


    #region IConversionType Members

    public string Name
    {
      get { return Strings.OnlyOffset; }
    }

    public Icon SmallIcon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Shifting.ico"); }
    }

    public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IUnitConversionBase conversion)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      if (!(control is TypeOnlyOffsetControl))
      {
        throw new ArgumentException("control");
      }

      TypeOnlyOffsetControl offsetControl = (TypeOnlyOffsetControl)control;
      // Intellisense is set up before the text is assigned, because it attaches the change handler
      // that `DuringLoad` then suppresses.
      offsetControl.InitializeIntellisense(nProjectHandle, gdOwningObject);
      offsetControl.DuringLoad = true;
      offsetControl.Offset = _offset;
      offsetControl.DuringLoad = false;
    }

    public void Save(Control control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      if (!(control is TypeOnlyOffsetControl))
      {
        throw new ArgumentException("control");
      }

      TypeOnlyOffsetControl offsetControl = (TypeOnlyOffsetControl)control;
      _offset = offsetControl.Offset;
    }


    /// <summary>
    /// Refreshes the control from this object's stored offset without setting up intellisense
    /// again, unlike `Load`.
    /// </summary>
    public void Update(Control control, IConversionType typeValues)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      if (!(control is TypeOnlyOffsetControl))
      {
        throw new ArgumentException("control");
      }

      TypeOnlyOffsetControl offsetControl = (TypeOnlyOffsetControl)control;
      offsetControl.DuringLoad = true;
      offsetControl.Offset = _offset;
      offsetControl.DuringLoad = false;
    }

    #endregion

    #region IConversionTypeGeneratesSTCode Members

    public string GetConversionExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid,
                                              out IMessage message, out List<string> lstVariableForAssignment)
    {
      message = null;
      lstVariableForAssignment = null;
      // The position is built before the empty check so that the error message can also point at
      // the offset.
      IUnitConversionSourcePosition pos = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
      pos.SetConversionTypePos(conversion.ConversionId, _OffsetPos);
      if (!string.IsNullOrEmpty(_offset))
      {
        lstVariableForAssignment = new List<string>();
        lstVariableForAssignment.Add(_offset);
        // For example, variable "x", offset "5" and position P give "x + {p P}(5)". The list
        // returned for assignment then holds "5".
        string generatedCode = stVariable + " + " + "{p " + pos.Position + "}(" + _offset.ToString() + ")";
        return generatedCode;
      }
      else
      {
        // An empty offset reports an error at the offset position, returns the variable unchanged
        // and leaves the assignment list null.
        message = new UnitConversionMessage(Strings.message_offset,
                                         Severity.Error,
                                         ObjGuid,
                                         nProjectHandle,
                                         pos.Position);
      }

      return stVariable;
    }

    /// <summary>
    /// Example: variable "x", offset "5" and position P give "x - {p P}(5)", bracketed as the offset
    /// of the conversion. An empty offset returns
    /// the variable unchanged and produces no message.
    /// </summary>
    public string GetRevertExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message)
    {
      message = null;
      if (!string.IsNullOrEmpty(_offset))
      {
        IUnitConversionSourcePosition pos = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
        pos.SetConversionTypePos(conversion.ConversionId, _OffsetPos);
        string generatedCode = stVariable + " - " + "{p " + pos.Position + "}(" + _offset.ToString() + ")";
        return generatedCode;
      }
      return stVariable;
    }

    #endregion

    #region IConversionTypeUsesErrorPosition Members

    public List<string> GetTypeSetting()
    {
      // Always exactly one element, even when the offset is null.
      return new List<string>() { _offset };
    }

    public void UpdateTypeSetting(List<string> lstUpdatedValues)
    {
      // Only a one-element list, matching the shape of `GetTypeSetting`, is applied. Any other
      // count leaves the offset unchanged.
      if (lstUpdatedValues.Count == 1)
      {
        _offset = lstUpdatedValues[0];
      }
    }

    public string GetPositionText(int iPosition)
    {
      if (iPosition == _OffsetPos)
      {
        return Strings.Offset;
      }
      else return String.Empty;
    }

    public string GetContentString(int iPosition, int nLength, bool bWord)
    {
      // Position 1 returns the whole offset string, and any other position returns an empty
      // string.
      if (iPosition == _OffsetPos)
      {
        return _offset;
      }
      else return String.Empty;
    }

    public void Select(Control control, int iPosition)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      // The control is checked even when the position does not match, and only position 1 moves
      // the focus.
      if (!(control is TypeOnlyOffsetControl))
      {
        throw new ArgumentException("control");
      }
      if (iPosition == _OffsetPos)
      {
        TypeOnlyOffsetControl typeControl = (TypeOnlyOffsetControl)control;
        typeControl.SetFocusToPosition(iPosition);
      }
    }

    public int GetSelection(Control control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      if (!(control is TypeOnlyOffsetControl))
      {
        throw new ArgumentException("control");
      }

      // Returns 1 when the offset editor has focus and -1 otherwise.
      TypeOnlyOffsetControl typeControl = (TypeOnlyOffsetControl)control;
      return typeControl.GetSelection();
    }
    #endregion
  }

  #region ConversionTypeOffsetFactory
  /// <summary>
  /// The factory has a fixed index of 10, and each call to it returns a new object whose offset is
  /// "0".
  /// </summary>
  [Serializable]
  [TypeGuid("{C4291662-FEB7-4902-A3F5-48A55263FA6D}")]
  public class TypeOnlyOffsetFactory : IConversionTypeFactory
  {
    public int Index
    {
      get { return 10; }
    }

    public string Name
    {
      get { return Strings.OnlyOffset; }
    }

    public Icon SmallIcon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Shifting.ico"); }
    }

    public IConversionType CreateConversionType()
    {
      return new TypeOnlyOffsetObject();
    }
  }
  #endregion
}
