/*
 * Keeps ladder graphical objects indexed by local id, hands out unused local ids and remembers an
 * optional branch id for each object. Each added object is also appended to the list passed to the
 * constructor, so the caller's list and the internal table fill together. Ids returned by
 * GetNextLocalId are held as reserved, so later calls skip them even before an object with that id
 * is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder
{
    class UniqueIdGenerator
    {
        /// <summary>
        /// Ids already returned by GetNextLocalId. They stay reserved even if no object with that
        /// id is ever added.
        /// </summary>
        private List<UInt64> reservedLocalIdList;
        private Dictionary<UInt64, GraphicalObjectBase> table;
        private Dictionary<GraphicalObjectBase, UInt64> gobBrunchId;
        private List<GraphicalObjectBase> objects;

        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so AddGob changes what the caller
        /// sees.
        /// </summary>
        public UniqueIdGenerator(ref List<GraphicalObjectBase> objects)
        {
            this.reservedLocalIdList = new List<UInt64>();
            this.table = new Dictionary<UInt64, GraphicalObjectBase>();
            this.gobBrunchId = new Dictionary<GraphicalObjectBase, ulong>();
            this.objects = objects;
        }
        
        public Boolean ContainsKey(UInt64 localId)
        {
            return this.table.ContainsKey(localId);
        }

        /// <summary>
        /// A duplicate local id throws before anything changes, which keeps the table and the list
        /// in step.
        /// </summary>
        public void AddGob(GraphicalObjectBase gob)
        {
            if (this.ContainsKey(gob.LocalId))
            {
                throw new System.Exception(String.Format(
                    "A object with the key: '{0}' was already added.", gob.LocalId));
            }

            this.table[gob.LocalId] = gob;
            this.objects.Add(gob);
        }

        /// <summary>
        /// If the id is a duplicate, AddGob throws first and no branch id is recorded.
        /// </summary>
        public void AddGob(GraphicalObjectBase gob, UInt64 branchId)
        {
            this.AddGob(gob);
            this.gobBrunchId[gob] = branchId;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public GraphicalObjectBase GetGob(UInt64 localId)
        {
            GraphicalObjectBase gob;
            this.table.TryGetValue(localId, out gob);
            return gob;
        }

        public GraphicalObjectBase[] GetAllObjects()
        {
            return this.table.Values.ToArray();
        }

        /// <summary>
        /// Scans upward from 0 on every call, skipping 0, ids in the table and ids already handed
        /// out. Example: with table {1, 2} and reserved {3}, the call returns 4 and reserves it.
        /// </summary>
        public UInt64 GetNextLocalId()
        {
            UInt64 counter = 0;
            while (this.table.ContainsKey(counter) || this.reservedLocalIdList.Contains(counter) || counter == Common.ReservedIdLeftPowerRail)
            {
                counter++;
            }

            if (counter == Common.SubTreeTempNetworkId)
            {
                throw new System.Exception(String.Format("The maximum number of elements to import is reached, this id: '{0}' reserved by the system", counter));
            }

            this.reservedLocalIdList.Add(counter);
            return counter;
        }

        /// <summary>
        /// Returns -1 for an object that was added without a branch id.
        /// </summary>
        public Int64 GetBranchId(GraphicalObjectBase gob)
        {
            UInt64 result;
            Boolean found = this.gobBrunchId.TryGetValue(gob, out result);
            if (!found)
            {
                return -1;
            }

            return (Int64)result;
        }
    }
}
