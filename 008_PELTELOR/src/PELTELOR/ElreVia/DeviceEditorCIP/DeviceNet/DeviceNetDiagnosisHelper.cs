/*
 * Checks DeviceNet scanner configurations for node ids used by more than one device and for slave
 * connection RPIs that are not whole multiples of the bus cycle time, then reports what it finds.
 * CheckAndShowErrors and CheckErrors walk the given guids and take each visible device object
 * whose identification type is 48. For each one they call CheckAllSlaves, which refills the shared
 * node and error tables, and then ShowErrors. ShowErrors posts messages under the DeviceNet
 * message category and appends markup text that GetErrors returns. When a device is open in a
 * device editor frame, its device object is taken from that editor instead of the stored object.
 * DeviceNetMessage and DeviceNetErrors only carry text, severity and object guid.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
	/// <summary>
	/// Holds per-scanner check state in instance fields, so a single instance should not run two
	/// checks at once.
	/// </summary>
	public class CheckDeviceNetSettings
	{
		/// <summary>
		/// Maps each parsed MAC id (uint) to the name of the first object found with that id.
		/// </summary>
		private Hashtable _htNodes = new Hashtable();

		/// <summary>
		/// Maps each clashing MAC id to one DeviceNetErrors entry whose ErrorMsg lists every name
		/// that uses the id.
		/// </summary>
		private Hashtable _htDoubledID = new Hashtable();

		/// <summary>
		/// Keyed by object name with its MAC id as value; SortedList.Add throws if a name is
		/// already present, and the surrounding catch swallows that.
		/// </summary>
		private SortedList _htAllDoubleId = new SortedList();

		/// <summary>
		/// One entry per connection whose RPI is not a whole multiple of the bus cycle time.
		/// </summary>
		private List<DeviceNetErrors> _liTimingErrors = new List<DeviceNetErrors>();

		private List<DeviceNetErrors> _liGenericErrors = new List<DeviceNetErrors>();

		/// <summary>
		/// Never reset in this class, so markup from every ShowErrors call keeps piling up here.
		/// </summary>
		private string _stErrors = String.Empty;

		public CheckDeviceNetSettings()
		{
		}

		/// <summary>
		/// Nulls all collections except _stErrors, so no check method may be called afterwards,
		/// while GetErrors still works.
		/// </summary>
		public void Dispose()
		{
			_htNodes.Clear();
			_htAllDoubleId.Clear();
			_htDoubledID.Clear();
			_liTimingErrors.Clear();
			_liGenericErrors.Clear();

			_htNodes = null;
			_htAllDoubleId = null;
			_htDoubledID = null;
			_liTimingErrors = null;
			_liGenericErrors = null;
		}

		/// <summary>
		/// Collects MAC ids from the scanner and its type 49 subdevices and records clashes and RPI
		/// timing problems in the instance tables. A negative project handle returns before the
		/// tables are cleared, which leaves earlier results in place.
		/// </summary>
		private void CheckAllSlaves(IDeviceObject Scanner)
		{
			int NetHandle = Scanner.MetaObject.ProjectHandle;
			if (NetHandle < 0)
				return;

			SystemInstances.LanguageModelMgr.GetConverterFromIEC();

			// Reset per scanner, so clashes are only detected among devices below the same
			// scanner.
			_htDoubledID.Clear();
			_htAllDoubleId.Clear();
			_htNodes.Clear();
			_liTimingErrors.Clear();
			_liGenericErrors.Clear();

			// Type 15 uses the scanner's own subobjects. Otherwise the first IExplicitConnector
			// subobject with ModuleType 15 supplies the list.
			Guid[] SubGuids = null;
			if (Scanner.DeviceIdentification.Type == 15)
			{
				SubGuids = Scanner.MetaObject.SubObjectGuids;
			}
			if (SubGuids == null)  // old node has scanner module as subnode
			{
				foreach (Guid scannerGuid in Scanner.MetaObject.SubObjectGuids)
				{
					IMetaObject ScannerMetaObj = null;
					ScannerMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(NetHandle, scannerGuid);
					if ((ScannerMetaObj != null) && (ScannerMetaObj.Object is IExplicitConnector))
					{
						IExplicitConnector scanModule = ScannerMetaObj.Object as IExplicitConnector;
						if (scanModule.ModuleType == 15)
						{
							SubGuids = ScannerMetaObj.SubObjectGuids;
							break;
						}
					}
				}
			}

			// Type 48 replaces any list chosen above with the scanner's own guid, so the loop
			// below inspects the scanner and its direct subobjects.
			if (Scanner.DeviceIdentification.Type == 48)
			{
				SubGuids = new Guid[1];
				SubGuids[0] = Scanner.MetaObject.ObjectGuid;
			}

			if(SubGuids == null)
				return;

			foreach (Guid objGuid in SubGuids)
			{
				IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(NetHandle, objGuid);
				if (metaObj != null)
				{
					System.Collections.Generic.ICollection<PELTELOR.ElreVia.Core.Objects.IEditor> editors = SystemInstances.Engine.EditorManager.GetEditors();

					// if editor is open do only use affected sub objects to get timings !!!
					bool isEditor = false;
					PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame editorFrame = null;
					IDeviceObject Node = null;
					// Only the first editor with a matching guid counts; if it is not an
					// IDeviceEditorFrame, the stored object is used instead.
					foreach (IEditor editor in editors)
					{
						if (editor.ObjectGuid == objGuid)
						{
							editorFrame = editor as DeviceEditor.IDeviceEditorFrame;
							if (editorFrame == null)
								break;

							isEditor = true;
							break;
						}
					}
					if (!isEditor)
					{
						Node = metaObj.Object as IDeviceObject;
					}
					else
					{
						Node = editorFrame.GetDeviceObject(false);
					}
						
					// Stays 0 unless the node is type 48, and a zero value turns off the RPI check
					// below.
					long busCycleTime = 0;
					if ((Node != null) && (Node.DeviceIdentification.Type == 48))
					{
						busCycleTime = CIPHelper.GetBusTaskCycleTime(Node as IDeviceObject2);

						// Parameter 256 on a connector holds the MAC id as text.
						foreach (IConnector con in Node.Connectors)
						{
							if (con.HostParameterSet.Contains(256L))
							{
								string stNodeId = con.HostParameterSet.GetParameter(256L).Value;
								if (!String.IsNullOrEmpty(stNodeId))
								{
									try
									{
										// If TryParse fails, macId stays 0, so text that cannot be
										// parsed counts as id 0 and can clash with other such
										// entries.
										uint macId = 0;
										// alpha characters where already converted to 
										// numeric from CAx Editor
										UInt32.TryParse(stNodeId, out macId);

										// On the first repeat, the entry is created with the first
										// owner's name and the guid of the object that caused the
										// clash. Example: A, B and C all use id 5, so the message
										// becomes "A, B, C" with B's guid.
										if (!_htNodes.Contains(macId))
											_htNodes.Add(macId, metaObj.Name);
										else
										{
											if (!_htDoubledID.ContainsKey(macId))
											{
												DeviceNetErrors errors = new DeviceNetErrors(metaObj.ObjectGuid, _htNodes[macId] as string);
												_htDoubledID.Add(macId, errors);
												_htAllDoubleId.Add(_htNodes[macId], macId);
											}
											_htAllDoubleId.Add(metaObj.Name, macId);
											DeviceNetErrors row = _htDoubledID[macId] as DeviceNetErrors;
											row.ErrorMsg += ", " + metaObj.Name;
										}
									}
									catch
									{
									}
								}
							}

						}


						// Subdevices are checked against the same _htNodes table, so a subdevice
						// can clash with its scanner.
						foreach (Guid subObjectGuid in metaObj.SubObjectGuids)
						{
							IMetaObject subMetaObject = null;
							subMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(NetHandle, subObjectGuid);
							//Get the object
							if ((subMetaObject != null) && typeof(IDeviceObject).IsAssignableFrom(subMetaObject.Object.GetType()))
							{

								isEditor = false;
								editorFrame = null;
								IDeviceObject subObject = null;
								foreach (IEditor editor in editors)
								{
									if (editor.ObjectGuid == subObjectGuid)
									{
										editorFrame = editor as DeviceEditor.IDeviceEditorFrame;
										if (editorFrame == null)
											break;

										isEditor = true;
										break;
									}
								}
								if (!isEditor)
								{
									subObject = subMetaObject.Object as IDeviceObject;
								}
								else
								{
									subObject = editorFrame.GetDeviceObject(false);
								}

								// Only type 49 devices that have connectors are checked.
								if ((subObject != null) && (subObject.DeviceIdentification.Type ==
									49)
									&& subObject.Connectors.Count > 0)
								{

									foreach (IConnector con in subObject.Connectors)
									{
										//MacId; no explicit GetParameter, maybe not in slots for I/O
										if (con.HostParameterSet.Contains(256L))
										{
											// unsigned integer
											string stNodeId = con.HostParameterSet.GetParameter(256L).Value;
											
											if (!String.IsNullOrEmpty(stNodeId))
											{
												try
												{
													uint macId = 0;
													// alpha characters where already converted to 
													// numeric from CAx Editor
													UInt32.TryParse(stNodeId, out macId);

													// Unlike the scanner level, a repeat under the same
													// name is ignored, so one device with several
													// connectors carrying the same id is not reported.
													if (!_htNodes.Contains(macId))
														_htNodes.Add(macId, subMetaObject.Name);
													else if ((_htNodes[macId] as string) != subMetaObject.Name)
													{
														if (!_htDoubledID.ContainsKey(macId))
														{
															DeviceNetErrors errors = new DeviceNetErrors(subMetaObject.ObjectGuid, _htNodes[macId] as string);
															_htDoubledID.Add(macId, errors);
															_htAllDoubleId.Add(_htNodes[macId], macId);
														}
														DeviceNetErrors row = _htDoubledID[macId] as DeviceNetErrors;
														row.ErrorMsg += ", " + subMetaObject.Name;
														_htAllDoubleId.Add(subMetaObject.Name, macId);
													}
												}
												catch
												{
												}
											}
											// checked that RPI of slave is a multiple of bus cycle time
											uint numOfCons = 0;
											// Parameter 268435456 holds the connection count. If
											// it is missing or cannot be parsed, the count stays 0
											// and the loop is skipped.
											if (con.HostParameterSet.Contains(268435456L))
											{
												stNodeId = con.HostParameterSet.GetParameter(268435456L).Value;
												// unsigned integer
												UInt32.TryParse(stNodeId, out numOfCons);
											}
											for (int j = 0; j < numOfCons; j++)
											{
												IParameter conParam = null;
												// Each connection has its own parameter index,
												// 16777216 apart: j=0 gives 268500992 and j=1 gives
												// 285278208.
												long indexConParams = 268500992 + j * 16777216;
												if (con.HostParameterSet.Contains(indexConParams))
												{
													conParam = con.HostParameterSet.GetParameter(indexConParams);
													if ((conParam != null) && conParam.HasSubElements
														&& conParam.SubElements.Contains("RPI"))
													{
														uint rpi = 0;
														if (UInt32.TryParse(conParam.SubElements["RPI"].Value, out rpi))
														{
															// Example: RPI 10000 with bus cycle 4000 leaves a
															// remainder of 2000, which gives a warning; RPI
															// 12000 passes. The message shows both values
															// divided by 1000 with integer division, here 10 and
															// 4.
															if ((rpi != 0) && (busCycleTime != 0) && ((rpi % busCycleTime) != 0))
															{
																// Stays empty unless ConnectionType exists; the
																// parsed byte is turned into text through
																// DeviceNetConnection.Type.
																string conType = string.Empty;
																if (conParam.SubElements.Contains("ConnectionType"))
																{
																	byte configType = 0;
																	byte.TryParse(conParam.SubElements["ConnectionType"].Value, out configType);
																	DeviceNetConnection conRef = new DeviceNetConnection();
																	conRef.ConfigType = configType;
																	conType = conRef.Type.ToString();
																}

																string errString = String.Format(Strings.ErrorRPINotMultiple,
																	conType, subMetaObject.Name, rpi / 1000, busCycleTime / 1000);
																_liTimingErrors.Add(new DeviceNetErrors(subMetaObject.ObjectGuid, errString));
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
				}
			}
		}

		/// <summary>
		/// The category is cleared once at the start, so messages from every type 48 device in
		/// masterGuids accumulate. Each device runs a fresh check followed by ShowErrors.
		/// </summary>
		public void CheckAndShowErrors(System.Collections.Generic.ICollection<Guid> masterGuids)
		{
			SystemInstances.MessageStorage.ClearMessages(DeviceNetMessageCategory.Instance);

			int NetHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (NetHandle < 0)
				return;

			foreach (Guid guid in masterGuids)
			{
				IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(NetHandle, guid);

				// The stub is used without a null check.
				if (typeof(IDeviceObject).IsAssignableFrom(metaObjStub.ObjectType) &&
					   !typeof(IHiddenObject).IsAssignableFrom(metaObjStub.ObjectType))
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(NetHandle, guid);

					if (metaObj != null)
					{
						IDeviceObject device = metaObj.Object as IDeviceObject;
						// first check if scanner exists outside checking errors for subobjects to be generic
						if (device.DeviceIdentification.Type == 48)
						{
							CheckAllSlaves(device);
							ShowErrors();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the same steps as CheckAndShowErrors, including posting messages through
		/// ShowErrors.
		/// </summary>
		public void CheckErrors(System.Collections.Generic.ICollection<Guid> masterGuids)
		{
			SystemInstances.MessageStorage.ClearMessages(DeviceNetMessageCategory.Instance);

			int NetHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (NetHandle < 0)
				return;

			foreach (Guid guid in masterGuids)
			{
				IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(NetHandle, guid);

				if (typeof(IDeviceObject).IsAssignableFrom(metaObjStub.ObjectType) &&
					   !typeof(IHiddenObject).IsAssignableFrom(metaObjStub.ObjectType))
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(NetHandle, guid);

					if (metaObj != null)
					{
						IDeviceObject device = metaObj.Object as IDeviceObject;
						// first check if scanner exists outside checking errors for subobjects to be generic
						if (device.DeviceIdentification.Type == 48)
						{
							CheckAllSlaves(device);
							ShowErrors();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns every markup line written since the instance was created, or an empty string if
		/// nothing was found.
		/// </summary>
		public string GetErrors()
		{
			return _stErrors;
		}

		/// <summary>
		/// Reports clashing ids first (Error), then timing problems (Warning), then generic
		/// entries. Each entry adds one message and two markup lines: the messageguid line, then
		/// the text line tagged show_compile. A failure on one entry is swallowed and the rest
		/// still run.
		/// </summary>
		private void ShowErrors()
		{
			if (_htDoubledID.Count > 0)
			{
				
				// Hashtable order is not defined, so the order of clash messages can vary between
				// runs.
				foreach (DictionaryEntry de in _htDoubledID)
				{
					try
					{
						string errString = String.Format(
							Strings.ErrorNodeIdDouble, (uint)de.Key);
						DeviceNetErrors errors = de.Value as DeviceNetErrors;
						errString += " : " + errors.ErrorMsg;
						DeviceNetMessage message = new DeviceNetMessage(errString, Severity.Error, errors.ObjectGuid);
						SystemInstances.MessageStorage.AddMessage(DeviceNetMessageCategory.Instance, message);
						_stErrors += string.Format("{{messageguid '{0}'}}\n", errors.ObjectGuid); // enables double click on error message...
						_stErrors += "{error '" + errString + "' show_compile}\n\r";
					}
					catch
					{
					}
				}
			}
			if (_liTimingErrors.Count > 0)
			{
				
				foreach (DeviceNetErrors errors in _liTimingErrors)
				{
					try
					{
						string errString = Strings.ErrorTiming;
						errString += " : " + errors.ErrorMsg;
						DeviceNetMessage message = new DeviceNetMessage(errString, Severity.Warning, errors.ObjectGuid);
						SystemInstances.MessageStorage.AddMessage(DeviceNetMessageCategory.Instance, message);
						_stErrors += string.Format("{{messageguid '{0}'}}\n", errors.ObjectGuid); // enables double click on error message...
						_stErrors += "{warning '" + errString + "' show_compile}\n\r";
					}
					catch
					{
					}
				}
			}
			if (_liGenericErrors.Count > 0)
			{
				foreach (DeviceNetErrors errors in _liGenericErrors)
				{
					try
					{
						string errString = errors.ErrorMsg;
						DeviceNetMessage message = new DeviceNetMessage(errString, Severity.Error, errors.ObjectGuid);
						SystemInstances.MessageStorage.AddMessage(DeviceNetMessageCategory.Instance, message);
						_stErrors += string.Format("{{messageguid '{0}'}}\n", errors.ObjectGuid); // enables double click on error message...
						_stErrors += "{warning '" + errString + "' show_compile}\n\r";
					}
					catch
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Definition of Message-Category for DeviceNet
	/// </summary>
	[TypeGuid("{FDCDDAA5-15A5-49a2-89B0-C0DC3B0C93ED}")]
	public class DeviceNetMessageCategory : PELTELOR.ElreVia.Core.Messages.IMessageCategory
	{
		/// <summary>
		/// Created on first access and reused, so every message shares one category object.
		/// </summary>
		private static DeviceNetMessageCategory s_instance;

		public static DeviceNetMessageCategory Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new DeviceNetMessageCategory();
				}
				return s_instance;
			}
		}

		public string Text
		{
			get
			{
				// Name under which these messages are grouped in the message storage.
				return ("DeviceNet");
			}
		}

		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Implementation of Interface IMessage for Device-Editor
	/// </summary>
	public class DeviceNetMessage : PELTELOR.ElreVia.Core.Messages.IMessage
	{
		private string _stMessage;
		private Severity _severity;
		/// <summary>
		/// Stays Guid.Empty when the two-argument constructor is used.
		/// </summary>
		private Guid _objectGuid = Guid.Empty;

		public DeviceNetMessage(string stMessage, Severity severity)
		{
			_stMessage = stMessage;
			_severity = severity;
		}

		public DeviceNetMessage(string stMessage, Severity severity, Guid objectGuid)
		{
			_stMessage = stMessage;
			_severity = severity;
			_objectGuid = objectGuid;
		}

		#region IMessage Member

		public int ProjectHandle
		{
			get
			{
				// Fixed value; Position, PositionOffset and Length are likewise always 0, so a
				// message carries only text, severity and object guid.
				return -1;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public long Position
		{
			get
			{
				return 0;
			}
		}

		public short PositionOffset
		{
			get
			{
				return 0;
			}
		}

		public short Length
		{
			get
			{
				return 0;
			}
		}

		public string Text
		{
			get
			{
				return _stMessage;
			}
		}

		public Severity Severity
		{
			get
			{
				return _severity;
			}
		}


		#endregion
	}

	/// <summary>
	/// Mutable pair of object guid and text. For id clashes, ErrorMsg grows as more names are
	/// appended.
	/// </summary>
	internal class DeviceNetErrors
	{
		private string _stErrorMsg;
		private Guid _objectGuid;

		internal DeviceNetErrors(Guid objectGuid, string stErrorMsg)
		{
			_stErrorMsg = stErrorMsg;
			_objectGuid = objectGuid;
		}

		internal string ErrorMsg
		{
			get
			{
				return _stErrorMsg;
			}
			set
			{
				_stErrorMsg = value;
			}
		}

		internal Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
			set
			{
				_objectGuid = value;
			}
		}
	}
}
