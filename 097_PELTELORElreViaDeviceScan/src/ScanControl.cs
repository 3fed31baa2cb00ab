/*
 * Shows the devices found by a bus scan beside the devices already configured under a root device.
 * The user can compare the two trees and copy, replace, delete, identify, nominate or upload
 * devices. Assigning ScannedDevices runs GetDevicesFromScan, which fills _allDevices in one of two
 * ways: a tree-capable scanner factory builds the tree, or each scanned entry is matched against
 * the device repository by ID, module ID and connector interface names. GetActualDeviceConfig
 * fills _ConfigDevices from the project's object tree. RefreshDeviceList then filters _allDevices
 * into _filteredDevices, rebuilds both tree views, recomputes _bConfigEqual and updates the
 * buttons. Scanned and configured entries are paired by list position, and the configuration
 * buttons edit _ConfigDevices in place before refreshing.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceScan
{
	/// <summary>
	///  User control to display a scan dialog - can be used in the device repository.
	/// </summary>
	public class ScanControl : System.Windows.Forms.UserControl
	{
		#region GUIDs

		/// <summary>
		/// GUID for device identification facet.
		/// </summary>
		public static readonly Guid GUID_DEVICEIDENTIFACTION = new Guid( "{05ee0b98-6639-4276-bc32-b75578b819ef}" ); // I_IDENT 2

		/// <summary>
		/// GUID for device object factory facet to access an online device.
		/// </summary>
		public static readonly Guid GUID_DEVICEOBJECTFACTORY = new Guid( "{84d12aa5-3225-473b-9df6-18af40889bdf}" ); // I_ONLINE 2

		#endregion

		#region Typable properties
		/// <summary>
		/// Scannner Factory
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IDeviceScannerFactory ScanFactory
		{
			// The factory steers most optional behaviour. IDeviceScannerTree hands tree building
			// to the factory, IScanDevdescProvider supplies description matches, and
			// IScannerBusPositionIndependent switches filtering to GUID-based pairing. Setting it
			// refreshes nothing; it takes effect at the next ScannedDevices assignment or refresh.
			get { return _factory; }
			set
			{
				_factory = value;
			}
		}

		/// <summary>
		/// Assign the root device to the dialog
		/// </summary>
		[Browsable( false )]
		public IDeviceObject RootDevice
		{
			// Needed before ScannedDevices is assigned when ExplicitCon is null, because
			// GetDevicesFromScan then reads its connectors without a null check. RefreshDeviceList
			// casts it to IDeviceObject2 and reads its driver info.
			get { return _rootdevice; }
			set { _rootdevice = value; }
		}

		/// <summary>
		/// Module type for slot device
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int ModuleType
		{
			// Passed unchanged to IdentifyNominateDevice by the Identify and Nominate handlers.
			get { return _iModuleType; }
			set { _iModuleType = value; }
		}

		/// <summary>
		/// Assign an explicit connector of the root device to show only devices, 
		/// which can be connected to this connector (for example PROFIBUS bus/master).
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IExplicitConnector ExplicitCon
		{
			// When set, this connector's Interface plus its IConnector7 additional interfaces
			// replace the root device's non-slave connectors as the interface names a scanned
			// device must offer to be placed at top level.
			get { return _excon; }
			set { _excon = value; }
		}

		/// <summary>
		/// SetGet Online device
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IOnlineDevice OnlineDevice
		{
			// Handed by ref to IdentifyNominateDevice, so an identify or nominate call may replace
			// the stored instance.
			get { return _onlinedevice; }
			set { _onlinedevice = value; }
		}

		/// <summary>
		/// Gets the subdevices of the given object
		/// </summary>
		private void GetSubObjects( IMetaObject metaobject, LList<ScannedDevice> subList, bool bEmptySlots, int iExplicitIndex )
		{
			// Depth-first walk of the project objects below metaobject. Explicit connector objects
			// add no entry of their own: their children go into the same list, tagged with the
			// connector's ID. Device objects become ScannedDevice entries whose children are
			// collected into that entry's subDevices. Objects of neither kind are skipped together
			// with their subtree. Nothing is added if no repository instance is registered.
			IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof( IDeviceRepository ).FullName );
			if (repo == null)
				return;

			foreach (Guid guid in metaobject.SubObjectGuids)
			{
				IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead( metaobject.ProjectHandle, guid );

				if (subObject != null)
				{
					LList<ScannedDevice> alToAddSubObjects = null;
					ScannedDevice scanDevice = new ScannedDevice();

					if (typeof( IExplicitConnector ).IsAssignableFrom( subObject.Object.GetType() ))
					{
						// iExplicitIndex is a parameter that is reassigned here, so once a
						// connector is met, every later sibling in this loop is also tagged with
						// its ID, not just the connector's own children.
						iExplicitIndex = ( (IConnector)( subObject.Object as IExplicitConnector ) ).ConnectorId;
						alToAddSubObjects = subList;
					}

					if (typeof( IDeviceObject ).IsAssignableFrom( subObject.Object.GetType() ))
					{
						IDeviceObject configDevice = (IDeviceObject)subObject.Object;
						int iConfigType = configDevice.DeviceIdentification.Type;

						scanDevice.iDeviceType = iConfigType;
						scanDevice.DeviceType = configDevice.DeviceInfo.Name;
						scanDevice.DeviceName = subObject.Name;
						scanDevice.iIndex = subObject.Index;
						scanDevice.iExplicitConnectorID = iExplicitIndex;
						scanDevice.devsdesc = repo.GetDevice( configDevice.DeviceIdentification );
						scanDevice.DeviceID = configDevice.DeviceIdentification.Id;
						scanDevice.guidConfig = guid;

						// Show differences activated:
						// Only for ScanControl with differences checkbox,
						// in other cases it would be overwritten later anyway.
						scanDevice.bShowDifferencesActive = true;

						// Empty slots are only kept, if the flag is set
						if ((scanDevice.devIdent != null) && (scanDevice.devIdent.Type == 0))
						{
							// Type 0 marks an empty slot. It is flagged equal so it never counts
							// as a difference, and continue drops it together with its children
							// unless empty slots were requested.
							scanDevice.bDeviceIsEqual = true;
							
							// Skip empty slots
							if (bEmptySlots == false)
								continue;
						}

						subList.Add( scanDevice );
						alToAddSubObjects = scanDevice.subDevices;
					}

					if (alToAddSubObjects != null && subObject.SubObjectGuids != null && subObject.SubObjectGuids.Length > 0)
					{
						// Children are sorted by ScanComparer, that is by iIndex and then by
						// connector ID, so positional pairing with scanned lists lines up.
						this.GetSubObjects( subObject, alToAddSubObjects, bEmptySlots, iExplicitIndex );

						//Sort subdevice list
						scanDevice.subDevices.Sort( new ScanComparer() );
					}
				}
			}
		}

		/// <summary>
		/// Gets the current device config 
		/// </summary>
		public void GetActualDeviceConfig()
		{
			// Return if no actual config can be parsed
			if (_rootdevice != null && this.RootDevice.MetaObject != null)
			{
				// Rebuilt from scratch on every call, using _bEmptySlots, which GetDevicesFromScan
				// sets once a scanned empty slot is met. Calling this after ScannedDevices is
				// assigned therefore keeps configured empty slots when the scan reported any.
				_ConfigDevices.Clear();
				this.GetSubObjects( _rootdevice.MetaObject, _ConfigDevices, _bEmptySlots, 0 );

				//Sort subdevice list
				_ConfigDevices.Sort( new ScanComparer() );
			}
		}

		/// <summary>
		/// Reteveves the list of all  not filtered devices
		/// </summary>
		public LList<ScannedDevice> Devices
		{
			// Unfiltered result of GetDevicesFromScan; ApplyFilter derives the displayed list from
			// it.
			get { return _allDevices; }
		}

		/// <summary>
		/// Reteveves the list of devices in current project configuration
		/// </summary>
		public LList<ScannedDevice> ConfigDevices
		{
			// Configured tree that the copy, change and delete buttons edit in place.
			get { return _ConfigDevices; }
		}

		/// <summary>
		/// List of scanned devices
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public LList<ScannedDevice> ScannedDevices
		{
			set
			{
				// Order matters: the raw list is stored first, then matched into _allDevices, and
				// only then handed to the view model. The trees themselves are rebuilt only by
				// RefreshDeviceList.
				_ScannedDevices = value;
				GetDevicesFromScan();
				ViewModel.ScannedDevicesInternal = ScanDialogModel.CreateScannerItemList( ScannedDevices );
			}
			get
			{
				return _ScannedDevices;
			}
		}

		/// <summary>
		/// GUI Model for creation of dialogs
		/// </summary>
		public ScanDialogModel ViewModel
		{
			set
			{
				_viewModel = value;
			}
			get
			{
				return _viewModel;
			}
		}

		/// <summary>
		/// SetGet Selected Devices
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public LList<ScannedDevice> SelectedDevices
		{
			// Returns null in comparison mode or when nothing is selected. Otherwise it returns
			// copies of every top-level node, with bShouldInserted marking which entries the
			// selection covers.
			get
			{
				// No selection for configuration check
				if ((CheckNotInProject.Checked) || (NumberSelected == 0))
					return null;

				return this.GetSelectedNodes();
			}
		}

		/// <summary>
		/// Number of selected items
		/// </summary>
		public int NumberSelected
		{
			get
			{
				return _parametersTree.SelectedNodes.Count;
			}
		}
		#endregion

		#region Private Members

		/// <summary>
		/// The first path is used when the factory implements IDeviceScannerTree: the factory
		/// builds the tree from copies of the scanned entries and the method returns early. Any
		/// exception in that path is swallowed and falls through to the second path, repository
		/// matching, which rebuilds _allDevices from _ScannedDevices.
		/// </summary>
		private void GetDevicesFromScan()
		{
			// Work on a copy of the ScannedDevices list to prevent adding of additional information
			// to the original data (which would define a second scanner type after starting the dialog
			// the second time).
			// The "CopyTo" method will not copy "iScannerType".

			if (_factory is IDeviceScannerTree)
			{
				List<IScannedDevice> scannedDevicesCopy = new List<IScannedDevice>();

				foreach (ScannedDevice scannedDevice in _ScannedDevices)
				{
					ScannedDevice scannedDeviceCopy = new ScannedDevice();

					scannedDevice.CopyTo( scannedDeviceCopy );
					scannedDevicesCopy.Add( scannedDeviceCopy );
				}

				try
				{
					// Only results that are ScannedDevice instances are kept in _allDevices; other
					// IScannedDevice implementations are dropped.
					List<IScannedDevice> newScannedDevices = ((IDeviceScannerTree)_factory).ScanDevicesToTree( scannedDevicesCopy );

					// Show the new scanned devices.
					_allDevices.Clear();
					foreach (IScannedDevice scannedDevice in newScannedDevices)
					{
						if (scannedDevice is ScannedDevice)
						{
							_allDevices.Add( scannedDevice as ScannedDevice );
						}
					}

					// Collect the "scan strings" to add them to the "original" scanned device list.
					foreach (ScannedDevice deviceWithTreeString in scannedDevicesCopy)
					{
						// Start with ID 0.
						int nID = 0;

						// Each parameter is resolved against the host parameter sets of every
						// candidate description's connectors. A hit on an IDataElement2 with a
						// base type sets the column name, editability and a running nIndex that
						// starts at 0 per device. Example: parameters A and B, each found once,
						// get 0 and 1; if A is found on two connectors it ends with 1 and B gets
						// 2.
						foreach (DeviceScanAdditionalParameters scanString in deviceWithTreeString.AdditionalParams)
						{
							foreach (IDeviceDescription devdesc in deviceWithTreeString.MultiDevDesc)
							{
								foreach (IConnector cn in devdesc.Connectors)
								{
									if (cn.HostParameterSet.Contains( scanString.lParameterID ))
									{
										IParameter param = cn.HostParameterSet.GetParameter( scanString.lParameterID );
										if (param is IDataElement2)
										{
											IDataElement2 de2 = (IDataElement2)param;
											if (de2.HasBaseType)
											{
												scanString.stColumnName = param.VisibleName;
												// Editable only when the parameter grants Full or
												// ReadWrite access; any other right makes the column
												// read-only.
												if( ( param.GetAccessRight( false ) == AccessRight.Full ) || ( param.GetAccessRight( false ) == AccessRight.ReadWrite ) )
												{
													scanString.bEditable = true;
												}
												else
												{
													scanString.bEditable = false;
												}
												scanString.nIndex = nID;
												scanString.alignment = HorizontalAlignment.Left;
												nID++;
											}
										}
									}
								}
							}
						}

						// Only device types the factory claims get factory button flags,
						// parameters and controls. Buttons are only ever switched visible here,
						// never hidden.
						if ((_factory != null) && _factory.GetMatch( deviceWithTreeString.iDeviceType ))
						{
							deviceWithTreeString.bNominateAvailable = _factory.NominateButtonAvailable( deviceWithTreeString.iDeviceType );
							deviceWithTreeString.bIdentifyAvailable = _factory.IdentifyButtonAvailable( deviceWithTreeString.iDeviceType );
							deviceWithTreeString.bUploadDescriptionAvailable = _factory.UploadDeviceDescriptionAvailable( deviceWithTreeString.iDeviceType );

							// Button "Identify" shown?
							if (deviceWithTreeString.bIdentifyAvailable == true)
								_btIdentify.Visible = true;

							// Button "Nominate" shown?
							if (deviceWithTreeString.bNominateAvailable == true)
								_btNominate.Visible = true;

							// Button "Upload" shown?
							if (deviceWithTreeString.bUploadDescriptionAvailable == true)
								_btUpload.Visible = true;

							// these parameters will be overwritten by filter stuff
							List<DeviceScanAdditionalParameters> oldParams = deviceWithTreeString.AdditionalParams;

							// The factory's parameter list replaces the scanned one. Value,
							// length, type and editability are carried over from the old entry
							// with the same lParameterID; column name and index come from the
							// factory's objects.
							deviceWithTreeString.AdditionalParams = _factory.GetAdditionalParameters( deviceWithTreeString.iDeviceType );
							if (deviceWithTreeString.AdditionalParams != null)
							{
								foreach (DeviceScanAdditionalParameters dsap in deviceWithTreeString.AdditionalParams)
								{
									dsap.factory = _factory;

									foreach (DeviceScanAdditionalParameters oldParam in oldParams)
									{
										if (oldParam.lParameterID == dsap.lParameterID)
										{
											dsap.stValue = oldParam.stValue;
											dsap.wLen = oldParam.wLen;
											dsap.wType = oldParam.wType;
											dsap.bEditable = oldParam.bEditable;
										}
									}
								}
							}

							// Controls are replaced, not appended, so repeated scans do not
							// accumulate duplicates on the entry.
							deviceWithTreeString.AdditionalControls.Clear();
							List<Control> lc = _factory.GetAdditionalControls( deviceWithTreeString.iDeviceType );
							if (lc != null)
							{
								deviceWithTreeString.AdditionalControls.AddRange( lc );
							}
						}
					}
					// Skips repository matching entirely when the factory built the tree.
					return;
				}
				catch {}
			}

			IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof( IDeviceRepository ).FullName );
			if (repo == null)
				return;

			// Cleared only after the repository lookup succeeds; if no repository is registered,
			// _allDevices keeps whatever the tree path left in it.
			this._allDevices.Clear();

			string[] rootinterfacearray = null;
			// Collects the interface names a top-level device may plug into. Example: with no
			// explicit connector, a root with a master connector offering interfaces X and Y and a
			// slave connector offering Z yields {X, Y}.
			if (this._excon != null)
			{
				LList<string> rootinterfacelist = new LList<string>();

				rootinterfacelist.Add( this._excon.Interface );
				if (_excon is IConnector7 && (_excon as IConnector7).AdditionalInterfaces.Count > 0)
				{
					foreach (string st in (_excon as IConnector7).AdditionalInterfaces)
					{
						rootinterfacelist.Add( st );
					}
				}

				rootinterfacearray = new string[rootinterfacelist.Count];
				rootinterfacelist.CopyTo( rootinterfacearray );
			}
			else
			{
				LList<string> rootinterfacelist = new LList<string>();
				foreach (IConnector cn in this._rootdevice.Connectors)
				{
					if (cn.ConnectorRole != ConnectorRole.SlaveConnector)
					{
						rootinterfacelist.Add( cn.Interface );
						if (cn is IConnector7 && (cn as IConnector7).AdditionalInterfaces.Count > 0)
						{
							foreach (string st in (cn as IConnector7).AdditionalInterfaces)
							{
								rootinterfacelist.Add( st );
							}
						}
					}
				}

				rootinterfacearray = new string[rootinterfacelist.Count];
				rootinterfacelist.CopyTo( rootinterfacearray );
			}

			// namespace issue: e.g. Basics.SysTime, look for "Systime", is not detected properly
			// because constraint "startswith" failed, so we need to have a constraint
			// comparing with and without namespaces.
			// Also other id is a problem: IO/DataExchange devices

			string[] ifarray;
			// Fetched once and searched by several passes per scanned entry.
			IDeviceCollection devices = repo.GetAllDevices();

			// The last entry placed at top level, or the top-level parent found while walking a
			// chain. Later entries that cannot attach to the root are tried as its children, so
			// the order of _ScannedDevices shapes the tree.
			ScannedDevice lastDevFound = null;

			// Counter passed to the provider; it increments only for entries that reach the
			// provider branch, that is non-empty entries when a provider exists.
			int iMatchingDevdesc = 0;

			foreach ( ScannedDevice sd in this._ScannedDevices )
			{
				IDeviceDescription foundDevdesc = null;

				// Fill list with all device descriptions of the same type
				LList<IDeviceDescription> allAndAlsoWorngOrNonsenseDevdesc = new LList<IDeviceDescription>();

				// Until the interface checks, bFound means a description was found. From the reset
				// below it means the entry has found a place in the tree.
				bool bFound = false;
				bool bInserted = false;
				LList<string[]> aliToAdd = new LList<string[]>();

				// Type 0 is an empty slot: no description is searched, and the entry is turned
				// into an "<Empty>" line further down.
				if (sd.iDeviceType == 0)
				{
					// Do not try to find suitable devices
				}
				else if ( _factory is IScanDevdescProvider )
				{
					IScanDevdescProvider provider = _factory as IScanDevdescProvider;
					// The provider returns all candidates; the last one becomes the working
					// description, and all of them become the entry's selectable descriptions.
					List<IDeviceDescription> matchingdevdescs = provider.FindMatchingDevdescs( iMatchingDevdesc++, sd.ToScannerItem() );
                    allAndAlsoWorngOrNonsenseDevdesc.Clear();
                    if (matchingdevdescs != null)
                        allAndAlsoWorngOrNonsenseDevdesc.AddRange(matchingdevdescs);

					if ( allAndAlsoWorngOrNonsenseDevdesc.Count > 0 )
					{
						foundDevdesc = allAndAlsoWorngOrNonsenseDevdesc[ allAndAlsoWorngOrNonsenseDevdesc.Count - 1 ];
						bFound = true;
					}
				}
				else
				{
					// The device ID found by a scanner may differ from the repository's ID,
					// so the repository ID is only compared by its start.
					foreach (IDeviceDescription idev in devices)
					{
						// Case-insensitive prefix match of the repository Id against the scanned
						// DeviceType, with equal type numbers. Every hit is collected, and the
						// last one in repository order wins. Example: DeviceType "ab" of type 7
						// matches Ids "AB1" and "ABC" of type 7; both are kept and "ABC" is used
						// if it comes later.
						if (idev.DeviceIdentification.Id.ToUpperInvariant().StartsWith( sd.DeviceType.ToUpperInvariant() )
							&& idev.DeviceIdentification.Type == sd.iDeviceType)
						{
							foundDevdesc = idev;
							allAndAlsoWorngOrNonsenseDevdesc.Add( idev );
							bFound = true;
						}
					}

					// If no matching device has been found, try a more generic correspondence
					// using ModuleId and not DeviceId: for the cases where we have an onling device
					// (e.g. ProfiNet), which is not in the list of known available devices
					if (bFound == false)
					{
						// With a previous device known, descriptions related to it by Id or type
						// name and sharing its type number are expanded through GetAllDevices.
						// Module identifications whose ModuleId contains the scanned DeviceType
						// are then kept.
						if (lastDevFound != null)
						{
							foreach (IDeviceDescription idev in devices)
							{
								if (idev.DeviceIdentification.Id.ToUpperInvariant().Contains( lastDevFound.DeviceID.ToUpperInvariant() )
									|| idev.DeviceIdentification.Id.ToUpperInvariant().Contains( lastDevFound.DeviceType.ToUpperInvariant() ))
								{
									if (idev.DeviceIdentification.Type == lastDevFound.iDeviceType)
									{
										IDeviceCollection devs = repo.GetAllDevices( idev.DeviceIdentification );
										foreach (IDeviceDescription dev in devs)
										{
											if (dev.DeviceIdentification is IModuleIdentification)
											{
												IModuleIdentification mi = (IModuleIdentification)dev.DeviceIdentification;

												if (mi.ModuleId.ToUpperInvariant().Contains( sd.DeviceType.ToUpperInvariant() ))
												{
													foundDevdesc = dev;
													allAndAlsoWorngOrNonsenseDevdesc.Add( dev );
												}
											}
										}
									}
								}
							}
						}
						// If still no matching device has been found, try again now with everything that's found
						else
						{
							// With no previous device, module descriptions are taken from those
							// the repository lists for the root's identification without
							// simulation. The root must implement IDeviceObject5 here.
							IDeviceIdentification rootid = ( _rootdevice as IDeviceObject5 ).DeviceIdentificationNoSimulation;
							IDeviceCollection devs = repo.GetAllDevices( rootid );
							foreach (IDeviceDescription dev in devs)
							{
								if (dev.DeviceIdentification is IModuleIdentification)
								{
									IModuleIdentification mi = (IModuleIdentification)dev.DeviceIdentification;

									if (mi.ModuleId.ToUpperInvariant().Contains( sd.DeviceType.ToUpperInvariant() ))
									{
										foundDevdesc = dev;
										allAndAlsoWorngOrNonsenseDevdesc.Add( dev );
									}
								}
							}
						}
					}
				}

				// Both interface passes compare names with exact, case-sensitive string equality.
				if ( foundDevdesc != null )
				{
					bFound = false;

					// find first matching interface
					foreach (IConnector cn in foundDevdesc.Connectors)
					{
						// First pass: if any slave connector interface of the description, main or
						// additional, is among the root interfaces, the description's [Id, Type,
						// Name] is queued and the entry will sit at top level.
						if (cn.ConnectorRole == ConnectorRole.SlaveConnector)
						{
							string[] cnifarray;
							if (cn is IConnector7)
							{
								cnifarray = new string[(cn as IConnector7).AdditionalInterfaces.Count + 1];
								cnifarray[0] = cn.Interface;
								( cn as IConnector7 ).AdditionalInterfaces.CopyTo( cnifarray, 1 );
							}
							else
							{
								cnifarray = new string[1];
								cnifarray[0] = cn.Interface;
							}

							if (!bFound)
							{
								foreach (string st in cnifarray)
								{
									string interfacename = st;
									if (rootinterfacearray != null)
									{
										foreach (string ifstring in rootinterfacearray)
										{
											if (ifstring == interfacename)
											{
												ifarray = new string[] 
												{ 
													foundDevdesc.DeviceIdentification.Id, 
													foundDevdesc.DeviceIdentification.Type.ToString(),
													foundDevdesc.DeviceInfo.Name
												};
												aliToAdd.Add( ifarray );
												bFound = true;
												break;
											}
										}
									}
									if (bFound) break;
								}
							}
						}
						if (bFound) break;
					}

					// Second pass for devices that cannot plug into the root directly. It tries
					// the root interfaces again, then the master connectors of the previous
					// top-level device, and finally any master connector in the repository.
					if (!bFound)
					{
						// if not found, search interface of children
						foreach(IConnector cn in foundDevdesc.Connectors)
						{
							if (cn.ConnectorRole == ConnectorRole.SlaveConnector)
							{
								string[] cnifarray;
								if (cn is IConnector7)
								{
									cnifarray = new string[(cn as IConnector7).AdditionalInterfaces.Count + 1];
									cnifarray[0] = cn.Interface;
									( cn as IConnector7 ).AdditionalInterfaces.CopyTo( cnifarray, 1 );
								}
								else
								{
									cnifarray = new string[1];
									cnifarray[0] = cn.Interface;
								}
								foreach (string st in cnifarray)
								{
									string interfacename = st;
									if (rootinterfacearray != null)
									{
										foreach (string ifstring in rootinterfacearray)
										{
											if (ifstring == interfacename && !bFound)
											{
												ifarray = new string[] 
												{ 
													foundDevdesc.DeviceIdentification.Id, 
													foundDevdesc.DeviceIdentification.Type.ToString(),
													foundDevdesc.DeviceInfo.Name
												};
												aliToAdd.Add( ifarray );
												bFound = true;
												break;
											}
										}
									}

									// The previous top-level device's description is looked up by
									// exact Id. If one of its master connector interfaces matches,
									// the entry is placed under that device (bInserted) and the
									// master's triple is queued.
									if (!bFound && lastDevFound != null)
									{
										//find master devicedesc
										foreach (IDeviceDescription idevd in devices)
										{
											if (idevd.DeviceIdentification.Id == lastDevFound.DeviceID)
											{
												//find interface
												foreach (IConnector cnif in idevd.Connectors)
												{
													if (cnif.ConnectorRole == ConnectorRole.MasterConnector)
													{
														string[] cnifarray2;
														if (cnif is IConnector7)
														{
															cnifarray2 = new string[(cnif as IConnector7).AdditionalInterfaces.Count + 1];
															cnifarray2[0] = cnif.Interface;
															( cnif as IConnector7 ).AdditionalInterfaces.CopyTo( cnifarray2, 1 );
														}
														else
														{
															cnifarray2 = new string[1];
															cnifarray2[0] = cnif.Interface;
														}

														foreach (string st2 in cnifarray2)
														{
															if (st2 == interfacename)
															{
																bFound = true;
																bInserted = true;
																ifarray = new string[] 
																{ 
																	idevd.DeviceIdentification.Id, 
																	idevd.DeviceIdentification.Type.ToString(),
																	idevd.DeviceInfo.Name
																};
																aliToAdd.Add( ifarray );
																break;
															}
														}
													}
												}
											}
											if (bFound) break;
										}
									}

									// Last resort: a repository description with a matching master
									// connector is put at the front of aliToAdd as a candidate
									// parent, and its first slave interface is noted. This branch
									// sets bString but not bFound, so the queued parent only takes
									// effect if a later connector check sets bFound.
									if (!bFound)
									{
										bool bString = false;
										foreach (IDeviceDescription idevd in devices)
										{
											foreach (IConnector cnif in idevd.Connectors)
											{
												if (cnif.ConnectorRole == ConnectorRole.MasterConnector)
												{
													string[] cnifarray2;
													if (cnif is IConnector7)
													{
														cnifarray2 = new string[(cnif as IConnector7).AdditionalInterfaces.Count + 1];
														cnifarray2[0] = cnif.Interface;
														( cnif as IConnector7 ).AdditionalInterfaces.CopyTo( cnifarray2, 1 );
													}
													else
													{
														cnifarray2 = new string[1];
														cnifarray2[0] = cnif.Interface;
													}
													foreach (string st2 in cnifarray2)
													{
														if (st2 == interfacename)
														{
															bString = true;
															ifarray = new string[] 
															{ 
																idevd.DeviceIdentification.Id, 
																idevd.DeviceIdentification.Type.ToString(),
																idevd.DeviceInfo.Name
															};
															aliToAdd.Insert( 0, ifarray );

															//Find dummy connector
															bool bSlaveFound = false;
															foreach (IConnector cn2 in idevd.Connectors)
															{
																if (cn2.ConnectorRole == ConnectorRole.SlaveConnector)
																{
																	interfacename = cn2.Interface;
																	bSlaveFound = true;
																	break;
																}
															}

															// If the matching master has no slave connector, the
															// search moves on to the next repository
															// description. Several candidate parents can
															// therefore be put at the front of the queue.
															if (bSlaveFound || bFound) break;
															goto NextDummy;
														}
													}
												}
											}

											if (bString) break;
											NextDummy:;
										}

										if (bString) break;
									}

									if (bFound) break;
								}
							}

							if (bFound) break;
						}
					}
				}

				// Create a scanned device entry for an empty slot.
				ScannedDevice scanSlot = null;

				// Empty slots are always emitted, whatever was matched, and set _bEmptySlots for
				// later configuration reads. The entry's index is its position in the target list.
				if (sd.iDeviceType == 0)
				{
					this._bEmptySlots = true;

					// Create an "empty slot" entry
					scanSlot = new ScannedDevice();
					sd.CopyTo( scanSlot );

					scanSlot.DeviceName = "<Empty>";
					scanSlot.DeviceID = String.Empty;
					scanSlot.iDeviceType = 0;
					scanSlot.devIdent = new EmptySlotIdentification();
					scanSlot.DeviceType = scanSlot.DeviceName;

					if ( bInserted )
					{
						scanSlot.iIndex = lastDevFound.subDevices.Count;

						// Add it into the list
						lastDevFound.subDevices.Add( scanSlot );
					}
					else
					{
						scanSlot.iIndex = this._allDevices.Count;

						// Add it into the list
						this._allDevices.Add( scanSlot );

						lastDevFound = scanSlot;
					}

					continue;
				}

				if (bFound)
				{
					//insert devD
					if ( aliToAdd.Count > 1 )
					{
						// Several queued triples form a path from a top-level parent down to the
						// device. Each level is looked up by DeviceID and created from its triple
						// when missing. The last triple is always created fresh, so no scanned
						// fields of sd are copied into it.
						LList<ScannedDevice> alDevs = this._allDevices;

						for ( int iRun = 0; iRun < aliToAdd.Count; iRun++ )
						{
							bool bFoundDev = false;

							// Example: queue [[M,5,"Master"],[D,7,"Dev"]] with _allDevices holding
							// an entry whose DeviceID is M. Run 0 descends into that entry and
							// makes it lastDevFound; run 1 appends a new type-7 entry for D under
							// it.
							if ( iRun < aliToAdd.Count - 1 )
							{
								foreach ( ScannedDevice sdList in alDevs )
								{
									string[] ifArr = aliToAdd[ iRun ];
									string devId = ifArr[0];

									if ( sdList.DeviceID == devId )
									{
										alDevs = sdList.subDevices;
										bFoundDev = true;

										if ( iRun == 0 )
											lastDevFound = sdList;
									}
								}
							}

							if ( !bFoundDev )
							{
								// A parent device which has not been found is inserted from the repository
								scanSlot = new ScannedDevice();

								string[] ifArr = aliToAdd[ iRun ];
								scanSlot.DeviceType = ifArr[2];
								scanSlot.DeviceID = ifArr[0];
								// The type was written with Type.ToString, so parsing restores it;
								// on failure the type stays 0.
								Int32.TryParse( ifArr[1], out scanSlot.iDeviceType );

								// Repository names are turned into IEC identifiers so that the
								// created entry gets a valid instance name.
								string strName = ScannedDevice.BuildIecIdentifier( scanSlot.DeviceType );
								scanSlot.DeviceName = strName;
								scanSlot.iIndex = alDevs.Count;

								alDevs.Add( scanSlot );
								alDevs = scanSlot.subDevices;
							}
						}
					}
					else
					{
						// A single triple means a direct placement. The scanned data is copied,
						// then type name, ID and type number are overridden from the chosen
						// description.
						scanSlot = new ScannedDevice();
						sd.CopyTo( scanSlot );

						if (foundDevdesc != null)
						{
							scanSlot.DeviceType = foundDevdesc.DeviceInfo.Name;
							scanSlot.DeviceID = foundDevdesc.DeviceIdentification.Id;
							scanSlot.iDeviceType = foundDevdesc.DeviceIdentification.Type;
							string stTmp = ScannedDevice.BuildIecIdentifier( foundDevdesc.DeviceInfo.Name );
							// A non-empty default instance name from IDeviceInfo2 takes priority
							// over the device info name; both go through BuildIecIdentifier.
							IDeviceInfo2 di2 = foundDevdesc.DeviceInfo as IDeviceInfo2;
							if (di2 != null)
							{
								string stInstance = di2.DefaultInstanceName;
								if (!string.IsNullOrEmpty( stInstance ))
									stTmp = ScannedDevice.BuildIecIdentifier( stInstance );
							}
							scanSlot.DeviceName = stTmp;
						}

						// Attached under lastDevFound when the second pass matched its master
						// connector. Otherwise the entry is appended at top level and becomes the
						// next lastDevFound.
						if ( bInserted )
						{
							scanSlot.iIndex = lastDevFound.subDevices.Count;
							lastDevFound.subDevices.Add( scanSlot );
						}
						else
						{
							scanSlot.iIndex = this._allDevices.Count;
							this._allDevices.Add( scanSlot );

							lastDevFound = scanSlot;
						}
					}
				}
				else
				{
					// check device is top level device => we should allow the device on the top level
					// even if no description is available
					bool bIsTopLevelDevice = true;
					
					// An entry that found no place is shown as an error line when no description
					// was found, or when the description has a slave connector. A description
					// without any slave connector adds no entry in this branch.
					if (foundDevdesc != null)
					{
						foreach (IConnector cn in foundDevdesc.Connectors)
						{
							if (cn.ConnectorRole == ConnectorRole.SlaveConnector)
							{
								bIsTopLevelDevice = false;
							}
						}
					}
					else
					{
						bIsTopLevelDevice = false;
					}

					if (!bIsTopLevelDevice)
					{
						scanSlot = new ScannedDevice();
						sd.CopyTo( scanSlot );

						scanSlot.DeviceType = strings.DeviceNotFound + " " + sd.DeviceType;
						scanSlot.DeviceName = strings.DeviceAttention;
						scanSlot.iIndex = this._allDevices.Count;
						scanSlot.bDeviceError = true;
						scanSlot.iDeviceType = sd.iDeviceType;

						this._allDevices.Add( scanSlot );
					}
				}

				// With no factory, the scanned button flags are kept, all candidate descriptions
				// are attached, and parameter columns are resolved as in the tree path, numbered
				// from 0 per entry.
				if (scanSlot != null && _factory == null && sd.AdditionalParams != null &&
					allAndAlsoWorngOrNonsenseDevdesc.Count > 0)
				{
					int i = 0;
					scanSlot.bIdentifyAvailable = sd.bIdentifyAvailable;
					scanSlot.bNominateAvailable = sd.bNominateAvailable;
					scanSlot.bUploadDescriptionAvailable = sd.bUploadDescriptionAvailable;

					scanSlot.AddMultiDevDesc( allAndAlsoWorngOrNonsenseDevdesc );

					foreach (DeviceScanAdditionalParameters dsap in sd.AdditionalParams)
					{
						foreach (IDeviceDescription devdesc in allAndAlsoWorngOrNonsenseDevdesc)
						{
							foreach (IConnector cn in devdesc.Connectors)
							{
								if (cn.HostParameterSet.Contains( dsap.lParameterID ))
								{
									IParameter param = cn.HostParameterSet.GetParameter( dsap.lParameterID );
									if (param is IDataElement2)
									{
										IDataElement2 de2 = (IDataElement2)param;
										if (de2.HasBaseType)
										{
											dsap.stColumnName = param.VisibleName;
											if( ( param.GetAccessRight( false ) == AccessRight.Full ) || ( param.GetAccessRight( false ) == AccessRight.ReadWrite ) )
											{
												dsap.bEditable = true;
											}
											else
											{
												dsap.bEditable = false;
											}
											dsap.nIndex = i;
											dsap.alignment = HorizontalAlignment.Left;
											i++;
										}
									}
								}
							}
						}
					}
				}

				// For types the factory claims, its flags, parameters and controls replace the
				// defaults. Scanned values are copied into the factory's parameters by matching
				// lParameterID; editability is taken from the factory's objects.
				if ((_factory != null) && (scanSlot != null) && (_factory.GetMatch( sd.iDeviceType )) && (scanSlot != null))
				{
					scanSlot.bNominateAvailable = _factory.NominateButtonAvailable( sd.iDeviceType );
					scanSlot.bIdentifyAvailable = _factory.IdentifyButtonAvailable( sd.iDeviceType );
					scanSlot.bUploadDescriptionAvailable = _factory.UploadDeviceDescriptionAvailable( sd.iDeviceType );

					scanSlot.AddMultiDevDesc( allAndAlsoWorngOrNonsenseDevdesc );

					// Button "Identify" shown?
					if (scanSlot.bIdentifyAvailable == true)
						_btIdentify.Visible = true;

					// Button "Nominate" shown?
					if (scanSlot.bNominateAvailable == true)
						_btNominate.Visible = true;

					// Button "Upload" shown?
					if (scanSlot.bUploadDescriptionAvailable == true)
						_btUpload.Visible = true;

					scanSlot.AdditionalParams = _factory.GetAdditionalParameters( sd.iDeviceType );

					if (scanSlot.AdditionalParams != null)
					{
						foreach (DeviceScanAdditionalParameters dsap in scanSlot.AdditionalParams)
						{
							dsap.factory = _factory;

							foreach (DeviceScanAdditionalParameters scannedParam in sd.AdditionalParams)
							{
								if (scannedParam.lParameterID == dsap.lParameterID)
								{
									dsap.stValue = scannedParam.stValue;
									dsap.wLen = scannedParam.wLen;
									dsap.wType = scannedParam.wType;
								}
							}
						}
					}

					scanSlot.AdditionalControls.Clear();
					List<Control> lc = _factory.GetAdditionalControls( sd.iDeviceType );
					if (lc != null)
					{
						scanSlot.AdditionalControls.AddRange( lc );
					}
				}
			}
		}

#endregion

#region Private Fields

		/// <summary>
		/// Raw scan input; never modified by matching, which works on new entries.
		/// </summary>
		private LList<ScannedDevice> _ScannedDevices = new LList<ScannedDevice>();
		private LList<ScannedDevice> _ConfigDevices = new LList<ScannedDevice>();
		private LList<ScannedDevice> _allDevices = new LList<ScannedDevice>();
		/// <summary>
		/// Subset of _allDevices shown in the left tree, rebuilt by every ApplyFilter call.
		/// </summary>
		private LList<ScannedDevice> _filteredDevices = new LList<ScannedDevice>();

		/// <summary>
		/// A negative VendorId or DeviceId and an empty DeviceType act as wildcards in
		/// ApplySubDeviceFilter.
		/// </summary>
		private DeviceFilter _filter = new DeviceFilter();
		private IDeviceScannerFactory _factory = null;

		// RootDevice
		private IDeviceObject _rootdevice = null;
		private IExplicitConnector _excon = null;

		// Module Type (needed for scanning a device)
		private int _iModuleType;

		/// <summary>
		/// These flags are only ever combined with |=, so once a root or connector driver reports
		/// support they stay true for the life of the control.
		/// </summary>
		private bool _bRootdeviceIdentifyAvailable;
		private bool _bRootdeviceNominateAvailable;
		private bool _bRootdeviceUploadDescriptionAvailable;

		// GUI Model
		private ScanDialogModel _viewModel = new ScanDialogModel();

		/// <summary>
		/// Left-tree model for scanned devices; _configuredModel backs the right-hand configured
		/// tree.
		/// </summary>
		private DeviceScanModel _model;
		private DeviceScanModel _configuredModel;

		// Online device needed for online functions like identifiy or nominate
		private IOnlineDevice _onlinedevice = null;

		/// <summary>
		/// Expanded model nodes of the left and the right tree, saved before a refresh and matched
		/// by content afterwards.
		/// </summary>
		private LList<DeviceScanNode> _alExpanded1 = new LList<DeviceScanNode>();
		private LList<DeviceScanNode> _alExpanded2 = new LList<DeviceScanNode>();

		/// <summary>
		/// Set when a scanned empty slot is met and never cleared here; it makes
		/// GetActualDeviceConfig keep configured empty slots.
		/// </summary>
		private bool _bEmptySlots = false;

		/// <summary>
		/// False once any compared entry is unequal; it gates Copy All, Delete, Copy Before and
		/// Copy After.
		/// </summary>
		private bool _bConfigEqual = true;
#endregion

#region Designer Fields

		private System.ComponentModel.IContainer components = null;
		private Button _btUpload;
		private CheckBox checkNotInProject;
		private Button _btNominate;
		private TableLayoutPanel tableLayoutPanel1;
		private SplitContainer _splitContainer;
		private GroupBox groupBox2;
		/// <summary>
		/// Tree with the scanned devices
		/// </summary>
		public TreeTableView _parametersTree;
		private GroupBox groupBox3;
		/// <summary>
		/// Tree with the devices configured in the project
		/// </summary>
		public TreeTableView _treeConfiguredDevices;
		private Button _btChangeTo;
		private Button _btDelete;
		private Button _btCopyAll;
		private Button _btCopyBefore;
		private Button _btCopyAfter;
		private TableLayoutPanel tableLayoutPanel2;
		private TableLayoutPanel tableLayoutAdditionalControls;

#endregion

#region Constructor / Dispose

		/// <summary>
		/// Constructor
		/// </summary>
		public ScanControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Button "Identify" may not be shown initially.
			this._btIdentify.Visible = false;

			// Button "Nominate" may not be shown initially.
			this._btNominate.Visible = false;

			// Button "Upload" may not be shown initially.
			this._btUpload.Visible = false;

			// configured hidden
			this._splitContainer.Panel2Collapsed = !this.checkNotInProject.Checked;

			//surround the initialisation with empty updates in order to avoid flickering GUI
			this._parametersTree.BeginUpdate();

			// Create the tree model containing the device information.
			this._model = new DeviceScanModel( this._parametersTree );
			// Each tree gets its own model; everything later adds nodes through these models, not
			// through the views.
			this._parametersTree.Model = this._model;

			this._configuredModel = new DeviceScanModel( this._treeConfiguredDevices );
			this._treeConfiguredDevices.Model = this._configuredModel;

			// Runs with empty lists and no root device, so it mainly clears the models and sets
			// the initial button states.
			this.RefreshDeviceList();
			this._parametersTree.EndUpdate();
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

#endregion

#region Component Designer generated code

		/// <summary>
		/// Designer layout. The Identify control is a CheckBox whose checked state carries the
		/// identify on/off request, and all event handlers of the control are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ScanControl ) );
			this.checkNotInProject = new System.Windows.Forms.CheckBox();
			this._btIdentify = new System.Windows.Forms.CheckBox();
			this._btNominate = new System.Windows.Forms.Button();
			this._btUpload = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this._splitContainer = new System.Windows.Forms.SplitContainer();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this._treeConfiguredDevices = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._btChangeTo = new System.Windows.Forms.Button();
			this._btDelete = new System.Windows.Forms.Button();
			this._btCopyAll = new System.Windows.Forms.Button();
			this._btCopyBefore = new System.Windows.Forms.Button();
			this._btCopyAfter = new System.Windows.Forms.Button();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutAdditionalControls = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
			this._splitContainer.Panel1.SuspendLayout();
			this._splitContainer.Panel2.SuspendLayout();
			this._splitContainer.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkNotInProject
			// 
			resources.ApplyResources( this.checkNotInProject, "checkNotInProject" );
			this.checkNotInProject.Name = "checkNotInProject";
			this.checkNotInProject.UseVisualStyleBackColor = true;
			this.checkNotInProject.CheckedChanged += new System.EventHandler( this.checkNotInProject_CheckedChanged );
			// 
			// _btIdentify
			// 
			resources.ApplyResources( this._btIdentify, "_btIdentify" );
			this._btIdentify.Name = "_btIdentify";
			this._btIdentify.UseVisualStyleBackColor = true;
			this._btIdentify.Click += new System.EventHandler( this._btIdentify_Click );
			// 
			// _btNominate
			// 
			resources.ApplyResources( this._btNominate, "_btNominate" );
			this._btNominate.Name = "_btNominate";
			this._btNominate.UseVisualStyleBackColor = true;
			this._btNominate.Click += new System.EventHandler( this._btNominate_Click );
			// 
			// _btUpload
			// 
			resources.ApplyResources( this._btUpload, "_btUpload" );
			this._btUpload.Name = "_btUpload";
			this._btUpload.UseVisualStyleBackColor = true;
			this._btUpload.Click += new System.EventHandler( this._btUpload_Click );
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
			this.tableLayoutPanel1.Controls.Add( this._splitContainer, 0, 0 );
			this.tableLayoutPanel1.Controls.Add( this.tableLayoutPanel2, 0, 1 );
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// _splitContainer
			// 
			this.tableLayoutPanel1.SetColumnSpan( this._splitContainer, 2 );
			resources.ApplyResources( this._splitContainer, "_splitContainer" );
			this._splitContainer.Name = "_splitContainer";
			// 
			// _splitContainer.Panel1
			// 
			this._splitContainer.Panel1.Controls.Add( this.groupBox2 );
			// 
			// _splitContainer.Panel2
			// 
			this._splitContainer.Panel2.Controls.Add( this.groupBox3 );
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add( this._parametersTree );
			resources.ApplyResources( this.groupBox2, "groupBox2" );
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// _parametersTree
			// 
			resources.ApplyResources( this._parametersTree, "_parametersTree" );
			this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTree.DoNotShrinkColumnsAutomatically = false;
			this._parametersTree.ForceFocusOnClick = false;
			this._parametersTree.GridLines = true;
			this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._parametersTree.HideSelection = false;
			this._parametersTree.ImmediateEdit = true;
			this._parametersTree.Indent = 20;
			this._parametersTree.KeepColumnWidthsAdjusted = false;
			this._parametersTree.Model = null;
			this._parametersTree.MultiSelect = false;
			this._parametersTree.Name = "_parametersTree";
			this._parametersTree.OpenEditOnDblClk = true;
			this._parametersTree.ReadOnly = false;
			this._parametersTree.Scrollable = true;
			this._parametersTree.ShowLines = true;
			this._parametersTree.ShowPlusMinus = true;
			this._parametersTree.ShowRootLines = true;
			this._parametersTree.SmallImageList = null;
			this._parametersTree.AfterEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler( this._parametersTree_AfterEdit );
			this._parametersTree.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler( this._parametersTree_AfterEditAccepted );
			this._parametersTree.SelectionChanged += new System.EventHandler( this._parametersTree_SelectionChanged );
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add( this._treeConfiguredDevices );
			this.groupBox3.Controls.Add( this._btChangeTo );
			this.groupBox3.Controls.Add( this._btDelete );
			this.groupBox3.Controls.Add( this._btCopyAll );
			this.groupBox3.Controls.Add( this._btCopyBefore );
			this.groupBox3.Controls.Add( this._btCopyAfter );
			resources.ApplyResources( this.groupBox3, "groupBox3" );
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// _treeConfiguredDevices
			// 
			resources.ApplyResources( this._treeConfiguredDevices, "_treeConfiguredDevices" );
			this._treeConfiguredDevices.BackColor = System.Drawing.SystemColors.Window;
			this._treeConfiguredDevices.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeConfiguredDevices.DoNotShrinkColumnsAutomatically = false;
			this._treeConfiguredDevices.ForceFocusOnClick = false;
			this._treeConfiguredDevices.GridLines = true;
			this._treeConfiguredDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeConfiguredDevices.HideSelection = false;
			this._treeConfiguredDevices.ImmediateEdit = true;
			this._treeConfiguredDevices.Indent = 20;
			this._treeConfiguredDevices.KeepColumnWidthsAdjusted = false;
			this._treeConfiguredDevices.Model = null;
			this._treeConfiguredDevices.MultiSelect = false;
			this._treeConfiguredDevices.Name = "_treeConfiguredDevices";
			this._treeConfiguredDevices.OpenEditOnDblClk = true;
			this._treeConfiguredDevices.ReadOnly = false;
			this._treeConfiguredDevices.Scrollable = true;
			this._treeConfiguredDevices.ShowLines = true;
			this._treeConfiguredDevices.ShowPlusMinus = true;
			this._treeConfiguredDevices.ShowRootLines = true;
			this._treeConfiguredDevices.SmallImageList = null;
			this._treeConfiguredDevices.SelectionChanged += new System.EventHandler( this._treeConfiguredDevices_SelectionChanged );
			// 
			// _btChangeTo
			// 
			resources.ApplyResources( this._btChangeTo, "_btChangeTo" );
			this._btChangeTo.Name = "_btChangeTo";
			this._btChangeTo.UseVisualStyleBackColor = true;
			this._btChangeTo.Click += new System.EventHandler( this._btChangeTo_Click );
			// 
			// _btDelete
			// 
			resources.ApplyResources( this._btDelete, "_btDelete" );
			this._btDelete.Name = "_btDelete";
			this._btDelete.UseVisualStyleBackColor = true;
			this._btDelete.Click += new System.EventHandler( this._btDelete_Click );
			// 
			// _btCopyAll
			// 
			resources.ApplyResources( this._btCopyAll, "_btCopyAll" );
			this._btCopyAll.Name = "_btCopyAll";
			this._btCopyAll.UseVisualStyleBackColor = true;
			this._btCopyAll.Click += new System.EventHandler( this._btCopyAll_Click );
			// 
			// _btCopyBefore
			// 
			resources.ApplyResources( this._btCopyBefore, "_btCopyBefore" );
			this._btCopyBefore.Name = "_btCopyBefore";
			this._btCopyBefore.UseVisualStyleBackColor = true;
			this._btCopyBefore.Click += new System.EventHandler( this._btCopyBefore_Click );
			// 
			// _btCopyAfter
			// 
			resources.ApplyResources( this._btCopyAfter, "_btCopyAfter" );
			this._btCopyAfter.Name = "_btCopyAfter";
			this._btCopyAfter.UseVisualStyleBackColor = true;
			this._btCopyAfter.Click += new System.EventHandler( this._btCopyAfter_Click );
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources( this.tableLayoutPanel2, "tableLayoutPanel2" );
			this.tableLayoutPanel1.SetColumnSpan( this.tableLayoutPanel2, 2 );
			this.tableLayoutPanel2.Controls.Add( this.checkNotInProject, 4, 0 );
			this.tableLayoutPanel2.Controls.Add( this._btNominate, 3, 0 );
			this.tableLayoutPanel2.Controls.Add( this._btIdentify, 2, 0 );
			this.tableLayoutPanel2.Controls.Add( this._btUpload, 1, 0 );
			this.tableLayoutPanel2.Controls.Add( this.tableLayoutAdditionalControls, 0, 0 );
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// tableLayoutAdditionalControls
			// 
			resources.ApplyResources( this.tableLayoutAdditionalControls, "tableLayoutAdditionalControls" );
			this.tableLayoutAdditionalControls.Name = "tableLayoutAdditionalControls";
			// 
			// ScanControl
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.tableLayoutPanel1 );
			this.Name = "ScanControl";
			this.tableLayoutPanel1.ResumeLayout( false );
			this.tableLayoutPanel1.PerformLayout();
			this._splitContainer.Panel1.ResumeLayout( false );
			this._splitContainer.Panel2.ResumeLayout( false );
			((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
			this._splitContainer.ResumeLayout( false );
			this.groupBox2.ResumeLayout( false );
			this.groupBox3.ResumeLayout( false );
			this.tableLayoutPanel2.ResumeLayout( false );
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

#endregion

		/// <summary>
		/// Multi selection of the scanned devices tree
		/// </summary>
		public bool MultiSelect
		{
			get { return _parametersTree.MultiSelect; }
			set { _parametersTree.MultiSelect = value; }
		}

		/// <summary>
		/// Adjusts the columns widths after showing dialog to the contents
		/// </summary>
		public void AdjustColumnWidths( bool bAll )
		{
			// Fits every column of both trees to its content; bAll does not change the behaviour.
			for (int iRun = 0; iRun < this._parametersTree.Columns.Count; iRun++)
			{
				this._parametersTree.AdjustColumnWidth( iRun, true );
			}

			for (int iRun = 0; iRun < this._treeConfiguredDevices.Columns.Count; iRun++)
			{
				this._treeConfiguredDevices.AdjustColumnWidth( iRun, true );
			}
		}

		internal void GetExpandedNodes( LList<DeviceScanNode> alExpanded, TreeTableViewNode viewNode, TreeTableView tree )
		{
			// Post-order collection: children are visited before the node itself is added. A
			// collapsed node is neither recorded nor descended into.
			if (viewNode.Expanded)
			{
				DeviceScanNode modelNode = (DeviceScanNode)tree.GetModelNode( viewNode );

				if (modelNode != null)
				{
					if (modelNode.HasChildren)
					{
						for (int iRun = 0; iRun < modelNode.ChildCount; iRun++)
						{
							DeviceScanNode subNode = modelNode.GetChild( iRun ) as DeviceScanNode;
							if (subNode != null)
							{
								TreeTableViewNode viewSubNode = tree.GetViewNode( subNode );
								if (viewSubNode != null)
								{
									GetExpandedNodes( alExpanded, viewSubNode, tree );
								}
							}
						}
					}

					alExpanded.Add( modelNode );
				}
			}
		}

		internal void StoreExpandedNodes()
		{
			// Must run before the models are cleared; the stored nodes are old instances, so
			// restoring matches them by content.
			_alExpanded1.Clear();
			foreach (TreeTableViewNode ttn in this._parametersTree.Nodes)
			{
				GetExpandedNodes( this._alExpanded1, ttn, this._parametersTree );
			}

			_alExpanded2.Clear();
			foreach (TreeTableViewNode ttn in this._treeConfiguredDevices.Nodes)
			{
				GetExpandedNodes( this._alExpanded2, ttn, this._treeConfiguredDevices );
			}
		}

		internal void ExpandNodes( DeviceScanNode nodeToExpand, TreeTableViewNode viewNode, TreeTableView tree )
		{
			// A view node matches when devIdent compares equal with == and DeviceName is the same.
			// A match is expanded and its subtree is not searched further for that stored node;
			// sibling subtrees still are, so duplicates elsewhere expand too.
			DeviceScanNode modelNode = (DeviceScanNode)tree.GetModelNode( viewNode );

			if ((modelNode != null)
				&& (nodeToExpand.ItemData.devIdent == modelNode.ItemData.devIdent)
				&& (nodeToExpand.ItemData.DeviceName == modelNode.ItemData.DeviceName)
				)
			{
				viewNode.Expand();
				return;
			}


			if (modelNode != null)
			{
				if (modelNode.HasChildren)
				{
					for (int iRun = 0; iRun < modelNode.ChildCount; iRun++)
					{
						DeviceScanNode subNode = modelNode.GetChild( iRun ) as DeviceScanNode;
						if (subNode != null)
						{
							TreeTableViewNode viewSubNode = tree.GetViewNode( subNode );
							if (viewSubNode != null)
							{
								ExpandNodes( nodeToExpand, viewSubNode, tree );
							}
						}
					}
				}
			}
		}

		internal void RestoreExpandedNodes()
		{
			// Collapses everything first, so only the saved nodes end up expanded. EndUpdate runs
			// in finally even if matching throws.
			if (this._alExpanded1.Count > 0)
			{
				try
				{
					this._parametersTree.BeginUpdate();
					this._parametersTree.CollapseAll();

					foreach (DeviceScanNode nodeToExpand in this._alExpanded1)
					{
						foreach (TreeTableViewNode ttn in this._parametersTree.Nodes)
						{
							ExpandNodes( nodeToExpand, ttn, this._parametersTree );
						}
					}
				}
				finally
				{
					this._parametersTree.EndUpdate();
				}
			}

			if (this._alExpanded2.Count > 0)
			{
				try
				{
					this._treeConfiguredDevices.BeginUpdate();
					this._treeConfiguredDevices.CollapseAll();

					foreach (DeviceScanNode nodeToExpand in this._alExpanded2)
					{
						foreach (TreeTableViewNode ttn in this._treeConfiguredDevices.Nodes)
						{
							ExpandNodes( nodeToExpand, ttn, this._treeConfiguredDevices );
						}
					}
				}
				finally
				{
					this._treeConfiguredDevices.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Checks the found devices for multiple devicedescriptions 
		/// with different Device ID but same DeviceInfo.Name 
		/// (e.g. AX3-Controller) and checks them, if they are 
		/// already in the actual config device list
		/// </summary>
		public void CheckForMultipleDevices()
		{
			if (_allDevices.Count > 0)
				CheckForMultipleDevices( _allDevices, _ConfigDevices );
		}

		private void CheckForMultipleDevices(LList<ScannedDevice> srcList, LList<ScannedDevice> configList)
		{
			// Pairs scanned and configured entries by position at each level; scanned entries
			// beyond the configured count are skipped.
			ScannedDevice configDevice = null;
			int iRun = 0;

			foreach (ScannedDevice device in srcList)
			{
				if (configList != null && configList.Count > iRun)
				{
					configDevice = configList[iRun];
					iRun++;

					if (device.subDevices.Count > 0)
						CheckForMultipleDevices( device.subDevices, configDevice.subDevices );
					
					// When a scanned entry has several candidate descriptions, the one whose name
					// and identification equal the configured entry is selected, and the
					// configured type name, ID and name are adopted. Example: two descriptions
					// share a name but differ in ID; the configured ID decides.
					if (device.MultiDevDesc.Count > 1)
					{
						for (int iMulti = 0; iMulti < device.MultiDevDesc.Count; iMulti++)
						{
							IDeviceDescription devd = device.MultiDevDesc[iMulti];
							if (configDevice.DeviceType == devd.DeviceInfo.Name
								&& configDevice.devIdent != null
								&& configDevice.devIdent.Equals(devd.DeviceIdentification))
							{
								device.SelectMultiDevDesc( iMulti );
								device.DeviceType = configDevice.DeviceType;
								device.DeviceID = configDevice.DeviceID;
								device.DeviceName = configDevice.DeviceName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the devicelist, e.g. after selecting filters.
		/// </summary>
		public void RefreshDeviceList()
		{
			// disable new painting
			// this.SuspendLayout() will kill device designer, only use set enabled instead
			this.Enabled = false;
			// Disabling stands in for layout suspension. The finally block restores expansion and
			// re-enables the control even if a step throws.
			try
			{
				// Store expanded states
				this.StoreExpandedNodes();

				if( _rootdevice != null )
				{
					// The root must implement IDeviceObject2, its driver info and every
					// connector's driver info must be IDriverInfo3, and every connector must be
					// IConnector2; otherwise the cast throws.
					IDeviceObject2 dev2 = (IDeviceObject2)_rootdevice;

					IDriverInfo3 driver = (IDriverInfo3)dev2.DriverInfo;
					_bRootdeviceIdentifyAvailable |= driver.DeviceIdentifySupported ;
					_bRootdeviceNominateAvailable |= driver.DeviceNominateSupported ;
					_bRootdeviceUploadDescriptionAvailable |= driver.DeviceUploadDescriptionSupported ;

					foreach( IConnector conn in _rootdevice.Connectors )
					{
						driver = (IDriverInfo3)( (IConnector2)conn ).DriverInfo;
						_bRootdeviceIdentifyAvailable |= driver.DeviceIdentifySupported ;
						_bRootdeviceNominateAvailable |= driver.DeviceNominateSupported ;
						_bRootdeviceUploadDescriptionAvailable |= driver.DeviceUploadDescriptionSupported ;
					}
				}

				// enable if any driver supports it!
				this._btIdentify.Visible |= _bRootdeviceIdentifyAvailable;

				// enable if any driver supports it!
				this._btNominate.Visible |= _bRootdeviceNominateAvailable;
				
				// enable if any driver supports it!
				this._btUpload.Visible |= _bRootdeviceUploadDescriptionAvailable;


				// Remove all nodes
				this._model.ClearRootNodes();
				this._configuredModel.ClearRootNodes();

				// ApplyFilter both filters and rebuilds both tables, which relies on the models
				// having just been cleared above.
				this.ApplyFilter();
				this.AdjustColumnWidths(true);

				this._bConfigEqual = true;
				// Reset to true first, then any unequal scanned entry at any depth clears it. In
				// comparison mode, configured entries count too.
				this.CheckConfigEquality( this._filteredDevices );

				if (this.ShowDifferencesActive == true)
				{
					this.CheckConfigEquality( this._ConfigDevices );
				}
			}
			finally
			{
				// Restore expanded states
				this.RestoreExpandedNodes();

				// enable new painting
				this.Enabled = true;
			}

			// disable all first
			try
			{
				// The three target-action buttons stay disabled until the next selection change in
				// the scanned tree enables them.
				this._btIdentify.Enabled = false;
				this._btNominate.Enabled = false;
				this._btUpload.Enabled = false;
			}
			catch
			{
			}

			// Re-derives the configuration buttons from the current selections and the new
			// equality state.
			UpdateButtons();
		}

		private void CheckConfigEquality( LList<ScannedDevice> devices )
		{
			// Depth-first; this only ever clears _bConfigEqual and never sets it.
			foreach (ScannedDevice device in devices)
			{
				this.CheckConfigEquality( device.subDevices );

				if (device.bDeviceIsEqual == false)
					this._bConfigEqual = false;
			}
		}

		private void RebuildDeviceTable()
		{
			// Each tree gets its own flag, so the first unequal child in each tree is scrolled
			// into view.
			bool bFirstDifference = true;

			AddDeviceToTable( this._filteredDevices, null, ref bFirstDifference );

			bFirstDifference = true;
			AddConfigDeviceToTable( this._ConfigDevices, null, ref bFirstDifference );
		}

		private void AddDeviceToTable( LList<ScannedDevice> devices, DeviceScanNode parentnode, ref bool bFirstDifference )
		{
			foreach (ScannedDevice device in devices)
			{
				DeviceScanNode scanNode = null;

				try
				{
					// Root entries never trigger scrolling or expanding; only unequal child
					// entries do.
					if (parentnode == null)
					{
						scanNode = this._model.AddRootNode( device );
					}
					else
					{
						scanNode = this._model.AddChild( device, parentnode );

						// An unequal child expands its parent, so differences are visible without
						// user action.
						if (device.bDeviceIsEqual == false)
						{
							if (bFirstDifference == true)
							{
								this._parametersTree.GetViewNode( scanNode ).EnsureVisible( 0 );
								bFirstDifference = false;
							}

							this._parametersTree.GetViewNode( parentnode ).Expand();
						}
					}
				}
				catch {}

				// If adding a node failed, scanNode stays null and the subtree is skipped. If only
				// a view call failed, the node exists and its children are still added.
				if ((scanNode != null) && (device.subDevices.Count > 0))
				{
					this.AddDeviceToTable( device.subDevices, scanNode , ref bFirstDifference);
				}

			}
		}

		private void AddConfigDeviceToTable( LList<ScannedDevice> devices, DeviceScanNode parentnode, ref bool bFirstDiff )
		{
			foreach (ScannedDevice device in devices)
			{
				DeviceScanNode scanNode = null;
				try
				{
					if (parentnode == null)
					{
						scanNode = this._configuredModel.AddRootNode( device );
					}
					else
					{
						scanNode = this._configuredModel.AddChild( device, parentnode );

						if (device.bDeviceIsEqual == false)
						{
							if (bFirstDiff == true)
							{
								this._treeConfiguredDevices.GetViewNode( scanNode ).EnsureVisible( 0 );
								bFirstDiff = false;
							}

							this._treeConfiguredDevices.GetViewNode( parentnode ).Expand();
						}
					}
				}
				catch {}

				if ((scanNode != null) && (device.subDevices.Count > 0))
				{
					this.AddConfigDeviceToTable( device.subDevices, scanNode, ref bFirstDiff );
				}

			}
		}

		private void control_MouseClick(object sender, MouseEventArgs e)
		{
			// Fired by factory-supplied controls hooked up in ApplySubDeviceFilter. Controls are
			// matched by Text, not by reference.
			bool bFound = false;

			if (sender is Control)
			{
				foreach (ScannedDevice dev in this._allDevices)
				{
					if (dev.AdditionalControls != null)
					{
						foreach (Control c in dev.AdditionalControls)
						{
							if (c.Text == ((Control)sender).Text)
							{
								bFound = true;
							}
						}
					}
				}
				
				// Refreshes only when the sender's Text belongs to a control of some top-level
				// scanned device and to a control shown in the panel.
				if (bFound)
				{
					foreach (Control c in this.tableLayoutAdditionalControls.Controls)
					{
						if (c.Text == ((Control)sender).Text)
						{
							this.RefreshDeviceList();
						}
					}

				}

			}
		}

#region Properties

		internal bool ShowDifferencesActive
		{
			get
			{
				return this.checkNotInProject.Checked;
			}
		}

		/// <summary>
		/// Checkbox for showing the differences to the project configuration
		/// </summary>
		internal CheckBox CheckNotInProject
		{
			get
			{
				return this.checkNotInProject;
			}
		}
		/// <summary>
		/// Returns if the configuration is already up to date
		/// </summary>
		internal bool ConfigIsEqual
		{
			get
			{
				// Reflects the last RefreshDeviceList; editing actions reset equality and refresh
				// to update it.
				return this._bConfigEqual;
			}
		}

#endregion

#region Event handling
		private CheckBox _btIdentify;

		private void checkNotInProject_CheckedChanged(object sender, EventArgs e)
		{
			// Comparison mode shows the configured pane and filters by project state.
			// Multi-selection in the scanned tree is allowed only outside comparison mode, since
			// pairing uses the first selected node.
			this._splitContainer.Panel2Collapsed = ( this.checkNotInProject.Checked == false );
			this.SetFilterNotInProject( this.checkNotInProject.Checked );
			this._treeConfiguredDevices.MultiSelect = false;
			this._parametersTree.MultiSelect = ( this.checkNotInProject.Checked == false );
			this.RefreshDeviceList();
		}

		private void _parametersTree_AfterEdit(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventArgs e)
		{
			DeviceScanNode node;

			// Column 1 expects an int and every other column a string; a value of the wrong type
			// cancels the edit.
			switch(e.ColumnIndex)
			{
				case 1:
					if (!(e.Value is int))
						e.Cancel = true;
					break;
				default:
					if (!(e.Value is string))
						e.Cancel = true;
					break;
			}

			// device specific check 
			try
			{
				node = (DeviceScanNode)this._parametersTree.GetModelNode(e.Node);
							
				if (node.ItemData.AdditionalParams != null)
				{
					foreach (DeviceScanAdditionalParameters dsap in node.ItemData.AdditionalParams)
					{
						if ((dsap.nColumnIndex == e.ColumnIndex) && (dsap.factory != null))
						{
							// A factory CheckInput result of true rejects the value. Exceptions
							// are swallowed, so the type check above stands on its own.
							if (dsap.factory.CheckInput (dsap, e.Value as string) == true)
								e.Cancel = true;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the selected node
		/// </summary>
		/// <returns></returns>
		private DeviceScanNode GetSelectedNode()
		{
			DeviceScanNode node = null;

			// Returns the first selected node, or null when nothing is selected or the model node
			// is not a DeviceScanNode.
			if (this._parametersTree.SelectedNodes.Count == 0)
				return null;

			try
			{
				TreeTableViewNode vn = this._parametersTree.SelectedNodes[0];
				node = (DeviceScanNode)this._parametersTree.GetModelNode( vn );
			}
			catch
			{
				return null;
			}

			return node;
		}

		/// <summary>
		/// Returns the selected node
		/// </summary>
		/// <returns></returns>
		private DeviceScanNode GetConfigSelectedNode()
		{
			DeviceScanNode node = null;

			if (this._treeConfiguredDevices.SelectedNodes.Count == 0)
				return null;

			try
			{
				TreeTableViewNode vn = this._treeConfiguredDevices.SelectedNodes[0];
				node = (DeviceScanNode)this._treeConfiguredDevices.GetModelNode( vn );
			}
			catch
			{
				return null;
			}

			return node;
		}

		/// <summary>
		/// Get selected nodes
		/// </summary>
		/// <returns></returns>
		private LList<ScannedDevice> GetSelectedNodes()
		{
			//If nothing is selected: no copy-nodes in config tree insertion
			bool bInsertAll = false;

			// When nothing is selected, every node is marked for insertion. FillSelectionList
			// never returns null, so every top-level node yields an entry.
			if (this._parametersTree.SelectedNodes.Count == 0)
				bInsertAll = true;

			LList<ScannedDevice> alReturn = new LList<ScannedDevice>();

			foreach( TreeTableViewNode vn in this._parametersTree.Nodes )
			{
				ScannedDevice scanDev = this.FillSelectionList( null, vn, bInsertAll );

				if (scanDev != null)
					alReturn.Add( scanDev );
			}

			return alReturn;
		}

		/// <summary>
		/// Returns all selected nodes - internal for testing.
		/// </summary>
		/// <returns></returns>
		internal LList<ScannedDevice> GetSelectedDevices()
		{
			LList<ScannedDevice> alReturn = new LList<ScannedDevice>();

			foreach (TreeTableViewNode vn in this._parametersTree.SelectedNodes)
			{
				DeviceScanNode dsn = (DeviceScanNode)this._parametersTree.GetModelNode( vn );
				ScannedDevice sd = new ScannedDevice();

				dsn.ItemData.CopyTo( sd );

				alReturn.Add( sd );
			}

			return alReturn;
		}

		/// <summary>
		/// Returns the selected nodes recursive.
		/// </summary>
		/// <param name="scanDev"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private ScannedDevice FillSelectionList( ScannedDevice scanDev, TreeTableViewNode node, bool bInsertAll )
		{
			// Builds a copy of the whole subtree. An unselected node is cleared for insertion
			// unless everything is inserted, and a marked child re-marks its parent so the path to
			// it is kept.
			DeviceScanNode dsn = (DeviceScanNode)this._parametersTree.GetModelNode( node );
			ScannedDevice sd = new ScannedDevice();
			dsn.ItemData.CopyTo( sd );

			if (node.Selected == false && bInsertAll == false)
				sd.bShouldInserted = false;

			// Insert device anyway, if there is a child device selected.
			// Especially important, if the ItemData of devices is null.
			bool bChildSelected = false;

			foreach( TreeTableViewNode vn in node.Nodes )
			{
				ScannedDevice scanDevRet = this.FillSelectionList( sd, vn, bInsertAll );

				if (scanDevRet != null)
				{
					sd.subDevices.Add( scanDevRet );

					if (scanDevRet.bShouldInserted == true)
					{
						sd.bShouldInserted = true;
						bChildSelected = true;
					}
				}
			}

			// Add all sub devices, if no child device is selected but the node itself
			if ((bChildSelected == false) && (node.Selected == true))
			{
				// A selected node with no marked child marks its direct children only. Example:
				// select A over B over C; B is marked, C stays unmarked.
				foreach (ScannedDevice sdSub in sd.subDevices)
				{
					sdSub.bShouldInserted = true;
				}
			}

			return sd;
		}

		private void _parametersTree_SelectionChanged(object sender, EventArgs e)
		{
			// Informs the factory of the selected entry's parameters and mirrors the entry's
			// identify state. Each button is enabled when the entry supports it or a root driver
			// does.
			DeviceScanNode node = this.GetSelectedNode();

			if (node != null)
			{
				if (this._factory != null)
				{
					this._factory.DeviceSelectChanged( node.ItemData.AdditionalParams );
				}

				// check box Identify
				this._btIdentify.Checked = node.ItemData.bIdentifyActive;

				if (node.ItemData.bIdentifyAvailable)
					this._btIdentify.Enabled = true;
				else
					this._btIdentify.Enabled = false;

				if (node.ItemData.bNominateAvailable)
					this._btNominate.Enabled = true;
				else
					this._btNominate.Enabled = false;

				if (node.ItemData.bUploadDescriptionAvailable)
					this._btUpload.Enabled = true;
				else
					this._btUpload.Enabled = false;

				this._btIdentify.Enabled |= _bRootdeviceIdentifyAvailable;
				this._btNominate.Enabled |= _bRootdeviceNominateAvailable;
				this._btUpload.Enabled |= _bRootdeviceUploadDescriptionAvailable;

			}
			else
			{
				// check box Identify
				this._btIdentify.Enabled = false;
				this._btIdentify.Checked = false;
				
				this._btNominate.Enabled = false;
				this._btUpload.Enabled = false;

				// Call DeviceSelectionChanged, if no node is selected.
				// (to reset data on the factory-side for Canopen DS301 and PROFIBUS DP)
				if ( this._factory != null )
				{
					// An empty list is still sent, so the factory can reset its per-selection
					// data.
					this._factory.DeviceSelectChanged( new List<DeviceScanAdditionalParameters>() );
				}
			}

			UpdateButtons();
		}
		#endregion

		#region Eventhandler
		private void _btIdentify_Click(object sender, System.EventArgs e)
		{
			// Disabled during the call to block re-entry, and re-enabled in finally whether or not
			// anything is selected.
			this._btIdentify.Enabled = false;
			try
			{
				bool bDoIdentify = true;
				DeviceScanNode node = this.GetSelectedNode();

				if (node != null)
				{
					node.ItemData.bIdentifyActive = this._btIdentify.Checked;

					if (this._factory != null)
					{
						// The factory may veto the operation by returning false; without a factory
						// it always runs.
						bDoIdentify = this._factory.IdentifyButtonClicked( node.ItemData.AdditionalParams, node.ItemData.devsdesc );
					}

					if (bDoIdentify)
					{
						ScanDeviceFromTarget scanOp = new ScanDeviceFromTarget( _factory );
						// The first argument true selects identify, and the nominate handler
						// passes false. The checkbox state switches identification on or off.
						scanOp.IdentifyNominateDevice( true, _rootdevice, node.ItemData, this._btIdentify.Checked, ref this._onlinedevice, this._iModuleType );
					}
				}
				else
				{
					this._btIdentify.Checked = false;
				}

			}
			finally
			{
				this._btIdentify.Enabled = true;
			}
		}

		private void _btNominate_Click(object sender, System.EventArgs e)
		{
			this._btNominate.Enabled = false;
			try
			{
				DeviceScanNode node = this.GetSelectedNode();

				if (node != null)
				{
					bool bDoNominate = true;

					if (this._factory != null)
					{
						bDoNominate = this._factory.NominateButtonClicked( node.ItemData.AdditionalParams, node.ItemData.devsdesc );
					}

					if (bDoNominate)
					{
						ScanDeviceFromTarget scanOp = new ScanDeviceFromTarget( _factory );
						scanOp.IdentifyNominateDevice( false, _rootdevice, node.ItemData, false, ref this._onlinedevice, this._iModuleType );
					}

					// Refreshes because nomination can change the device data shown.
					this.RefreshDeviceList();
				}
			}
			finally
			{
				// Re-enabled only if a node is still selected after the refresh.
				this._btNominate.Enabled = ( this.GetSelectedNode() != null );
			}
		}

		private void _btUpload_Click(object sender, System.EventArgs e)
		{
			this._btUpload.Enabled = false;
			try
			{
				ScanDeviceFromTarget scanOp = new ScanDeviceFromTarget( _factory );

				DeviceScanNode node = this.GetSelectedNode();
				if (node == null)
					return;
				// The upload runs before the factory is told; the factory has no veto here, unlike
				// identify and nominate.
				scanOp.UploadDeviceDescription( _rootdevice, node.ItemData );

				if (_factory != null)
				{
					_factory.UploadButtonClicked( node.ItemData.AdditionalParams, node.ItemData.devsdesc );
				}

				this.RefreshDeviceList();
			}
			finally
			{
				this._btUpload.Enabled = true;
			}
		}

		#endregion

		#region Filter methods

		private void ApplySubDeviceFilter(LList<ScannedDevice> destList, LList<ScannedDevice> srcList,
			LList<ScannedDevice> configList)
		{
			// Controls the search for a suitable slave device allocation to a master (specially via node address)
			bool bPositionIndependent = false;
			// configDevice is paired by position with each scanned entry and is null once
			// configList is exhausted; position-independent matching may replace it below.
			ScannedDevice configDevice = null;
			int iRun = 0;

			// Find suitable slave allocation to a specific master
			foreach (ScannedDevice device in srcList)
			{
				if (configList != null && configList.Count > iRun)
				{
					configDevice = configList[iRun];
					iRun++;
				}
				else
				{
					configDevice = null;
				}

				// Check all found scanned devices of one type, if one ore more fit to the system configuration concerning position(independent)
				if ((_factory != null) && (_factory is IScannerBusPositionIndependent))
				{
					IScannerBusPositionIndependent fact = _factory as IScannerBusPositionIndependent;

					if (fact.BusPositionIndependent == true)
					{
						// Activate "search for suitable independent slaves"-mode
						bPositionIndependent = true;

						// Create a dictionary for faster search 
						LDictionary<Guid, ScannedDevice> dict = new LDictionary<Guid,ScannedDevice>(  );

						// Configured entries with a non-empty GUID are indexed once; a later
						// duplicate GUID is ignored. A configured entry whose GUID already appears
						// on a scanned sibling is marked equal.
						if (configList != null)
						{
							foreach (ScannedDevice scannedDevice in configList)
							{
								if (scannedDevice.guidConfig != Guid.Empty
									&& ! dict.ContainsKey( scannedDevice.guidConfig ))
								{
									foreach (ScannedDevice sdSource in srcList)
									{
										if (sdSource.guidConfig == scannedDevice.guidConfig)
										{
											scannedDevice.bDeviceIsEqual = true;
										}
									}

									dict.Add( scannedDevice.guidConfig, scannedDevice );
								}
							}
						}

						Guid[] arGuid = new Guid[dict.Count];
						dict.Keys.CopyTo( arGuid, 0 );

						// Requires a root device with a meta object whenever the factory is
						// position independent.
						int iMetaObjectHandle = this._rootdevice.MetaObject.ProjectHandle;
						ScannerDeviceItem scannerItem = device.ToScannerItem();

						// Find Guid of matching configured device model, e.g. for KNXnet/IP
						Guid guidFound = fact.FindMatchingDevice( scannerItem, iMetaObjectHandle, arGuid );

						// Guid.Empty means no match. A match overrides positional pairing, links
						// the scanned entry to that GUID, adopts the configured name and stores a
						// per-parameter equality result.
						if (guidFound != Guid.Empty)
						{
							// Search for the finding device for reference and data comparison
							foreach (ScannedDevice sdConf in configList)
							{
								if (guidFound == sdConf.guidConfig)
								{
									configDevice = sdConf;
								}
							}

							// Connect scanned device instance of a device with previous device model with the recent scanned device known by it's implementation guid
							device.guidConfig = guidFound;

							// Search in found device list to detect models, which are already added, but with detailed name of the scanned device
							if (dict.ContainsKey( guidFound ))
							{
								device.bDeviceIsEqual = true;
								dict[guidFound].bDeviceIsEqual = true;
								device.DeviceName = dict[guidFound].DeviceName;
							}

							// Perform factory independent comparison of parameters:
							// Check and display the parameters, which are different for started scan process and already configured device
							if (device.AdditionalParams != null)
							{
								foreach (DeviceScanAdditionalParameters scanParameter in device.AdditionalParams)
								{
									DeviceScanAdditionalInfo info = new DeviceScanAdditionalInfo();
									// Access: om match , opm , instance-ID config. device
									info.bValueEqualToConfig = fact.GetParameterEquality( scanParameter, iMetaObjectHandle, guidFound );
									device.AdditionalInfo[scanParameter] = info;
								}
							}
						}
					}
				}

				// Entries failing a filter are dropped together with their subtree. Example:
				// VendorId -1 and DeviceId 12 keep only entries with iProductID 12, whatever their
				// vendor.
				ScannedDevice deviceFilter = new ScannedDevice();

				#region original filter code

				if (this._filter.VendorId < 0 || this._filter.VendorId == device.iVendorId)
				{
					if (this._filter.DeviceId < 0 || this._filter.DeviceId == device.iProductID)
					{
						if ((this._filter.DeviceType == String.Empty) || (device.DeviceType.Equals( this._filter.DeviceType )))
						{
							// The filtered copy keeps a link to its source entry.
							deviceFilter.OriginDevices = device;
							device.CopyTo( deviceFilter );

							// Children are filtered against the paired configured children, or
							// with no configured list when unpaired.
							if (device.subDevices.Count > 0)
							{
								if (configDevice != null)
								{
									this.ApplySubDeviceFilter( deviceFilter.subDevices, device.subDevices,
										configDevice.subDevices );
								}
								else
								{
									this.ApplySubDeviceFilter( deviceFilter.subDevices, device.subDevices, null );
								}
							}

							if (configDevice != null)
								configDevice.bShowDifferencesActive = this._filter.NotInProject;
							
							deviceFilter.bShowDifferencesActive = this._filter.NotInProject;

							// Positional mode. With NotInProject set and matching type, type name
							// and identification, both sides are marked equal, the filtered entry
							// takes the configured name, and slot number and module type are
							// written back to the configured entry.
							if (!bPositionIndependent)
							{
								if (this._filter.NotInProject
									&& configDevice != null
									&& (configDevice.iDeviceType == device.iDeviceType)
									&& (configDevice.DeviceType == device.DeviceType)
									&& (configDevice.devIdent != null)
									&& (device.devIdent != null)
									&& (configDevice.devIdent.Equals( device.devIdent))
									)
								{
									configDevice.bDeviceIsEqual = true;
									deviceFilter.DeviceName = configDevice.DeviceName;

									// Store additional info to allow an easy rescanning/reconnection
									configDevice.iSlotnumber = deviceFilter.iSlotnumber;
									configDevice.uiModuleType = deviceFilter.uiModuleType;

									// If device has subdevices, check those
									if (deviceFilter.subDevices.Count > 0)
									{
										deviceFilter.bDeviceIsEqual = true;
										destList.Add( deviceFilter ); // Device already there
									}
									else // If no subdevices, include them
									{
										deviceFilter.bDeviceIsEqual = true;
										destList.Add( deviceFilter ); // Device already there
									}
								}
								else
								{
									// Show all devices which are not reported via GetAllDevices / extension interface
									bool bForbidden = false;
									// FilterData returning false hides the entry.
									if ((this._factory != null)
										&& (this._factory.FilterData( deviceFilter.AdditionalParams ) == false))
									{
										bForbidden = true;
									}

									if (bForbidden == false)
									{
										// Don't show models, which are already in project location
										if (configDevice != null
											&& (configDevice.iDeviceType == device.iDeviceType)
											&& (configDevice.DeviceType == device.DeviceType)
											&& (configDevice.devIdent != null)
											&& (device.devIdent != null)
											&& (configDevice.devIdent.Equals( device.devIdent ))
											)
										{
											deviceFilter.bDeviceIsEqual = true;
											deviceFilter.DeviceName = configDevice.DeviceName;
										}
										else
										{
											// A mismatch marks both sides unequal, which keeps the
											// difference visible and the copy buttons enabled.
											deviceFilter.bDeviceIsEqual = false;
											if (configDevice != null)
												configDevice.bDeviceIsEqual = false; // disable insertion
										}

										destList.Add( deviceFilter );
									}
								}
							}
							else // Add slot device
							{
								// In position-independent mode equality was already decided above;
								// only the factory's FilterData check applies.
								bool bForbidden = false;

								// Don't show models, which are not available
								if ((this._factory != null)
									&& (this._factory.FilterData( deviceFilter.AdditionalParams ) == false))
								{
									bForbidden = true;
								}

								if (bForbidden == false)
								{
									destList.Add( deviceFilter );
								}
							}

							// Create additional Control
							if (deviceFilter.AdditionalControls != null)
							{
								SuspendLayout();

								Panel controlPanel = tableLayoutPanel1;
								int iRigthmostPanelPosition = controlPanel.Location.X;

								// Sums the widths of all controls, including ones already shown,
								// plus 10 pixels each, the visible buttons and checkbox, and a
								// 30-pixel margin. Example: two 80-wide controls and a 100-wide
								// checkbox from X 0 give 90+90+110+30 = 320.
								int iRight = controlPanel.Location.X;
								foreach (Control c in deviceFilter.AdditionalControls)
								{
									iRight += c.Width + 10;

									// Check whether control already exists
									bool bFound = false;
									// A control is added once per distinct Text, in a new
									// auto-sized column, with the click handler that triggers a
									// refresh.
									foreach (Control retc in this.tableLayoutAdditionalControls.Controls)
									{
										if (retc.Text == c.Text)
										{
											bFound = true;
										}
									}

									if (!bFound)
									{
										c.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
										c.Location = new Point(iRigthmostPanelPosition, controlPanel.Height - 24 + (24 - c.Height) / 2 - 3 );
										iRigthmostPanelPosition += c.Width + 10;

										c.MouseClick += new MouseEventHandler(control_MouseClick);

										tableLayoutAdditionalControls.ColumnCount++;
										tableLayoutAdditionalControls.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
										this.tableLayoutAdditionalControls.Controls.Add( c, tableLayoutAdditionalControls.ColumnCount-1, 0 );
										c.Anchor = AnchorStyles.Top | AnchorStyles.Left;
									}
								}
								if (_btIdentify.Visible)
									iRight += _btIdentify.Width + 10;
								if (_btNominate.Visible)
									iRight += _btNominate.Width + 10;
								if (_btUpload.Visible)
									iRight += _btUpload.Width + 10;
								if (checkNotInProject.Visible)
									iRight += checkNotInProject.Width + 10;

								iRight += 30;

								// The parent form's scroll width only grows to fit, never shrinks.
								if (this.Parent is Form)
								{
									if (iRight > (this.Parent as Form).AutoScrollMinSize.Width)
									{
										(this.Parent as Form).AutoScrollMinSize = new Size( iRight, (this.Parent as Form).AutoScrollMinSize.Height );
									}
								}
	
								ResumeLayout();
							}

							// add additional columns
							if (deviceFilter.AdditionalParams != null)
							{
								// Each visible parameter is bound to a column by name; an empty
								// name becomes "Unknown". Parameters with equal names share one
								// column, and when several columns carry the name, the last one
								// found is used.
								foreach (DeviceScanAdditionalParameters tempparam in deviceFilter.AdditionalParams)
								{
									// Parameter may be hidden
									if (!tempparam.bHidden)
									{
										bool bFound = false;
										if (String.IsNullOrEmpty( tempparam.stColumnName ))
										{
											tempparam.stColumnName = "Unknown";
										}

										for (int iColnum = 0; iColnum < this._model.ColumnCount; iColnum++)
										{
											if (this._model.GetColumnName( iColnum ) == tempparam.stColumnName)
											{
												bFound = true;
												tempparam.nColumnIndex = iColnum;
											}
										}

										if (!bFound)
										{
											ITreeTableViewRenderer iTTVRender = MyLabelTreeTableViewRenderer.NormalString;

											// Depending on the parameter type, use property grid or textbox
											ITreeTableViewEditor editor = tempparam.editor as ITreeTableViewEditor;

											if (editor == null)
												editor = TextBoxTreeTableViewEditor.TextBox;

											// Uses the parameter's own editor when it is a tree
											// table editor, otherwise a text box, and then looks
											// up the index of the new column by name.
											this._model.AddColumn( tempparam.stColumnName, tempparam.alignment, iTTVRender, editor, true );

											// Search for new column ID
											for (int iColnum = 0; iColnum < this._model.ColumnCount; iColnum++)
											{
												if (this._model.GetColumnName( iColnum ) == tempparam.stColumnName)
												{
													tempparam.nColumnIndex = iColnum;
												}
											}
										}
									}
								}
							}

							#endregion
						}
					}
				}
			}
		}

		/// <summary>
		/// Apply a filter
		/// </summary>
		public void ApplyFilter()
		{
			// Runs the table rebuild even with no scanned devices, so the configured tree is still
			// shown.
			this._filteredDevices.Clear();

			// Use either "old" filter or interface-based position independent search
			if (this._allDevices.Count > 0)
			{
				this.ApplySubDeviceFilter( this._filteredDevices, this._allDevices, this._ConfigDevices );
			}

			this.RebuildDeviceTable();
		}

		/// <summary>
		/// Restes the complete filter
		/// </summary>
		public void ResetFilter()
		{
			// None of the filter setters refresh; call RefreshDeviceList afterwards.
			this._filter = new DeviceFilter();
		}

		/// <summary>
		/// Sets the filter for the device type
		/// </summary>
		/// <param name="deviceType"></param>
		public void SetFilterDeviceType(string deviceType)
		{
			this._filter.DeviceType = deviceType;
		}

		/// <summary>
		/// Sets the filter for the vendor id
		/// </summary>
		/// <param name="vendorId"></param>
		public void SetFiterVendorId(int vendorId)
		{
			this._filter.VendorId = vendorId;
		}

		/// <summary>
		/// Sets the filter for the device id
		/// </summary>
		/// <param name="deviceId"></param>
		public void SetFilterDeviceId(int deviceId)
		{
			this._filter.DeviceId = deviceId;
		}

		/// <summary>
		/// Shows only the differences to the project configuration, if set to true.
		/// </summary>
		/// <param name="set"></param>
		public void SetFilterNotInProject(bool set)
		{
			this._filter.NotInProject = set;
		}
#endregion

#region Configuration Control

		// Copy device from list to project before selected device
		private void _btCopyBefore_Click( object sender, System.EventArgs e )
		{
			// Inserts a copy of the scanned entry before the selected configured entry at whatever
			// depth it lives. Interface compatibility is checked only by UpdateButtons when
			// enabling this button.
			DeviceScanNode selNode = this.GetSelectedNode();
			DeviceScanNode configNode = this.GetConfigSelectedNode();

			if ((selNode != null) && (configNode != null))
			{
				ScannedDevice dev = new ScannedDevice();
				selNode.ItemData.CopyTo( dev );
				this.ChangeConfigDevice( this._ConfigDevices, configNode.ItemData, dev, ConfigChange.ADDBEFORE );
				// Every configured entry is marked unequal so the refresh re-derives equality from
				// scratch.
				this.ResetEquality( this._ConfigDevices );
				this.RefreshDeviceList();
			}
		}

		// Copy device from list to project after selected device
		private void _btCopyAfter_Click( object sender, System.EventArgs e )
		{
			DeviceScanNode selNode = this.GetSelectedNode();
			DeviceScanNode configNode = this.GetConfigSelectedNode();

			if ((selNode != null) && (configNode != null))
			{
				ScannedDevice dev = new ScannedDevice();
				selNode.ItemData.CopyTo( dev );

				// Order: as a sibling after the selection if the two are slave-compatible;
				// otherwise after its last child if compatible with that child; otherwise, when it
				// has no children and fits a master connector of the selection, as its first
				// child.
				if (CheckInsert( selNode.ItemData, configNode.ItemData, ConnectorRole.SlaveConnector ))
				{
					this.ChangeConfigDevice( this._ConfigDevices, configNode.ItemData, dev, ConfigChange.ADDAFTER );
				}
				else
				{
					// Copy after the last child device
					int iChilds = configNode.ItemData.subDevices.Count;

					if (iChilds > 0)
					{
						ScannedDevice devsd = configNode.ItemData.subDevices[iChilds - 1];
						if (CheckInsert( selNode.ItemData, devsd, ConnectorRole.SlaveConnector ))
						{
							this.ChangeConfigDevice( this._ConfigDevices, devsd, dev, ConfigChange.ADDAFTER );
						}
					}
					else if (CheckInsert( selNode.ItemData, configNode.ItemData, ConnectorRole.MasterConnector ))
						this.ChangeConfigDevice( this._ConfigDevices, configNode.ItemData, dev, ConfigChange.ADDUNDER );
				}

				this.ResetEquality( this._ConfigDevices );

				this.RefreshDeviceList();
			}
		}

		// Change device in project to device in list
		private void _btChangeTo_Click( object sender, System.EventArgs e )
		{
			// Copies the scanned data into the existing configured object, so its position in the
			// tree is kept. Equality is reset and the lists refreshed even when no pair is
			// selected.
			DeviceScanNode selNode = this.GetSelectedNode();
			DeviceScanNode configNode = this.GetConfigSelectedNode();

			if ((selNode != null) && (configNode != null))
				selNode.ItemData.CopyTo( configNode.ItemData );

			this.ResetEquality( this._ConfigDevices );
			this.RefreshDeviceList();
		}

		// Copy all unequal devices of the list into the path
		private void _btCopyAll_Click( object sender, System.EventArgs e )
		{
			// Replaces the whole configuration with copies of the filtered tree, all marked
			// unequal; only the top level is re-sorted.
			this._ConfigDevices.Clear();
			this.CopyConfig( this._filteredDevices, this._ConfigDevices );
			this._ConfigDevices.Sort( new ScanComparer() );
			this.RefreshDeviceList();
		}

		private void CopyConfig( LList<ScannedDevice> srcList, LList<ScannedDevice> destList )
		{
			// Deep copy; each level is marked unequal so the next comparison starts fresh.
			foreach (ScannedDevice sd in srcList)
			{
				ScannedDevice dev = new ScannedDevice();
				sd.CopyTo( dev );
				dev.bDeviceIsEqual = false;

				destList.Add( dev );

				this.CopyConfig( sd.subDevices, dev.subDevices );
			}
		}

		private void ChangeConfigDevice( LList<ScannedDevice> devices, ScannedDevice deviceToChange,
			ScannedDevice newDevice, ConfigChange action )
		{
			// Searches children before the entry itself, matching the target by Equals, and
			// applies the action to the list that holds the target.
			foreach (ScannedDevice dev in devices)
			{
				// Search in subdevices of the device
				this.ChangeConfigDevice( dev.subDevices, deviceToChange, newDevice, action );

				int index;

				// Change device with specified action
				if (dev.Equals( deviceToChange ))
				{
					// ADDUNDER changes the target's child list; the other actions change the
					// containing list.
					switch(action)
					{
						case ConfigChange.REMOVE:
							devices.Remove( deviceToChange );
							break;
						case ConfigChange.ADDAFTER:
							devices.Insert( devices.IndexOf( deviceToChange ) + 1, newDevice );
							break;
						case ConfigChange.ADDBEFORE:
							index = devices.IndexOf( deviceToChange );
							devices.Insert( index, newDevice );
							break;
						case ConfigChange.ADDUNDER:
							deviceToChange.subDevices.Add( newDevice );
							break;
					}

					// Stops iterating this list right after the change, so a modified list is not
					// enumerated further.
					break;
				}
			}
		}

		private void ResetEquality(LList<ScannedDevice> devices)
		{
			// Clears every flag at every depth, since filtering sets configured flags only in some
			// cases.
			foreach (ScannedDevice dev in devices)
			{
				this.ResetEquality( dev.subDevices );
				dev.bDeviceIsEqual = false;
			}
		}

		// Deletes the selected device
		private void _btDelete_Click( object sender, System.EventArgs e )
		{
			// Removes the selected configured entry wherever it is nested; a null newDevice is not
			// used by REMOVE.
			DeviceScanNode configNode = this.GetConfigSelectedNode();

			if (configNode != null)
			{
				this.ChangeConfigDevice( this._ConfigDevices, configNode.ItemData, null, ConfigChange.REMOVE );
				this.ResetEquality( this._ConfigDevices );
				this.RefreshDeviceList();
			}
		}

		private void _treeConfiguredDevices_SelectionChanged( object sender, EventArgs e )
		{
			this.UpdateButtons();
			this.ViewModel.UpdateSelectedConfiguredNodes( this._treeConfiguredDevices );
		}

		// check, if the the Devices can be inserted: MasterConnector inserted after SlaveConnector,
		// or SlaveConnector after MasterConnector
		private bool CheckInsert( ScannedDevice leftDevice, ScannedDevice rightDevice, ConnectorRole conrole )
		{
			// True when the left entry has a slave connector whose interface equals a connector of
			// the right entry with role conrole. Additional interfaces are compared only when both
			// connectors are IConnector7 and the main interfaces do not qualify. Both entries need
			// devIdent and devsdesc, else false.
			if ((leftDevice != null) && (rightDevice != null) 
				&& (leftDevice.devIdent != null) && (rightDevice.devIdent != null)
				&& (leftDevice.devsdesc != null) && (rightDevice.devsdesc != null))
			{
				foreach (IConnector cn in leftDevice.devsdesc.Connectors)
				{
					foreach (IConnector nextcn in rightDevice.devsdesc.Connectors)
					{
						// Example: left slave connector on interface X and right master connector
						// on X with conrole Master gives true.
						if (cn.Interface == nextcn.Interface
							&& cn.ConnectorRole == ConnectorRole.SlaveConnector
							&& nextcn.ConnectorRole == conrole)
						{
							return true;
						}
						else if (nextcn is IConnector7 && cn is IConnector7)
						{
							foreach (string st in (cn as IConnector7).AdditionalInterfaces)
							{
								foreach (string addstring in (nextcn as IConnector7).AdditionalInterfaces)
								{
									if (st == addstring)
									{
										if (cn.ConnectorRole == ConnectorRole.SlaveConnector
											&& nextcn.ConnectorRole == conrole)
										{
											return true;
										}
									}
								}
							}
						}
					}
				}
			}

			return false;
		}
		#endregion

		#region Comparer

		private class ScanComparer : IComparer<ScannedDevice>
		{
			public int Compare( ScannedDevice x, ScannedDevice y )
			{
				// Ascending by iIndex, then by explicit connector ID. Example: (2,1) sorts before
				// (2,3), which sorts before (3,0).
				if (x.iIndex == y.iIndex)
				{
					if (x.iExplicitConnectorID == y.iExplicitConnectorID)
						return 0;

					if (x.iExplicitConnectorID < y.iExplicitConnectorID)
						return -1;

					return 1;
				}

				if (x.iIndex < y.iIndex)
					return -1;

				return 1;
			}
		}

		#endregion

		#region Enum

		private enum Columns
		{
			StationName,
			DeviceType,
		}

		private enum ConfigChange
		{
			/// <summary>
			/// Actions understood by ChangeConfigDevice.
			/// </summary>
			REMOVE = 1,
			ADDAFTER = 2,
			ADDBEFORE = 3,
			ADDUNDER = 4
		}

		#endregion

		private void UpdateButtons()
		{
			bool bSelected = false;
			bool bSelectedProject = false;
			bool bCopyDeviceNodeProject = false;
			bool bChangeTo = false;
			bool bCopyAfter = false;
			bool bCopyBefore = false;
			bool bEmptySlot = false;
			bool bPositionIndependent = false;

			// bSelected holds a selection in the configured tree and bSelectedProject a selection
			// in the scanned tree.
			if( this._treeConfiguredDevices.SelectedNodes != null && 
				this._treeConfiguredDevices.SelectedNodes.Count > 0)
			{
				bSelected = true;
			}

			if( this._parametersTree.SelectedNodes != null &&
				this._parametersTree.SelectedNodes.Count > 0)
			{
				bSelectedProject = true;
			}

			if ((this._factory != null) && (this._factory is IScannerBusPositionIndependent))
				bPositionIndependent = ( this._factory as IScannerBusPositionIndependent ).BusPositionIndependent;

			DeviceScanNode selNode = this.GetSelectedNode();
			DeviceScanNode configNode = this.GetConfigSelectedNode();

			if ((selNode != null) && (configNode != null))
			{
				ScannedDevice sd = selNode.ItemData;
				ScannedDevice config = configNode.ItemData;
				
				// Replacing is offered when the type names agree and the configured entry is not
				// yet equal, when the names differ but the IDs agree, when a candidate description
				// carries the configured ID, or when either side is an empty slot.
				bCopyDeviceNodeProject = (sd.DeviceType == config.DeviceType) && !config.bDeviceIsEqual;
				bChangeTo = (sd.DeviceName != config.DeviceName) & (sd.DeviceID == config.DeviceID);

				if ((sd.DeviceName != config.DeviceName) && (sd.MultiDevDesc.Count > 1))
				{
					foreach (IDeviceDescription id in sd.MultiDevDesc)
					{
						if (id.DeviceIdentification.Id == config.DeviceID)
						{
							bChangeTo = true;
						}
					}
				}

				// Copying before requires slave-to-slave compatibility. Copying after also accepts
				// slave-to-master, which lets CopyAfter insert the device as a child.
				bCopyBefore = this.CheckInsert( sd, config, ConnectorRole.SlaveConnector );

				if (bCopyBefore == true)
					bCopyAfter = true;
				else
					bCopyAfter = this.CheckInsert( sd, config, ConnectorRole.MasterConnector );

				if (( config.devIdent != null) && (sd.devIdent != null))
					bEmptySlot = (config.devIdent.Type == 0) || (sd.devIdent.Type == 0);
			}

			// Copy All needs some difference; Delete also needs a configured selection and is
			// disabled in position-independent mode.
			this._btCopyAll.Enabled = (this._bConfigEqual == false);
			this._btDelete.Enabled = (bSelected & (this._bConfigEqual == false) & !bPositionIndependent);
			this._btChangeTo.Enabled = (bSelectedProject & bSelected & (bChangeTo | bCopyDeviceNodeProject | bEmptySlot));
			this._btCopyAfter.Enabled = bSelectedProject & bSelected & (this._bConfigEqual == false) & bCopyAfter;
			this._btCopyBefore.Enabled = bSelectedProject & bSelected & (this._bConfigEqual == false) & bCopyBefore;
		}

		private void _parametersTree_AfterEditAccepted( object sender, TreeTableViewEditEventArgs e )
		{
			// Only column 1 edits change comparison results, so only those reset equality and
			// refresh.
			if (e.ColumnIndex == 1)
			{
				this.ResetEquality( this._ConfigDevices );
				this.RefreshDeviceList();
			}
		}
	}

}
