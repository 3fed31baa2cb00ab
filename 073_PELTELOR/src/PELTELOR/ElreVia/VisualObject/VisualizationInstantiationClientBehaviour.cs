using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Compression.Checksums;


using PELTELOR.ElreVia.VisualObject.Instantiation;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Class encapsulating settings done by the user concerning the behaviour
    /// of visualization instantiation per client.
    /// This is not related to the availability of visualizations in the project
    /// and to the fact that they are wrong..
    /// storage visible
    /// </summary>
    [TypeGuid("{05F24A1D-3AE6-4a1f-B981-AF176AA64FD0}")]
    [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
    public class VisualizationInstantiationClientBehaviour : GenericObject2
    {
        #region Compatibility Serialization Handling
        /// <summary>
        /// Only the "Data" member is affected; for it, legacy mode wins if forced or if the target
        /// version qualifies. Any other member, or a newer target, defers to the base class.
        /// </summary>
        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
        {
            if (IsCompatibilitySerializationMember(valueName))
            {
                if (forceLegacy || IsCompatibilitySerializationVersion(info))
                {
                    return GenericCollectionSerializationMode.Legacy;
                }
            }
            return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
        }

        private bool IsCompatibilitySerializationMember(string valueName)
        {
            return valueName == "Data";
        }

        private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
        {
            if (info == null)
            {
                return false;
            }
            return info.GetTargetVersion(this) < new Version(3, 5, 1, 0);
        }
        #endregion

        [DefaultSerialization("Data")]
        [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Dictionary<IVisualizationClientsReference, VisualizationClientInstantiationBehaviour> _dictClients2Behaviour
            = new Dictionary<IVisualizationClientsReference,VisualizationClientInstantiationBehaviour>(); //GetHashCode of the "key" MUST NOT TAKE INTO ACCOUNT INFORMATION THAT MAY CHANGE DURING THE LIFE OF AN INSTANCE

        public VisualizationInstantiationClientBehaviour()
        {
        }

        #region Visualization interface
        /// <summary>
        /// Setting a behaviour for a key that compares equal to an existing one overwrites it.
        /// Storing Unspecified keeps an entry, whereas RemoveClient drops it.
        /// </summary>
        public void SetBehaviourByClient(IVisualizationClientsReference clientsRef, VisualizationClientInstantiationBehaviour behaviour)
        {
            if (clientsRef == null)
            {
                throw new ArgumentNullException("clientsRef");
            }

            _dictClients2Behaviour[clientsRef] = behaviour;
 
        }

        /// <summary>
        /// Absent keys return Unspecified, which callers treat as "use the default"; equality
        /// follows the key type, so any main-application reference finds the single
        /// main-application entry.
        /// </summary>
        public VisualizationClientInstantiationBehaviour GetBehaviourByClient(IVisualizationClientsReference clientsRef)
        {
            if (clientsRef == null)
            {
                throw new ArgumentNullException("clientsRef");
            }

            VisualizationClientInstantiationBehaviour behaviour ;
            if (_dictClients2Behaviour.TryGetValue(clientsRef, out behaviour))
            {
                return behaviour;
            }

            return VisualizationClientInstantiationBehaviour.Unspecified;
        }
        #endregion
                
        #region internal helpers
        /// <summary>
        /// Removing a client that is not present does nothing, because Dictionary.Remove returns
        /// false without throwing.
        /// </summary>
        internal void RemoveClient(IVisualizationClientsReference clientsRef)
        {
            if (clientsRef == null)
            {
                throw new ArgumentNullException("clientsRef");
            }
            this._dictClients2Behaviour.Remove(clientsRef);
        }

        /// <summary>
        /// Returns a fresh array snapshot of the keys, so callers can hold or change it without
        /// affecting the dictionary.
        /// </summary>
        internal IVisualizationClientsReference[] ContainedClients
        {
            get
            {
                IVisualizationClientsReference[] tmp = new IVisualizationClientsReference[ _dictClients2Behaviour.Count];
                this._dictClients2Behaviour.Keys.CopyTo(tmp, 0);
                return tmp;
            }
        }

        #region CRC
        /// <summary>
        /// For each client, in the helper's order, it appends 8 bytes of the client's own CRC and
        /// then 4 bytes of the behaviour cast to int. Clients with the same contents therefore
        /// yield the same total whatever the dictionary's enumeration order.
        /// </summary>
        internal long CalculateChecksum()
        {
            Crc32 crcTotal = new Crc32();

            ICollection<VisualizationClientsReference> clients = InstantiationUtils.GetSortedClientsList(this._dictClients2Behaviour.Keys);

            foreach (VisualizationClientsReference client in clients)
            {
                crcTotal.Update(BitConverter.GetBytes(client.CalculateChecksum()));

                VisualizationClientInstantiationBehaviour beh = GetBehaviourByClient(client);
                byte[] bytesBehaviour = BitConverter.GetBytes((int)beh);
                crcTotal.Update(bytesBehaviour);
            }

            return crcTotal.Value;
        }
        #endregion
        
        #endregion
    }
}
