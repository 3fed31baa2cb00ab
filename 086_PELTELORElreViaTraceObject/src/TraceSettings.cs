/*
 * Holds two persistent objects: trace display and storage settings with defaults, and a list of
 * trace records. Each settings property maps to a serialization name without its type prefix, such
 * as "AutoSave". The record list wraps an untyped ArrayList, serialized as "InnerList", and
 * exposes typed add, insert, remove and lookup methods that pass straight through to it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TraceObject
{
  [StorageVersionAttribute("3.3.0.0")]
  [TypeGuid("{8AAAEE37-D2E1-4e99-B58F-ACD4F8BF698F}")]
  public class TraceSettings : GenericObject2, ITraceSettings2
  {
    /// <summary>
    /// Leaves every field at its initializer: override true, refresh 500, buffer 10001, horizontal
    /// order true, auto-save false, file name null.
    /// </summary>
    public TraceSettings()
    {
    }

    /// <summary>
    /// Field initializers run before this body, so only the override flag differs from the
    /// parameterless constructor.
    /// </summary>
    public TraceSettings(bool bOverrideRTSBufferSize)
    {
      this._bOverrideRTSBufferSize = bOverrideRTSBufferSize;
    }

    #region ITraceSettings Members

    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("AutoSave")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    public bool bAutoSave
    {
      get { return this._bAutoSave; }
      set
      {
        this._bAutoSave = value;
      }
    }

    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("AutoSaveFileName")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    public string stAutoSaveFileName
    {
      get { return this._stAutoSaveFileName; }
      set
      {
        this._stAutoSaveFileName = value;
      }
    }

    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("RefreshDuration")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    public int nRefreshDuration
    {
      get { return this._nRefreshDuration; }
      set
      {
        this._nRefreshDuration = value;
      }
    }

    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("BufferPerVariable")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiBufferPerVariable
    {
      get { return this._uiBufferPerVariable; }
      set
      {
        this._uiBufferPerVariable = value;
      }
    }

    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("HorizontalOrder")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    public bool bHorizontalOrder
    {
      get { return this._bHorizontalOrder; }
      set
      {
        this._bHorizontalOrder = value;
      }
    }

    /// <summary>
    /// Stored from a later storage version than the other properties and duplicated shallowly
    /// rather than deeply.
    /// </summary>
    [StorageVersion("3.4.2.0")]
    [DefaultSerialization("OverrideRTSBufferSize")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    public bool bOverrideRTSBufferSize
    {
      get { return this._bOverrideRTSBufferSize; }
      set
      {
        this._bOverrideRTSBufferSize = value;
      }
    }

    #endregion


    private bool _bOverrideRTSBufferSize = true;
    private bool _bAutoSave;
    private string _stAutoSaveFileName;
    private int _nRefreshDuration = 500;
    private uint _uiBufferPerVariable = 10001u;
    private bool _bHorizontalOrder = true;
  }

  #region ITraceRecordList Members


  [TypeGuid("{5B848509-0DBB-47d5-B4FF-074DDED58755}")]
  [StorageVersion("3.3.0.0")]
  public class TraceRecordList : GenericObject2, ITraceRecordList
  {
    /// <summary>
    /// The only serialized member; it is protected, so subclasses can add items without going
    /// through the typed methods.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("InnerList")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    protected ArrayList _innerList = new ArrayList();

    #region Accessor methods

    public ITraceRecord this[int nIndex]
    {
      // The cast throws InvalidCastException if a non-ITraceRecord item is stored, and an
      // out-of-range index throws ArgumentOutOfRangeException.
      get { return (ITraceRecord)_innerList[nIndex]; }
      set { _innerList[nIndex] = value; }
    }

    public void RemoveAt(int nIndex)
    {
      _innerList.RemoveAt(nIndex);
    }

    public void Insert(int nIndex, ITraceRecord tr)
    {
      _innerList.Insert(nIndex, tr);
    }

    public int Count
    {
      get { return _innerList.Count; }
    }

    public void CopyTo(Array array, int nIndex)
    {
      _innerList.CopyTo(array, nIndex);
    }

    public void Remove(ITraceRecord tr)
    {
      // Removes the first item equal to tr and does nothing when there is none.
      _innerList.Remove(tr);
    }

    public bool Contains(ITraceRecord tr)
    {
      // Compares with Equals through IndexOf, so an equal but distinct record also counts.
      return IndexOf(tr) >= 0;
    }

    public void Clear()
    {
      _innerList.Clear();
    }

    public int IndexOf(ITraceRecord tr)
    {
      return _innerList.IndexOf(tr);
    }

    public int Add(ITraceRecord tr)
    {
      // Returns the index at which the record was appended, which equals the previous Count.
      return _innerList.Add(tr);
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
      // Uses the ArrayList enumerator, so changing the list during enumeration makes the next
      // MoveNext throw.
      return _innerList.GetEnumerator();
    }

    #endregion
  }


  #endregion

}
