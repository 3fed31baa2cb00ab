/*
 * Produces the ETC_CONSTANTS global constant block for an application as language-model XML, and
 * checks or creates the cyclic EtherCAT task for master devices. GetLanguageModel looks for a
 * referenced library whose name contains "IODRVETHERCAT,", then calls CalcAllData. CalcAllData
 * gets masters through getMasters, walks each master's module tree and adds up slave, SDO and FMMU
 * byte counts into the instance fields that become the constants. CheckTaskconfig finds the
 * buffered masters that share a host with a selected object, and CheckTaskForMaster finds or
 * creates the task configuration, the task named after the master, and its POU. Every lookup uses
 * the primary project's handle.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Ethercat;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Implements <see cref="ILanguageModelProvider"/>
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{6B9D2F8A-A216-4764-8CCC-BC648A3EC9BB}")]
	public partial class ETCGlobalVariable : PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
	{
		/// <summary>
		/// Application whose referenced libraries and compile context GetLanguageModel reads; the
		/// parameterless constructor leaves it as Guid.Empty.
		/// </summary>
		Guid _applicationguid;
		/// <summary>
		/// Counters rewritten by each CalcAllData call and emitted as constants by
		/// GetLanguageModel; they hold no meaningful values until CalcAllData has run.
		/// </summary>
		int _iMasters = 0;
		int _iDevCounter = 0;
		int _iSDOCounter = 0;
		int _iInputBytes = 0;
		int _iOutputBytes = 0;
		/// <summary>
		/// Cycle time set by the three-argument CheckTaskconfig; it stays set for later calls on
		/// this instance, and while it is empty CheckTaskForMaster reads the cycle time from the
		/// master connector.
		/// </summary>
		string _stCycleTime = string.Empty;
		/// <summary>
		/// Written as the id attribute of the global-interface element, so the generated interface
		/// keeps the same identity across calls.
		/// </summary>
		static Guid ETCConstantsguid = new Guid("{1D193657-FB10-4b01-99B9-7709D11D06F7}");

		/// <summary>
		/// Initializes a new instance of the <see cref="ETCGlobalVariable"/> class
		/// </summary>
		/// <param name="applicationguid"><see cref="Guid"/> of application</param>
		public ETCGlobalVariable(Guid applicationguid)
		{
			_applicationguid = applicationguid;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ETCGlobalVariable"/> class
		/// </summary>
		public ETCGlobalVariable()
		{
		}

		/// <summary>
		/// Type guids for etc objects.
		/// <seealso cref="IComponentManager.CreateInstance"/>
		/// </summary>
		public abstract class TypeGuids
		{
			/// <summary>
			/// Type guids passed to CreateObject when CheckTaskForMaster has to add a missing task
			/// or task configuration.
			/// </summary>
			public static readonly Guid TASKOBJECT = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");
			public static readonly Guid TASKCONFIGOBJECT = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");

			/// <summary>
			/// Create object for ETC object.
			/// </summary>
			/// <param name="typeguid">Guid of object</param>
			/// <returns></returns>
			public static object CreateObject(Guid typeguid)
			{
				// Returns whatever the component manager creates for the guid; callers cast the
				// result to the interface they expect.
				return ComponentManager.Singleton.CreateInstance(typeguid);
			}
		}

		/// <summary>
		/// Returns null rather than an empty array when no master is found or the project handle is
		/// negative, so callers must check for null.
		/// </summary>
		private IMetaObject[] getMasters()
		{
			ArrayList _master = new ArrayList();
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (handle >= 0)
			{
				if (ETCNotification.MasterBuffer != null)
				{
					// When the notification buffer exists, every buffered device guid is read and
					// added as a master without any type check.
					ICollection<Guid> _list = ETCNotification.MasterBuffer.DeviceGuids;
					foreach (Guid tempGuid in _list)
					{
						IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, tempGuid);												
						_master.Add(metaObject);
					}
				}
				else
				{
					// Fallback scan: for each visible application object, climb the parent chain
					// to the first visible device, then collect that device's direct children
					// whose identification type equals MASTER_TYPE.
					Guid[] allObjectGuids = SystemInstances.ObjectMgr.GetAllObjects(handle);
					foreach (Guid objectGuid in allObjectGuids)
					{
						IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, objectGuid);
						if (!(typeof(IApplicationObject).IsAssignableFrom(objectStub.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(objectStub.ObjectType)))
						{
							continue;
						}
						IMetaObjectStub tempObjectStubDevice = null;
						// The climb stops at the root, whose parent guid is empty; applications
						// with no visible device above them are skipped.
						while (objectStub.ParentObjectGuid != Guid.Empty)
						{
							objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, objectStub.ParentObjectGuid);
							if (typeof(IDeviceObject).IsAssignableFrom(objectStub.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(objectStub.ObjectType))
							{
								tempObjectStubDevice = objectStub;
								break;
							}
						}
						if (tempObjectStubDevice == null)
						{
							continue;
						}
						foreach (Guid guidSubObject in tempObjectStubDevice.SubObjectGuids)
						{
							IMetaObject moDevice = SystemInstances.ObjectMgr.GetObjectToRead(handle, guidSubObject);
							if (typeof(IDeviceObject).IsAssignableFrom(moDevice.Object.GetType()))
							{
								IDeviceObject device = (IDeviceObject)moDevice.Object;
								if (device.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
								{
									_master.Add(moDevice);
								}
							}
						}
					}
				}
			}
			// Copies the untyped ArrayList into a typed array in the same order.
			IMetaObject[] _masters;
			if (_master.Count > 0)
			{
				_masters = new IMetaObject[_master.Count];
				for (int i = 0; i < _master.Count; ++i)
				{
					_masters[i] = (IMetaObject)_master[i];
				}
				return _masters;
			}
			return null;
		}

		/// <summary>
		/// Counts SDO-like entries for one slave connector. PDO entries count only when the PDO
		/// assign or PDO config flag parses as true; the explicit SDO count is added in either
		/// case.
		/// </summary>
		private int getNumberSDOFromSlave(IConnector con)
		{
			int number = 0;
			bool bPDOUsed = false;
			bool bUsePDOAssign = false;
			bool bUsePDOConfig = false;
			string stValue;
			if (con.HostParameterSet.Contains(ETCConstants.ETC_PDOASSIGN))
			{
				stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_PDOASSIGN).Value;
				bool.TryParse(stValue, out bUsePDOAssign);
			}
			if (con.HostParameterSet.Contains(ETCConstants.ETC_PDOCONFIG))
			{
				stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_PDOCONFIG).Value;
				bool.TryParse(stValue, out bUsePDOConfig);
			}
			if (bUsePDOAssign || bUsePDOConfig)
			{
				int index = 0;
				uint ctrIndex = 0;
				bPDOUsed = false;
				// Walks RxPDO parameters at ETC_RXPDO_ENTRIES plus multiples of
				// ETX_RXPDO_INCREMENT and stops at the first missing id. A PDO counts when its
				// sync manager value is not -1. A value that fails to parse becomes 0 through
				// TryParse, so it is counted too.
				while (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + index))
				{
					IParameter param = con.HostParameterSet.GetParameter(ETCConstants.ETC_RXPDO_ENTRIES + index);
					if (param != null)
					{
						string value = param.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value;
						int sm;
						int.TryParse(value, out sm);
						if (sm != -1)
						{
							bPDOUsed = true;
							number++;
							if (bUsePDOConfig)
							{
								int index2 = 0;
								// In config mode, counts the consecutive entry parameters starting
								// two ids past the PDO parameter and adds that count plus 2. For
								// example, a PDO with three entries adds 1 + 3 + 2 = 6.
								while (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + index + 2L + index2))
								{
									index2++;
								}
								number += index2 + 2;
							}
						}
					}
					index += (int)ETCConstants.ETX_RXPDO_INCREMENT;
					ctrIndex++;
				}
				// Adds 2 once per direction when at least one PDO in that direction is used. With
				// assign only and two Rx PDOs on a sync manager, the Rx part totals 2 + 2 = 4.
				if (bPDOUsed)
				{
					number += 2;
				}
				index = 0;
				ctrIndex = 0;
				bPDOUsed = false;
				// Tx PDOs are counted the same way, starting at ETC_TXPDO_ENTRIES and stepping by
				// the same increment constant.
				while (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + index))
				{
					IParameter param = con.HostParameterSet.GetParameter(ETCConstants.ETC_TXPDO_ENTRIES + index);
					if (param != null)
					{
						string value = param.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value;
						int sm;
						int.TryParse(value, out sm);
						if (sm != -1)
						{
							bPDOUsed = true;
							number++;
							if (bUsePDOConfig)
							{
								int index2 = 0;
								while (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + index + 2L + index2))
								{
									index2++;
								}
								number += index2 + 2;
							}
						}
					}
					index += (int)ETCConstants.ETX_RXPDO_INCREMENT;
					ctrIndex++;
				}
				if (bPDOUsed)
				{
					number += 2;
				}
			}
			// Adds the configured number of explicit SDOs. A null, empty or unparsable value, or
			// any exception while reading it, adds 0.
			if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
			{
				int numberSDOCoe = 0;
				try
				{
					string stSDOCoe = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS).Value;
					if (stSDOCoe != null && stSDOCoe != "")
					{
						int.TryParse(stSDOCoe, out numberSDOCoe);
					}
				}
				catch
				{
				}
				number += numberSDOCoe;
			}
			return number;
		}

		/// <summary>
		/// FMMU count read from the base FMMU parameter. A null connector, a missing parameter, an
		/// empty value or a non-numeric value all give 0.
		/// </summary>
		private int GetNumberofFMMUs(IConnector con)
		{
			if (con == null)
				return 0;
			if (!con.HostParameterSet.Contains(ETCConstants.ETC_FMMUPARAADR))
				return 0;
			string value = con.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR).Value;
			if (value.Length == 0)
				return 0;
			int iNumber;
			int.TryParse(value, out iNumber);
			return iNumber;
		}

		/// <summary>
		/// Sums the MMU length of every FMMU whose access byte has the READ flag (for inputs) or
		/// the WRITE flag (for outputs). An FMMU with both flags counts on both sides; for example,
		/// a READ FMMU of length 4 and a WRITE FMMU of length 2 give 4 inputs and 2 outputs.
		/// </summary>
		private int getBytesFromSlave(IConnector con, bool bInputs)
		{
			IConverterFromIEC convToIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			int iBytes = 0;
			byte bytes;

			int iNumberofFMMUs = GetNumberofFMMUs(con);
			for (uint u = 1; u <= iNumberofFMMUs; u++)
			{
				// FMMU parameters are numbered base+1 to base+count. A missing id is skipped
				// instead of ending the loop.
				IParameter parameter = con.HostParameterSet.GetParameter((int)ETCConstants.ETC_FMMUPARAADR + (int)u);
				if (parameter == null)
				{
					continue;
				}
				ConvertHelper.ConvertToByte(convToIEC, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_ACCESS].Value, out bytes);
				if (bInputs)
				{
					if ((bytes & (byte) MMUAccessFlags.READ) != 0)
					{
						string value = parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value;
						UInt16 uint16;
						ConvertHelper.ConvertToUInt16(convToIEC, value, out uint16);
						iBytes += uint16;
					}
				}
				else
				{
					if ((bytes & (byte)MMUAccessFlags.WRITE) != 0)
					{
						string value = parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value;
						UInt16 uint16;
						ConvertHelper.ConvertToUInt16(convToIEC, value, out uint16);
						iBytes += uint16;
					}
				}
			}
			return iBytes;
		}

		/// <summary>
		/// Resets the public-facing counters first, so each call reflects only the current project
		/// state.
		/// </summary>
		private void CalcAllData()
		{
			// These running totals are declared outside the master loop, so they carry over from
			// one master to the next; each field keeps the largest total reached.
			int iSlaveCounter = 0;
			int iSDOCounter = 0;
			int actInputBytes = 0;
			int actOutputBytes = 0;
			_iMasters = 0;
			_iDevCounter = 0;
			_iSDOCounter = 0;
			_iInputBytes = 0;
			_iOutputBytes = 0;
			IMetaObject[] masters = getMasters();
			if (masters != null)
			{
				_iMasters = masters.Length;
				int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				for (int masterIndex = 0; masterIndex < masters.Length; ++masterIndex)
				{
					IDeviceObject deviceMaster = (IDeviceObject)masters[masterIndex].Object;
					if (deviceMaster != null)
					{
						bool bUsePDO = false;
						IConnector conMaster = null;
						// The last connector that has the LRW parameter becomes the master
						// connector, and its value decides whether input and output sizes are
						// equalised.
						foreach (IConnector con in deviceMaster.Connectors)
						{
							if (con.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USELRW))
							{
								bool.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USELRW).Value, out bUsePDO);
								conMaster = con;
							}
						}
						if (conMaster != null)
						{
							IIoModuleIterator iterator = (conMaster as IConnector5).CreateModuleIterator();
							// Iterative depth-first walk of the modules below the master
							// connector. iLevelZaehler holds the current depth relative to the
							// master, starting at 1 after the first move down.
							if (iterator.MoveToFirstChild())
							{
								int iLevelZaehler = 1;
								do
								{
									if (iterator.Current.IsConnector)
									{
										IIoModuleEditorHelper helper = iterator.Current.CreateEditorHelper();
										IConnector slaveConnector = helper.GetConnector(false);
										// Only client-role slave connectors count; connectors that
										// ETCHelper.IsEL9010 reports are excluded.
										if (slaveConnector.ModuleType == ETCConstants.SLAVE_TYPE && slaveConnector.ConnectorRole == ConnectorRole.Client && !ETCHelper.IsEL9010(slaveConnector))
										{
											iSlaveCounter++;
											iSDOCounter += getNumberSDOFromSlave(slaveConnector);
											actInputBytes += getBytesFromSlave(slaveConnector, true);
											actOutputBytes += getBytesFromSlave(slaveConnector, false);
											// With LRW, input and output totals are raised to the
											// larger of the two after every slave. For example, 10
											// in and 4 out become 10/10, then adding 2 in and 6
											// out gives 12/16, which becomes 16/16.
											if (bUsePDO)
											{
												if (actInputBytes > actOutputBytes)
												{
													actOutputBytes = actInputBytes;
												}
												else
												{
													actInputBytes = actOutputBytes;
												}
											}
										}
									}
									if (iterator.MoveToFirstChild())
									{
										iLevelZaehler++;
									}
									else
									{
										// With no child, the walk climbs until a sibling exists or
										// the depth reaches 0. The outer loop ends at depth 0,
										// back at the master connector.
										while ((false == iterator.MoveToNextSibling()) && (iLevelZaehler > 0))
										{
											iterator.MoveToParent();
											iLevelZaehler--;
										}
									}
								} while (iLevelZaehler > 0);
							}
						}
					}
					// Keeps the largest running total across masters in each output field.
					if (iSlaveCounter > _iDevCounter)
					{
						_iDevCounter = iSlaveCounter;
					}
					if (iSDOCounter > _iSDOCounter)
					{
						_iSDOCounter = iSDOCounter;
					}
					if (actInputBytes > _iInputBytes)
					{
						_iInputBytes = actInputBytes;
					}
					if (actOutputBytes > _iOutputBytes)
					{
						_iOutputBytes = actOutputBytes;
					}
				}
			}
		}

		/// <summary>
		/// Searches the sub-devices of the master's parent device for an application. It prefers
		/// the driver's IoApplication guid and accepts any application when that guid is empty. It
		/// returns the first task configuration under a matching application, or null.
		/// </summary>
		private IMetaObject GetTaskConfig(IDeviceObject masterdevice, out Guid ApplicationGuid)
		{
			ApplicationGuid = Guid.Empty;
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (masterdevice != null && ((IObject)masterdevice).MetaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject moParentDev = SystemInstances.ObjectMgr.GetObjectToRead(handle, ((IObject)masterdevice).MetaObject.ParentObjectGuid);
				if (moParentDev != null)
				{
					Guid guidIOApplication = Guid.Empty;
					if (moParentDev.Object is IDeviceObject2)
					{
						IDriverInfo2 driverInfo = (moParentDev.Object as IDeviceObject2).DriverInfo as IDriverInfo5;
						if (driverInfo != null)
						{
							guidIOApplication = driverInfo.IoApplication;
						}
					}
					
					foreach (Guid guidSubDevice in moParentDev.SubObjectGuids)
					{
						IMetaObject moSubDevice = SystemInstances.ObjectMgr.GetObjectToRead(handle, guidSubDevice);
						if (moSubDevice != null)
						{
							foreach (Guid guidSubObject in moSubDevice.SubObjectGuids)
							{
								IMetaObject moSubObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, guidSubObject);
								if (moSubObject != null)
								{
									if (typeof(IApplicationObject).IsAssignableFrom(moSubObject.Object.GetType()))
									{
										if (guidSubObject == guidIOApplication || guidIOApplication == Guid.Empty)
										{
											// ApplicationGuid is set before the task configuration
											// is found, so a caller that gets null can still use
											// it to create one under that application.
											ApplicationGuid = guidSubObject;
											foreach (Guid guidSubApplicationObject in moSubObject.SubObjectGuids)
											{
												IMetaObject moSubApplObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, guidSubApplicationObject);
												if (moSubApplObject != null)
												{
													if (typeof(ITaskConfigObject).IsAssignableFrom(moSubApplObject.Object.GetType()))
													{
														return moSubApplObject;
													}
												}
											}
										}
									}
								}
							}

						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns <see cref="IMetaObject"/> of an existing <see cref="ITaskObject"/> with a specified name.
		/// </summary>
		/// <param name="stName">name of the <see cref="ITaskObject"/></param>
		/// <param name="moTaskConfig">parent <see cref="IMetaObject"/></param>
		/// <returns>Returns <see cref="IMetaObject"/> of a <see cref="ITaskObject"/> with the specified name</returns>
		public static IMetaObject GetTask(string stName, IMetaObject moTaskConfig)
		{
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			foreach (Guid guid in moTaskConfig.SubObjectGuids)
			{
				IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guid);
				if (typeof(ITaskObject).IsAssignableFrom(objectStub.ObjectType) &&
					objectStub.Name.ToUpperInvariant() == stName.ToUpperInvariant())
				{
					return SystemInstances.ObjectMgr.GetObjectToRead(handle, objectStub.ObjectGuid);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns <see cref="IMetaObject"/> of an existing <see cref="ITaskObject"/> with a specified name.
		/// </summary>
		/// <param name="stName">name of the <see cref="ITaskObject"/></param>
		/// <param name="moTaskConfig">parent <see cref="IMetaObject"/></param>
		/// <returns>Returns <see cref="IMetaObject"/> of a <see cref="ITaskObject"/> with the specified name</returns>
		public static IMetaObject GetTaskToModify(string stName, IMetaObject moTaskConfig)
		{
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			foreach (Guid guid in moTaskConfig.SubObjectGuids)
			{
				IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guid);
				if (typeof(ITaskObject).IsAssignableFrom(objectStub.ObjectType) &&
					objectStub.Name.ToUpperInvariant() == stName.ToUpperInvariant())
				{
					return SystemInstances.ObjectMgr.GetObjectToModify(handle, objectStub.ObjectGuid);
				}
			}
			return null;
		}

		/// <summary>
		/// Checks if for ETC Master and task configuration exists
		/// </summary>
		/// <param name="bCompleteCheck">true: complete check (add parts to task configuration)</param>
		/// <param name="stCycleTime">master cycle time</param>
		/// <param name="guidObject">guid of selected item</param>
		public void CheckTaskconfig(bool bCompleteCheck, string stCycleTime, Guid guidObject)
		{
			_stCycleTime = stCycleTime;
			CheckTaskconfig(bCompleteCheck, guidObject);
		}

		/// <summary>
		/// Does nothing without a primary project, with a negative handle, without the notification
		/// buffer, or when the selected object does not exist.
		/// </summary>
		public void CheckTaskconfig(bool bCompleteCheck, Guid guidObject)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				return;
			}
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (handle >= 0)
			{
				if (ETCNotification.MasterBuffer != null && SystemInstances.ObjectMgr.ExistsObject(handle, guidObject))
				{
					IMetaObjectStub moHost = ETCNotification.GetHostStub(handle, guidObject);
					ICollection<Guid> _list = ETCNotification.MasterBuffer.DeviceGuids;
					foreach (Guid tempGuid in _list)
					{
						IMetaObjectStub moHostDevice = ETCNotification.GetHostStub(handle, tempGuid);
						// Checks only buffered masters whose host stub is the same object as the
						// selected item's host stub.
						if (moHostDevice.ObjectGuid == moHost.ObjectGuid)
						{
							IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, tempGuid);
							if (metaObject.Object is IDeviceObject)
							{
								IDeviceObject device = metaObject.Object as IDeviceObject;
								CheckTaskForMaster(device, metaObject.Name, bCompleteCheck);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes sure a cyclic task named after the master exists, with priority 0, the master's
		/// cycle time and the POU "&lt;name&gt;.EtherCAT_Task". Objects are created or changed only
		/// on a complete check; a partial check only corrects an existing task.
		/// </summary>
		private void CheckTaskForMaster(IDeviceObject device, string strObjectName, bool bCompleteCheck)
		{
			// Microsecond support?
			bool bSupportsMicroSeconds = ETCHelper.SupportsMicroSeconds(device);
			string stUnit = "ms";
			if (bSupportsMicroSeconds)
			{
				stUnit = "µs";
			}
			string strIOApplicationName = strObjectName;
			string strInterval = string.Empty;
			string strPOUName = strObjectName + ".EtherCAT_Task";

			if (_stCycleTime == string.Empty)
			{
				IConnector connectorMaster = null;
				// When several master-type connectors have parameters, the last one wins as the
				// source of the cycle time.
				for (int i = 0; i < device.Connectors.Count; i++)
				{
					if (device.Connectors[i].ModuleType == ETCConstants.MASTER_TYPE && device.Connectors[i].HostParameterSet.Count > 0)
					{
						connectorMaster = device.Connectors[i];
					}
				}
				if (connectorMaster != null)
				{
					if (connectorMaster.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
					{
						strInterval = connectorMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME).Value;
					}

				}
			}
			else
			{
				strInterval = _stCycleTime;
			}

			long iInterval;
			// A missing or unparsable cycle time parses as 0.
			long.TryParse(strInterval, out iInterval);

			if (!bSupportsMicroSeconds)
			{
				// The cycle value is treated as microseconds and divided with integer division
				// when only milliseconds are supported. For example, 4000 becomes "4" and 500
				// becomes "0".
				strInterval = (iInterval/1000).ToString();
			}

			foreach (IConnector connector in device.Connectors)
			{
				// If any connector's disable-task-generation flag parses as true, the method
				// returns before any task lookup.
				if (connector.HostParameterSet.Contains(ETCConstants.ETC_MASTER_DISABLETASKGENERATION))
				{
					string stDisable = connector.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_DISABLETASKGENERATION).Value;
					if (!String.IsNullOrEmpty(stDisable))
					{
						bool bDisable;
						bool.TryParse(stDisable, out bDisable);
						if (bDisable)
						{
							return;
						}
					}
				}
			}

			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IMetaObject moObjectTask = null;
			IMetaObject moTaskConfig = null;

			try
			{
				Guid ApplicationGuid;
				moTaskConfig = GetTaskConfig(device, out ApplicationGuid);
				if (moTaskConfig == null)
				{
					// A task configuration is created only on a complete check when an application
					// was found. The lookup is then repeated, and an error message names the
					// application if it is still missing.
					if (bCompleteCheck && ApplicationGuid != Guid.Empty)
					{
						ITaskConfigObject otTaskConfig = (ITaskConfigObject)ETCGlobalVariable.TypeGuids.CreateObject(ETCGlobalVariable.TypeGuids.TASKCONFIGOBJECT);
						SystemInstances.ObjectMgr.AddObject(handle, ApplicationGuid, Guid.NewGuid(), otTaskConfig, Strings.TaskConfigEditorFactoryName, -1);

						moTaskConfig = GetTaskConfig(device, out ApplicationGuid);
						if (moTaskConfig == null)
						{
							IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(handle, ApplicationGuid);
							string stMessage = Strings.ErrorNoTaskconfig;
							stMessage = string.Format(stMessage, mo == null ? "" : mo.Name);
							EtherCATMessage message = new EtherCATMessage(stMessage, Severity.Error, Guid.Empty, 0);
							SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
						}
					}
				}
				if (moTaskConfig != null)
				{
					moObjectTask = GetTask(strIOApplicationName, moTaskConfig);
					if (moObjectTask == null)
					{
						if (bCompleteCheck)
						{
							// New tasks are cyclic, priority "0", watchdog off, and use the
							// interval and unit computed above. If the follow-up lookup fails, an
							// information message is logged.
							ITaskObject otTaskObject = (ITaskObject)ETCGlobalVariable.TypeGuids.CreateObject(ETCGlobalVariable.TypeGuids.TASKOBJECT);
							otTaskObject.Interval = strInterval;
							otTaskObject.KindOf = KindOfTask.Cyclic;
							otTaskObject.Priority = "0";
							otTaskObject.IntervalUnit = stUnit;
							otTaskObject.Watchdog.Enabled = false;
							SystemInstances.ObjectMgr.AddObject(handle, moTaskConfig.ObjectGuid, Guid.NewGuid(), otTaskObject, strIOApplicationName, -1);
							moObjectTask = GetTask(strIOApplicationName, moTaskConfig);
							if (moObjectTask == null)
							{
								string sMessage = Strings.ErrorCreateTaskFailure;
								sMessage = string.Format(sMessage, strIOApplicationName, "");
								EtherCATMessage message = new EtherCATMessage(sMessage, Severity.Information, Guid.Empty, 0);
								SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string sMessage = Strings.ErrorCreateTaskFailure;
				sMessage = string.Format(sMessage, strIOApplicationName, ex.Message);
				EtherCATMessage message = new EtherCATMessage(sMessage, Severity.Information, Guid.Empty, 0);
				SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
			}

			if (moTaskConfig != null && moObjectTask != null)
			{
				ITaskObject taskObject = (ITaskObject)moObjectTask.Object;
				if (taskObject != null && taskObject.Name.ToUpperInvariant() == strIOApplicationName.ToUpperInvariant())
				{
					bool bAddPOU = true;
					bool bModify = false;
					foreach (IPouObject moPOU in taskObject.POUs)
					{
						if (moPOU.Name.ToUpperInvariant() == strPOUName.ToUpperInvariant())
						{
							bAddPOU = false;
						}
					}
					// A partial check never adds the POU, even when it is missing.
					if (!bCompleteCheck)
					{
						bAddPOU = false;
					}
					ITaskChecker2 taskChecker = ((ITaskConfigObject)moTaskConfig.Object).Checker as ITaskChecker2;
					if (taskChecker != null)
					{
						// When the configuration offers ITaskChecker2, the interval is validated
						// against the parsed cycle value. Without it, unit and interval are
						// compared as strings. Either way, a priority other than "0" also triggers
						// modification.
						if (taskObject.Priority != "0" || !taskChecker.CheckInterval(taskObject.Interval, taskObject.IntervalUnit, (uint)iInterval, (uint)iInterval, 0u))
						{
							bModify = true;
						}
					}
					else
					{
						if (taskObject.Priority != "0" || taskObject.IntervalUnit != stUnit || taskObject.Interval != strInterval)										
						{
							bModify = true;
						}
					}
					if (bAddPOU || bModify)
					{
						IMetaObject metaObject = null;
						try
						{
							metaObject = GetTaskToModify(strIOApplicationName, moTaskConfig);
							if (metaObject != null)
							{
								ITaskObject task = metaObject.Object as ITaskObject;
								if (task != null)
								{
									if (bAddPOU)
									{
										IPouObject objectPOU = task.CreatePOU(strPOUName);
										objectPOU.Comment = strPOUName;
										// The POU is inserted at index 0, ahead of any POUs
										// already on the task.
										task.POUs.Insert(0, objectPOU);
									}
									if (bModify)
									{
										task.Interval = strInterval;
										task.Priority = "0";
										task.IntervalUnit = stUnit;
									}
								}
							}
						}
						catch
						{
						}
						finally
						{
							if (metaObject != null)
							{
								if (metaObject.IsToModify)
								{
									SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string unless the application references a library containing
		/// "IODRVETHERCAT," (case-insensitive); when several match, the last one is used.
		/// </summary>
		public string GetLanguageModel()
		{
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			ILibraryLoader3 libloader = (ILibraryLoader3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
			string[] libs = libloader.GetReferencedLibraries(handle, _applicationguid, null, null);
			// The newer loader interface, when available, replaces the library list from the older
			// call.
			if (libloader is ILibraryLoader8)
			{
				libs = (libloader as ILibraryLoader8).GetReferencedLibraries(handle, _applicationguid, null, null, false, true);
			}

			string strLib = String.Empty;
			foreach (string lib in libs)
			{
				if (lib.ToUpperInvariant().Contains("IODRVETHERCAT,"))
				{
					strLib = lib;
				}
			}

			if (strLib != String.Empty)
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(sw);

				xmlWriter.WriteStartElement("language-model");
				xmlWriter.WriteAttributeString("library-id", strLib);
				xmlWriter.WriteStartElement("global-interface");
				xmlWriter.WriteAttributeString("id", XmlConvert.ToString(ETCConstantsguid));
				xmlWriter.WriteAttributeString("name", "ETC_CONSTANTS");

				StringBuilder stBldr = new StringBuilder();
				CalcAllData();
				string strAttribute = "attribute '{0}' := '{1}'";
				string newAttribute = "{" + string.Format(strAttribute, CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, @"256") + "}\r\n";
				stBldr.Append(newAttribute);
				stBldr.Append("VAR_GLOBAL CONSTANT\r\n");
				stBldr.Append(String.Format("_ETC_NUMBER_OF_MASTERS : INT := {0};\r\n", _iMasters));
				// The slave constant is written as 1 when no slaves were counted; all other counts
				// are written as computed, including 0.
				stBldr.Append(String.Format("_ETC_NUMBER_OF_SLAVES : INT := {0};\r\n", _iDevCounter == 0 ? 1 : _iDevCounter));
				stBldr.Append(String.Format("_ETC_NUMBER_OF_SDO : INT := {0};\r\n", _iSDOCounter));
				stBldr.Append(String.Format("_ETC_NUMBER_OF_INPUT_BYTES : INT := {0};\r\n", _iInputBytes));
				stBldr.Append(String.Format("_ETC_NUMBER_OF_OUTPUT_BYTES : INT := {0};\r\n", _iOutputBytes));
				ICompileContext cc = SystemInstances.LanguageModelMgr.GetCompileContext(_applicationguid);
				// The byte order constant is TRUE unless a compile context with a code generator
				// reports Motorola byte order; bool.ToString writes "True" or "False".
				bool byteOrder = true;
				if (cc != null && cc.Codegenerator != null && cc.Codegenerator.MotorolaByteOrder)
				{
					byteOrder = false;
				}
				stBldr.Append(String.Format("_ETC_SYSTEM_HAS_INTEL_BYTEORDER : BOOL := {0};\r\n", byteOrder.ToString()));
				stBldr.Append("END_VAR");

				// The declaration text goes into a single interface element nested in
				// global-interface inside language-model, and both outer elements are closed
				// before the writer is closed.
				xmlWriter.WriteElementString("interface", stBldr.ToString());
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
				xmlWriter.Close();
				return sw.ToString();
			}
			return string.Empty;
		}
	}
}
