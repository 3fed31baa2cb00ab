/*
 * Scans the devices below the single selected project node and merges the result into the
 * project's device tree. ExecuteBatch resolves the selection to a device or explicit connector and
 * a module type, and picks a scanner factory from the plug-in instances that GetFactories caches
 * in _alFactories. It then shows the scan form or runs the scan without a dialog, and passes the
 * chosen devices to AddDevices inside one compound undo action. AddDevices matches each scanned
 * entry against existing children, then renames, erases, plugs into a slot or adds objects, and
 * recurses into sub-devices; BuildIecIdentifier and CreateUniqueIdentifier supply the names.
 * ExecuteBatch sets _ProjectHandle, _RootGuid and _slottype before AddDevices runs, because
 * AddDevices and SaveAdditionalDeviceParameters read them.
 */
using System;
using System.Diagnostics;

using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.DeviceScan
{
    [TypeGuid("{73B2CA6F-8B4E-45cb-9533-EAA108AAF7F7}"), AssociatedOnlineHelpTopic("core.DeviceScan.Devices.chm::/Scan_devices.htm")]
    public partial class DeviceScanner : IStandardCommand
    {
        /// <summary>
        /// Fixed command words handed out by the BatchCommand property; the same array instance is
        /// returned on every call.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] {"device", "scan"} ;
		/// <summary>
		/// Category reported by the Category property for this command.
		/// </summary>
		public static readonly Guid GUID_DEVICECMDCATEGORY           = new Guid("61ACA6D6-F298-47be-972E-99601E7E9410");
		/// <summary>
		/// Component created in AddDevices as the IObjectFactory that builds new device objects;
		/// AddDevices changes nothing and returns false when it cannot be created.
		/// </summary>
		public static readonly Guid GUID_DEVICEOBJECTFACTORY         = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");
        /// <summary>
        /// Command that AddDevices runs, through the command manager or directly, to plug an
        /// identified device into an existing slot child.
        /// </summary>
        public static readonly Guid GUID_PLUGDEVICECOMMAND           = new Guid("{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}");
        /// <summary>
        /// ExecuteBatch creates this component only to read its runtime type into _slottype, which
        /// marks slot children that can be plugged.
        /// </summary>
        public static readonly Guid GUID_SLOTDEVICEOBJECT            = new Guid("{085766fd-043e-4545-8e8d-d651d56d5d3b}");
        public static readonly Guid GUID_ADDEVICECOMMAND             = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
		
        /// <summary>
        /// Guid of the selected node, set by ExecuteBatch before the scan form opens;
        /// SaveAdditionalDeviceParameters uses it to find the root device handed to parameter
        /// factories.
        /// </summary>
        private Guid _RootGuid = Guid.Empty;
        /// <summary>
        /// Exact runtime type of the slot device object; AddDevices plugs only into children whose
        /// object has this type. It stays null until ExecuteBatch sets it right before AddDevices,
        /// so no child matches before that.
        /// </summary>
        private Type _slottype;
        /// <summary>
        /// Project handle of the selected node, paired with _RootGuid and read by
        /// SaveAdditionalDeviceParameters.
        /// </summary>
        private int _ProjectHandle;

        /// <summary>
        /// Scanner factory instances built once by GetFactories; they are held as object and cast
        /// to the factory interfaces at each use.
        /// </summary>
        private LList<object> _alFactories;

        public DeviceScanner()
		{
		}

        /// <summary>
        /// Turns a display name into an identifier built from ASCII letters, digits and single
        /// underscores. Runs of other characters collapse into one underscore, and a leading digit
        /// gets an underscore in front. Example: "3 Axis-Drive" becomes "_3_Axis_Drive". An empty
        /// stBase throws at stBase[0].
        /// </summary>
        public static string BuildIecIdentifier(string stBase)
        {
            // True while the last character appended is an underscore, so that a run of disallowed
            // characters yields only one underscore.
            bool bUnderlineAdded = false;
            LStringBuilder lsReturn = new LStringBuilder();

            //identifier may not begin with a number so add an underline
            if("0123456789".IndexOf(stBase[0]) >= 0)
            {
                lsReturn.Append('_');
                bUnderlineAdded = true;
            }

            for (int i=0; i<stBase.Length; i++)
            {
                // Existing underscores and non-ASCII letters count as disallowed. For example,
                // "Motor__ä1" becomes "Motor_1" because '_', '_' and 'ä' collapse into one
                // underscore.
                char c = stBase[i];

                //alphanumeric character or underline
                if((c >= '0' && c <= '9') || ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
                {
                    lsReturn.Append(c);
                    bUnderlineAdded = false;
                }
                else
                {
                    //replace all not allowed characters with an underline
                    if(!bUnderlineAdded)
                    {
                        lsReturn.Append('_');
                        bUnderlineAdded = true;
                    }
                }
            }

            // The cleaned text is fed to the language model's scanner, and only the first token it
            // returns is inspected.
            string stReturn = lsReturn.ToString();
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stReturn, false, false, false, false);
            IToken token;
            scanner.GetNext(out token);
            // Any first token that is not an Identifier gets a trailing underscore. For example,
            // if the scanner reports a keyword for "IF", the result is "IF_".
            if (token.Type != TokenType.Identifier)
            {
                //word is a keyword, so add an underline
                return stReturn+'_';
            }

            return stReturn;
        }

        /// <summary>
        /// Decides whether a name may be used. Objects with the same name that are not device
        /// objects never block it. A device object with that name blocks it when no host is given,
        /// when its top-level ancestor cannot be found, or when that ancestor is the host. A device
        /// with the same name under a different top-level object is allowed.
        /// </summary>
        public static bool CheckUniqueIdentifier(int nProjectHandle, string stIdentifier, IMetaObjectStub hostStub)
        {
            // The empty name is never accepted, so CreateUniqueIdentifier with an empty base moves
            // on to "_1".
            if (stIdentifier == "")
            {
                return false;
            }

            // Every object the manager returns for this identifier is checked in turn; the first
            // blocking device ends the check with false.
            Guid[] guidObjects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle, stIdentifier);
            foreach (Guid guid in guidObjects)
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    if (hostStub == null)
                    {
                        return false;
                    }

                    // Replaces the stub with the top-level ancestor of the device that has the
                    // same name, for comparison with the host.
                    stub = DeviceScanner.GetHostStub(nProjectHandle, guid);
                    if (stub == null)
                    {
                        return false;
                    }

                    if (hostStub.ObjectGuid == stub.ObjectGuid)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tries the base name first and then numbered variants until CheckUniqueIdentifier accepts
        /// one. Each candidate is built from the base, not from the previous candidate: "Drive"
        /// gives "Drive_1", "Drive_2" and so on, while "Drive_" gives "Drive_1", never "Drive__1".
        /// </summary>
        public static string CreateUniqueIdentifier(int nProjectHandle, string stBaseName, IMetaObjectStub hostStub)
        {
            int i = 1;
            string stReturn = stBaseName;

            while (!CheckUniqueIdentifier(nProjectHandle, stReturn, hostStub))
            {
                //base name may not end with an underline so append it
                if(stBaseName.EndsWith("_"))
                {
                    stReturn = stBaseName + i.ToString();
                }
                else
                {
                    stReturn = stBaseName + '_' + i.ToString();
                }
                i++;
            }

            return stReturn;
        }

        /// <summary>
        /// Returns the topmost ancestor of an object by following ParentObjectGuid until it is
        /// empty. A top-level object is returned itself, and an empty or nonexistent guid gives
        /// null.
        /// </summary>
        internal static IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
        {
            if (ObjectGuid != Guid.Empty &&
                SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                while (stub.ParentObjectGuid != Guid.Empty)
                {
                    stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid);
                }
                return stub;
            }

            return null;
        }

        /// <summary>
        /// Merges the scanned list into the children of parentGuid. For each entry it selects the
        /// effective parent, finds the existing child at the same position and decides whether to
        /// keep, rename or replace it, or to plug a slot or add a new object. It then saves extra
        /// parameters and recurses into sub-devices. When bWithErase is set, a final pass unplugs
        /// or removes children the scan no longer covers. A failing step sets the result to false,
        /// but processing continues with the next device. Each entry's GuidDevice and possibly its
        /// iIndex are updated in place.
        /// </summary>
        private bool AddDevices(int nProjectHandle, Guid parentGuid, IDeviceScannerFactory2 deviceScanFactory, LList<ScannedDevice> devices, IProgressCallback callback, bool bWithErase, bool bBusPositionIndependent)
        {
            bool bReturn = true;

            // A missing repository or factory makes the call return false before the project is
            // touched.
            IDeviceRepository repo = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName) as IDeviceRepository;
            if (repo == null)
            {
                return false;
            }

            IObjectFactory factory = ComponentManager.Singleton.CreateInstance(GUID_DEVICEOBJECTFACTORY) as IObjectFactory;

            IMetaObject parentObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentGuid);
            if ((parentObj == null) || (factory == null))
            {
                return false;
            }

            // One list object is reused for every device and again for the erase pass, and is
            // filled by FillChildrenList at each step; after an explicit-connector match, it
            // refers to the connector's children list.
            LList<GuidList> alGuidList = new LList<GuidList>();

            foreach (ScannedDevice sd in devices)
            {
                // By default a device goes directly under parentGuid; an explicit connector
                // matched below replaces both the guid and the meta object used as the parent.
                Guid guidAbstractParent = parentGuid;
                IMetaObject metaAbstractParent = parentObj;
                // Ends up as the guid of the object this entry affects: the matched child, a newly
                // added object or the configured guidConfig device. The parameter and sub-device
                // steps then use it.
                Guid guidAbstractDeviceToReplace = Guid.Empty;

                if (callback != null)
                {
                    callback.TaskProgress(sd.DeviceName);
                }

                // bFound means an existing child is kept as is, bReplaceExisting means a child
                // occupies the position but does not match, and bRename means a kept child has a
                // different name than the scan reports.
                bool bFound = false;
                bool bReplaceExisting = false;
                bool bRename = false;

                LDictionary<IExplicitConnector, Guid> dictExplicitConnectors = new LDictionary<IExplicitConnector, Guid>();

                FillChildrenList(metaAbstractParent, alGuidList);

                // A positive connector id means the device belongs under an explicit connector
                // child; the connector with that id becomes the parent, and its children become
                // the candidates. If several share the id, the last one is the parent and their
                // children accumulate. If none matches, the parent's own children stay the
                // candidates.
                if (sd.iExplicitConnectorID > 0)
                {
                    LList<GuidList> alChildren = new LList<GuidList>();

                    foreach (GuidList gl in alGuidList)
                    {
                        Guid guidChild = gl.ObjectGuid;
                        IMetaObject metaChild = null;

                        if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidChild))
                        {
                            metaChild = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidChild);
                        }

                        if ((metaChild != null) && (metaChild.Object is IExplicitConnector))
                        {
                            IExplicitConnector connector = metaChild.Object as IExplicitConnector;
                            dictExplicitConnectors.Add(connector, metaChild.ObjectGuid);
                            if (connector.ConnectorId == sd.iExplicitConnectorID)
                            {
                                metaAbstractParent = metaChild;
                                guidAbstractParent = guidChild;

                                FillChildrenList(metaChild, alChildren);
                            } // if
                        } // if
                    } // foreach

                    // Candidates switch only when the matched connector has children; otherwise
                    // matching continues against the parent's children.
                    if (alChildren.Count > 0)
                    {
                        alGuidList = alChildren;
                    } // if
                } // if

                // Finds at most one existing child for this entry; the first child that passes the
                // position test and the identity test ends the search.
                foreach (GuidList gl in alGuidList)
                {
                    Guid guidChild = gl.ObjectGuid;
                    IMetaObject metaChild = null;

                    if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidChild))
                    {
                        metaChild = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidChild);
                    }

                    if (metaChild != null)
                    {
                        IAdapter externalConnectorAdapter = null;

                        // With a module type, a child only counts if it sits at sd.iSlotnumber in
                        // a slot adapter of one of the parent's non-client connectors of that
                        // module type. Slots are counted from 1 in the order of adapter.Modules,
                        // so iSlotnumber 3 means the third guid. Children that fail this are
                        // skipped.
                        if (sd.uiModuleType != 0)
                        {
                            // An explicit-connector parent has no connectors of its own here, so
                            // the connectors of the device that owns it are searched.
                            foreach (IConnector conn in (metaAbstractParent.Object is IDeviceObject ? (IDeviceObject)metaAbstractParent.Object : ((IExplicitConnector)metaAbstractParent.Object).GetDeviceObject()).Connectors)
                            {
                                if ((conn.ConnectorRole != ConnectorRole.ConnectorRoleClient) &&
                                    (conn.ModuleType == sd.uiModuleType))
                                {
                                    foreach (IAdapter adapter in conn.Adapters)
                                    {
                                        if (adapter is ISlotAdapter)
                                        {
                                            int iSlot = 1;

                                            foreach (Guid guidModule in adapter.Modules)
                                            {
                                                if ((guidModule == guidChild) &&
                                                    (iSlot == sd.iSlotnumber))
                                                {
                                                    externalConnectorAdapter = adapter;
                                                }

                                                iSlot++;
                                            } // foreach
                                        } // if
                                    } // foreach
                                } // if
                            } // foreach

                            if (externalConnectorAdapter == null)
                            {
                                continue;
                            } // if
                        } // if

                        // For a bus-position-independent scan, an entry without a configured guid
                        // stops matching at the first existing child and goes straight to the
                        // insertion steps.
                        if (bBusPositionIndependent && sd.guidConfig == Guid.Empty)
                        {
                            break;
                        }

                        else if (
                            ((sd.iIndex == metaChild.Index) && (sd.iSlotnumber == -1)) || // flat child devices
 (metaChild.Index == sd.iSlotnumber - 1) || // slot children devices
 (externalConnectorAdapter != null) // child of external connector)
                            )
                        {
                            // The position test holds in three cases. A flat entry (slot -1) has
                            // the same Index as iIndex. A slot entry has Index equal to
                            // iSlotnumber minus 1, so slot 2 matches Index 1. Or an external
                            // connector adapter matched. Such a child is first marked for
                            // replacement.
                            bReplaceExisting = true;
                            guidAbstractDeviceToReplace = guidChild;

                            IDeviceObject devicePlugged = metaChild.Object as IDeviceObject;

                            // With a scanner-supplied identification, exact equality decides;
                            // otherwise the name, type and id must all match, and the version is
                            // not compared.
                            bool bCheckDeviceID = (devicePlugged != null) && (sd.devIdent != null) && sd.devIdent.Equals(devicePlugged.DeviceIdentification);

                            if (bCheckDeviceID ||
                                ((devicePlugged != null) && (sd.DeviceType == devicePlugged.DeviceInfo.Name) && (sd.iDeviceType == devicePlugged.DeviceIdentification.Type) && (sd.DeviceID == devicePlugged.DeviceIdentification.Id)))
                            {
                                // No rename happens when the existing name already contains
                                // DeviceName plus an underscore, so "Drive_1" stays as it is for a
                                // scanned "Drive". This keeps names numbered by
                                // CreateUniqueIdentifier.
                                if ((sd.DeviceName != metaChild.Name) && sd.bShouldInserted &&
                                    !metaChild.Name.Contains(sd.DeviceName + "_"))
                                {
                                    bRename = true;
                                }

                                bool bSet = false;

                                // bSet is true when some scanned entry is configured for this
                                // child, or when this entry already points at it; it only matters
                                // for bus-position-independent scans.
                                foreach (ScannedDevice devRef in devices)
                                {
                                    if ((devRef.guidConfig == guidChild) ||
                                        (sd.GuidDevice == guidChild))
                                    {
                                        bSet = true;
                                    }
                                }

                                // Keeping the child cancels the replacement, records the child's
                                // guid on the entry and ends the search.
                                if (bSet || !bBusPositionIndependent)
                                {
                                    bFound = true;
                                    bReplaceExisting = false;
                                    sd.GuidDevice = guidChild;
                                    break;
                                }
                            }
                        } // if
                    } // if
                } // foreach

                // Asks the parent which interfaces can be inserted at sd.iIndex and increments
                // iIndex until it gets an answer or reaches 1000. For example, if positions 0 and
                // 1 return null and 2 returns a list, iIndex becomes 2 and stays 2 for the
                // insertion and erase steps. When no position answers, the list stays null.
                string[] stAllowedInterfaces = null;
                IDeviceIdentification deviceIdent = null;

                if (metaAbstractParent.Object is IDeviceObject)
                {
                    while ((stAllowedInterfaces == null) &&
                        (sd.iIndex < 1000))
                    {
                        stAllowedInterfaces = (metaAbstractParent.Object as IDeviceObject).GetPossibleInterfacesForInsert(sd.iIndex);

                        if (stAllowedInterfaces == null)
                        {
                            sd.iIndex++;
                        }
                    }

                    // The parent's identification is the argument later passed to GetAllDevices
                    // when a new device has to be looked up.
                    deviceIdent = (metaAbstractParent.Object as IDeviceObject).DeviceIdentification;
                }

                // The probe for a connector parent runs only if the device probe left the list
                // null, so an earlier answer is kept.
                if (metaAbstractParent.Object is IExplicitConnector)
                {
                    while ((stAllowedInterfaces == null) &&
                        (sd.iIndex < 1000))
                    {
                        stAllowedInterfaces = (metaAbstractParent.Object as IExplicitConnector).GetPossibleInterfacesForInsert(sd.iIndex);

                        if (stAllowedInterfaces == null)
                        {
                            sd.iIndex++;
                        }
                    }

                    deviceIdent = (metaAbstractParent.Object as IExplicitConnector).GetDeviceObject().DeviceIdentification;
                }

                // A rename failure is only reported through the return value; the entry is
                // processed further.
                if (bRename)
                {
                    try
                    {
                        string _stDeviceName = sd.DeviceName;
                        //Check for Plugin supporting a custom device-naming-scheme

                        if (deviceScanFactory != null)
                        {
                            ScannerDeviceItem sdi = sd.ToScannerItem();
                            string _stCustomNaming = deviceScanFactory.GetImportName(sdi);
                            if (!string.IsNullOrEmpty(_stCustomNaming))
                            {
                                _stDeviceName = _stCustomNaming;
                            }
                        }

                        // A non-empty name from the scanner factory replaces the scanned name.
                        // Uniqueness is checked within the top-level tree that holds the parent,
                        // so the same name can exist under another root.
                        string stUniqueIdentifier = BuildIecIdentifier(_stDeviceName);
                        stUniqueIdentifier = CreateUniqueIdentifier(nProjectHandle, stUniqueIdentifier, GetHostStub(nProjectHandle, guidAbstractParent));

                        SystemInstances.ObjectMgr.RenameObject(nProjectHandle, guidAbstractDeviceToReplace, stUniqueIdentifier);
                    }
                    catch
                    {
                        bReturn = false;
                    }
                }

                // A mismatched child is removed only when erasing is on and the parent offers
                // interfaces here; otherwise it stays, and the insertion steps below still run.
                if (bReplaceExisting)
                {
                    if (bWithErase && (stAllowedInterfaces != null) && (stAllowedInterfaces.Length > 0))
                    {
                        try
                        {
                            SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, guidAbstractDeviceToReplace);
                        }
                        catch
                        {
                            bReturn = false;
                        }
                    }
                }

                // Reached when no existing child was kept: the device description is resolved, and
                // then the device is plugged into a slot or added as a new object.
                if (!bFound)
                {
                    IDeviceIdentification inserted = null;
                    // Entries with nothing to insert into and device type 0 are skipped entirely,
                    // including their parameters and sub-devices.
                    if ((stAllowedInterfaces == null || stAllowedInterfaces.Length == 0) && sd.iDeviceType == 0)
                        continue;

                    IDeviceCollection coll = repo.GetAllDevices(deviceIdent);

                    // Without a scanner-supplied identification, the first non-module description
                    // whose name and id match is used.
                    if (sd.devIdent == null)
                    {
                        //compare only type-id only
                        foreach (IDeviceDescription desc in coll)
                        {
                            if (!(desc.DeviceIdentification is IModuleIdentification) &&
                                sd.DeviceType == desc.DeviceInfo.Name && 
                                sd.DeviceID == desc.DeviceIdentification.Id)
                            {
                                //check type
                                inserted = desc.DeviceIdentification;
                                IDeviceInfo2 info = desc.DeviceInfo as IDeviceInfo2;

                                break;
                            }
                        }
                    }
                    else
                    {
                        inserted = sd.devIdent;
                    }

                    // Second lookup: for each description with the same id, its module
                    // descriptions are searched for the same name and an identification equal to
                    // sd.devIdent. A later id match can overwrite an earlier result, and finding
                    // nothing skips the entry completely.
                    if (inserted == null)
                    {
                        foreach (IDeviceDescription desc in coll)
                        {
                            if (sd.DeviceID == desc.DeviceIdentification.Id)
                            {
                                IDeviceCollection coll2 = repo.GetAllDevices(desc.DeviceIdentification);

                                foreach (IDeviceDescription desc2 in coll2)
                                {
                                    if (desc2.DeviceIdentification is IModuleIdentification)
                                    {
                                        IModuleIdentification ident = (IModuleIdentification)desc2.DeviceIdentification;

                                        if ((desc2.DeviceInfo.Name == sd.DeviceType) &&
                                            ident.Equals(sd.devIdent))
                                        {
                                            //check type
                                            inserted = desc2.DeviceIdentification;
                                            IDeviceInfo2 info = desc2.DeviceInfo as IDeviceInfo2;

                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (inserted == null)
                        {
                            continue;
                        }
                    }

                    // The name is derived the same way as in the rename step: custom factory name
                    // if non-empty, then an identifier, then uniqueness within the parent's
                    // top-level tree.
                    string strName = sd.DeviceName;
                    if (deviceScanFactory != null)
                    {
                        ScannerDeviceItem sdi = sd.ToScannerItem();
                        string _stCustomNaming = deviceScanFactory.GetImportName(sdi);
                        if (!string.IsNullOrEmpty(_stCustomNaming))
                        {
                            strName = _stCustomNaming;
                        }
                    }
                    string stUniqueIdentifier = BuildIecIdentifier(strName);
                    stUniqueIdentifier = CreateUniqueIdentifier(nProjectHandle, stUniqueIdentifier, GetHostStub(nProjectHandle, guidAbstractParent));

                    bool bUsed = false;

                    // When the parent offers no interfaces at this position, the device can only
                    // be plugged into an existing slot child at the same position.
                    if (stAllowedInterfaces == null || (stAllowedInterfaces.Length == 0 && sd.bShouldInserted))
                    {
                        foreach (GuidList gl in alGuidList)
                        {
                            Guid guidChild = gl.ObjectGuid;
                            IMetaObject metaChild = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidChild);

                            if (metaChild != null)
                            {
                                IAdapter externalConnectorAdapter = null;

                                if (sd.uiModuleType != 0)
                                {
                                    foreach (IConnector conn in (metaAbstractParent.Object as IDeviceObject).Connectors)
                                    {
                                        if ((conn.ConnectorRole != ConnectorRole.ConnectorRoleClient) &&
                                            (conn.ModuleType == sd.uiModuleType))
                                        {
                                            foreach (IAdapter adapter in conn.Adapters)
                                            {
                                                // Unlike the matching loop above, this loop counts
                                                // every adapter of the connector, not only slot
                                                // adapters.
                                                int iSlot = 1;

                                                foreach (Guid guidModule in adapter.Modules)
                                                {
                                                    if ((guidModule == guidChild) &&
                                                        (iSlot == sd.iSlotnumber))
                                                    {
                                                        externalConnectorAdapter = adapter;
                                                    }

                                                    iSlot++;
                                                } // foreach
                                            } // foreach
                                        } // if
                                    } // foreach

                                    if (externalConnectorAdapter == null)
                                    {
                                        continue;
                                    } // if
                                } // if

                                if (((metaChild.Index == sd.iIndex) && (sd.iSlotnumber == -1)) || // flat child devices
                                    (metaChild.Index == sd.iSlotnumber - 1) || // slot children devices
                                    (externalConnectorAdapter != null)
                                    ) // child of external connector)
                                {
                                    // Only a child whose object type is exactly _slottype is
                                    // plugged; a subclass of that type does not match.
                                    if (metaChild.Object.GetType() == _slottype)
                                    {
                                        string[] stArguments;
                                        IStandardCommand cmd = (IStandardCommand)ComponentManager.Singleton.CreateInstance(GUID_PLUGDEVICECOMMAND);
                                        string moduleId = string.Empty;
                                        // Argument order is handle, slot guid, type, id, version,
                                        // optional module id, name; the module id is present only
                                        // for module identifications.
                                        if (inserted is IModuleIdentification)
                                        {
                                            moduleId = ((IModuleIdentification)inserted).ModuleId;
                                            stArguments = new string[] {
                                                nProjectHandle.ToString(), 
                                                guidChild.ToString(),
                                                inserted.Type.ToString(), 
                                                inserted.Id, 
                                                inserted.Version, 
                                                moduleId, 
                                                stUniqueIdentifier};
                                        }
                                        else
                                        {
                                            stArguments = new string[] {
                                                nProjectHandle.ToString(), 
                                                guidChild.ToString(), 
                                                inserted.Type.ToString(), 
                                                inserted.Id, 
                                                inserted.Version, 
                                                stUniqueIdentifier};
                                        }



                                        try
                                        {
                                            // Both branches run the plug command with the same
                                            // arguments; cmd is used only when the command manager
                                            // lacks ICommandManager2.
                                            if (SystemInstances.Engine.CommandManager is ICommandManager2)
                                            {
                                                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_PLUGDEVICECOMMAND, stArguments);
                                            }
                                            else
                                            {
                                                cmd.ExecuteBatch(stArguments);
                                            }

                                            // Plugging counts as the insertion, so no new object
                                            // is added below, and the entry now points at the slot
                                            // child.
                                            bUsed = true;

                                            sd.GuidDevice = guidChild;

                                        }
                                        catch
                                        {
                                            bReturn = false;
                                        }
                                    } // if
                                } // if
                            }  // if
                        } // foreach
                    }

                    // Adds a new object when nothing was plugged and the entry is marked for
                    // insertion.
                    if (!bUsed && sd.bShouldInserted)
                    {
                        // A bus-position-independent entry that has a configured device reuses
                        // that device instead of creating one.
                        if ((sd.guidConfig == Guid.Empty) || (!bBusPositionIndependent))
                        {

                            IDeviceObject device;
                            if (inserted is IModuleIdentification)
                            {
                                string moduleId = ((IModuleIdentification)inserted).ModuleId;
                                // For module identifications the factory gets the module id and
                                // "1"; otherwise it gets an empty id and "0". The factory always
                                // receives parentGuid, while AddObject uses guidAbstractParent,
                                // which differs after an explicit-connector match.
                                device = (IDeviceObject)factory.Create(
                                    inserted.Type.ToString(), 
                                    inserted.Id, 
                                    inserted.Version, 
                                    moduleId, 
                                    "1", 
                                    nProjectHandle.ToString(), 
                                    parentGuid.ToString());
                            }
                            else
                            {
                                device = (IDeviceObject)factory.Create(
                                    inserted.Type.ToString(), 
                                    inserted.Id, 
                                    inserted.Version, 
                                    "", 
                                    "0", 
                                    nProjectHandle.ToString(), 
                                    parentGuid.ToString());
                            }

                            try
                            {
                                // The object is inserted at the probed iIndex with a fresh guid;
                                // ObjectCreated follows only after AddObject succeeded, and
                                // GuidDevice is set only then.
                                guidAbstractDeviceToReplace = SystemInstances.ObjectMgr.AddObject(
                                    nProjectHandle,
                                    guidAbstractParent,
                                    Guid.NewGuid(),
                                    device,
                                    stUniqueIdentifier,
                                    sd.iIndex);
                                factory.ObjectCreated(nProjectHandle, guidAbstractDeviceToReplace);

                                sd.GuidDevice = guidAbstractDeviceToReplace;
                            }
                            catch
                            {
                                bReturn = false;
                            }

                        }
                        else
                        {
                            //use the existing device
                            guidAbstractDeviceToReplace = sd.guidConfig;
                        }

                        // An entry still without a device guid, for example after AddObject threw,
                        // is reported to the user with its scanned name.
                        if (sd.GuidDevice == Guid.Empty)
                        {
                            SystemInstances.Engine.MessageService.Error(string.Format(strings.ErrorAddDevice, sd.DeviceName));
                        }
                    }
                }

                // Extra parameters go to the object held in guidAbstractDeviceToReplace: the kept
                // or replaced child, the new object or the configured device. SetObject then
                // commits the modified object.
                if (sd.bShouldInserted && sd.AdditionalParams != null && sd.AdditionalParams.Count > 0)
                {
                    if (guidAbstractDeviceToReplace != Guid.Empty)
                    {
                        IMetaObject metaobj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidAbstractDeviceToReplace);
                        if (metaobj != null)
                        {
                            SaveAdditionalDeviceParameters(metaobj, sd);
                            SystemInstances.ObjectMgr.SetObject(metaobj, true, null);
                        }
                    }
                }

                if ((sd.subDevices != null) && (sd.subDevices.Count > 0))
                {
                    if (guidAbstractDeviceToReplace != Guid.Empty)
                    {
                        // Sub-devices are placed under the same object, always
                        // position-dependently, with the same erase setting; a failure in the
                        // nested call makes this call return false too.
                        if (!AddDevices(nProjectHandle, guidAbstractDeviceToReplace, deviceScanFactory, sd.subDevices, callback, bWithErase, false))
                        {
                            bReturn = false;
                        }
                    }
                }
            }

            if (bWithErase)
            {
                // The erase pass rereads the children of the scan root itself, not those of any
                // explicit connector.
                FillChildrenList(parentObj, alGuidList);

                for (int i = 0; i < alGuidList.Count; i++)
                {
                    try
                    {
                        // A slot-adapter child at position i is kept when a scanned entry with a
                        // non-zero device type targets slot i+1, flat index i or the child's guid.
                        // Otherwise it is unplugged through IDeviceObject8; errors here do not
                        // change the result.
                        if (alGuidList[i].Adapter is ISlotAdapter)
                        {
                            bool bFoundDevice = false;
                            for (int j = 0; j < devices.Count; j++)
                            {
                                if (devices[j].iDeviceType != 0)
                                {
                                    if ((devices[j].iSlotnumber != -1) &&
                                        (devices[j].iSlotnumber - 1 == i))
                                    {
                                        bFoundDevice = true;
                                    }

                                    if ((devices[j].iSlotnumber == -1) &&
                                        (devices[j].iIndex == i))
                                    {
                                        bFoundDevice = true;
                                    }

                                    if (alGuidList[i].ObjectGuid == devices[j].GuidDevice)
                                    {
                                        bFoundDevice = true;
                                    } // if
                                } // if
                            } // for

                            if (bFoundDevice)
                            {
                                continue;
                            }

                            if (parentObj.Object is IDeviceObject8)     // delete children from slots
                            {
                                try
                                {
                                    (parentObj.Object as IDeviceObject8).UnplugDeviceFromSlot(alGuidList[i].ObjectGuid);
                                }
                                catch
                                {
                                    // do nothing
                                }

                            }
                        } // if
                    }
                    catch
                    {
                        // do nothing
                    } // try
                } // for

                // Children from position devices.Count onward are removed when they hang on a
                // variable adapter, except explicit connectors. For example, with 3 scanned
                // entries and 5 children, positions 3 and 4 are checked. The first failure makes
                // the call return false and ends the pass.
                for (int i = devices.Count; i < alGuidList.Count; i++)
                {
                    try
                    {
                        if (alGuidList[i].Adapter is IVarAdapter)
                        {
                            IMetaObjectStub stubChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, alGuidList[i].ObjectGuid);
                            if (typeof(IExplicitConnector).IsAssignableFrom(stubChild.ObjectType))
                            {
                                // we have to keep explicit connectors!
                                continue;
                            }

                            SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, alGuidList[i].ObjectGuid);
                            continue;
                        }
                    }
                    catch
                    {
                        bReturn = false;
                        break;
                    }
                } // for
            } // if

            return bReturn;
        }

        /// <summary>
        /// Writes scanner-reported values into the device. When the first entry carries a factory,
        /// that factory's SaveData receives the whole list, the device and the root device found
        /// from _ProjectHandle and _RootGuid (null if the root cannot be read). After that, each
        /// entry without a factory and with a value is written into the matching host parameter.
        /// Objects that are not devices get nothing.
        /// </summary>
        private void SaveAdditionalDeviceParameters(IMetaObject metaobj, ScannedDevice subdevice)
        {
            if (metaobj.Object is IDeviceObject)
            {
                IDeviceObject device = (IDeviceObject)metaobj.Object;

                if (subdevice.AdditionalParams.Count > 0 && subdevice.AdditionalParams[0].factory != null)
                {
                    IDeviceObject devices = null;
                    // The root may be a device or an explicit connector; for a connector, its
                    // owning device is passed on.
                    IMetaObject root = SystemInstances.ObjectMgr.GetObjectToRead(_ProjectHandle, _RootGuid);

                    if (root != null)
                    {

                        if (root.Object is IDeviceObject)
                        {
                            devices = (IDeviceObject)root.Object;
                        }

                        if (root.Object is IExplicitConnector)
                        {
                            devices = ((IExplicitConnector)root.Object).GetDeviceObject();
                        }
                    }

                    subdevice.AdditionalParams[0].factory.SaveData(subdevice.AdditionalParams, device, devices);
                }


                foreach (DeviceScanAdditionalParameters item in subdevice.AdditionalParams)
                {
                    IParameter param = null;

                    if (item.factory == null)
                    {
                        if (item.stValue != null)
                        {
                            // Every connector that holds the parameter id gets the value, so an id
                            // present on several connectors updates all of them. Only data
                            // elements with a base type are set, and assignment errors are
                            // ignored.
                            foreach (IConnector conn in device.Connectors)
                            {
                                if (conn.HostParameterSet.Contains(item.lParameterID))
                                {
                                    param = conn.HostParameterSet.GetParameter(item.lParameterID);

                                    if ((param is IDataElement2) && ((IDataElement2)param).HasBaseType)
                                    {
                                        try
                                        {
                                            ((IDataElement)param).Value = item.stValue;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region IStandardCommand

        /// <summary>
        /// The single "&lt;interactive&gt;" argument makes ExecuteBatch show the dialog; any other
        /// arguments run the scan without one.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[] { "<interactive>" };
        }

        #endregion

        #region IStandardCommand Members

        /// <summary>
        /// Debug.Assert only checks in debug builds; neither UI hook changes any state.
        /// </summary>
        public void AddedToUI()
        {
            Debug.Assert(SystemInstances.Engine.Frame != null);
        }

        public void RemovedFromUI()
        {
            Debug.Assert(SystemInstances.Engine.Frame != null);
        }

		#endregion

		#region ICommand Members

        public Guid Category
		{
			get
			{
				return GUID_DEVICECMDCATEGORY ;
			}
		}
		
		public string Name
		{
            get { return strings.DeviceScanCommandName ; }
		}
		
		public string Description
		{
            get { return strings.DeviceScanCommandDescription ; }
		}
		
		/// <summary>
		/// The tooltip repeats Name, and LargeIcon repeats SmallIcon, which is null.
		/// </summary>
		public string ToolTipText
		{
			get { return Name ; }
		}

		public Icon SmallIcon
		{
			get { return null ; }
		}
		
		public Icon LargeIcon
		{
			get { return SmallIcon ; }
		}

        /// <summary>
        /// Builds the factory list once: each plug-in type registered for IDeviceScannerFactory is
        /// instantiated. A type that fails is logged and left out. Because the list is non-null
        /// afterwards, even an empty list is never rebuilt.
        /// </summary>
        private void GetFactories()
        {
            if (_alFactories == null)
            {
                _alFactories = new LList<object>();

                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceScannerFactory).FullName, null))
                {
                    try
                    {
                        _alFactories.Add(ComponentManager.Singleton.CreateInstance(guid));
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(GetType().Name + " - Could not create factory: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only for exactly one selected node. For an explicit connector, its driver's scan
        /// support decides, or else the first factory that claims its module type. For a device,
        /// its driver decides, then any non-explicit connector's driver, then the first factory
        /// claiming the device's identification type. Everything else is disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                GetFactories();

                IProject project = SystemInstances.Engine.Projects.PrimaryProject;

				if (project == null)
				{
				    return false ;
				}

				ISVNode[] nodes = project.SelectedSVNodes;

                if ((nodes == null) || (nodes.Length == 0))
				{
				    return false ;
				}
                if (nodes.Length > 1)
                {
                    return false;
                }

                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nodes[0].ProjectHandle, nodes[0].ObjectGuid);
                Debug.Assert(stub != null);

                if (typeof(IExplicitConnector).IsAssignableFrom(stub.ObjectType))
                {
                    IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nodes[0].ProjectHandle, nodes[0].ObjectGuid);

                    if (meta != null)
                    {
                        IExplicitConnector c = ((IExplicitConnector)meta.Object);
                        IDriverInfo3 info = (IDriverInfo3)((IConnector2)c).DriverInfo;
                        if (info.DeviceScanSupported)
                        {
                            return true;
                        }

                        foreach (object factory in _alFactories)
                        {
                            try
                            {
                                bool bEnabled;
                                bool bMatch;
                                // The first factory that reports a match decides, even when it
                                // returns false, so later factories are not asked; exceptions from
                                // a factory are ignored.
                                bEnabled = ((IDeviceScannerFactory)factory).Enabled(c.ModuleType, out bMatch);
                                if (bMatch != null && bMatch == true)
                                {
                                    return bEnabled;
                                }
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                    }
                }

                if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nodes[0].ProjectHandle, nodes[0].ObjectGuid);

                    if (meta != null)
                    {
                        IDeviceObject2 device = (IDeviceObject2)meta.Object;
                        if (device.DriverInfo is IDriverInfo3)
                        {
                            IDriverInfo3 info = (IDriverInfo3)device.DriverInfo;
                            if (info.DeviceScanSupported)
                            {
                                return true;
                            }
                            foreach (IConnector c in device.Connectors)
                            {
                                info = (IDriverInfo3)((IConnector2)c).DriverInfo;
                                if (info.DeviceScanSupported && !(c.IsExplicit))
                                {
                                    return true;
                                }
                            }

                        }
                        foreach (object factory in _alFactories)
                        {
                            try
                            {
                                bool bEnabled;
                                bool bMatch;
                                bEnabled = ((IDeviceScannerFactory)factory).Enabled(device.DeviceIdentification.Type, out bMatch);
                                if (bMatch != null && bMatch == true)
                                {
                                    return bEnabled;
                                }
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                    }
                }

                return false;
            }
        }

		/// <summary>
		/// Menus always show the command; the context menu shows it only when the active view is a
		/// navigator control.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
            return !bContextMenu || (SystemInstances.Engine.Frame.ActiveView is INavigatorControl);
        }

        #endregion

        #region IBatchableCommand Members

        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        /// <summary>
        /// Resolves the single selected node to a root device and module type, picks the scan
        /// factory, runs the scan form and then applies the result through AddDevices under one
        /// undo action. Without a primary project, without exactly one selected node or without a
        /// resolved device, it returns without changes.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            
			bool bInteractive = false;
			if ((arguments != null) && (arguments.Length == 1) &&
				(arguments[0] == "<interactive>"))
			{
				bInteractive = true;
			}

            // Loads the factory list if Enabled has not already done so.
            GetFactories();

            IProject project = SystemInstances.Engine.Projects.PrimaryProject;

            if (project == null)
            {
                return;
            }

            ISVNode[] nodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;

            if (nodes == null || nodes.Length != 1)
            {
                return;
            }

            IMetaObjectStub stub = nodes[0].GetMetaObjectStub();

            IDeviceObject devDesc = null;

            IExplicitConnector connDesc = null;

            // Module type used to choose the scan factory; it stays 0 when neither a driver nor a
            // factory accepts any connector.
            int type = 0;

            // For an explicit connector, the root device is the connector's owning device and the
            // type is the connector's module type.
            if (typeof(IExplicitConnector).IsAssignableFrom(stub.ObjectType))
            {
                //Device is a Explicit Connector, e.g. a physical Interface
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nodes[0].ProjectHandle, nodes[0].ObjectGuid);
                if (meta != null)
                {
                    connDesc = (IExplicitConnector)meta.Object;
                    devDesc = connDesc.GetDeviceObject();
                    type = connDesc.ModuleType;
                }
            }

            if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                //Device is a IDevice
                //Device that is selected
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nodes[0].ProjectHandle, nodes[0].ObjectGuid);
                if (meta != null)
                {
                    devDesc = (IDeviceObject)meta.Object;
                    // The first connector whose driver supports scanning, or whose module type
                    // some factory claims, supplies the type; the check after the factory loop
                    // leaves the connector loop once a type is found.
                    foreach (IConnector2 conn in devDesc.Connectors)
                    {
                        IDriverInfo3 info = conn.DriverInfo as IDriverInfo3;
                        if(info != null && (info).DeviceScanSupported)
                        {
                            type = ((IConnector)conn).ModuleType;
                            break;
                        }
                        else
                        {
                            foreach (object factory in _alFactories)
                            {
                                try
                                {
                                    bool bEnabled;
                                    bool bMatch;
                                    bEnabled = ((IDeviceScannerFactory)factory).Enabled(((IConnector)conn).ModuleType, out bMatch);
                                    if (bMatch != null && bMatch == true)
                                    {
                                        type = ((IConnector)conn).ModuleType;
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        

                        if (type != 0)
                        {
                            break;
                        }
                    }
                }
            }

            if (devDesc != null)
            {
                using (DeviceScanForm DeviceScanForm = new DeviceScanForm())
                {
                    // These fields must be set before AddDevices runs, since
                    // SaveAdditionalDeviceParameters reads them to find the root device.
                    _ProjectHandle = nodes[0].ProjectHandle;
                    _RootGuid = nodes[0].ObjectGuid;
                    DeviceScanForm.RootDevice = devDesc;
                    DeviceScanForm.ExplicitCon = connDesc;
                    DeviceScanForm.Type = type;

                    // The first factory whose GetMatch accepts the type becomes the form's
                    // ScanFactory, replaced by a per-scan instance from GetInstance when it
                    // implements IDeviceScannerFactory4 or 3. Exceptions from a factory are
                    // swallowed, and the next one is tried.
                    foreach (object factory in _alFactories)
                    {
                        try
                        {
                            IDeviceScannerFactory _factory = (IDeviceScannerFactory)factory;
                            bool bMatch = _factory.GetMatch(type);
                            if (bMatch)
                            {
                                if (_factory is IDeviceScannerFactory4)
                                {
                                    _factory = ((IDeviceScannerFactory4)_factory).GetInstance(_ProjectHandle, _RootGuid, DeviceScanForm);
                                }
                                else if (_factory is IDeviceScannerFactory3)
                                {
                                    _factory = ((IDeviceScannerFactory3)_factory).GetInstance(_ProjectHandle, _RootGuid);
                                }
                                DeviceScanForm.ScanFactory = _factory;
                                break;
                            }
                            else if (_factory is ICustomDeviceScannerFactory)
                            {
                                try
                                {
                                    // A custom factory that returns a scanner takes over
                                    // completely: ScanDevice runs and ExecuteBatch returns without
                                    // the form or AddDevices; an exception there also returns at
                                    // once.
                                    ICustomDeviceScannerFactory _cFac = factory as ICustomDeviceScannerFactory;
                                    ICustomDeviceScanner _cScanner = _cFac.CreateDeviceScanner(devDesc);

                                    if (_cScanner != null)
                                    {
                                        _cScanner.ScanDevice(devDesc);
                                        return;
                                    }
                                }
                                catch
                                {
                                    return;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

					// Non-interactive runs call ExecuteScanNonInteractive; only an OK result leads
					// to any project change.
					DialogResult result = DialogResult.OK;

					if (bInteractive)
					{
				        result = DeviceScanForm.ShowDialog();
					}
					else
					{
                        result = DeviceScanForm.ExecuteScanNonInteractive();
					}

					if (result == DialogResult.OK)
                    {
                        // The slot type is recorded here, right before AddDevices compares
                        // children against it.
                        IDeviceObject slotDevice = (IDeviceObject)ComponentManager.Singleton.CreateInstance(DeviceScanner.GUID_SLOTDEVICEOBJECT);
                        _slottype = slotDevice.GetType();
                        bool bResult = false;

						IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(stub.ProjectHandle);
						// The last-change time taken before the scan lets the finally block detect
						// a scan that changed nothing.
						DateTime lastChange = SystemInstances.ObjectMgr.GetLastChange(stub.ProjectHandle);
						IProgressCallback callback = null;
						try
						{
		                    bool bWithErase;
                            // The wait cursor and the progress callback are reset in the finally
                            // block, including when AddDevices throws.
                            SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
							
							callback = SystemInstances.Engine.StartLengthyOperation() ;

                            // The compound action is opened inside the try, so the
                            // EndCompoundAction in finally always closes it.
                            undoMgr.BeginCompoundAction(Name);
                            LList<ScannedDevice> devices = DeviceScanForm.SelectedDevices;
                            // Without a selection, or with the differences view active, the full
                            // scan list is applied with erasure. Otherwise only the selected
                            // entries are applied. They are renumbered from 0, so entries that
                            // were at 0, 3 and 5 become 0, 1 and 2, and each entry's sub-devices
                            // are renumbered from 0 as well.
                            if (devices == null || DeviceScanForm.ShowDifferencesActive)
                            {
                                bWithErase = true;
                                devices = DeviceScanForm.Devices;
                            }
                            else
                            {
                                bWithErase = false;

                                int index = 0;
                                foreach (ScannedDevice dev in devices)
                                {
                                    dev.iIndex = index++;

                                    int index2 = 0;
                                    foreach (ScannedDevice dev2 in dev.subDevices)
                                    {
                                        dev2.iIndex = index2++;
                                    }
                                }
                            }
							
							// The progress total counts top-level entries plus their direct
							// sub-devices, and the operation cannot be aborted.
							if (callback != null)
							{
								callback.Abortable = false ;
								int nCount = devices.Count;

								foreach (ScannedDevice dev in devices)
								{
									nCount += dev.subDevices.Count ;
								}
								callback.NextTask(string.Empty, nCount, string.Empty) ;
							}

                            // A bus-position-independent scanner switches erasure off, whatever
                            // the selection said.
                            bool bBusPosIndependent = false;
                            if (DeviceScanForm.ScanFactory is IScannerBusPositionIndependent)
                            {
                                bBusPosIndependent = ((IScannerBusPositionIndependent)DeviceScanForm.ScanFactory).BusPositionIndependent;
                                if (bBusPosIndependent)
                                {
                                    bWithErase = false;
                                }
                            }

							// Online modification is opened only when the service implements
							// IOnlineUIServices5; a failed lookup just skips it, and the inner
							// finally always pairs End with Begin.
							IOnlineUIServices5 pUIServices5 = null;
							try
							{
								pUIServices5 = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
									typeof(IOnlineUIServices).FullName) as IOnlineUIServices5;
							}
							catch (Exception)
							{}

							if (pUIServices5 != null)
							{
								pUIServices5.BeginAllowOnlineModification();
							}

							try
							{
                                // The scan factory is passed as IDeviceScannerFactory2, which can
                                // be null; AddDevices then uses the scanned names without custom
                                // naming.
                                bResult = AddDevices(stub.ProjectHandle, stub.ObjectGuid, DeviceScanForm.ScanFactory as IDeviceScannerFactory2, devices, callback, bWithErase, bBusPosIndependent);
							}
							finally
							{
								if (pUIServices5 != null)
								{
									pUIServices5.EndAllowOnlineModification();
								}
							}
						}
						finally
						{
							undoMgr.EndCompoundAction();
							// Any failure reported by AddDevices, and any exception thrown out of
							// it, undoes the whole compound action, so the changes recorded during
							// the scan are rolled back together; so is a scan that changed nothing (each
							// device skipped), which then leaves no empty step for the next Undo.
							if (!bResult || SystemInstances.ObjectMgr.GetLastChange(stub.ProjectHandle) == lastChange)
							{
								undoMgr.Undo();
							}

							// The cursor reset and the progress finish run whether AddDevices
							// succeeded, failed or threw.
							SystemInstances.FrameForm.Cursor = Cursors.Default;
							if (callback != null)
							{
							    callback.Finish();
							}
						}
                    }
                }
            }

            
        }

        #endregion
    }
}
