/*
 * Holds gateway instances in two dictionaries, one keyed by name and one by Guid, that point at
 * the same objects. Either indexer setter writes both maps, detaches the change handler from the
 * gateway it replaces and attaches it to the new one. Both Remove overloads delete from both maps.
 * Any change to the list, or a GatewayChanged from a held gateway, raises GatewaysChanged. Count
 * and enumeration read the Guid map after CompatibilityCheck fills whichever map is empty from the
 * other, since stored data may hold only one of them.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// A TypeGuid defines the type of objects. 
	/// </summary>
	[TypeGuid("{61C43022-6463-41be-B9E0-7EF0D6EA1721}")]
	[StorageVersion("3.3.0.0")]
	internal class GatewayInstanceList : GenericObject2, System.Collections.IEnumerable
	{
		/// <summary>
		/// Gateways keyed by their Name. The by-Guid map below holds the same instances, and both
		/// must be updated together.
		/// </summary>
		[DefaultSerialization("List"), DefaultDuplication(DuplicationMethod.Reference)]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		[StorageVersion("3.3.0.0")]
		LDictionary<string, GatewayInstance> _ldictGateways = new LDictionary<string, GatewayInstance>();

		/// Der Gateway ist per Guid zu identifizieren
		[DefaultSerialization("ListByGuid"), DefaultDuplication(DuplicationMethod.Reference)]
		[StorageSaveAsNonGenericCollection("3.3.0.10-3.5.0.255")]
		[StorageVersion("3.3.0.10")]
        LDictionary<Guid, GatewayInstance> _ldictGatewaysByGuid = new LDictionary<Guid, GatewayInstance>();

        public GatewayInstance this[Guid guid]
        {
            get
            {
                GatewayInstance deviceIdentification = null;
                // The lookup goes through TryGetValue so an unknown Guid does not throw; the local
                // starts as null.
                _ldictGatewaysByGuid.TryGetValue(guid, out deviceIdentification);
                return deviceIdentification;
            }
            set
            {
                GatewayInstance oldGateway = null;
                // When a Guid entry is replaced, the old gateway leaves the name map only if its
                // name still maps to that same instance, so another gateway that has taken the
                // name is not dropped. The old gateway's handler is detached either way.
                if (_ldictGatewaysByGuid.TryGetValue(guid, out oldGateway))
                {
                    _ldictGatewaysByGuid.Remove(guid);
                    if (oldGateway != null)
                    {
                        GatewayInstance oldByName = null;
                        if (_ldictGateways.TryGetValue(oldGateway.Name, out oldByName) && oldByName == oldGateway)
                        {
                            _ldictGateways.Remove(oldGateway.Name);
                        }
                        oldGateway.GatewayChanged -= new EventHandler(OnGatewayChanged);
                    }
                }
                _ldictGatewaysByGuid.Add(guid, value);

                GatewayInstance gateway = value as GatewayInstance;
                if(gateway != null)
                {
                    // Any gateway already holding the new name is replaced, so the name map keeps
                    // one entry per name.
                    if(_ldictGateways.ContainsKey(gateway.Name))
                    {
                        _ldictGateways.Remove(gateway.Name);
                    }
                    _ldictGateways.Add(gateway.Name, gateway);
                }

                RaiseGatewaysChanged();
                
                // Any earlier handler on this gateway is removed first, so it is attached once.
                value.GatewayChanged -= new EventHandler(OnGatewayChanged);
                value.GatewayChanged += new EventHandler(OnGatewayChanged);
            }
        }

        public GatewayInstance this[string stName]
        {
            get
            {
                GatewayInstance deviceIdentification = null;
                _ldictGateways.TryGetValue(stName, out deviceIdentification);
                return deviceIdentification;
            }
            set
            {
                GatewayInstance oldGateway = null;
                // Replacing by name drops the old name entry and detaches its handler. The new
                // gateway's Guid entry then overwrites any entry with the same Guid.
                if (_ldictGateways.TryGetValue(stName, out oldGateway))
                {
                    _ldictGateways.Remove(stName);
                    if (oldGateway != null)
                    {
                        oldGateway.GatewayChanged -= new EventHandler(OnGatewayChanged);
                    }
                }
                _ldictGateways.Add(stName, value);

                GatewayInstance gateway = value as GatewayInstance;
                if (gateway != null)
                {
                    if (_ldictGatewaysByGuid.ContainsKey(gateway.GatewayGuid))
                    {
                        _ldictGatewaysByGuid.Remove(gateway.GatewayGuid);
                    }
                    _ldictGatewaysByGuid.Add(gateway.GatewayGuid, value);
                }

                RaiseGatewaysChanged();

                // As in the Guid setter, detaching first keeps a reassigned gateway from getting a
                // second handler.
                value.GatewayChanged -= new EventHandler(OnGatewayChanged);
                value.GatewayChanged += new EventHandler(OnGatewayChanged);
            }
        }

        /// <summary>
        /// Der Gateway wird mit der Methode remove geloscht.
        /// </summary>
        public void Remove(string stName)
        {
            GatewayInstance value = null;
            // Looks up by name, then removes the Guid entry under the gateway's own GatewayGuid.
            // Nothing is raised when the name is unknown.
            if (_ldictGateways.TryGetValue(stName, out value))
            {
                _ldictGateways.Remove(stName);
                if (_ldictGatewaysByGuid.ContainsKey(value.GatewayGuid))
                {
                    _ldictGatewaysByGuid.Remove(value.GatewayGuid);
                }
                value.GatewayChanged -= new EventHandler(OnGatewayChanged);
                RaiseGatewaysChanged();
            }
        }
        public void Remove(Guid guid)
        {
            GatewayInstance value = null;
            // This mirrors the name overload: the Guid entry is found first, then its Name is used
            // to drop the name entry.
            if (_ldictGatewaysByGuid.TryGetValue(guid, out value))
            {
                _ldictGatewaysByGuid.Remove(guid);
                if (_ldictGateways.ContainsKey(value.Name))
                {
                    _ldictGateways.Remove(value.Name);
                }
                value.GatewayChanged -= new EventHandler(OnGatewayChanged);
                RaiseGatewaysChanged();
            }
        }

        /// <summary>
		/// Zugriff auf die Anzahl 
		/// </summary>
        public int Count
        {
            get
            {
                // Runs before counting so a list that was loaded with only the name map still
                // reports its gateways. The Guid map is the one counted.
                CompatibilityCheck();
                return _ldictGatewaysByGuid.Count;
            }
        }

        /// <summary>
        /// Gibt den Enumerator fuer diese Liste zurueck.
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the GatewayInstance values of the Guid map, after the same repair that
            // Count runs.
            CompatibilityCheck();
            return _ldictGatewaysByGuid.Values.GetEnumerator();
        }

        public event EventHandler GatewaysChanged;

        private void RaiseGatewaysChanged()
        {
            if (GatewaysChanged != null)
            {
                GatewaysChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The setters attach this to each held gateway, so a change inside a gateway reaches
        /// GatewaysChanged listeners as a list change.
        /// </summary>
        private void OnGatewayChanged(Object sender, EventArgs e)
        {
            RaiseGatewaysChanged();
        }

        // Compatibility

        private void CompatibilityCheck()
        {
            // Rebuilds whichever map is empty from the other. For example, a list whose name map
            // holds gateways A and B but whose Guid map is empty gets two Guid entries, keyed by
            // the GatewayGuid of A and of B. When both maps hold entries, or both are empty,
            // nothing changes.
            if (_ldictGatewaysByGuid.Count == 0 && _ldictGateways.Count > 0)
            {
                // ältere Version (3.3.0.0 bis 3.3.0.4)
                foreach (GatewayInstance gateway in _ldictGateways.Values)
                {
                    // Achtung Projekt-Bruch bei Redundant
                    _ldictGatewaysByGuid.Add(gateway.GatewayGuid, gateway);
                }
            }
            else if (_ldictGateways.Count == 0 && _ldictGatewaysByGuid.Count > 0)
            {
                // ältere Version (3.3.0.5)
                foreach (GatewayInstance gateway in _ldictGatewaysByGuid.Values)
                {
                    // Achtung Projekt-Bruch bei Redundant
                    if (_ldictGateways.ContainsKey(gateway.Name))
                    {
                        // Removes any existing name entry first so Add finds no entry for that
                        // name, and a repeated name ends up holding the last gateway enumerated.
                        _ldictGateways.Remove(gateway.Name);
                    }
                    _ldictGateways.Add(gateway.Name, gateway);
                }
            }
        }
	}
}
