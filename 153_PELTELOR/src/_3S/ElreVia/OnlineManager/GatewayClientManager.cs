using System;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region GatewayClientManager
	
	/// <summary>
	/// Driver and client lists are built once, on the first call to any public lookup. Nothing
	/// resets _bInitialized, so clients registered later are not picked up.
	/// </summary>
	internal class GatewayClientManager
	{
		#region Public Member

		/// <summary>
		/// Gibt ein Array von allen verfügbaren Treibern zurück.
		/// </summary>
		public IGatewayDriver[] GetGatewayDrivers(bool bWithHidden)
		{
			if (!_bInitialized)
				Initialize();

			IGatewayDriver[] arrDrivers;

			// Each call returns a new array, so callers may change it without touching the stored
			// lists. With bWithHidden the transfer editor driver is included.
			if (bWithHidden)
			{
				arrDrivers = new IGatewayDriver[_drivers.Count];
				_drivers.CopyTo(arrDrivers, 0);
			}
			else
			{
				arrDrivers = new IGatewayDriver[_driversWithoutInternals.Count];
				_driversWithoutInternals.CopyTo(arrDrivers, 0);
			}

			return arrDrivers;
		}

		public IGatewayDriver[] GetGatewayDrivers()
		{
			return GetGatewayDrivers(false);
		}
		

		/// <summary>
		/// Returns the IGatewayDriver for the given guid
		/// </summary>
		public IGatewayDriver GetDriver(System.Guid guidDriver)
		{
			if (!_bInitialized)
				Initialize();
			
			return _drivers.GetDriver(guidDriver);
		}
		
		/// <summary>
		/// Returns the IGatewayClient for the driver
		/// </summary>
		public IGatewayClient GetClientForDriver(IGatewayDriver driver)
		{
			// driver must not be null, since its DriverGuid is read below.
			if (!_bInitialized)
				Initialize();
			
			return _drivers.GetClient(driver.DriverGuid);
		}
		
		/// <summary>
		/// Returns the IGatewayClient for the drivers guid
		/// </summary>
		public IGatewayClient GetClientForDriver(System.Guid guidDriver)
		{
			IGatewayDriver driver = GetDriver(guidDriver);
			if (driver != null)
				return GetClientForDriver(driver);
			return null;
		}

		#endregion Public Member

		#region Private Member
		
		/// <summary>
		/// Initialize loads all drivers that are available
		/// </summary>
		private void Initialize()
		{
			// New collections are created on each run, so an exception that escapes before
			// _bInitialized is set lets the next call start again from empty lists.
			_clients = new GatewayClientCollection();
			_drivers = new GatewayDriverCollection();
			_driversWithoutInternals = new GatewayDriverCollection();

			// Online Client erzeugen
			foreach (Guid guidClient in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IGatewayClient).FullName, null))
			{
				// A client that fails to construct is only written to debug output, so one broken
				// component does not keep the other clients from loading.
				CreateClient(guidClient);
			}
			
			foreach (IGatewayClient client in _clients)
			{
				IGatewayDriver[] drivers = client.GetGatewayDrivers();
				foreach (IGatewayDriver driver in drivers)
				{
					// The driver is linked to the client that reported it, so GetClientForDriver
					// returns that client.
					_drivers.AddDriver(driver, client);

					// in _driversWithoutInternals wird der TransferEditorTreiber 
					// nicht aufgenommen
					if (driver.DriverGuid != new Guid("{758F1D36-D7EE-4450-BBC3-3E1EA3B868E1}"))
						_driversWithoutInternals.AddDriver(driver, client);
				}
			
			}

			// Set last, so a failure while querying a client leaves the manager uninitialized.
			_bInitialized = true;
		}

		/// <summary>
		/// Creates a Client from a typeid
		/// </summary>
		private void CreateClient(System.Guid guid)
		{
			try
			{
				IGatewayClient newClient = (IGatewayClient)ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(guid);
				if (newClient != null)
					_clients.Add(newClient);
			}
			catch (System.Exception e)
			{
				Debug.WriteLine(e);
			}
		}

		#endregion Private Member

		#region Attribute

		private bool _bInitialized = false;
		/// <summary>
		/// Hashtable mit allen verwalteten Drivern,
		/// der TranferEditorTreiber wird zusätzlich in die Liste aufgenommen
		/// </summary>
		private GatewayDriverCollection _drivers;

		/// <summary>
		/// Hashtable mit allen verwalteten Drivern,
		/// die in TransferEditor-Treiber enthaltenen werden nicht berücksichtigt
		/// </summary>
		private GatewayDriverCollection _driversWithoutInternals;
		
		/// <summary>
		/// Die zur Verfügung stehenden Gateway-Clients
		/// </summary>
		private GatewayClientCollection _clients;

		#endregion Attribute

	}
	#endregion

	/// <summary>
	/// Collection-Klasse für IGatewayDriver-Objekte
	/// </summary>
	internal class GatewayDriverCollection : System.Collections.ICollection
	{
		#region Public Member
		
		/// <summary>
		/// Fügt einen Driver und den zugehörigen Client in die Collection ein.
		/// </summary>
		public void AddDriver(IGatewayDriver driver, IGatewayClient client)
		{
			// Both dictionaries are filled together, so every driver guid has a client entry.
			_ldictDriverGuidToDriver.Add(driver.DriverGuid, driver);
			_ldictDriverGuidToClient.Add(driver.DriverGuid, client);
		}

		/// <summary>
		/// Gibt den zum Driver gehörenden Client zurück.
		/// </summary>
		public IGatewayClient GetClient(Guid guidDriver)
		{
			IGatewayClient client = null;
			_ldictDriverGuidToClient.TryGetValue(guidDriver, out client);
			return client;
		}

		/// <summary>
		/// Gibt den zur DriverGUID gehörenden Driver zurück.
		/// </summary>
		public IGatewayDriver GetDriver(Guid guidDriver)
		{
			IGatewayDriver driver = null;
			_ldictDriverGuidToDriver.TryGetValue(guidDriver, out driver);
			return driver;
		}

		#endregion Public Member

		#region ICollection implementation
		
		/// <summary>
		/// Copies only the drivers; the clients are reached through GetClient.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			((ICollection)_ldictDriverGuidToDriver.Values).CopyTo(array, index);
		}
		
		public int Count { get { return _ldictDriverGuidToDriver.Count; } }
		public bool IsSynchronized { get { return false; } }
		/// <summary>
		/// SyncRoot is null, so callers cannot lock on it.
		/// </summary>
		public object SyncRoot { get { return null; } }

		public IEnumerator GetEnumerator()
		{
			return _ldictDriverGuidToDriver.Values.GetEnumerator();
		}

		#endregion ICollection implementation
		
		
		#region Attribute

		/// <summary>
		/// Dictionary mit DriverGUID und dem dazugehörenden Client
		/// </summary>
		private LDictionary<Guid, IGatewayClient> _ldictDriverGuidToClient = new LDictionary<Guid, IGatewayClient>();

		/// <summary>
		/// Dictionary mit DriverGUID und dem zugehörenden Driver
		/// </summary>
		private LDictionary<Guid, IGatewayDriver> _ldictDriverGuidToDriver =new LDictionary<Guid, IGatewayDriver>();

		#endregion Attribute

	}

	/// <summary>
	/// Keeps clients in the order they were added, with no duplicate check.
	/// </summary>
	internal class GatewayClientCollection : System.Collections.ICollection
	{
		#region Public Member

		public void Add(IGatewayClient client)
		{
			_alElements.Add(client);
		}

		#endregion Public Member
		
		#region ICollection implementation
		public void CopyTo(Array array, int index)
		{
			_alElements.ToArray().CopyTo(array, index);
		}
		
		public int Count { get { return _alElements.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return null; } }

		public IEnumerator GetEnumerator()
		{
			return _alElements.GetEnumerator();
		}

		#endregion ICollection implementation
		
		#region Attribute

		/// <summary>
		/// Liste mit IGatewayClient-Objekten
		/// </summary>
		private LList<IGatewayClient> _alElements = new LList<IGatewayClient>(2);
	
		#endregion Attribute
	}
}
