/*
 * Exposes a device's parameters to scripts as a read-only list of wrapper objects built on demand.
 * Every read goes through the ParameterSet property, which asks the parent container for its
 * current set on each access, so no parameter is cached here. Each enumeration, index, name or id
 * lookup wraps the IParameter it finds in a new ScriptDeviceParameter through Create. Changes are
 * made only by those wrappers, which call back into PerformWithWriteableCopy so that the container
 * applies them to a writable copy. Equality and hashing follow the parent container, so two sets
 * over the same container compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ScriptEngine;

using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
    public class ScriptDeviceParameterSet : IScriptDeviceParameterSet, IList<IScriptDeviceParameter>, IEquatable<ScriptDeviceParameterSet>, IEquatable<IScriptDeviceParameterSet>
    {
        /// <summary>
        /// Supplies the live parameter set, the writable-copy operation and the device object, and
        /// also defines this set's identity for Equals and GetHashCode.
        /// </summary>
        private readonly IParameterSetContainer _parent;

        ///<summary> Constructor </summary>
        internal ScriptDeviceParameterSet(IParameterSetContainer parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Fetched anew on each access rather than stored, so every lookup and wrapper sees
        /// whatever set the container currently holds.
        /// </summary>
        internal IParameterSet ParameterSet
        {
            get { return _parent.ParameterSet; }
        }

        /// <summary>
        /// Parameter wrappers route their writes through here; the container decides how the copy
        /// is made and applied.
        /// </summary>
        internal void PerformWithWriteableCopy(Action<IParameterSet> action)
        {
            _parent.PerformWithWriteableCopy(action);
        }

        #region IScriptList<IScriptDeviceParameter>

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IScriptDeviceParameter> GetEnumerator()
        {
            // OfType drops entries that are not IParameter. Each pass builds new wrappers, but
            // they still compare equal across passes because wrapper equality uses the identifier
            // and this set as parent.
            return ParameterSet.OfType<IParameter>().Select(Create).GetEnumerator();
        }

        private IScriptDeviceParameter Create(IParameter parameter)
        {
            // The wrapper class is chosen from the parameter's flags in
            // ScriptDeviceParameter.Create.
            return ScriptDeviceParameter.Create(this, parameter);
        }

        #endregion

        #region IScriptDeviceParameterSet

        /// <summary> Returns the parent object of this object </summary>
        public Object parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary> Returns the device object, this parameter set belongs to </summary>
        public IExtendedObject<IScriptObject> get_device_object()
        {
            return _parent.get_device_object();
        }

        public IScriptDeviceParameter this[int index]
        {
            // The getter casts the entry at index to IParameter. The setter is routed to
            // Common.READONLY, in line with IsReadOnly returning true.
            get { return Create((IParameter) ParameterSet[index]); }
            set { Common.READONLY[index] = value; }
        }

        /// <summary>
        /// Linear scan by VisibleName using ordinal, case-sensitive string equality; if names
        /// repeat, the first match wins. A missing name throws KeyNotFoundException instead of
        /// returning null.
        /// </summary>
        public IScriptDeviceParameter this[string name] { get
        {
            foreach (IParameter iParameter in ParameterSet)
            {
                if (iParameter.VisibleName == name)
                {
                    return Create(iParameter);
                }
            }
            //not found
            throw new KeyNotFoundException();
        } }

        /// <summary> Tests whether the parameter with the given id is directly contained by the list. </summary>
        public bool contains(Int64 id)
        {
            // Asks the set directly by id, unlike the name overload, which scans.
            return ParameterSet.Contains(id);
        }

        /// <summary> Tests whether the parameter with the given name is directly contained by the list. </summary>
        public bool contains(String name)
        {
            // Same scan as the name indexer, but returns false instead of throwing.
            foreach (IParameter iParameter in ParameterSet)
            {
                if (iParameter.VisibleName == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Tests whether the given parameter is directly contained by the list. </summary>
        public bool contains(IScriptDeviceParameter parameter)
        {
            // Membership is decided by identifier, not by reference, so any wrapper whose
            // identifier occurs in this set counts.
            return IndexOf(parameter) >= 0;
        }

        /// <summary> Tests whether the parameter with the given id is directly contained by the list. </summary>
        public bool __contains__(Int64 id)
        {
            // The three __contains__ overloads forward to contains, so both spellings give the
            // same answer.
            return contains(id);
        }

        /// <summary> Tests whether the parameter with the given name is directly contained by the list. </summary>
        public bool __contains__(String name)
        {
            return contains(name);
        }

        /// <summary> Tests whether the given parameter is directly contained by the list. </summary>
        public bool __contains__(IScriptDeviceParameter parameter)
        {
            return contains(parameter);
        }

        public IScriptDeviceParameter by_id(Int64 id)
        {
            // No existence check is made here; whatever GetParameter returns is wrapped as it is.
            return Create(ParameterSet.GetParameter(id));
        }

        public bool Equals(ScriptDeviceParameterSet other)
        {
            return Equals((IScriptDeviceParameterSet) other);
        }

        public bool Equals(IScriptDeviceParameterSet other)
        {
            // A null other gives false; otherwise two sets are equal when their parent containers
            // are equal.
            return other != null && parent.Equals(other.parent);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IScriptDeviceParameterSet);
        }

        public override int GetHashCode()
        {
            // Hashes the same object that Equals compares, so equal sets produce equal hashes.
            return _parent.GetHashCode();
        }

        #endregion

        #region IList<IScriptDeviceParameter>

        public void Add(IScriptDeviceParameter item)
        {
            Common.READONLY.Add(item);
        }

        public void Clear()
        {
            Common.READONLY.Clear();
        }

        public bool Contains(IScriptDeviceParameter item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(IScriptDeviceParameter[] array, int arrayIndex)
        {
            IParameterSet iParameterSet = ParameterSet;
            // Space for the whole set is checked up front, so nothing is written on failure.
            // Example: arrayIndex 3, Count 5, Length 7 gives 8 > 7, which throws before any
            // copying.
            if (arrayIndex + iParameterSet.Count > array.Length)
            {
                throw new IndexOutOfRangeException(String.Format("arrayIndex={0} + Count={1} > array.Length={2}", arrayIndex, iParameterSet.Count, array.Length));
            }

            foreach (IParameter iParameter in iParameterSet)
            {
                array[arrayIndex] = Create(iParameter);
                arrayIndex++;
            }
        }

        public bool Remove(IScriptDeviceParameter item)
        {
            return Common.READONLY.Remove(item);
        }

        public int Count
        {
            get { return ParameterSet.Count; }
        }

        public bool IsReadOnly
        {
            // Add, Clear, Insert, Remove, RemoveAt and the index setter all route to
            // Common.READONLY.
            get { return true; }
        }

        public int IndexOf(IScriptDeviceParameter item)
        {
            // A null item has no identifier to compare, so it is reported as absent.
            if (item == null)
            {
                return -1;
            }
            IParameterSet iParameterSet = ParameterSet;
            for (int i = 0; i < iParameterSet.Count; i++)
            {
                // Compares Identifier strings and returns the first matching position, which is
                // the same position the int indexer uses.
                if (iParameterSet[i].Identifier == item.identifier)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, IScriptDeviceParameter item)
        {
            Common.READONLY.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Common.READONLY.RemoveAt(index);
        }

        #endregion
    }
}
