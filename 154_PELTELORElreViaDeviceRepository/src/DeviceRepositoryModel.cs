using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceRepository
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.DeviceObject;

	/// <summary>
	/// Tree table model that offers a <see cref="DeviceDescriptionNode"/> for each <see cref="IDeviceDescription">device</see>
	/// available in one or all <see cref="IRepositorySource">repository sources</see>.
	/// Optionally a <see cref="IDeviceCatalogueFilter">catalogue filter</see> and <see cref="IDeviceCatalogueFactory">catalogue factories</see>
	/// restrict the devices that are shown.
	/// </summary>
	internal class DeviceRepositoryModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Comparer for <see cref="DeviceDescriptionNode"/> and <see cref="AbstractDeviceGroupNode"/>.
		/// </summary>
		private static readonly DeviceRepositoryNodeComparer COMPARER = new DeviceRepositoryNodeComparer();

		/// <summary>
		/// Repository source whose devices are displayed. If this is <c>null</c>, the devices of all
		/// <see cref="IRepositorySource">repository sources</see> are displayed.
		/// </summary>
		private IRepositorySource _source;

		/// <summary>
		/// If <c>true</c>, a device that lies in several repository sources is shown only once.
		/// If <c>false</c>, it is shown once per repository source and a location column is added.
		/// </summary>
		private bool _bExcludeShadowedDevices;

		/// <summary>
		/// If not <c>null</c>, only devices of this vendor are displayed.
		/// </summary>
		private string _stVendor;

		/// <summary>
		/// If not <c>null</c>, only devices matched by this <see cref="IDeviceCatalogueFilter"/> are displayed.
		/// </summary>
		private IDeviceCatalogueFilter _filter;

		/// <summary>
		/// The device context used when fetching the devices from the repository.
		/// </summary>
		private IDeviceIdentification _context;

		/// <summary>
		/// The device whose versions are wanted. <c>null</c> means that all devices are shown.
		/// </summary>
		private IDeviceIdentification _versionMatch;

		/// <summary>
		/// If not <c>null</c> or empty, only devices matching one of these identifications are displayed.
		/// </summary>
		private IDeviceIdentification[] _alAllowOnlyDevices;

		/// <summary>
		/// If <c>true</c>, devices are grouped by <see cref="IDeviceFamily">families</see>, otherwise by
		/// <see cref="IDeviceCategory">categories</see>.
		/// </summary>
		private bool _bVendorSpecificStructure;

		/// <summary>
		/// Reference to the <see cref="MiscellaneousDeviceCategoryNode"/>, which is not stored in <see cref="_deviceTypeNodes"/>,
		/// since it has no fixed <see cref="IDeviceCategory"/>.
		/// </summary>
		private MiscellaneousDeviceCategoryNode _miscellaneousDeviceCategoryNode;

		/// <summary>
		/// Each <see cref="IDeviceCategory"/> mapped to its group node.
		/// </summary>
		private readonly LDictionary<IDeviceCategory, AbstractDeviceGroupNode> _deviceTypeNodes = new LDictionary<IDeviceCategory, AbstractDeviceGroupNode>();

		/// <summary>
		/// Each <see cref="IDeviceFamily"/> mapped to its <see cref="DeviceFamilyNode"/>.
		/// </summary>
		private readonly LDictionary<IDeviceFamily, AbstractDeviceGroupNode> _deviceFamilyNodes = new LDictionary<IDeviceFamily, AbstractDeviceGroupNode>();

		/// <summary>
		/// The <see cref="DeviceDescriptionNode"/>s mapped to the <see cref="IDeviceIdentification"/> of the device they display.
		/// </summary>
		private readonly LDictionary<IDeviceIdentification, LList<DeviceDescriptionNode>> _deviceNodez = new LDictionary<IDeviceIdentification, LList<DeviceDescriptionNode>>();

		/// <summary>
		/// <see cref="IDeviceCatalogueFactory">Catalogue factories</see> that decide which devices are offered.
		/// </summary>
		private readonly LList<object> _alFactories = new LList<object>();

		/// <summary>
		/// Passed only to factories that implement IDeviceCatalogueFactory2.
		/// </summary>
		private readonly AddDeviceContext _addDeviceContext;

		/// <summary>
		/// Index of the column showing the device name.
		/// </summary>
		public readonly static int COLIDX_NAME = 0;

		/// <summary>
		/// Index of the column showing the vendor.
		/// </summary>
		public readonly static int COLIDX_VENDOR = 1;

		/// <summary>
		/// Index of the column showing the device version.
		/// </summary>
		public readonly static int COLIDX_VERSION = 2;

		/// <summary>
		/// Index of the column showing the repository source of a device.
		/// </summary>
		public readonly static int COLIDX_SOURCE = 3;

		/// <summary>
		/// Default device <see cref="Icon"/>.
		/// </summary>
		public readonly static Icon DEFAULT_ICON =
			Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.DeviceIconSmall.ico");
		/// <summary>
		/// Safety device <see cref="Icon"/>.
		/// </summary>
		public readonly static Icon DEFAULT_SAFETY_ICON =
			Core.SystemInstances.Engine.ResourceManager.GetIcon (typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.Safety_Small.ico");
		/// <summary>
		/// Safety I/O device <see cref="Icon"/>.
		/// </summary>
		public readonly static Icon DEFAULT_SAFETYIO_ICON =
			Core.SystemInstances.Engine.ResourceManager.GetIcon (typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.SafetyIos_Small.ico");

		/// <summary>
		/// Warning <see cref="Icon"/>.
		/// </summary>
		public readonly static Icon WARNING_ICON =
			Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.InfoWarning.ico");

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceRepositoryModel"/> class.
		/// </summary>
		/// <param name="source">The repository source to display, or <see langword="null"/> for all repository sources.</param>
		/// <param name="bExcludeShadowedDevices">If <see langword="true"/>, a device lying in several repository sources is shown only once.</param>
		/// <param name="stVendor">If not <see langword="null"/>, only devices of this vendor are displayed.</param>
		/// <param name="filter">Optional catalogue filter.</param>
		/// <param name="bVendorSpecificStructure">If <see langword="true"/>, devices are grouped by families, otherwise by categories.</param>
		/// <param name="context">Optional device context used when fetching the devices.</param>
		/// <param name="bFilterNewestVersions"><see langword="true"/> if only the newest version of each device should be displayed.</param>
		/// <param name="versionMatch">If not <see langword="null"/>, only devices with the same id and type (and module id) are displayed,
		/// unless a catalogue factory matched them.</param>
		/// <param name="AllowOnlyDevices">If not <see langword="null"/> or empty, only devices matching one of these identifications are displayed.</param>
		/// <param name="bDisplayVersions">If <see langword="true"/>, a version column is added.</param>
		/// <param name="bRepositoryDialog">If <see langword="true"/>, no catalogue factories are used.</param>
		/// <param name="bDisplayOutdated">Specifies if outdated Device descriptions should be displayed.</param>
		/// <param name="bGroupByCategory">If <see langword="true"/> devices are grouped by categories or families,
		/// otherwise they are added as root nodes.</param>
		/// <param name="addDeviceContext">Context passed to the catalogue factories.</param>
		public DeviceRepositoryModel(
			IRepositorySource source,
			bool bExcludeShadowedDevices,
			string stVendor,
			IDeviceCatalogueFilter filter,
			bool bVendorSpecificStructure,
			IDeviceIdentification context,
			bool bFilterNewestVersions,
			IDeviceIdentification versionMatch,
			IDeviceIdentification[] AllowOnlyDevices,
			bool bDisplayVersions,
			bool bRepositoryDialog,
			bool bDisplayOutdated,
			bool bGroupByCategory,
			AddDeviceContext addDeviceContext)
		{
			_source = source;
			_bExcludeShadowedDevices = bExcludeShadowedDevices;
			_stVendor = stVendor;
			_filter = filter;
			_context = context;
			_versionMatch = versionMatch;
			_alAllowOnlyDevices = AllowOnlyDevices;
			_bVendorSpecificStructure = bVendorSpecificStructure;
			_addDeviceContext = addDeviceContext;
			// Column positions depend on the flags: name and vendor are always 0 and 1. Version
			// and location follow in that order, each only if added.
			UnderlyingModel.AddColumn(
				Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnNameName"),
				HorizontalAlignment.Left,
				new RepositoryIconLabelTreeTableViewRenderer(false),
				TextBoxTreeTableViewEditor.TextBox,
				false);
			UnderlyingModel.AddColumn(
				Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnNameVendor"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
			if (bDisplayVersions)
			{
				UnderlyingModel.AddColumn(
					Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnNameVersion"),
					HorizontalAlignment.Left,
					LabelTreeTableViewRenderer.NormalString,
					TextBoxTreeTableViewEditor.TextBox,
					false);
			}
			if(!_bExcludeShadowedDevices)
			{
				UnderlyingModel.AddColumn(
					"Location",
					HorizontalAlignment.Left,
					LabelTreeTableViewRenderer.NormalString,
					TextBoxTreeTableViewEditor.TextBox,
					false);
			}
			// The repository dialog runs without catalogue factories, so factories never influence
			// which devices it shows.
			if(!bRepositoryDialog)
			{
				GetFactories(typeof(IDeviceCatalogueFactory));
			}
			// Refill runs last because it reads every field set above, including _alFactories.
			Refill(bFilterNewestVersions, bDisplayOutdated, bGroupByCategory);
		}

		private void GetFactories(Type typeFactory)
		{
			Guid[] factories = ComponentManager.Singleton.PlugInCache.GetTypes(typeFactory.FullName, null);
			// A factory that fails to instantiate is only written to debug output and skipped. The
			// remaining factories are still loaded.
			foreach(Guid factory in factories)
			{
				try
				{
					_alFactories.Add(ComponentManager.Singleton.CreateInstance(factory));
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(base.GetType().Name + " - Could not create factory: " + ex.Message);
				}
			}
		}
		
		private MiscellaneousDeviceCategoryNode GetOrCreateMiscellaneousDeviceCategoryNode()
		{
            // Created on first use and placed at root index 0. RemoveGroupNodeIfEmpty resets the
            // field when the node is removed.
            if (_miscellaneousDeviceCategoryNode == null)
            {
                _miscellaneousDeviceCategoryNode = new MiscellaneousDeviceCategoryNode();
                UnderlyingModel.InsertRootNode(0, _miscellaneousDeviceCategoryNode);
            }

			return _miscellaneousDeviceCategoryNode;
		}

		private void Refill(bool bFilterNewestVersions, bool bDisplayOutdated, bool bGroupByCategory)
		{
			// Metaobjekt des ersten im Projekt selektierten Knotens ermitteln
			IMetaObjectStub selMos = null;
			// The meta object of the first node selected in the primary project is handed to the
			// catalogue factories. It stays null when there is no project or no selection.
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			if (project != null)
			{
				ISVNode[] selNodes = project.SelectedSVNodes;
				if (selNodes != null && selNodes.Length > 0)
				{
					selMos = SystemInstances.ObjectMgr.GetMetaObjectStub(selNodes[0].ProjectHandle, selNodes[0].ObjectGuid);
				}
			}

			// _deviceNodez has to be empty before refilling, since AddDeviceNodes skips
			// identifications already present in it.
			UnderlyingModel.ClearRootNodes();
			_deviceTypeNodes.Clear();
			_deviceNodez.Clear(); 

			// Daten des Gesamten Repositories sammeln 
			// ---------------------------------------
			var allDevicesInRepository = new LList<DevicePlusSource>();
			if (_source != null)
			{
				IDeviceCollection devices;

				if (_context == null)
				{
					// With one source, every device is paired with that source.
					devices = Common.Repository.GetAllDevices(_source);
				}
				else
				{
					devices = Common.Repository.GetAllDevices(_context, _source);
				}

				Debug.Assert (devices != null);
				foreach(IDeviceDescription device in devices)
				{
					allDevicesInRepository.Add (new DevicePlusSource(device, _source));
				}
			}
			else if(_bExcludeShadowedDevices)
			{
				IDeviceCollection devices;

				if(_context == null)
				{
					devices = Common.Repository.GetAllDevices();
				}
				else
				{
					devices = Common.Repository.GetAllDevices(_context);
				}

				Debug.Assert (devices != null);
				foreach(IDeviceDescription device in devices)
				{
					allDevicesInRepository.Add (new DevicePlusSource(device, null));
				}
			}
			else
			{
				// Otherwise each source is queried separately, so a device present in two sources
				// yields two entries, each with its own source.
				IRepositorySourceCollection sources = Common.Repository.Sources; 
				Debug.Assert (sources != null);
				foreach (IRepositorySource source in sources)
				{
					IDeviceCollection devices;

					if(_context == null)
					{
						devices = Common.Repository.GetAllDevices(source);
					}
					else
					{
						devices = Common.Repository.GetAllDevices(_context, source);
					}

					Debug.Assert (devices != null);
					foreach(IDeviceDescription device in devices)
					{
						allDevicesInRepository.Add (new DevicePlusSource(device, source));
					}
				}
			}

			// Filterung
			// --------------------------
			{
				// (1) Filterregeln laut Aufrufparameter überprüfen
				var passedDevicesOfFirstLevel = new LList<DevicePlusSource>();
				foreach (var item in allDevicesInRepository)
				{
					// (1.1) nur Devices zeigen, die gefilterter Devices sind
					if (_alAllowOnlyDevices != null && _alAllowOnlyDevices.Length > 0)
					{
						bool bRemove = true;
						foreach (IDeviceIdentification id in _alAllowOnlyDevices)
						{
							if (id is IModuleIdentification 
								&& ((item.Device.DeviceIdentification is IModuleIdentification) == false
								|| ((id as IModuleIdentification).ModuleId != (item.Device.DeviceIdentification as IModuleIdentification).ModuleId)))
							{
								continue; // für ModuleIdentifications-Filter: Device erfüllt die Restriktion nicht (kein 
									// Modul oder falscher ModuleIdentifier)
							}

							if (id.Id == item.Device.DeviceIdentification.Id && id.Type == item.Device.DeviceIdentification.Type)
							{
								// kein Filter auf den VersionString angegeben oder Version passt

								if (id.Version == string.Empty || id.Version == item.Device.DeviceIdentification.Version)
									bRemove = false; 
							}
						}

						if (bRemove)
							continue;
					}

					// (1.2) versuchen, über IDeviceCatalogueFactory zu Entscheidungshoheit zu kommen 
					try
					{
                        // Factories are asked in plug-in cache order and the loop stops at the
                        // first match. Each factory sets bCurrentlyDevice, so the last factory
                        // asked decides whether the device is skipped, even when it matched it.
                        bool bFactoryMatch = false;
					    if (_alFactories.Count > 0)
					    {
						    bool bCurrentlyDevice = false;
						    foreach (IDeviceCatalogueFactory factory in _alFactories)
						    {
							    if (factory is IDeviceCatalogueFactory2)
							    {
								    bFactoryMatch = (factory as IDeviceCatalogueFactory2).Match(selMos, item.Device, item.Source, out bCurrentlyDevice,
								        _addDeviceContext);
							    }
							    else
							    {
								    bFactoryMatch = factory.Match(selMos, item.Device, item.Source, out bCurrentlyDevice);
							    }

						        if (bFactoryMatch)
									break;
						    }

						    if (bCurrentlyDevice)
							    continue;
					    }

                        // (1.3) VersionMatch prüfen 
						if (!bFactoryMatch && _versionMatch != null)
						{
                            // if its a moduleIdentification, check the moduleIdentifier-Property
                            if (_versionMatch is IModuleIdentification)
                            {
                                if (!(item.Device.DeviceIdentification is IModuleIdentification))
                                    continue;
                                IModuleIdentification modId = item.Device.DeviceIdentification as IModuleIdentification;
                                if (modId.Id == _versionMatch.Id
                                    && modId.Type == _versionMatch.Type
                                    && ((_versionMatch as IModuleIdentification).ModuleId == modId.ModuleId))
                                { // do nothing, device ist gut 									    
                                }
                                else
                                    continue; // filter out
                            }
                            else if (item.Device.DeviceIdentification.Id != _versionMatch.Id 
                                || item.Device.DeviceIdentification.Type != _versionMatch.Type)
							    continue;
						}

						// Devices marked DevDescInvalid are shown only with bDisplayOutdated.
						// Descriptions not derived from DeviceDescriptionBase are never filtered
						// here.
						if (item.Device is DeviceDescriptionBase && (item.Device as DeviceDescriptionBase).DevDescInvalid && !bDisplayOutdated)
							continue;

						passedDevicesOfFirstLevel.Add (item); 
					}
					catch{}
				}

				// (2) neueste DevDesc-Version heraussuchen und anzeigen 
				// =====================================================
				if (bFilterNewestVersions)
					FilterNewestVersions (passedDevicesOfFirstLevel);

				// in TTM einfügen
                foreach (var item in passedDevicesOfFirstLevel)
                {
                    // AddDeviceNodes still drops hidden devices and those failing the vendor or
                    // catalogue filter, after the newest-version choice.
                    AddDeviceNodes(item.Device, item.Source, bGroupByCategory);
                }
			}

			// Sorting once after all inserts keeps the comparer order regardless of insertion
			// order.
			Sort();
		}

        class DevicePlusSource
        {
            public readonly IDeviceDescription Device;
            public readonly IRepositorySource Source;
            public readonly Version Version;

            public DevicePlusSource(
              IDeviceDescription device,
              IRepositorySource source)
            {
                this.Device = device;
                this.Source = source;

                // The parsed Version is used only by FilterNewestVersions, which keeps items whose
                // Version is null under a key that includes the version string.
                this.Version = DeviceIdentification.ParseVersion(device.DeviceIdentification.Version);
            }
        }

		// finde nur die neuesten Versionen von allen Geräten 
		private static void FilterNewestVersions(LList<DevicePlusSource> list)
		{
			// Keyed by identification without version, so the greatest parsed Version per Type,
			// DeviceId and ModuleId wins. With 1.0 and 1.2 of Type=8;DeviceId=A, only 1.2 is kept.
			// On equal versions the first item stays, because the test is a strict greater-than.
			var dveiceVersions = new LDictionary<string, DevicePlusSource>();

            foreach (var item in list)
			{
				var version = item.Version;
				if (version == null)
				{
					// kann nicht aussortiert werden
					dveiceVersions[GetStringRepresentation(item.Device.DeviceIdentification, true)] = item;
					continue;
				}

				var stWithNoVersion = GetStringRepresentation(item.Device.DeviceIdentification, false);
				DevicePlusSource dpsCurrentIdVersion;
				dveiceVersions.TryGetValue(stWithNoVersion, out dpsCurrentIdVersion);
				if (dpsCurrentIdVersion == null || version > dpsCurrentIdVersion.Version)
				{
					// festlegung auf "diese" Device-Id-Version
					dveiceVersions[stWithNoVersion] = item;
				}
			}

		    list.Clear();
		    // Values come out in dictionary order; Refill calls Sort afterwards, so that order
		    // does not reach the view.
		    list.AddRange (dveiceVersions.Values);
		}

		private static string GetStringRepresentation(IDeviceIdentification deviceId, bool bIncludeVersion)
		{
			if (deviceId is IModuleIdentification)
			{
				// For example Type=8;DeviceId=A;ModuleId=M;Version=1.2, or Type=8;DeviceId=A
				// without a version.
				if (bIncludeVersion)
				    return string.Format(@"Type={0};DeviceId={1};ModuleId={2};Version={3}",
					    deviceId.Type, deviceId.Id, ((IModuleIdentification)deviceId).ModuleId, deviceId.Version);

				return string.Format(@"Type={0};DeviceId={1};ModuleId={2}",
					deviceId.Type, deviceId.Id, ((IModuleIdentification)deviceId).ModuleId);
			}
			else
			{
			    if (bIncludeVersion)
					return string.Format(@"Type={0};DeviceId={1};Version={2}", deviceId.Type, deviceId.Id, deviceId.Version);

			    return string.Format(@"Type={0};DeviceId={1}", deviceId.Type, deviceId.Id);
			}	
		}

		/// <summary>
		/// Sortiert die Knoten des Modells.
		/// </summary>
		public void Sort()
		{
			base.Sort(null, true, COMPARER);
		}

		/// <summary>
		/// Adds the <see cref="DeviceDescriptionNode"/>s for the <paramref name="device"/> from the <paramref name="source"/>,
		/// creating the group nodes as needed.
		/// </summary>
		/// <param name="device">The <see cref="IDeviceDescription">device</see> to add.</param>
		/// <param name="source">The <see cref="IRepositorySource">repository source</see> of the device.</param>
		/// <param name="bGroupByCategory">If <see langword="true"/> devices are grouped by categories or families,
		/// otherwise they are added as root nodes.</param>
		/// <returns>The nodes of the device, or <c>null</c> if the device is not displayed.</returns>
		public DeviceDescriptionNode[] AddDeviceNodes(IDeviceDescription device, IRepositorySource source, bool bGroupByCategory)
		{
			if(device == null)
				throw new ArgumentNullException ("device");
			
			// Returns null here without touching _deviceNodez, so a rejected device leaves no
			// trace in the model.
			if(device.HideInCatalogue)
				return null;

			if(_stVendor != null && device.DeviceInfo.Vendor != _stVendor)
				return null;

			if(_filter != null && !_filter.Match(device))
				return null;
					
			// An identification already in _deviceNodez gets no further nodes; the existing nodes
			// are returned instead. This is why Refill must clear _deviceNodez before adding.
			if(!this._deviceNodez.ContainsKey(device.DeviceIdentification))
			{
				this._deviceNodez[device.DeviceIdentification] = new LList<DeviceDescriptionNode>();

				var alGroupNodes = new LList<AbstractDeviceGroupNode>();
				DeviceDescriptionNode node; 
				
				if(_bVendorSpecificStructure)
				{
					if (!bGroupByCategory)
					{
						node = new DeviceDescriptionNode(null, device, source);
                        UnderlyingModel.AddRootNode(node);

						_deviceNodez[device.DeviceIdentification].Add(node);
					}
					else 
					{
						string[] astFamilies = device.DeviceInfo.Families;
						Debug.Assert (astFamilies != null);
						if(astFamilies.Length == 0)
							astFamilies = new string[] {"-1:-1"};

						foreach(string stFamily in astFamilies)
						{
							AbstractDeviceGroupNode deviceFamilyNode = GetOrCreateDeviceFamilyNode(stFamily);
							// alGroupNodes keeps a device to one node per group. Several family
							// names that resolve to the same node, or to null (unknown family,
							// added as root), still give a single node.
							if(!alGroupNodes.Contains(deviceFamilyNode))
							{
								node = new DeviceDescriptionNode(deviceFamilyNode, device, source);
								alGroupNodes.Add(deviceFamilyNode);
								_deviceNodez[device.DeviceIdentification].Add(node);
								if(deviceFamilyNode != null)
								{
									deviceFamilyNode.AddChildNode(node);

									// The child is added before GetIndex, so the event carries the
									// index the node actually got.
									RaiseInserted(new TreeTableModelEventArgs(deviceFamilyNode, deviceFamilyNode.GetIndex(node), node));
								}
								else
								{
									UnderlyingModel.AddRootNode(node);
								}			
							}
						}
					}	
				}
				else
				{
					if (!bGroupByCategory)
					{
						node = new DeviceDescriptionNode(null, device, source);												
                        UnderlyingModel.AddRootNode(node);
						
						_deviceNodez[device.DeviceIdentification].Add(node);
					}
					else
					{
						int[] aiCategories = device.DeviceInfo.Categories;
						Debug.Assert (aiCategories != null);
						// A device without categories uses category -1. Unknown category ids end
						// up in the miscellaneous node.
						if(aiCategories.Length == 0)
							aiCategories = new int[] { -1 };

						foreach (int nCategory in aiCategories)
						{
							var deviceCategoryNode = GetOrCreateDeviceCategoryNode(nCategory);
							Debug.Assert (deviceCategoryNode != null);

							if (!alGroupNodes.Contains(deviceCategoryNode))
							{
								node = new DeviceDescriptionNode(deviceCategoryNode, device, source);
								// The inserted event follows AddChildNode so the reported index is
								// the one the node now has.
								deviceCategoryNode.AddChildNode(node);
								alGroupNodes.Add(deviceCategoryNode);

								_deviceNodez[device.DeviceIdentification].Add(node);

								RaiseInserted(new TreeTableModelEventArgs(deviceCategoryNode, deviceCategoryNode.GetIndex(node), node));
							}
						}
					}
				}
			}

			return GetDeviceNodes(device.DeviceIdentification);
		}

		/// <summary>
		/// Returns the group node of the given <see cref="IDeviceCategory">device category</see>, or the
		/// <see cref="MiscellaneousDeviceCategoryNode"/> if <paramref name="deviceCategory"/> is <c>null</c>.
		/// </summary>
		/// <param name="deviceCategory">The <see cref="IDeviceCategory">Device category</see>.</param>
		/// <returns>The node for the category, or <c>null</c> if none exists.</returns>
		public AbstractDeviceGroupNode GetDeviceCategoryNode(IDeviceCategory deviceCategory)
		{
			if(deviceCategory != null)
			{
				AbstractDeviceGroupNode node;

				_deviceTypeNodes.TryGetValue(deviceCategory, out node);
			
				return node;
			}

			// Returns null if no device has needed the miscellaneous node yet.
			return _miscellaneousDeviceCategoryNode;
		}

		/// <summary>
		/// Removes the <see cref="DeviceDescriptionNode">nodes</see> of the device with the identification <paramref name="device"/>
		/// and any group nodes that become empty.
		/// </summary>
		/// <param name="device">Identification of the device to remove.</param>
		public void RemoveDeviceNodes(IDeviceIdentification device)
		{
			DeviceDescriptionNode[] nodes = GetDeviceNodes (device);

			if(nodes == null)
				return; // nothing to do
			
			foreach (DeviceDescriptionNode node in nodes)
			{
				if(node.Parent == null)
				{
					UnderlyingModel.RemoveRootNode(node);
				}
				else
				{
					AbstractDeviceGroupNode parentNode = node.ParentNode;

					// The index must be read before RemoveChildNode, because the removed event
					// reports the position the node had.
					int nIndex = parentNode.GetIndex(node);

					parentNode.RemoveChildNode(node);

					RaiseRemoved(new TreeTableModelEventArgs(parentNode, nIndex, node));

					// Removing the last device of a group also removes the group and, recursively,
					// any ancestors left empty.
					RemoveGroupNodeIfEmpty(parentNode);
				}
			}

			_deviceNodez.Remove(device);
		}

		private void RemoveGroupNodeIfEmpty (AbstractDeviceGroupNode node)
		{
			if (node.HasChildren)
				return; // not empty!
			
			// node can only be a root node

			if(node is MiscellaneousDeviceCategoryNode)
			{
				Debug.Assert(node == this._miscellaneousDeviceCategoryNode);
				
				this._miscellaneousDeviceCategoryNode = null;
				UnderlyingModel.RemoveRootNode(node);
				return;
			}

			Debug.Assert(node.Parent == null || node.Parent is AbstractDeviceGroupNode);
			AbstractDeviceGroupNode parentNode = (AbstractDeviceGroupNode) node.Parent;

			if (parentNode != null)
			{
				int nIndex = parentNode.GetIndex (node);
				parentNode.RemoveChildNode(node);
				RaiseRemoved(new TreeTableModelEventArgs(parentNode, nIndex, node));
				RemoveGroupNodeIfEmpty (parentNode); // remove the parent recursively if it is empty now
			}
			else
			{
				UnderlyingModel.RemoveRootNode(node);
			}
			
			// The lookup entry is dropped too, so a later device recreates the group node instead
			// of reusing a detached one.
			if(node is DeviceFamilyNode)
			{
				_deviceFamilyNodes.Remove(((DeviceFamilyNode)node).DeviceFamily);
			}
			else if(node is DefinedDeviceCategoryNode)
			{
				_deviceTypeNodes.Remove(((DefinedDeviceCategoryNode)node).DeviceCategory);
			}
			else 
			{
				Debug.Fail ("Unhandled group node " + node.GetType().FullName);
			}
		}
        
		/// <summary>
		/// Returns the <see cref="DeviceDescriptionNode">nodes</see> of the device with the identification <paramref name="device"/>.
		/// For version "*" the nodes of the newest matching device are returned.
		/// </summary>
		/// <param name="device">Identification of the wanted device.</param>
		/// <returns>The nodes of the device, or <c>null</c> if none are found.</returns>
		public DeviceDescriptionNode[] GetDeviceNodes(IDeviceIdentification device)
		{
			LList<DeviceDescriptionNode> deviceNodes;
			this._deviceNodez.TryGetValue(device, out deviceNodes);
			if (deviceNodes == null)
			{
				try
				{
					// For version "*" the highest version string among entries with the same Type
					// and Id is chosen. ModuleId is compared only when both identifications are
					// module identifications.
					if (device.Version == "*")
					{
						// get the newest device type in repository that we can find
						// no need to detect invalid - device version entries won't work with "*" as device id
						IDeviceIdentification newestDeviceVersionInRepository = null;
						foreach (KeyValuePair<IDeviceIdentification, LList<DeviceDescriptionNode>> node in this._deviceNodez)
						{
                            IDeviceIdentification candidate = node.Key;
                            if (candidate.Type == device.Type && candidate.Id == device.Id)
							{
								if (device is IModuleIdentification && candidate is IModuleIdentification &&
									(device as IModuleIdentification).ModuleId != (candidate as IModuleIdentification).ModuleId)
								{
									continue; // moduleId different -> wrong device
								}
								
								if (newestDeviceVersionInRepository == null ||
									newestDeviceVersionInRepository.Version.CompareTo(candidate.Version) < 0)
								{
									newestDeviceVersionInRepository = candidate;
										this._deviceNodez.TryGetValue(candidate, out deviceNodes);
								}
							}
						}
					}
					else
					{
                        // Linear scan with Equals, reached only when the direct dictionary lookup
                        // found nothing.
                        foreach (KeyValuePair<IDeviceIdentification, LList<DeviceDescriptionNode>> n1 in _deviceNodez)
                        {
                            IDeviceIdentification repositoryVersion = n1.Key;

                            if (repositoryVersion.Equals(device))
                            {
                                _deviceNodez.TryGetValue(repositoryVersion, out deviceNodes);
                            }
                        }
					}
				}
				catch
				{
				}
			}

			if(deviceNodes != null)
			{
				// A copy is returned so callers cannot change the list held in _deviceNodez.
				DeviceDescriptionNode[] nodes = new DeviceDescriptionNode[deviceNodes.Count];
				deviceNodes.CopyTo(nodes);

				return nodes;
			}

			return null;
		}

		/// <summary>
		/// The repository source whose devices are displayed, or <c>null</c> for all repository sources.
		/// </summary>
		public IRepositorySource Source
		{
			get{ return _source; }
		}

		/// <summary>
		/// Returns a value indicating whether shadowed devices are excluded.
		/// </summary>
		public bool ExcludeShadowedDevices
		{
			get{ return _bExcludeShadowedDevices; }
		}

		/// <summary>
		/// The vendor whose devices are displayed, or <c>null</c> for all vendors.
		/// </summary>
		public string Vendor
		{
			get{ return _stVendor;}
		}

		/// <summary>
		/// The catalogue filter applied to the displayed devices.
		/// </summary>
		public IDeviceCatalogueFilter Filter
		{
			get{ return _filter;}
		}

		/// <summary>
		/// <see langword="true"/>, if devices are grouped by <see cref="DeviceFamilyNode">families</see>.
		/// </summary>
		public bool VendorSpecificStructure
		{
			get{ return _bVendorSpecificStructure;}
		}		

		/// <summary>
		/// Returns the node of the <see cref="IDeviceCategory"/> with the device category ID <paramref name="nDeviceCategory"/>,
		/// creating it and its parents if needed.
		/// </summary>
		/// <param name="nDeviceCategory">Device category ID of the requested category</param>
		/// <returns>The node of the category, or the miscellaneous category node if the category is unknown.</returns>
		private AbstractDeviceGroupNode GetOrCreateDeviceCategoryNode(int nDeviceCategory)
		{
			IDeviceCategory deviceCategory = Common.Repository.GetDeviceCategory(nDeviceCategory);
			if (deviceCategory != null)
			{
				if(!_deviceTypeNodes.ContainsKey(deviceCategory))
				{
					// Same structure as the GUID overload: the parent chain is built from the root
					// down before this node is added and recorded.
					AbstractDeviceGroupNode deviceCategoryParentNode = deviceCategory.ParentDeviceCategory != Guid.Empty
						? GetOrCreateDeviceCategoryNode(deviceCategory.ParentDeviceCategory)
						: null;
					AbstractDeviceGroupNode deviceCategoryNode = new DefinedDeviceCategoryNode (deviceCategoryParentNode, deviceCategory);

					if(deviceCategoryParentNode != null)
					{
						deviceCategoryParentNode.AddChildNode(deviceCategoryNode);
						RaiseInserted(new TreeTableModelEventArgs(deviceCategoryParentNode, deviceCategoryParentNode.GetIndex(deviceCategoryNode), deviceCategoryNode));
					}
					else
					{
						UnderlyingModel.AddRootNode(deviceCategoryNode);
					}
					_deviceTypeNodes[deviceCategory] = deviceCategoryNode;
				}

				return _deviceTypeNodes[deviceCategory];
			}

			return GetOrCreateMiscellaneousDeviceCategoryNode();
		}

		/// <summary>
		/// Returns the node of the <see cref="IDeviceCategory"/> with the device category GUID <paramref name="typeGuid"/>,
		/// creating it and its parents if needed.
		/// </summary>
		/// <param name="typeGuid">GUID of the Device category of the requested category</param>
		/// <returns>The node of the category, or the miscellaneous category node if the category is unknown.</returns>
		private AbstractDeviceGroupNode GetOrCreateDeviceCategoryNode(Guid typeGuid)
		{
			IDeviceCategory deviceCategory = Common.Repository.GetDeviceCategory(typeGuid);
			if(deviceCategory != null)
			{
				if(!_deviceTypeNodes.ContainsKey(deviceCategory))
				{
					// A parent GUID that the repository does not know yields the miscellaneous
					// node, so the category is nested below it. The parent is created before the
					// child so it can be attached at once.
					AbstractDeviceGroupNode deviceCategoryParentNode = deviceCategory.ParentDeviceCategory != Guid.Empty
						? GetOrCreateDeviceCategoryNode(deviceCategory.ParentDeviceCategory)
						: null;
					AbstractDeviceGroupNode deviceCategoryNode = new DefinedDeviceCategoryNode (deviceCategoryParentNode, deviceCategory);

					if(deviceCategoryParentNode != null)
					{
						deviceCategoryParentNode.AddChildNode(deviceCategoryNode);
						RaiseInserted(new TreeTableModelEventArgs(deviceCategoryParentNode, deviceCategoryParentNode.GetIndex(deviceCategoryNode), deviceCategoryNode));
					}
					else
					{
						UnderlyingModel.AddRootNode(deviceCategoryNode);
					}

					_deviceTypeNodes[deviceCategory] = deviceCategoryNode;
				}

				return _deviceTypeNodes[deviceCategory];
			}

			return GetOrCreateMiscellaneousDeviceCategoryNode();
		}

		/// <summary>
		/// Returns the <see cref="DeviceFamilyNode"/> of the <see cref="IDeviceFamily"/> named <paramref name="stDeviceFamily"/>,
		/// creating it and its parents if needed.
		/// </summary>
		/// <param name="stDeviceFamily">The name of the requested family.</param>
		/// <returns>The node of the family, or <c>null</c> if the family is unknown.</returns>
		private AbstractDeviceGroupNode GetOrCreateDeviceFamilyNode(string stDeviceFamily)
		{
			IDeviceFamily deviceFamily = Common.Repository.GetDeviceFamily(stDeviceFamily);
			if(deviceFamily != null)
			{
				if(!_deviceFamilyNodes.ContainsKey(deviceFamily))
				{
					// A parent family that the repository does not know yields null, and this
					// family becomes a root node.
					AbstractDeviceGroupNode deviceFamilyParentNode = deviceFamily.ParentFamily != null
						? GetOrCreateDeviceFamilyNode(deviceFamily.ParentFamily)
						: null;
					AbstractDeviceGroupNode deviceFamilyNode = new DeviceFamilyNode(deviceFamilyParentNode, deviceFamily);
					if(deviceFamilyParentNode != null)
					{
						deviceFamilyParentNode.AddChildNode(deviceFamilyNode);
						RaiseInserted(new TreeTableModelEventArgs(deviceFamilyParentNode, deviceFamilyParentNode.GetIndex(deviceFamilyNode), deviceFamilyNode));
					}
					else
					{
						UnderlyingModel.AddRootNode(deviceFamilyNode);
					}
					_deviceFamilyNodes[deviceFamily] = deviceFamilyNode;
				}

				return _deviceFamilyNodes[deviceFamily];
			}

			return null;
		}	
	}

	/// <summary>
	/// Presentation of all <see cref="IRepositorySource"/>s.
	/// </summary>
	class AllRepositorySource : IRepositorySource
	{
		#region IRepositorySource Members

		public string RepositoryName
		{
			get
			{
				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EntryAllLocations");
			}
			// The name comes from resources, so assignments are ignored.
			set
			{
				//nothing
			}
		}

		public string LocationUrl
		{
			get
			{
				return null;
			}
			// There is no single location for all sources; the getter always returns null and
			// assignments are ignored.
			set
			{
				//nothing
			}
		}

		public bool Internal
		{
			get{ return true; }
		}

		#endregion

		public override string ToString()
		{
			return RepositoryName;
		}

		/// <summary>
		/// Every instance equals every other AllRepositorySource instance, which matches the
		/// constant hash code below.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == null || GetType() != obj.GetType())
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return "AllRepositorySource".GetHashCode();
		}
	}
}
