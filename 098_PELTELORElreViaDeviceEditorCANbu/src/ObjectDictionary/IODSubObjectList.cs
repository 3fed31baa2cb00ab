/*
 * Subindex-keyed collection through which a structured object looks up, adds, removes, counts and
 * clears its simple sub-objects. It declares both IEnumerable and IEnumerator members, so an
 * instance can be iterated directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public interface IODSubObjectList : IEnumerable<IODSimpleObject>, IEnumerable, IEnumerator<IODSimpleObject>, IDisposable, IEnumerator
    {
        IODSimpleObject GetSubObject(uint uiSubIndex);
        IODSimpleObject AddSubObject(uint uiSubindex, string stParameterName, ObjectTypes eObjectType, DataTypes eDataType, AccessTypes eAccessType, ObjectOwner owner);
        IODSimpleObject AddSubObject(uint uiSubindex, string stParameterName, ObjectTypes eObjectType, DataTypes eDataType, AccessTypes eAccessType);
        /// <summary>
        /// Unlike the two overloads above, which take the fields and return an IODSimpleObject,
        /// this one takes a finished object and returns nothing.
        /// </summary>
        void AddSubObject(uint uiSubIndex, IODSimpleObject SubObject);
        void RemoveSubObject(uint uiSubIndex);
        void Clear();
        bool Contains(uint uiSubIndex);
        int Count { get; }
        IODSimpleObject this[uint uiSubIndex] { get; }
    }
}
