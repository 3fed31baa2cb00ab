/*
 * Builds the item tree for an item-selection editor. The base SymbolItem holds a name, stored
 * flags, a parent reference and an ordered child list, and subclasses add namespace, signature,
 * variable and plain structuring nodes with their own icons. Items are made through static factory
 * methods, and a sentinel item can act as an invisible root whose children get a null parent.
 * Duplicate deep-copies through protected clone constructors. IsEqual compares recursively, with
 * variable and signature items adding their own fields after the base check. ObjectArrayWrapper
 * exposes an object array as the additional column values, which for variables hold the access
 * setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ItemSelectionEditor;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.SymbolConfigObject;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{

  #region SymbolItem

  /// <summary>
  /// This class is used to represent the data models of SELs
  /// </summary>
  public class SymbolItem : IItem, IEnumerable
  {

    #region construction / cloning    

    /// <summary>
    /// Null for top-level items, including any item created under or added to a sentinel, so
    /// walking Parent upward stops below the sentinel.
    /// </summary>
    private SymbolItem _parent = null;

    /// <summary>
    /// Set only by CreateSentinel and copied by cloning; a sentinel is never stored as any item's
    /// parent.
    /// </summary>
    private bool _bSentinel = false;
    private string _stName;

    private ItemFlags _flags;


    /// <summary>
    /// Uses the private constructor, so the sentinel has no name and no parent; it exists only to
    /// hold children.
    /// </summary>
    internal static SymbolItem CreateSentinel()
    {
      SymbolItem item = new SymbolItem();
      item._bSentinel = true;
      return item;
    }

    public static SymbolItem CreateNamespaceItem(SymbolItem parent, string stNamespace)
    {
      return new NamespaceSymbolItem(parent, stNamespace);
    }

    public static SymbolItem CreateSignatureSymbolItem(SymbolItem parent, ISymbolConfigSignature sign, int nProjectHandle)
    {
      return new SignatureSymbolItem(parent, sign, nProjectHandle);
    }

    public static SymbolItem CreateVariableSymbolItem(SymbolItem parent, ISymbolConfigVariable var)
    {
      return new VariableSymbolItem(parent, var);
    }

    public static SymbolItem CreateStructuringItem(SymbolItem parent, string stName, Icon icon)
    {
      return new StructuringItem(parent, stName, icon);
    }

    protected SymbolItem(SymbolItem parent, string stName)
    {
      // Both a null parent and a sentinel parent leave this item without a parent.
      if (parent != null && !parent._bSentinel)
      {
        _parent = parent;
      }
      else
      {
        _parent = null;
      }
      _stName = stName;
    }

    private SymbolItem()
    {
    }

    /// <summary>
    /// Copies name, stored flags and the sentinel flag but leaves the copy parentless for the
    /// caller to place. The sentinel flag is copied before children are added, so AddChild on a
    /// cloned sentinel still gives the child copies a null parent. Children are copied through
    /// their virtual Duplicate, so each copy keeps its subclass.
    /// </summary>
    protected SymbolItem(SymbolItem itemToClone, bool bWithChildren)
    {
      _parent = null;

      _bSentinel = itemToClone._bSentinel;
      _flags = itemToClone._flags;

      _stName = itemToClone._stName;

      if (bWithChildren)
      {
        foreach (SymbolItem item in itemToClone._children)
        {
          SymbolItem duplicate = (SymbolItem)item.Duplicate(true);
          AddChild(duplicate);
        }
      }
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Null in the base class; every subclass in this file overrides it.
    /// </summary>
    public virtual Icon Icon
    {
      get
      {
        return null;
      }
    }

    public string Name
    {
      get
      {
        return _stName;
      }
    }

    public string QualifiedName
    {
      get
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    /// <summary>
    /// Empty in the base class; variable items return their type text here.
    /// </summary>
    public virtual string ShortInfo
    {
      get
      {
        return string.Empty;
      }
    }

    public IItem Parent
    {
      get
      {
        return this._parent;
      }
    }


    #endregion

    #region TASKS

    /// <summary>
    /// The cast throws InvalidCastException for an IItem that is not a SymbolItem. Only the child's
    /// parent reference changes; it is not removed from a previous parent's child list.
    /// </summary>
    public void AddChild(IItem item)
    {
      SymbolItem symItem = (SymbolItem)item;
      SafeAssignParent(symItem);
      _children.Add(symItem);
    }

    /// <summary>
    /// Applies the same parent rule as AddChild; iIndex is passed straight to the list.
    /// </summary>
    public void InsertChild(int iIndex, IItem item)
    {
      SymbolItem symItem = (SymbolItem)item;
      SafeAssignParent(symItem);
      _children.Insert(iIndex, symItem);
    }

    private void SafeAssignParent(SymbolItem item)
    {
      //keep sentinel root!
      SymbolItem parent = (_bSentinel ? null : this);
      item._parent = parent;
    }

    /// <summary>
    /// The removed item keeps its Parent reference, and ChildRemoved does not say which child left;
    /// the result of Remove is not checked before the event is raised.
    /// </summary>
    public void RemoveChild(IItem item)
    {
      _children.Remove((SymbolItem)item);
      if (ChildRemoved != null)
        ChildRemoved(this, EventArgs.Empty);
    }

    public void RemoveAt(int iIndex)
    {
      _children.RemoveAt(iIndex);
      if (ChildRemoved != null)
        ChildRemoved(this, EventArgs.Empty);
    }

    private LList<SymbolItem> _children = new LList<SymbolItem>();

    public int ChildCount
    {
      get
      {
        return _children.Count;
      }
    }

    public IItem GetChildAt(int iIndex)
    {
      return _children[iIndex];
    }

    /// <summary>
    /// Raises ChildrenCleared once, not ChildRemoved for each child, and the cleared children keep
    /// their Parent references.
    /// </summary>
    public void ClearChildren()
    {
      _children.Clear();
      if (ChildrenCleared != null)
        ChildrenCleared(this, EventArgs.Empty);
    }

    public event EventHandler ChildrenCleared;

    public event EventHandler ChildRemoved;

    #endregion

    #region Configurable Settings

    /// <summary>
    /// Returns a new one-element wrapper holding the shared placeholder, so every item reports one
    /// additional column, the same count a variable item has.
    /// </summary>
    public virtual IObjectArray AdditionalColumnValues
    {
      get
      {
        return ObjectArrayWrapper.EmptyWrapper;
      }
    }



    #endregion

    #region Properties

    /// <summary>
    /// The setter is internal; VariableSymbolItem overrides only the getter, so writes still land
    /// in _flags.
    /// </summary>
    public virtual ItemFlags Flags
    {
      get
      {
        return _flags;
      }
      internal set
      {
        _flags = value;
      }
    }
    #endregion

    public virtual IItem Duplicate(bool bWithChildren)
    {
      return new SymbolItem(this, bWithChildren);
    }

    #region Equality

    /// <summary>
    /// Type, name (compared with Common.CommonStringComparer), stored flags, sentinel flag and
    /// child count are checked first; any mismatch returns false with bChildrenDiffer false.
    /// Children are then compared pairwise in order, and the first child that is unequal or reports
    /// differing children of its own makes the result true with bChildrenDiffer true, skipping the
    /// remaining children. So true means this item's own fields match, and the flag tells whether
    /// the subtree below differs.
    /// </summary>
    public virtual bool IsEqual(SymbolItem siRight, bool bIgnoreConfigurableSettings, out bool bChildrenDiffer)
    {
      bChildrenDiffer = false;

      if (siRight == null) return false;
      if (GetType() != siRight.GetType()) return false;
      if (Common.CommonStringComparer.Compare(_stName, siRight._stName) != 0) return false;
      if (_flags != siRight._flags) return false;
      if (_bSentinel != siRight._bSentinel) return false;

      if (_children.Count != siRight._children.Count) return false;

      for (int i = 0; i < _children.Count; i++)
      {
        bool bChildDiffers;
        if (!_children[i].IsEqual(siRight._children[i], bIgnoreConfigurableSettings, out bChildDiffers) || bChildDiffers)
        {
          bChildrenDiffer = true;
          return true;
        }
      }

      return true;
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Enumerates direct children only, in list order.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return _children.GetEnumerator();
    }

    #endregion
  }

  #endregion

  #region VariableSymbolItem

  public class VariableSymbolItem : SymbolItem
  {

    #region construction / cloning

    //use array to fulfill IObjectArray
    private object[] _additionalData = new object[1];

    /// <summary>
    /// Copied from the variable and settable, but not part of IsEqual.
    /// </summary>
    private SymbolAccess _maxAccess;
    private string _stType;
    private Operator _varType;

    internal VariableSymbolItem(SymbolItem parent, ISymbolConfigVariable var)
      : base(parent, var.Name)
    {
      // The base constructor has already read var.Name, so a null var fails there before this
      // check is reached.
      if (var.Type == null)
        throw new ArgumentException("var");

      _maxAccess = var.MaximalAccess;
      _stType = var.Type;
      _varType = var.VariableType;
      Access = var.Access;
    }

    /// <summary>
    /// The clone gets its own _additionalData array and only the Access value is copied into it, so
    /// clone and original do not share the column array.
    /// </summary>
    private VariableSymbolItem(VariableSymbolItem itemToClone, bool bWithChildren)
      : base(itemToClone, bWithChildren)
    {
      Access = itemToClone.Access;

      _maxAccess = itemToClone._maxAccess;
      _stType = itemToClone._stType;
      _varType = itemToClone._varType;
    }

    #endregion

    #region properties

    /// <summary>
    /// Lives in slot 0 of _additionalData so that this property and AdditionalColumnValues see the
    /// same value. The getter unboxes, so a value of another type written through the wrapper makes
    /// it throw InvalidCastException.
    /// </summary>
    public SymbolAccess Access
    {
      get
      {
        return (SymbolAccess)_additionalData[0];
      }
      set
      {
        _additionalData[0] = value;
      }
    }

    public SymbolAccess MaximalAccess
    {
      get
      {
        return _maxAccess;
      }
      set
      {
        _maxAccess = value;
      }
    }

    public Operator VariableType
    {
      get
      {
        return _varType;
      }
    }

    public override string ShortInfo
    {
      get
      {
        return _stType;
      }
    }

    /// <summary>
    /// Inputs and outputs get their own icons; every other Operator value gets the generic variable
    /// icon.
    /// </summary>
    public override Icon Icon
    {
      get
      {
        switch (_varType)
        {
          case Operator.VarInput:
            return CommonIcons.SmallVarInputIcon;
          case Operator.VarOutput:
            return CommonIcons.SmallVarOutputIcon;
          default:
            return CommonIcons.SmallVarIcon;
        }
      }
    }

    #endregion

    /// <summary>
    /// HasWriteAccess is added only on read and never stored in _flags, so clones and IsEqual see
    /// only the stored bits.
    /// </summary>
    public override ItemFlags Flags
    {
      get
      {
        return base.Flags | ItemFlags.HasWriteAccess;
      }
    }

    public override IItem Duplicate(bool bWithChildren)
    {
      return new VariableSymbolItem(this, bWithChildren);
    }

    #region Equality

    /// <summary>
    /// The base check has already matched runtime types, so the cast cannot fail here. Ignoring
    /// configurable settings skips access, type text and variable kind.
    /// </summary>
    public override bool IsEqual(SymbolItem siRight, bool bIgnoreConfigurableSettings, out bool bChildrenDiffer)
    {
      if (!base.IsEqual(siRight, bIgnoreConfigurableSettings, out bChildrenDiffer))
        return false;

      VariableSymbolItem vRight = (VariableSymbolItem)siRight;

      if (!bIgnoreConfigurableSettings)
      {
        if (Access != vRight.Access) return false;

        if (Common.CommonStringComparer.Compare(_stType, vRight._stType) != 0) return false;
        if (_varType != vRight._varType) return false;
      }

      return true;
    }


    #endregion

    /// <summary>
    /// Wraps the live array rather than a copy, so a write to index 0 through the wrapper changes
    /// Access.
    /// </summary>
    public override IObjectArray AdditionalColumnValues
    {
      get
      {
        return new ObjectArrayWrapper(_additionalData);
      }
    }

  }

  #endregion

  #region NamespaceSymbolItem

  public class NamespaceSymbolItem : SymbolItem
  {

    internal NamespaceSymbolItem(SymbolItem parent, string stNamespace)
      : base(parent, stNamespace)
    {
    }

    private NamespaceSymbolItem(NamespaceSymbolItem itemToClone, bool bWithChilren)
      : base(itemToClone, bWithChilren)
    {
    }

    #region properties

    /// <summary>
    /// The only override in this class; equality and cloning come from the base.
    /// </summary>
    public override Icon Icon
    {
      get
      {
        return CommonIcons.SmallNamespaceIcon;
      }
    }

    #endregion


    public override IItem Duplicate(bool bWithChildren)
    {
      return new NamespaceSymbolItem(this, bWithChildren);
    }
  }

  #endregion

  #region SignatureSymbolItem

  public class SignatureSymbolItem : SymbolItem
  {

    #region construction / cloning

    private int _nProjectHandle;
    private Guid _gdSignature;
    private string _stLibId;

    /// <summary>
    /// Variables are collected into a list sorted by name with Common.CommonStringComparer and then
    /// added in that order, so children appear sorted whatever order sign.Variables has. Each child
    /// is created with this item as parent, and AddChild assigns it again.
    /// </summary>
    internal SignatureSymbolItem(SymbolItem parent, ISymbolConfigSignature sign, int nProjectHandle)
      : base(parent, sign.Name)
    {
      _stLibId = sign.LibraryId;
      _gdSignature = sign.SignatureGuid;
      _nProjectHandle = nProjectHandle;

      LSortedList<string, SymbolItem> lVars =
        new LSortedList<string, SymbolItem>(Common.CommonStringComparer);

      foreach (ISymbolConfigVariable var in sign.Variables)
      {
        lVars.Add(var.Name, VariableSymbolItem.CreateVariableSymbolItem(this, var));
      }

      foreach (KeyValuePair<string, SymbolItem> pair in lVars)
      {
        AddChild(pair.Value);
      }
    }

    private SignatureSymbolItem(SignatureSymbolItem itemToClone, bool bWithChilren)
      : base(itemToClone, bWithChilren)
    {
      _nProjectHandle = itemToClone._nProjectHandle;
      _gdSignature = itemToClone._gdSignature;
      _stLibId = itemToClone._stLibId;
    }


    #endregion

    #region properties

    /// <summary>
    /// The icon is resolved on every read. ExistsObject is checked before GetMetaObjectStub, and
    /// when the project handle is unknown or the object is missing the generic signature icon is
    /// returned.
    /// </summary>
    public override Icon Icon
    {
      get
      {
        IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_nProjectHandle);
        if (proj != null && SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, _gdSignature))
        {
          IMetaObjectStub os = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _gdSignature);
          return SystemInstances.Engine.Frame.GetIconForObject(os, false);
        }
        else
        {
          return CommonIcons.SmallSignatureIcon;
        }
      }
    }

    public string LibraryId
    {
      get
      {
        return _stLibId;
      }
    }

    public Guid SignatureGuid
    {
      get
      {
        return _gdSignature;
      }
    }

    #endregion

    public override IItem Duplicate(bool bWithChildren)
    {
      return new SignatureSymbolItem(this, bWithChildren);
    }

    #region Equality

    /// <summary>
    /// Adds the signature GUID and project handle to the base check; LibraryId is not compared.
    /// </summary>
    public override bool IsEqual(SymbolItem siRight, bool bIgnoreConfigurableSettings, out bool bChildrenDiffer)
    {
      if (!base.IsEqual(siRight, bIgnoreConfigurableSettings, out bChildrenDiffer))
        return false;

      SignatureSymbolItem sRight = (SignatureSymbolItem)siRight;

      if (_gdSignature != sRight._gdSignature) return false;
      if (_nProjectHandle != sRight._nProjectHandle) return false;

      return true;
    }

    #endregion    

  }

  #endregion

  #region StructuringItem

  public class StructuringItem : SymbolItem
  {

    /// <summary>
    /// A reference copied as is, so clones share the same Icon instance.
    /// </summary>
    private Icon _icon;

    internal StructuringItem(SymbolItem parent, string stName, Icon icon)
      : base(parent, stName)
    {

      _icon = icon;
    }

    private StructuringItem(StructuringItem itemToClone, bool bWithChildren)
      : base(itemToClone, bWithChildren)
    {

      _icon = itemToClone._icon;
    }


    public override Icon Icon
    {
      get
      {
        return _icon;
      }
    }

    public override IItem Duplicate(bool bWithChildren)
    {
      return new StructuringItem(this, bWithChildren);
    }
  }

  #endregion

  #region ObjectArrayWrapper

  public class ObjectArrayWrapper : IObjectArray
  {

    /// <summary>
    /// One instance shared by every EmptyWrapper, so the placeholder can be recognised by
    /// reference.
    /// </summary>
    public static readonly object DummyAdditionalItem = new object();

    /// <summary>
    /// Each read builds a new wrapper whose Count is 1, not 0.
    /// </summary>
    public static ObjectArrayWrapper EmptyWrapper
    {
      get
      {
        return new ObjectArrayWrapper(new object[] { DummyAdditionalItem });
      }
    }

    private object[] _baseArray;

    /// <summary>
    /// Stores the array without copying, so writes through the indexer reach the caller's array.
    /// </summary>
    public ObjectArrayWrapper(object[] baseArr)
    {
      if (baseArr == null)
        throw new ArgumentNullException("baseArr");

      _baseArray = baseArr;
    }

    #region IObjectArray Members

    public int Count
    {
      get
      {
        return _baseArray.Length;
      }
    }

    /// <summary>
    /// Indexes the array directly, so an index outside it raises IndexOutOfRangeException.
    /// </summary>
    public object this[int iIndex]
    {
      get
      {
        return _baseArray[iIndex];
      }
      set
      {
        _baseArray[iIndex] = value;
      }
    }

    #endregion
  }

  #endregion
}
