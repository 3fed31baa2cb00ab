using System;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
  /// <summary>
  /// Represents an attribut that contains the pdos subindex
  /// </summary>
  public class SubindexAttribute : Attribute
  {
    private UInt16 subIndex;

    /// <summary>
    /// Gets the pdos subindex
    /// </summary>
    public UInt16 SubIndex
    {
      get { return subIndex; }
    }

    public SubindexAttribute(UInt16 subIndex)
    {
      this.subIndex = subIndex;
    }
  }


  /// <summary>
  /// Wraps the profibus master datastructure to be used as datasource
  /// </summary>
  [DebuggerDisplay("{attr.SubIndex, nq} : {field.Name} = {field.GetValue(obj), nq}")]
  public class DataObject
  {
    private object obj;
    private FieldInfo field;
    private SubindexAttribute attr;

    /// <summary>
    /// field must be declared on obj's type, or a null-instance static field, for
    /// FieldInfo.GetValue in the debugger display to work.
    /// </summary>
    internal DataObject(object obj, FieldInfo field, SubindexAttribute attr)
    {
      this.obj = obj;
      this.field = field;
      this.attr = attr;
    }
  }


  /// <summary>
  /// Represents a data object element for the datasource view
  /// </summary>
  [DebuggerDisplay("{value, nq}", Name="{subIndex, nq} {name} (offset={byteOffset})", Type="{value.GetType()}")]
  public class DataObjectElement
  {
    internal UInt16 subIndex;
    internal String name;
    internal object value;
    internal int byteOffset;

    internal DataObjectElement(UInt16 subIndex, String name, object value)
    {
      this.subIndex = subIndex;
      this.name = name;
      this.value = value;
    }
  }
}
