/*
 * Manages the sub-entries of one structured object in a sorted list keyed by sub-index. Adding
 * links an entry by setting its Parent and SubIndex, and removing unlinks it and gives it the
 * parent's index to keep. The class also serves as its own enumerator: the first MoveNext creates
 * an inner enumerator, and Reset or Dispose drops it so enumeration starts again. Entries always
 * come back in ascending sub-index order.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary {
  public class OD_SubObjectList : IODSubObjectList {
    #region IODSubObjectList Members
    private OD_StructuredObject _ParentObject;
    private SortedList<uint, OD_SimpleObject> _lSubObjectList;
    private IEnumerator<IODSimpleObject> _Enumerator;
    /// <summary>
    /// The list is kept by reference, so its owner sees every change made here.
    /// </summary>
    public OD_SubObjectList(OD_StructuredObject ParentObject, SortedList<uint, OD_SimpleObject> lSubObjectList) {
      _ParentObject = ParentObject;
      _lSubObjectList = lSubObjectList;
    }

    public IODSimpleObject AddSubObject(uint uiSubindex, string stParameterName, ObjectTypes eObjectType, DataTypes eDataType, AccessTypes eAccessType) {
      // The new sub-entry takes the parent's owner; the overload below accepts an explicit one.
      OD_SimpleObject newSubObject = new OD_SimpleObject(stParameterName, eObjectType, eDataType, eAccessType, _ParentObject.Owner);
      AddSubObject(uiSubindex, newSubObject);
      return newSubObject;
    }

    public IODSimpleObject AddSubObject(uint uiSubindex, string stParameterName, ObjectTypes eObjectType, DataTypes eDataType, AccessTypes eAccessType, ObjectOwner owner) {
      OD_SimpleObject newSubObject = new OD_SimpleObject(stParameterName, eObjectType, eDataType, eAccessType, owner);
      AddSubObject(uiSubindex, newSubObject);
      return newSubObject;
    }

    public void AddSubObject(uint uiSubIndex, IODSimpleObject SubObject) {
      // Sub-indices 0 to 254 are accepted; 255 and above throw.
      if (uiSubIndex >= 255)
        throw new Exception("Invalid SubIndex!");
      // An entry already under a parent is rejected instead of being moved.
      if (SubObject.ParentObject != null)
        throw new Exception("Object already in a SubObjectList!");
      OD_SimpleObject oSubObject = SubObject as OD_SimpleObject;
      // A duplicate sub-index makes SortedList.Add throw before Parent is set, so the entry stays
      // unlinked.
      _lSubObjectList.Add(uiSubIndex, oSubObject);
      oSubObject.Parent = _ParentObject;
      oSubObject.SubIndex = uiSubIndex;
    }

    public void RemoveSubObject(uint uiSubIndex) {
      if (uiSubIndex >= 255)
        throw new Exception("Invalid SubIndex!");
      OD_SimpleObject oSubObject;
      // Removing an absent sub-index does nothing.
      if (!_lSubObjectList.TryGetValue(uiSubIndex, out oSubObject))
        return;
      _lSubObjectList.Remove(uiSubIndex);
      oSubObject.Parent = null;
      // Index reads the parent's index while linked, so storing the value here keeps the detached
      // entry at the same index; SubIndex goes back to 0.
      oSubObject.Index = _ParentObject.Index;
      oSubObject.SubIndex = 0;
    }

    public IODSimpleObject GetSubObject(uint uiSubIndex) {
      OD_SimpleObject oSubObject = null;
      // Returns null when absent, while the indexer below throws KeyNotFoundException.
      _lSubObjectList.TryGetValue(uiSubIndex, out oSubObject);
      return oSubObject;
    }

    public IODSimpleObject Current {
      get { 
        // Null before the first MoveNext and after Reset or Dispose.
        return _Enumerator != null ? _Enumerator.Current : null; 
      }
    }

    public void Dispose() {
      if (_Enumerator != null)
        _Enumerator.Dispose();
      _Enumerator = null;
    }

    #region IEnumerator
    object System.Collections.IEnumerator.Current {
      get {
        return Current;
      }
    }

    public bool MoveNext() {
      // Changing the list after this enumerator exists makes later MoveNext calls throw, as with
      // any SortedList enumerator.
      if (_Enumerator == null)
        _Enumerator = GetEnumerator();
      return _Enumerator.MoveNext();
    }

    public void Reset() {
      // Dropping the enumerator makes the next MoveNext start again at the lowest sub-index.
      Dispose();
    }
    #endregion IEnumerator

    public IEnumerator<IODSimpleObject> GetEnumerator() {
      // Returns an independent enumerator that does not affect Current or MoveNext.
      return _lSubObjectList.Values.GetEnumerator();
    }

    #region IEnumerable
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return _lSubObjectList.Values.GetEnumerator();
    }
    #endregion IEnumerable

    public void Clear() {
      // Count shrinks with each removal, so it is read once and the first key is removed each
      // time; every entry is unlinked as well.
      int nCount = Count;
      for (int i = 0; i < nCount; i++)
        RemoveSubObject(_lSubObjectList.Keys[0]);
    }

    public bool Contains(uint uiSubIndex) {
      return _lSubObjectList.ContainsKey(uiSubIndex);
    }

    public int Count {
      get {
        return _lSubObjectList.Count;
      }
    }

    public IODSimpleObject this[uint uiSubIndex] {
      get { return _lSubObjectList[uiSubIndex]; }
    }
    #endregion IODSubObjectList Members

  }
}
