/*
 * Holds a path together with its value for a type node; the array variant stores null as the value
 * and instead carries a base class name, a size and a jagged array of per-element components.
 */
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
  internal class TypeNodePathComponent : ITypeNodePathComponent
  {
    private string _stPath;
    private object _value;

    internal TypeNodePathComponent(string stPath, object value)
    {
      _stPath = stPath;
      _value = value;
    }

    #region ITypeNodePathComponent Members

    public string Path
    {
      get
      {
        return _stPath;
      }
    }

    public object Value
    {
      get
      {
        return _value;
      }
    }

    #endregion
  }

  internal sealed class ArrayTypeNodePathComponent : TypeNodePathComponent, IArrayTypeNodePathComponent
  {
    private string _stBaseClassName;
    private int _iArraySize;
    private TypeNodePathComponent[][] _values;

    /// <summary>
    /// The values array is kept by reference, and Size is not checked against its length; because
    /// Values exposes the array through array covariance, storing an item that is not a
    /// TypeNodePathComponent in it throws ArrayTypeMismatchException.
    /// </summary>
    internal ArrayTypeNodePathComponent(string stPath, string stBaseClassName, int iArraySize, TypeNodePathComponent[][] values)
      : base(stPath, null)
    {
      _stBaseClassName = stBaseClassName;
      _iArraySize = iArraySize;
      _values = values;
    }

    #region IArrayTypeNodePathComponent Members
    public string BaseClassName
    {
      get { return _stBaseClassName; }
    }

    public int Size
    {
      get { return _iArraySize; }
    }

    public ITypeNodePathComponent[][] Values
    {
      get { return _values; }
    }

    #endregion
  }
}
