/*
 * Keeps persistent variables grouped by Guid in a dictionary of lists. Only SaveGuids carries the
 * serialization attributes: on save it flattens each key and its list into a MyGuidPerser record,
 * and on load it builds a new dictionary from those records. PersistentVariables exposes the
 * dictionary itself for callers to read and change.
 */
#region Using directives
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.GVLObject
{
  [TypeGuid ("{385BFEB1-7825-4545-BF5C-CA8E6D2574F4}")]
  [StorageVersion ("3.4.4.30-3.4.4.9999;3.5.1.0")]
  class MyGuidPerser : GenericObject2
  {
    /// <summary>
    /// One record per dictionary entry: the key is stored here and its list as an array in _perser.
    /// </summary>
    [DefaultSerialization ("guid")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    [StorageVersion ("3.4.4.30-3.4.4.9999;3.5.1.0")]
    internal Guid _guid;

    [DefaultSerialization ("perser")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    [StorageVersion ("3.4.4.30-3.4.4.9999;3.5.1.0")]
    internal PersVariable[] _perser;
  }

  [TypeGuid ("{280F6A39-C30C-4D56-AC66-256087FA69B8}")]
  [StorageVersion ("3.4.4.30-3.4.4.9999;3.5.1.0")]
  public class PersistentVariableTable : GenericObject2
  {
    /// <summary>
    /// Each key maps to the list of PersVariable entries filed under it.
    /// </summary>
    private LDictionary<Guid, LList<PersVariable>> _dicPersistentVariables;

    [DefaultSerialization("guidarray")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    [StorageVersion ("3.4.4.30-3.4.4.9999;3.5.1.0")]
    private MyGuidPerser[] SaveGuids
    {
      get
      {
        MyGuidPerser[] alPerse = new MyGuidPerser[_dicPersistentVariables.Keys.Count];
        Guid[] at = new Guid[_dicPersistentVariables.Keys.Count];
        // Keys are copied to an array so the record index matches the key index; two keys give a
        // two-element array in key order.
        _dicPersistentVariables.Keys.CopyTo(at, 0);
        for (int idx = 0; idx < at.Length; ++idx)
        {
          Guid g = at[idx];
                    
          MyGuidPerser p = new MyGuidPerser ();
          p._guid = g;
          // ToArray gives the record its own array, so later list changes don't alter a record
          // already built.
          p._perser = _dicPersistentVariables[g].ToArray();
          alPerse[idx] = p;
        }
        return alPerse;
      }
      set
      {
        // Loading replaces the whole dictionary instead of merging into the old one.
        _dicPersistentVariables = new LDictionary<Guid, LList<PersVariable>>();
        foreach (MyGuidPerser p in value)
        {
          LList<PersVariable> ar = new LList<PersVariable> ();
          ar.AddRange(p._perser);
          _dicPersistentVariables.Add(p._guid,ar);
        }
      }
    }

    /// <summary>
    /// Returns the stored dictionary itself, so changes made through it are what SaveGuids writes
    /// out.
    /// </summary>
    public LDictionary<Guid, LList<PersVariable>> PersistentVariables
    {
      get { return _dicPersistentVariables; }
      set { _dicPersistentVariables = value; }
    }
  }
}
