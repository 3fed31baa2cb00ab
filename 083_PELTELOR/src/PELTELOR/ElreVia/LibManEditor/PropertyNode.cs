/*
 * A read-only leaf row that holds one key and its value. Column 0 returns the key, column 1
 * returns the value's ToString text, and any other index throws. The node reports no children and
 * no parent and refuses edits. Its child operations either do nothing or throw, so it works only
 * as a flat root node.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
  internal class PropertyNode : ITreeTableNode
  {
    private const int COLIDX_KEY = 0;
    private const int COLIDX_VALUE = 1;
    
    private string _stKey;
    private object _value;

    /// <summary>
    /// Both arguments must be non-null, which lets GetValue call ToString on the value without a
    /// check.
    /// </summary>
    public PropertyNode(string stKey, object value)
    {
      if (stKey == null)
        throw new ArgumentNullException("stKey");
      if (value == null)
        throw new ArgumentNullException("value");
      this._stKey = stKey;
      this._value = value;
    }

    public bool HasChildren
    {
      get { return false; }
    }

    public int ChildCount
    {
      get { return 0; }
    }

    public object GetValue(int nColumnIndex)
    {
      switch (nColumnIndex) 
      {
        case COLIDX_KEY:
          return this._stKey;
        case COLIDX_VALUE:
          return _value.ToString();
        default:
          throw new ArgumentOutOfRangeException("nColumnIndex");
      }
    }

    public void SetValue(int nColumnIndex, object value)
    {
      // Throws for every column, matching IsEditable's constant false.
      throw new InvalidOperationException("This node is not modifiable.");
    }

    public int GetIndex(ITreeTableNode node)
    {
      return -1;
    }

    public void SwapChildren(int nIndex1, int nIndex2)
    {
    }

    public ITreeTableNode GetChild(int nIndex)
    {
      // Every index is out of range because ChildCount is 0.
      throw new ArgumentOutOfRangeException("nIndex");
    }

    public bool IsEditable(int nColumnIndex)
    {
      return false;
    }

    public ITreeTableNode Parent
    {
      get { return null; }
    }
  }
}
