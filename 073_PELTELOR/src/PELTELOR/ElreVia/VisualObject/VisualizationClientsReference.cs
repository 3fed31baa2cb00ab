/*
 * Identifies a visualization client by an array of client object GUIDs and supplies the equality
 * and hash used when these references are dictionary keys in the behaviour tables. It also builds
 * a display name from the GUIDs that exist in a project, and a CRC over the GUIDs that feeds the
 * behaviour checksum. The main-application subclass overrides equality so that any two instances
 * of it count as the same client, whatever GUIDs they carry.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Compression.Checksums;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{2F44CE10-842F-4f1d-A1F3-68133A6E50B1}")]
    [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
    public class VisualizationClientsReference 
        : GenericObject2
        , IVisualizationClientsReference
    {
        #region Serialized
        /// <summary>
        /// Stored by reference; neither the constructor nor ClientObjectGuids copies it. Changing
        /// its contents would change the hash of a reference already used as a dictionary key.
        /// </summary>
        [DefaultSerialization("ClientGuids")]
        [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Guid[] _clientObjectGuids;
        #endregion
        #region Constructors
        public VisualizationClientsReference()
        {
        }

        public VisualizationClientsReference(Guid clientObjectGuid)
            :this(new Guid[]{clientObjectGuid})
        {
        }

        /// <summary>
        /// Rejects null but accepts an empty array. An empty array gives a reference with hash 0, a
        /// null resulting name and no entries in the table.
        /// </summary>
        protected VisualizationClientsReference(Guid[] clientObjectGuids)
        {
            if (clientObjectGuids == null)
            {
                throw new ArgumentNullException("clientObjectGuids");
            }

            this._clientObjectGuids = clientObjectGuids;
        }
        #endregion

        #region Visualization interface
        /// <summary>
        /// GUIDs whose objects do not exist in the project are skipped. The remaining names are
        /// sorted and joined, so objects named B and A give "A, B". The result is null when none
        /// exist.
        /// </summary>
        public string GetResultingName(int nProjectHandle)
        {
            List<string> lstNames = new List<string>();
            foreach (Guid gdObj in _clientObjectGuids)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdObj))
                {
                    IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
                    lstNames.Add(mos.Name);
                }
            }
            if (lstNames.Count == 0)
            {
                return null;
            }

            lstNames.Sort();
            
            return String.Join(", ", lstNames.ToArray());
        }

        public Guid[] ClientObjectGuids
        {
            get
            {
                return this._clientObjectGuids;
            }
        }
        #endregion
        #region objects overrides
        /// <summary>
        /// Starts from the array length and XORs in every GUID hash, so order does not matter. A
        /// pair of equal GUIDs cancels out: for [g, g] the result is 2.
        /// </summary>
        public override int GetHashCode()
        {
            int nHash = _clientObjectGuids.Length.GetHashCode();
            foreach (Guid gdClient in _clientObjectGuids)
            {
                nHash ^= gdClient.GetHashCode();
            }

            return nHash;
        }

        /// <summary>
        /// Requires the same length and the same GUID at every position, so the same GUIDs in a
        /// different order compare unequal even though their hashes match.
        /// </summary>
        public override bool Equals(object obj)
        {
            VisualizationClientsReference vcrOther = obj as VisualizationClientsReference ;

            if (vcrOther == null)
            {
                return false;
            }

            //Comparision of the arrays as such is not possible here.
            //Imagine the case of one containing an unsorted list of three
            //and the other containg a sorted array of three elements.
            //We should not make any assumptions on the arrays. Check both
            //in sorted direction if we really store them sorted
            if (_clientObjectGuids.Length != vcrOther._clientObjectGuids.Length)
            {
                return false;
            }
 
            for (int i = 0 ; i < _clientObjectGuids.Length ; ++i)
            {
                if (_clientObjectGuids[i] != vcrOther._clientObjectGuids[i])
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
        #region internal members
        #region CRC
        /// <summary>
        /// Feeds the 16 bytes of each GUID in array order into one CRC32, so reordering the GUIDs
        /// changes the checksum.
        /// </summary>
        internal virtual long CalculateChecksum()
        {

            Crc32 crc = new Crc32();

            foreach (Guid gdClient in _clientObjectGuids)
            {
                crc.Update(gdClient.ToByteArray());
            }

            return crc.Value;
        }
        #endregion
        #endregion
    }

    [TypeGuid("{E559C373-06C0-4fb4-B835-72326B331748}")]    
    [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
    public class VisualizationMainApplicationDownloadClientsReference 
        : VisualizationClientsReference
    {
        public VisualizationMainApplicationDownloadClientsReference()
        {
        }

        public VisualizationMainApplicationDownloadClientsReference(Guid[] clientObjectGuids)
            :base(clientObjectGuids)
        {
        }
        
        /// <summary>
        /// Every instance of this type returns the same hash, since GetType yields the runtime type
        /// regardless of the GUIDs held.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetType().GetHashCode();
        }

        /// <summary>
        /// Any instance of this type, or of a type derived from it, is equal to this one. Combined
        /// with the constant hash, all main-application references map to a single dictionary
        /// entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            //we can allow these references to be used like
            //a value type, look at overridden and base implementations.
            //neither will ever return different results for instances of same type
            VisualizationMainApplicationDownloadClientsReference vcr = obj as VisualizationMainApplicationDownloadClientsReference;
            return vcr != null;
        }
    }
}
