namespace PELTELOR.ElreVia.Ethercat
{
    using System;
    using System.Xml;
#if UNIT_V36
    using PELTELOR.ElreVia.OnlineLib;
#endif
    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.TaskConfig;
    using PELTELOR.ElreVia.Ethercat.EtherCATConfigClass;

    public partial class EtherCATExportXML
    {
        private EtherCATConfigConfigSlaveMailboxCoEInitCmd AddSDOCmd(int iIndex, int iSubIndex, int iSize, string stName, string stValue, string stDataType, int iTimeout, string stTransition, bool bCompleteAccess)
        {
            EtherCATConfigConfigSlaveMailboxCoEInitCmd cmd = new EtherCATConfigConfigSlaveMailboxCoEInitCmd();
            cmd.Index = iIndex;
            cmd.SubIndex = iSubIndex;
            cmd.Comment = stName;
            cmd.Timeout = iTimeout;
            cmd.Ccs = 1;
            int iSizeInBytes = iSize / 8;
            byte[] buffer = new byte[iSizeInBytes];

            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            TypeClass type = TypeClass.None;
            object value = null;
            bool bIsArray = stDataType.ToLowerInvariant().Contains("array");
            if (bCompleteAccess || bIsArray)
            {
                cmd.CompleteAccess = bCompleteAccess;
                cmd.CompleteAccessSpecified = bCompleteAccess;

                char[] seps = {','};
                string[] splitted = stValue.Split(seps);
                for (int i = 0; i < splitted.Length && i < buffer.Length; i++)
                {
                    ConvertHelper.ConvertToByte(converter, splitted[i], out buffer[i]);
                }
            }
            else if (stDataType != string.Empty)
            {
                converter.GetLiteralValue(stValue, ref value, ref type);
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDataType, false, false, false, false);
                
                IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                ICompiledType compiledType = parser.ParseTypeDeclaration();				
				buffer = SystemInstances.LanguageModelMgr.ConvertToRaw(value, compiledType,
                                                          Guid.Empty, ByteOrder.Default);
            }
            else
            {
                //no DataType specified
                uint uiValue;
                if (ConvertHelper.ConvertToUInt32(converter, stValue, out uiValue))
                {
                    for (int i = 0; i < iSizeInBytes; i++)
                    {
                        buffer[i] = (byte)(uiValue & 0xFF);
                        uiValue >>= 8;
                    }
                }
            }
            cmd.Data = buffer;
            TransitionType[] transitions = new TransitionType[1];
            switch (stTransition)
            {
                case "PS":
                    transitions[0] = TransitionType.PS;
                    break;
                case "SO":
                    transitions[0] = TransitionType.SO;
                    break;
                case "SP":
                    transitions[0] = TransitionType.SP;
                    break;
                case "OP":
                    transitions[0] = TransitionType.OP;
                    break;
                case "OS":
                    transitions[0] = TransitionType.OS;
                    break;
                default:
                    transitions[0] = TransitionType.PS;
                    break;
            }
            cmd.Transition = transitions;

            return cmd;
        }

        private EtherCATConfigConfigSlaveMailboxSoEInitCmd AddIdnCmd(int iIdn, int iDrvNo, int iSize, string stName, string stValue, int iTimeout, string stTransition, bool bIsList)
        {
            EtherCATConfigConfigSlaveMailboxSoEInitCmd cmd = new EtherCATConfigConfigSlaveMailboxSoEInitCmd();
            cmd.IDN = iIdn;
            cmd.Comment = stName;
            cmd.Timeout = iTimeout;
            cmd.OpCode = 3;
            cmd.DriveNo = iDrvNo;
            cmd.Elements = 0x40;
            cmd.Attribute = 0;
            int iSizeInBytes = iSize / 8;
            byte[] buffer = new byte[iSizeInBytes];

            if (bIsList)
            {
                char[] seps = { ',' };
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                string[] splitted = stValue.Split(seps);
                for (int i = 0; i < splitted.Length && i < buffer.Length; i++)
                {
                    ConvertHelper.ConvertToByte(converter, splitted[i], out buffer[i]);
                }
            }
            else
            {
                ulong uiValue = 0;
                ulong.TryParse(stValue, out uiValue);
                for (int i = 0; i < iSizeInBytes; i++)
                {
                    buffer[i] = (byte)(uiValue & 0xFF);
                    uiValue >>= 8;
                }
            }
            cmd.Data = buffer;
            EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition[] transitions = new EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition[1];
            switch (stTransition)
            {
                case "PS":
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.PS;
                    break;
                case "SO":
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.SO;
                    break;
                case "SP":
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.SP;
                    break;
                case "OP":
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.OP;
                    break;
                case "OS":
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.OS;
                    break;
                default:
                    transitions[0] = EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition.PS;
                    break;
            }
            cmd.Transition = transitions;

            return cmd;
        }

        private void GetAllSlaveSettings(IDeviceObject master, int iLastSlave)
        {

            IConnector ecMasterConnector = null;
            foreach (IConnector connector in master.Connectors)
            {
                if (connector.ConnectorRole == ConnectorRole.Parent)
                {
                    ecMasterConnector = connector;
                }
            }

            if (ecMasterConnector == null)
                return;

            IConnector5 ecMaster5 = ecMasterConnector as IConnector5;
            IIoModuleIterator iter = ecMaster5.CreateModuleIterator();

            int iDepth;
            int[] parentSlave;
            int syncSlave;
            if (iter.MoveToFirstChild())
            {
                iDepth = 1;
                parentSlave = new int[100];  // Note that fixed buffer are probably not so good!
                parentSlave[iDepth] = -1;
                syncSlave = -1;
                do
                {
                    if (iter.Current.IsConnector)
                    {
                        IIoModuleEditorHelper helper = iter.Current.CreateEditorHelper();
                        IConnector theConnectorCancidate = helper.GetConnector(false);
                        if (theConnectorCancidate.ModuleType == ETCConstants.SLAVE_TYPE && 
                            theConnectorCancidate.ConnectorRole == ConnectorRole.Child && !ETCHelper.IsEL9010(theConnectorCancidate))
                        {
                            GetSlaveSettings(theConnectorCancidate.GetDeviceObject(),
                                             parentSlave[iDepth], syncSlave);
                            parentSlave[iDepth] = (_iNumerOfSlaves - 1);
                            syncSlave = -1;
                        }
                        if (theConnectorCancidate.ModuleType == ETCConstants.MODULE_TYPE_PARENT && theConnectorCancidate.HostParameterSet.Contains((long)ETCConstants.ETC_PORTNUMBER))
                        {
                            string sValue = theConnectorCancidate.HostParameterSet.GetParameter((long)ETCConstants.ETC_PORTNUMBER).Value;
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                int.TryParse(sValue, out syncSlave);
                            }
                        }
                    }
                    if (iter.MoveToFirstChild())
                    {
                        iDepth++;
                        parentSlave[iDepth] = parentSlave[iDepth - 1];
                        continue;
                    }
                    else
                    {
                        while (!iter.MoveToNextSibling() && iDepth > 0)
                        {
                            iter.MoveToParent();
                            iDepth--;
                        }
                        continue;
                    }
                }
                while (iDepth > 0);
            }
        }

        internal static Guid GetBusTask(IDeviceObject2 device)
        {
            if ((device is IGenericInterfaceExtensionProvider) && ((IGenericInterfaceExtensionProvider)(device)).IsFunctionAvailable("GetBusTask"))
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Input"));
                XmlDocument result = ((IGenericInterfaceExtensionProvider)(device)).CallFunction("GetBusTask", doc);

                return XmlConvert.ToGuid(result.DocumentElement.InnerText);
            }
            else 
                return Guid.Empty;
        }

        private static bool GetTaskCycleTime(System.Guid taskGuid, out KindOfTask eType, out long lDuration, out uint uiPriority)
        {
            lDuration = 0;
            uiPriority = 0;
            eType = KindOfTask.Cyclic;

            IProject systemProject = SystemInstances.Engine.Projects.PrimaryProject;
            if (systemProject == null)
            {
                return false;
            }
            int handle = systemProject.Handle;

            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            TypeClass type;
            Object value;
            if (SystemInstances.ObjectMgr.ExistsObject(handle, taskGuid))
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, taskGuid);
                if (metaObject != null && metaObject.Object is ITaskObject)
                {
                    ITaskObject taskObject = (ITaskObject)(metaObject.Object);
                    eType = taskObject.KindOf;
                    uint.TryParse(taskObject.Priority, out uiPriority);

                    if (taskObject.KindOf == KindOfTask.Event)
                    {
                        long.TryParse(taskObject.Priority, out lDuration);
                        return true;
                    }
                    else if (taskObject.KindOf == KindOfTask.Cyclic)
                    {

                        try
                        {
                            if (taskObject.Interval.ToLowerInvariant().StartsWith("t#"))
                            {
                                lDuration = converter.GetDuration(taskObject.Interval) * 1000; ;
                            }
                            else
                            {
                                converter.GetInteger(taskObject.Interval, out value, out type);
                                lDuration = Convert.ToInt64(value);

                                        if (taskObject.IntervalUnit == "µs")
                                        {
                                            lDuration *= 1;
                                        }
                                        if (taskObject.IntervalUnit == "ms")
                                {
                                    lDuration *= 1000;
                                }
                            }
                        }
                        catch
                        {
                            lDuration = 0;
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
