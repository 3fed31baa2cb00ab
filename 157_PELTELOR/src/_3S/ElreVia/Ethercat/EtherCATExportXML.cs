using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;

using System.Reflection;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.Ethercat
{
	public partial class EtherCATExportXML
	{
		/// <summary>
		/// get EtherCAT Master device
		/// </summary>
		/// <returns>return IDevivceObject </returns>
		public static IDeviceObject GetMasterDevice()
		{
			// Null is returned when there is no primary project, when nothing is selected, or when
			// more than one node is selected.
			IProject primProject = SystemInstances.Engine.Projects.PrimaryProject;
			if (primProject == null)
				return null;

			ISVNode[] selectedSVNodes = primProject.SelectedSVNodes;
			if (selectedSVNodes == null || selectedSVNodes.Length == 0)
				return null;
			if (selectedSVNodes.Length > 1)
				return null;

			IMetaObjectStub device = SystemInstances.ObjectMgr.GetMetaObjectStub(selectedSVNodes[0].ProjectHandle, selectedSVNodes[0].ObjectGuid);
			Debug.Assert(device != null);
			// The type is checked on the stub before the object is loaded, so the cast to
			// IDeviceObject below cannot fail.
			if (!typeof(IDeviceObject).IsAssignableFrom(device.ObjectType))
				return null;
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(selectedSVNodes[0].ProjectHandle, selectedSVNodes[0].ObjectGuid);
			if (metaObject == null)
				return null;
			IDeviceObject rootDevice = (IDeviceObject)metaObject.Object;
			// A device of the master type is returned directly, without looking at its connectors.
			if (rootDevice.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
				return rootDevice;

			// Otherwise, if the selected device has a parent connector on the common EtherCAT
			// interface, it is returned when that connector is a master's; a slave's (a slave with
			// slaves below it) leads up its parent chain to the master device.
			foreach (IConnector connector in rootDevice.Connectors)
			{
				if (connector.ConnectorRole == ConnectorRole.Parent
				    && connector.Interface == EthercatDeviceDescriptionConverter.INTERFACE_COMMON_ETHC)
				{
					if (connector.ModuleType == ETCConstants.MASTER_TYPE)
						return rootDevice;
					IMetaObject master = ETCNotification.GetMaster(metaObject.ProjectHandle, metaObject.ObjectGuid);
					return (master != null) ? master.Object as IDeviceObject : null;
				}
			}
			return null;
		}

		#region FillEcatCmd helper functions

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="byValidateData"></param>
		/// <param name="byValidateMask"></param>
		/// <param name="iTimeout"></param>
		/// <param name="stComment"></param>
		/// <param name="requires"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iCnt"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, Byte[] byValidateData, Byte[] byValidateMask, int iTimeout, string stComment, EtherCATConfigClass.ECatCmdTypeRequires requires, bool bBeforeSlave, int iCnt, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = FillEcatCmd(transitions, Cmd, iAdp, iAdo, Data, byValidateData, byValidateMask, iTimeout, stComment, requires, bBeforeSlave, iRetries);
			// Cnt is serialized only when CntSpecified is set, so every overload that takes a
			// count sets both.
			cmdtyp.Cnt = iCnt;
			cmdtyp.CntSpecified = true;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="byValidateData"></param>
		/// <param name="byValidateMask"></param>
		/// <param name="iTimeout"></param>
		/// <param name="stComment"></param>
		/// <param name="requires"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, Byte[] byValidateData, Byte[] byValidateMask, int iTimeout, string stComment, EtherCATConfigClass.ECatCmdTypeRequires requires, bool bBeforeSlave, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = FillEcatCmd(transitions, Cmd, iAdp, iAdo, Data, stComment, requires, bBeforeSlave, iRetries);
			// Validate is always created and its Timeout is always written. A null data or mask
			// array leaves only that member unset.
			cmdtyp.Validate = new EtherCATConfigClass.ECatCmdTypeValidate();
			if (byValidateData != null)
				cmdtyp.Validate.Data = byValidateData;
			if (byValidateMask != null)
				cmdtyp.Validate.DataMask = byValidateMask;
			cmdtyp.Validate.Timeout = iTimeout;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="stComment"></param>
		/// <param name="requires"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iCnt"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, string stComment, EtherCATConfigClass.ECatCmdTypeRequires requires, bool bBeforeSlave, int iCnt, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = FillEcatCmd(transitions, Cmd, iAdp, iAdo, Data, stComment, requires, bBeforeSlave, iRetries);
			cmdtyp.Cnt = iCnt;
			cmdtyp.CntSpecified = true;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="stComment"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iCnt"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, string stComment, bool bBeforeSlave, int iCnt, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = FillEcatCmd(transitions, Cmd, iAdp, iAdo, Data, stComment, bBeforeSlave, iRetries);
			cmdtyp.Cnt = iCnt;
			cmdtyp.CntSpecified = true;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="stComment"></param>
		/// <param name="requires"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, string stComment, EtherCATConfigClass.ECatCmdTypeRequires requires, bool bBeforeSlave, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = FillEcatCmd(transitions, Cmd, iAdp, iAdo, Data, stComment, bBeforeSlave, iRetries);
			// Requires is always marked as specified here, so even the enum's default value is
			// written.
			cmdtyp.Requires = requires;
			cmdtyp.RequiresSpecified = true;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an ecat command element
		/// </summary>
		/// <param name="transitions"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="Data"></param>
		/// <param name="stComment"></param>
		/// <param name="bBeforeSlave"></param>
		/// <param name="iRetries"></param>
		/// <returns></returns>
		private EtherCATConfigClass.ECatCmdType FillEcatCmd(List<EtherCATConfigClass.TransitionType> transitions, ECatCommands Cmd, int iAdp, int iAdo, object Data, string stComment, bool bBeforeSlave, int iRetries)
		{
			EtherCATConfigClass.ECatCmdType cmdtyp = new EtherCATConfigClass.ECatCmdType();

			cmdtyp.Cmd = (int)Cmd;
			// transitions must not be null. An empty list gives an empty Transition array.
			cmdtyp.Transition = new EtherCATConfigClass.TransitionType[transitions.Count];
			for(int u1=0; u1 < transitions.Count; ++u1) {
				cmdtyp.Transition[u1] = EtherCATConfigClass.TransitionType.II;
				cmdtyp.Transition[u1] = transitions[u1];
			}
			cmdtyp.BeforeSlave = bBeforeSlave;
			// The Specified flag follows the value, so BeforeSlave is written only when true and
			// never as false.
			cmdtyp.BeforeSlaveSpecified = bBeforeSlave;
			cmdtyp.Comment = stComment;
			cmdtyp.Retries = iRetries;
			// A retry count of -1 means the Retries element is left out. Any other value,
			// including 0, is written.
			cmdtyp.RetriesSpecified = (iRetries == -1 ? false : true);

			// Items and ItemsElementName must stay the same length and in the same order, Adp
			// first and then Ado. XmlSerializer pairs them by index.
			cmdtyp.Items = new int[2];
			cmdtyp.Items[0] = iAdp;
			cmdtyp.Items[1] = iAdo;
			cmdtyp.ItemsElementName = new EtherCATConfigClass.ItemsChoiceType[2];
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType.Addr;
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType.Adp;
			cmdtyp.ItemsElementName[1] = EtherCATConfigClass.ItemsChoiceType.Addr;
			cmdtyp.ItemsElementName[1] = EtherCATConfigClass.ItemsChoiceType.Ado;
			cmdtyp.Item = Data;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an cyclic downlaod command element for a cyclic frame object
		/// </summary>
		/// <param name="states"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="iDataLength"></param>
		/// <param name="stComment"></param>
		/// <param name="iInputOffs"></param>
		/// <param name="iOutputOffs"></param>
		/// <returns></returns>
		private EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd FillCycleFrameCmd(List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> states, ECatCommands Cmd, int iAdp, int iAdo, int iDataLength, string stComment, int iInputOffs, int iOutputOffs)
		{
			EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmdtyp = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd();

			cmdtyp.Cmd = (int)Cmd;
			// The State array is copied from the list in order. An empty list gives an empty
			// array.
			cmdtyp.State = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState[states.Count];
			for (int i = 0; i < states.Count; ++i)
			{
				cmdtyp.State[i] = EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.INIT;
				cmdtyp.State[i] = states[i];
			}

			cmdtyp.Comment = stComment;
			cmdtyp.InputOffs = iInputOffs;

			cmdtyp.OutputOffs = iOutputOffs;
			cmdtyp.Item = iDataLength;

			cmdtyp.Items = new int[2];
			cmdtyp.Items[0] = iAdp;
			cmdtyp.Items[1] = iAdo;

			cmdtyp.ItemsElementName = new EtherCATConfigClass.ItemsChoiceType2[2];
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType2.Addr;
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType2.Adp;
			cmdtyp.ItemsElementName[1] = EtherCATConfigClass.ItemsChoiceType2.Addr;
			cmdtyp.ItemsElementName[1] = EtherCATConfigClass.ItemsChoiceType2.Ado;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an cyclic command element fpr the cyclic frame
		/// </summary>
		/// <param name="states"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="iAdp">adp address</param>
		/// <param name="iAdo">ado address/mem address</param>
		/// <param name="iDataLength"></param>
		/// <param name="stComment"></param>
		/// <param name="iCnt"></param>
		/// <param name="iInputsOffs"></param>
		/// <param name="iOutputOffs"></param>
		/// <returns></returns>
		private EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd FillCycleFrameCmd(List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> states, ECatCommands Cmd, int iAdp, int iAdo, int iDataLength, string stComment, int iCnt, int iInputsOffs, int iOutputOffs)
		{
			EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmdtyp = FillCycleFrameCmd(states, Cmd, iAdp, iAdo, iDataLength, stComment, iInputsOffs, iOutputOffs);
			cmdtyp.Cnt = iCnt;
			cmdtyp.CntSpecified = true;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an cyclic command element fpr the cyclic frame
		/// </summary>
		/// <param name="states"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="uiAddr">combined ADP/ADO address</param>
		/// <param name="iDataLength"></param>
		/// <param name="stComment"></param>
		/// <param name="iInputsOffs"></param>
		/// <param name="iOutputOffs"></param>
		/// <returns></returns>
		private EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd FillCycleFrameCmd(List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> states, ECatCommands Cmd, uint uiAddr, int iDataLength, string stComment, int iInputsOffs, int iOutputOffs)
		{
			EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmdtyp = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd();

			cmdtyp.Cmd = (int)Cmd;
			cmdtyp.State = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState[states.Count];
			for (int i = 0; i < states.Count; ++i)
			{
				cmdtyp.State[i] = EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.INIT;
				cmdtyp.State[i] = states[i];
			}

			cmdtyp.Comment = stComment;
			cmdtyp.Item = iDataLength;
			cmdtyp.InputOffs = iInputsOffs;
			cmdtyp.OutputOffs = iOutputOffs;

			// This overload writes one combined Addr element instead of the Adp/Ado pair. Items
			// and ItemsElementName are parallel arrays of equal length that give XmlSerializer the
			// element name for each value.
			cmdtyp.Items = new int[1];
			// The uint is cast unchecked, so addresses above int.MaxValue are stored as negative
			// ints with the same bit pattern.
			cmdtyp.Items[0] = (int)uiAddr;

			cmdtyp.ItemsElementName = new EtherCATConfigClass.ItemsChoiceType2[1];
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType2.Addr;
			cmdtyp.ItemsElementName[0] = EtherCATConfigClass.ItemsChoiceType2.Addr;

			return (cmdtyp);
		}

		/// <summary>
		/// prepares an cyclic command element fpr the cyclic frame
		/// </summary>
		/// <param name="states"></param>
		/// <param name="Cmd">ecat command</param>
		/// <param name="uiAddr">combined ADP/ADO address</param>
		/// <param name="iDataLength"></param>
		/// <param name="stComment"></param>
		/// <param name="iCnt"></param>
		/// <param name="iInputsOffs"></param>
		/// <param name="iOutputOffs"></param>
		/// <param name="liCopyInfos">Copy Infos List</param>
		/// <returns></returns>
		private EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd FillCycleFrameCmd(List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> states, ECatCommands Cmd, uint uiAddr, int iDataLength, string stComment, int iCnt, int iInputsOffs, int iOutputOffs, List<EthercatCopyInfo> liCopyInfos)
		{
			EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmdtyp = FillCycleFrameCmd(states, Cmd, uiAddr, iDataLength, stComment, iInputsOffs, iOutputOffs);
			cmdtyp.Cnt = iCnt;
			cmdtyp.CntSpecified = true;

			// A null or empty list leaves CopyInfos null, so no copy info element is written.
			if (liCopyInfos != null && liCopyInfos.Count > 0)
			{
				cmdtyp.CopyInfos = new EtherCATConfigClass.CopyInfosTypeCopyInfo[liCopyInfos.Count];
				for (int i = 0; i < liCopyInfos.Count; ++i)
				{
					cmdtyp.CopyInfos[i] = new EtherCATConfigClass.CopyInfosTypeCopyInfo();
					cmdtyp.CopyInfos[i].BitSize = liCopyInfos[i].uiBitSize.ToString();
					// The copy info offsets are in bytes and are written as bit offsets. A byte
					// offset of 3 becomes "24". BitSize is written unchanged.
					cmdtyp.CopyInfos[i].DstBitOffs = (liCopyInfos[i].uiDstOffset * 8).ToString();
					cmdtyp.CopyInfos[i].SrcBitOffs = (liCopyInfos[i].uiSrcOffset * 8).ToString();
				}
			}

			return (cmdtyp);
		}

		/// <summary>
		/// appends a cyclic command to a frame object. creates one, if there aren't or no free one
		/// </summary>
		/// <param name="command">command to append</param>
		/// <param name="frames">pre-existing frame objects</param>
		private void AddCyclicCmd(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd command, List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame> frames)
		{
			bool bFound = false;
			EtherCATConfigClass.EtherCATConfigConfigCyclicFrame found = null;

			foreach (EtherCATConfigClass.EtherCATConfigConfigCyclicFrame frame in frames)
			{
				int iLengthCounter = 0;
				// Frames in the list must already have a non-null Cmd array. Frames created below
				// always get one command before this method returns.
				foreach (EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmd in frame.Cmd)
				{
					// Item holds the data length as a boxed int, set by FillCycleFrameCmd, so the
					// unboxing cast needs an int there.
					iLengthCounter += (int)cmd.Item;
					// add command header size
					iLengthCounter += 12;
				}
				// A frame is chosen if its existing commands, each counted as data length plus a
				// 12-byte header, plus the new command with its own header stay strictly below
				// ECAT_MAX_PACKET_SIZE. Example: commands of 100 and 200 bytes use 324; a new
				// 50-byte command makes 386, so it fits only if the limit is above 386. The first
				// frame that fits wins.
				if ((iLengthCounter + (int)command.Item + 12) < ECAT_MAX_PACKET_SIZE)
				{
					bFound = true;
					found = frame;
					break;
				}
			}
			// When no frame has room, a new frame is appended and takes the command, whatever its
			// size; the new frame's size is not checked.
			if (!bFound && found == null)
			{
				found = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrame();
				frames.Add(found);
			}
			if (found != null)
			{
				List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd> lstCommands = new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd>();

				if (found.Cmd != null)
				{
					foreach (EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd _command in found.Cmd)
					{
						lstCommands.Add(_command);
					}
				}

				lstCommands.Add(command);
				// Cmd is an array, so it is rebuilt one element longer. Earlier commands keep
				// their order and the new one goes last.
				found.Cmd = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd[lstCommands.Count];
				int uTmp = 0;
				foreach (EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd _command in lstCommands)
				{
					found.Cmd[uTmp++] = _command;
				}
			}
		}
		#endregion

		internal bool CheckMenuEnable(IDeviceObject master)
		{
			// The master's settings are read into the instance fields first, so calling this
			// method also changes the state later used for export.
			GetMasterSettings(master);
			if (_bUseCycleTimes == true)
			{
				//if cycle times is used and the cycle times holds not in the PDO assignment object
				//different cycle times split the PDO assignments into different tasks
				if (_bCycleTimesInParams == false && _bMessagesPerTask == true)
				{
					IMetaObjectStub master_stub = ETCNotification.GetHostStub(master.MetaObject.ProjectHandle, master.MetaObject.ObjectGuid);
					if (master_stub == null)
						return false;
					IDeviceObject10 master_rt = SystemInstances.ObjectMgr.GetObjectToRead(master_stub.ProjectHandle, master_stub.ObjectGuid).Object as IDeviceObject10;
					if (master_rt != null
					    && (master_rt.DriverInfo as IDriverInfo2) != null)
					{
						Guid ioapp = (master_rt.DriverInfo as IDriverInfo2).IoApplication;
						if (!SystemInstances.ObjectMgr.ExistsObject(master_stub.ProjectHandle, ioapp))
							return false;
						if (master_rt.GetTaskMappings(ioapp) == null)
							return false;
					}
					else
						return false;
				}
			}
			return true;
		}

		private void GetMasterSettings(IDeviceObject master)
		{
			// The fill bit setting is read even when master is null. All other fields then keep
			// their previous values.
			_bIncludeFillBitsInENI = EtherCATAdaption.IncludeFillBitsInENI;
			if (master != null)
			{
				//get master values
				String stValue;
				// Every connector is scanned. A parameter found on a later connector overwrites
				// the value taken from an earlier one.
				foreach (IConnector conn in master.Connectors)
				{
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_AUTOCONFIG))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG).Value;
						int iAutoConfig;
						// A value that does not parse counts as 0, so auto config is off. Any
						// non-zero number turns it on.
						Int32.TryParse(stValue, out iAutoConfig);
						_bAutoConfig = (iAutoConfig == 0) ? false : true;
					}
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USELRW))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USELRW).Value;
						// A failed TryParse sets the field to false (or 0 for the numeric fields
						// below) instead of keeping the previous value.
						Boolean.TryParse(stValue, out _bMasterUseLRW);
					}
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_ENIIGNOREMANUALADDRESS))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_ENIIGNOREMANUALADDRESS).Value;
						Boolean.TryParse(stValue, out _bIgnoreManualAdress);
					}
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE).Value;
						Boolean.TryParse(stValue, out _bMessagesPerTask);
					}
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME).Value;
						Int64.TryParse(stValue, out _lMasterCycleTime);
					}

					// This check must stay after the auto config parameter is read. The image
					// start addresses are taken only when auto config is off, and otherwise keep
					// their previous values.
					if (_bAutoConfig == false)
					{
						if (conn.HostParameterSet.Contains(ETCConstants.ETC_PIMAGEOUTADR))
						{
							stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEOUTADR).Value;
							UInt32.TryParse(stValue, out _uiImageOutStartAddress);
						}
						if (conn.HostParameterSet.Contains(ETCConstants.ETC_PIMAGEINADR))
						{
							stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEINADR).Value;
							UInt32.TryParse(stValue, out _uiImageInStartAddress);
						}
					}

					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING).Value;
						UInt32.TryParse(stValue, out _uiSyncWindowMonitoring);
					}

					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USECYCLETIMES))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USECYCLETIMES).Value;
						Boolean.TryParse(stValue, out _bUseCycleTimes);
					}

					if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIMESINPARAMETERS))
					{
						stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIMESINPARAMETERS).Value;
						Boolean.TryParse(stValue, out _bCycleTimesInParams);
					}
				}
			}
		}

		private int _iNumerOfSlaves;
		private bool _bReferenceClockSet;		// is reference clock already set
		private bool _bMasterUseLRW;
		private bool _bDCEnable;
		private int _iInputOffset;				// calculates input offset for each frame or mailbox protocol
		private int _iOutputOffset;				// calculates output offset for each frame or mailbox protocol

		private bool _bFirstInputSet;
		private bool _bFirstOutputSet;

		private int _iInputStartOffset;
		private int _iOutputStartOffset;
		private int _iMailboxOffset;		// calculate the frame number index for the mailbox communication (for each slave)
		private uint _uiSyncWindowMonitoring;	// synchronization monitoring window
		private int _iNumberMailboxFMMUSlaves;
		private bool _bIncludeFillBitsInENI;	// export fill bits
		private bool _bCustomENIExport;			// custom export of the ENI file
		private bool _bIgnoreManualAdress;
		private bool _bMessagesPerTask;
		private bool _bUseCycleTimes;
		private bool _bCycleTimesInParams;
		private Int64 _lMasterCycleTime;		// cycle time of the ethercat master
	}
}
