/*
 * Gathers static helpers for the device communication editor: checking and updating a device's
 * scan information and tracking mode, deriving device and target identities, reading and writing
 * the secure online mode, pointing a child device's address at its top-level parent, managing
 * gateways, and converting communication favorites to and from an XML string kept in the options.
 * Data flows from device objects, target settings and the online manager into FavoriteData
 * records, which WriteFavoritesToOptionXml serializes through CreateXmlStringFromFavoritePlc and
 * ReadFavoritesFromOptionXml rebuilds through CreateFavoritePlcFromXml. The only shared mutable
 * state is the scan-info permission flag, which an upgrade refusal or failure switches off and a
 * primary project switch switches back on. The validators at the end sort free user input into a
 * tracking mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.Windows.Forms;

using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    class DeviceCommunicationHelper
    {
        /// <summary>
        /// Indentation and line break used only when building the favorites XML text, so the stored
        /// option string is readable; the reader ignores this whitespace.
        /// </summary>
        private static readonly String TAB = "    ";
        private static readonly String NL = Environment.NewLine;
        /// <summary>
        /// Key used by UpdateScanInfoAndTrackingMode to ask the project's profile for the version
        /// constraint that is compared against REQUIRED_VERSION.
        /// </summary>
        internal static readonly Guid PLUGIN_DEVICE_OBJECT = new Guid("{2A785A6D-F546-47d1-9107-6BCAA0F232CF}");
        internal static readonly Guid CMD_RENAME_DEVICE = new Guid("{A101E9EA-181F-4f34-B417-59E36089BF09}");
        internal static readonly Guid CMD_SET_ACTIVE_PATH = new Guid("{9F63B399-3EA1-4e38-AFC2-A7B042BC29DF}");

        /// <summary>
        /// we need to switch to a version introducing public GetSecureOnlineMode()/SetSecureOnlineMode()
        /// </summary>
        private static readonly Version REQUIRED_VERSION = new Version("3.5.4.0");

        internal static DeviceCommunicationHelper Singleton = new DeviceCommunicationHelper();
        /// <summary>
        /// Records whether AllowScanInfoUpdate has already subscribed to the
        /// primary-project-switched event, so the handler is attached at most once per process.
        /// </summary>
        internal static bool _bIsInitialized = false;
        /// <summary>
        /// Process-wide permission for writing scan information; it starts true, is cleared when an
        /// upgrade is refused, declined or throws, and is set back to true by
        /// OnPrimaryProjectSwitched.
        /// </summary>
        private static bool _bUpdateScanInfo = true;
        internal static bool AllowScanInfoUpdate
        {
            // The first read also subscribes OnPrimaryProjectSwitched, so the flag can be reset
            // when another project becomes primary; this relies on SystemInstances.Engine being
            // available at first access.
            get 
            {
                if (!_bIsInitialized)
                {
                    _bIsInitialized = true;
                    SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
                }
                return _bUpdateScanInfo; 
            }
            // The setter does not subscribe the event, but every write in this file happens after
            // the getter has already been read in the same call.
            set { _bUpdateScanInfo = value; }
        }

        /// <summary>
        /// takes scaninfo from the gateway and sets them to the device and sets the tracking mode
        /// </summary>
        /// <param name="scaninfo"></param>
        /// <param name="device"></param>
        /// <param name="trackingMode"></param>
        /// <param name="bAllowUpgrade">allows upgrade of object if needed</param>
        /// <returns></returns>
        internal static bool UpdateScanInfoAndTrackingMode(LocalScanInfo scaninfo, IDeviceObject device, DeviceTrackingMode trackingMode, bool bAllowUpgrade)
        {
            // Stays false unless the scan information and tracking mode were actually written, so
            // callers can tell a skipped update from a successful one.
            bool bSuccess = false;

            // All four conditions must hold, and the permission getter is read last, so the event
            // subscription in AllowScanInfoUpdate only happens once the other checks pass; after a
            // refused upgrade, further calls return false straight away until the primary project
            // changes.
            if (scaninfo != null && SystemInstances.ObjectMgr is IObjectManager14 && device is IDeviceObject12 && AllowScanInfoUpdate)
            {
                try
                {
                    // upgrade the the communcation type if necessary: only if no scaninfo is set
                    if (((ICommunicationSettings5)device.CommunicationSettings).ScanInformation == null)
                    {
                        // check version
                        Profile compProfile = null;
                        // GetProfile fills both outputs: the component profile whose constraints
                        // are checked, and its name, which is compared against the active profile.
                        String profileName = String.Empty;
                        ((IObjectManager7)(IObjectManager14)SystemInstances.ObjectMgr).GetProfile(device.MetaObject.ProjectHandle, out compProfile, out profileName);
                        VersionConstraint verCoreConstraint = compProfile.GetVersionConstraint(PLUGIN_DEVICE_OBJECT);

                        // An upgrade with user interaction is needed when the device object
                        // plug-in is pinned to an exact version below REQUIRED_VERSION, or when
                        // the project's profile is not the active one; a range constraint with a
                        // matching profile name falls through to the forced upgrade branch
                        // instead.
                        if ((verCoreConstraint is ExactVersionConstraint && (Version)((ExactVersionConstraint)verCoreConstraint).Version < REQUIRED_VERSION) || profileName != ComponentManager.Singleton.ActiveProfileName)
                        {
                            // The result of the interactive upgrade becomes the new permission, so
                            // a user who declines leaves scan-info updates disabled for the rest
                            // of this project session.
                            if (bAllowUpgrade)
                            {
                                // maybe upgrade of the projects components
                                AllowScanInfoUpdate = ((IObjectManager14)SystemInstances.ObjectMgr).UpgradeStorageProfileWithUserInteraction(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);
                            }
                            else
                            {
                                // The caller did not allow an upgrade, so the update is skipped
                                // now and for later calls, until OnPrimaryProjectSwitched resets
                                // the flag.
                                AllowScanInfoUpdate = false;
                            }
                        }
                        else
                        {
                            // we have an upgrade of the library, which SP4 would not allow to be upgraded
                            ((IObjectManager12)(IObjectManager14)SystemInstances.ObjectMgr).ForceUpgradeStorageProfile(device.MetaObject.ProjectHandle);
                            // A forced upgrade that returns normally re-enables updates, including
                            // after an earlier refusal in the same project.
                            AllowScanInfoUpdate = true;
                        }
                    }

                    // Read again because the upgrade branch above may have changed it; devices
                    // that already carry scan information skip that branch and depend only on the
                    // earlier permission.
                    if (AllowScanInfoUpdate)
                    {
                        // set the scaninfoproperties and the selected tracking mode
                        ((IDeviceObject12)device).UpdateScanInformation(scaninfo);
                        ((ICommunicationSettings5)device.CommunicationSettings).TrackingMode = trackingMode;
                        // Set only after both writes, so an exception in either one is handled by
                        // the catch below, which clears the permission and keeps the result false.
                        bSuccess = true;
                    }
                }
                catch
                {
                    // no scaninfo update if upgrade was aborted
                    AllowScanInfoUpdate = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns a new identification only when the alias-overridden ID from GetDeviceID differs
        /// from the stored one, keeping the stored type and version; otherwise, and on any parse or
        /// format failure, it returns null.
        /// </summary>
        internal static IDeviceIdentification GetOverridenDeviceIdentification(IDeviceObject device)
        {
            // Stays null when the device is null, when the IDs match, or when any step below
            // throws.
            DeviceIdentification devid = null;

            if (device != null)
            {
                try
                {
                    String stDevId = GetDeviceID(device);
                    // GetDeviceID removes spaces, so one space is put back after the fourth
                    // character to compare with the stored form. Example: stored "0000 1234" with
                    // alias "ABCD1234" gives "ABCD 1234", which differs, and a new ID is built. An
                    // ID shorter than four characters makes Insert throw, which is caught and
                    // yields null.
                    if (stDevId.Insert(4, " ") != device.DeviceIdentification.Id)
                    {
                        // The alias is read as hexadecimal, so "ABCD1234" becomes 0xABCD1234; a
                        // non-hex alias throws and is caught, so no override is returned.
                        Int64 lId = Convert.ToInt64(stDevId, 16);
                        devid = new DeviceIdentification(device.DeviceIdentification.Type, lId, device.DeviceIdentification.Version);
                    }
                }
                catch { }
            }
            return devid;
        }

        /// <summary>
        /// DeviceID, overridden by the registered "runtime_features\communication_alias_id" value of the device if present
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal static String GetDeviceID(IDeviceObject device)
        {
            // An empty string is returned for a null device or a missing identification.
            String sDeviceID = "";
            if (device != null && device.DeviceIdentification != null)
            {
                // Spaces are removed so the stored "0000 1234" and an alias written as either
                // "00001234" or "0000 1234" give the same compact form.
                sDeviceID = device.DeviceIdentification.Id.Replace(" ", ""); 
                ITargetSettings targSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
                if (targSettings != null)
                {
                    try
                    {
                        // The device's own ID is passed as the default, so without the alias
                        // setting the compact device ID is returned; if the lookup throws, the
                        // compact device ID from the previous line is kept.
                        sDeviceID = targSettings.GetStringValue("runtime_features\\communication_alias_id", sDeviceID).Replace(" ", "");
                    }
                    catch { }
                }
            }
            return sDeviceID;
        }

        /// <summary>
        /// For a top-level device with an address and a non-empty "set_active_path_for_child"
        /// target setting, finds the one descendant device that allows direct communication and
        /// gives it the parent's gateway and the parent's address extended by that setting. No
        /// match does nothing; several matches report an error.
        /// </summary>
        internal static void SetActivePathForChildPlc(IDeviceObject deviceObject, object editor)
        {
            if (deviceObject != null)
            {
                // if it has a parent, we are not at the top level
                if (deviceObject.MetaObject.ParentObjectGuid != Guid.Empty)
                {
                    // Only root devices can set the path for their children; a nested device
                    // leaves without doing anything.
                    return;
                }
                if (deviceObject.CommunicationSettings.Address == null)
                {
                    // Without a parent address there is nothing to extend into a child path.
                    return;
				}
                ITargetSettings targSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
                if (targSettings != null)
                {
                    try
                    {
                        // Holds the address suffix appended to the parent's address; an empty
                        // value means the target does not use this feature.
                        string sInnerPath = targSettings.GetStringValue("runtime_features\\set_active_path_for_child", string.Empty);
                        if (sInnerPath != string.Empty)
                        {
                            // Counts matching descendants; the path is written only when exactly
                            // one exists, so ambiguous projects are not changed.
                            int iFound = 0;

                            // Every object in the project is visited, so the cost grows with
                            // project size, and each device candidate is opened for reading.
                            var guids = SystemInstances.ObjectMgr.GetAllObjects(deviceObject.MetaObject.ProjectHandle);
                            IDeviceObject foundChild = null;
                            
                            foreach (var guid in guids)
                            {
                                // Skips the parent itself, which would otherwise be counted as a
                                // child because its own root is itself.
                                if (guid == deviceObject.MetaObject.ObjectGuid)
                                    continue;

                                var childStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, guid);
                                if (childStub != null && typeof(IDeviceObject).IsAssignableFrom(childStub.ObjectType))
                                {
                                    var objChild = SystemInstances.ObjectMgr.GetObjectToRead(childStub.ProjectHandle, childStub.ObjectGuid).Object as IDeviceObject;
                                    // Only descendants, not root devices, that allow direct
                                    // communication are candidates.
                                    if (objChild != null && objChild.AllowsDirectCommunication && childStub.ParentObjectGuid != Guid.Empty)
                                    {
                                        IMetaObjectStub parent = SystemInstances.ObjectMgr.GetMetaObjectStub(childStub.ProjectHandle, childStub.ParentObjectGuid);
                                        // Walks up parent links until reaching an object without a
                                        // parent, so a matching device may sit at any depth below
                                        // the root.
                                        while (parent.ParentObjectGuid != Guid.Empty)
                                        {
                                            parent = SystemInstances.ObjectMgr.GetMetaObjectStub(parent.ProjectHandle, parent.ParentObjectGuid);
                                        }
                                        // The candidate counts only if its root ancestor is the
                                        // device being edited; devices under other roots in the
                                        // same project are ignored.
                                        if (parent.ObjectGuid == deviceObject.MetaObject.ObjectGuid)
                                        {
                                            foundChild = objChild;
                                            iFound++;
                                        }
                                    }
                                }
                            }
                            // if we found a single device which matches the addressing, we can set the active path now
                            if (iFound == 1 && foundChild != null)
                            {
                                // The error text is formatted before editing so the child's name
                                // is available in the catch block even if the modify step fails.
                                string stErrorHint = string.Format(Strings.Error_FailedToSetActivePathChild_Specific, foundChild.MetaObject.Name);
                                IDeviceAddress address = deviceObject.CommunicationSettings.Address.Clone() as IDeviceAddress;
                                // The address is rebuilt by string concatenation. Example: parent
                                // address "0001.00A2" and setting "0003" give "0001.00A2.0003".
                                // Cloning keeps the parent's address type and leaves the parent's
                                // own address unchanged.
                                address.SetAddress(deviceObject.CommunicationSettings.Address.ToString() + "." + sInnerPath);

                                // do not touch address, if identical
                                if (foundChild.CommunicationSettings.Address != null && address.ToString() == foundChild.CommunicationSettings.Address.ToString() && foundChild.CommunicationSettings.Gateway == deviceObject.CommunicationSettings.Gateway)
                                {
                                    // Nothing to do when the child already has this exact address
                                    // and the same gateway, which avoids a needless
                                    // modify-and-save cycle.
                                    return;
                                }
                                try
                                {
                                    // start editing
                                    // SetObject below needs the object returned by
                                    // GetObjectToModify. The read-only instance fetched during the
                                    // search is replaced.
                                    foundChild = SystemInstances.ObjectMgr.GetObjectToModify(deviceObject.MetaObject.ProjectHandle, foundChild.MetaObject.ObjectGuid).Object as IDeviceObject;

                                    // set path
                                    foundChild.CommunicationSettings.Gateway = deviceObject.CommunicationSettings.Gateway;
                                    // The cloned address object is assigned directly, so the child
                                    // does not share the parent's address instance.
                                    foundChild.CommunicationSettings.Address = address;

                                    // A wait cursor is shown during the save; the finally block
                                    // below restores the arrow even when SetObject throws.
                                    Cursor.Current = Cursors.WaitCursor;
                                    // Saves the modified child; editor is passed on as given by
                                    // the caller.
                                    SystemInstances.ObjectMgr.SetObject(foundChild.MetaObject, true, editor);
                                }
                                catch (Exception exSetObject)  
                                {
                                    // If the object was opened for modification before the
                                    // failure, it is handed back with false so it does not stay
                                    // open, then the error is reported with the child's name.
                                    if (foundChild != null && foundChild.MetaObject.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(foundChild.MetaObject, false, editor);
                                    }
                                    SystemInstances.Engine.MessageService.Error(stErrorHint + " " + exSetObject.Message);
                                }
                                finally
                                {
                                    Cursor.Current = Cursors.Arrow;
                                }
                            }
                            else
                            {
                                if (iFound > 1)
                                {
                                    // Several descendants match, so it is unclear which child
                                    // should take the path; an error is reported and nothing is
                                    // changed. With zero matches the method returns silently.
                                    SystemInstances.Engine.MessageService.Error(Strings.Error_FailedToSetActivePathChild_Generic + " " + Strings.Error_MultipleDevicesFound);
                                }
                            }
                        }
                    }
                    catch (Exception exGetTargetSettings)
                    {
                        // Errors during the setting lookup or the project scan are reported;
                        // failures while saving the single child are reported by the inner catch
                        // instead.
                        SystemInstances.Engine.MessageService.Error(Strings.Error_FailedToSetActivePathChild_Generic + " " + exGetTargetSettings.Message);
                    }
                }
            }
        }

        private static void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // A new primary project gets a fresh chance at scan-info updates, even if the previous
            // project refused its upgrade.
            _bUpdateScanInfo = true;
        }

        #region ScanDevices related Members
        /// <summary>
        /// Returns the exception's message, replacing or extending it for three known exception
        /// types; a null exception gives an empty string.
        /// </summary>
        internal static string GetFormattedExceptionString(Exception exception)
        {
            string stMsg = string.Empty;

            if (exception != null)
            {
                stMsg = exception.Message;

                // For a target mismatch, the plain message is followed by one extra line per
                // mismatch flag set, each showing the value expected from the settings next to the
                // value reported by the device.
                if (exception is TargetMismatchException2)
                {
                    // exception adds needed information? append it - well formatted - to message
                    TargetMismatchException2 exTargetMismatch = exception as TargetMismatchException2;
                    StringBuilder sbMsg = new StringBuilder();
                    sbMsg.Append(exception.Message);
                    sbMsg.AppendLine();
                    // The mismatch reason is a flag set, so more than one of type, ID and version
                    // can be reported at once.
                    if ((exTargetMismatch.GetMismatchReason & TargetMismatchException.MismatchReason.Type) > 0)
                    {
                        sbMsg.AppendLine();
                        sbMsg.AppendFormat(Strings.TargetMismatch_Type, exTargetMismatch.DeviceIdSettings.Type, exTargetMismatch.DeviceId.Type);
                    }
                    if ((exTargetMismatch.GetMismatchReason & TargetMismatchException.MismatchReason.Id) > 0)
                    {
                        sbMsg.AppendLine();
                        sbMsg.AppendFormat(Strings.TargetMismatch_Id, exTargetMismatch.DeviceIdSettings.Id, exTargetMismatch.DeviceId.Id);
                    }
                    if ((exTargetMismatch.GetMismatchReason & TargetMismatchException.MismatchReason.Version) > 0)
                    {
                        sbMsg.AppendLine();
                        sbMsg.AppendFormat(Strings.TargetMismatch_Version, exTargetMismatch.DeviceIdSettings.Version, exTargetMismatch.DeviceId.Version);
                    }
                    stMsg = sbMsg.ToString();
                }
                else if (exception is GWNumRequestsException)
                {
                    // A gateway refusing more requests is shown as a scan already in progress
                    // instead of the raw message.
                    stMsg = Strings.ErrorScanAlreadyInProgress;
                }
                else if (exception is InvalidOnlineConfigException)
                {
                    stMsg = Strings.ErrNotConnected;
                }
            }
            return stMsg;
        }

        /// <summary>
        /// Reports whether a favorite's gateway is reachable on this machine: it returns true with
        /// the parsed IP address and port only when the gateway's first driver parameter is an
        /// address accepted by LocalIPCheck.
        /// </summary>
        internal static bool CheckLocalGateway(FavoriteData data, out IPAddress ipaddress, out UInt16 usPort, out IGateway gateway)
        {
            ipaddress = null;
            // Default port used when the gateway has fewer than three parameters; the same
            // defaults are restored on any exception.
            usPort = 11743;
            gateway = null;

            try
            {
                if (data != null && data.Gateway != Guid.Empty)
                {
                    gateway = SystemInstances.OnlineMgr.GetGateway(data.Gateway);
                    if (gateway != null)
                    {
                        IGatewayParams gatewayparams = gateway.DriverParameters;
                        LocalIPCheck ipcheck = new LocalIPCheck();
                        // A gateway without driver parameters has no address to check and returns
                        // false.
                        if (gatewayparams.Ids.Length > 0)
                        {
                            String stIPAddress = gatewayparams[0].ToString();
                            if (stIPAddress == "localhost")
                            {
                                // "localhost" is turned into the loopback address first, because
                                // IPAddress.Parse below accepts only numeric addresses.
                                stIPAddress = "127.0.0.1";
                            }
                            if (ipcheck.CheckLocalIP(stIPAddress))
                            {
                                ipaddress = IPAddress.Parse(stIPAddress);
                                if (gatewayparams.Ids.Length > 2)
                                {
                                    // The third driver parameter, when present, is read as the
                                    // port; a value that is not a valid UInt16 throws and the
                                    // catch resets all outputs, giving false.
                                    usPort = UInt16.Parse(gatewayparams[2].ToString());
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Outputs are reset so a failure never leaves a partially filled address or
                // gateway behind.
                ipaddress = null;
                usPort = 11743;
                gateway = null;
            }
            return false;
        }

        /// <summary>
        /// Two identifications match when both are non-null and their ID strings and types are
        /// equal; the version is not compared, and the ID strings must match exactly, spaces
        /// included.
        /// </summary>
        internal static bool CheckDeviceIdent(IDeviceIdentification devidToMatch, IDeviceIdentification devidToCheck)
        {
            bool bIdentical = false;
            if (devidToMatch != null && devidToCheck != null)
            {
                if (devidToMatch.Id == devidToCheck.Id && devidToMatch.Type == devidToCheck.Type)
                {
                    bIdentical = true;
                }
            }
            return bIdentical;
        }

        /// <summary>
        /// Compares a device identification, whose ID is a hex string possibly containing spaces,
        /// with a target identity whose ID is numeric. Example: "0000 1234" becomes "00001234",
        /// parses to 0x1234 (4660), and matches a target whose ID is 4660 and whose type is equal.
        /// </summary>
        internal static bool CheckTargetIdent(IDeviceIdentification devidToMatch, ITargetIdent targetidToCheck)
        {
            bool bIdentical = false;
            if (devidToMatch != null && targetidToCheck != null && !String.IsNullOrWhiteSpace(devidToMatch.Id))
            {
                String buf = devidToMatch.Id.Replace(" ", "");

                Int64 i64 = 0;
                // An ID that is not valid hex, or does not fit in Int64, makes the method return
                // false instead of throwing.
                if (Int64.TryParse(buf, System.Globalization.NumberStyles.HexNumber, null, out i64))
                {
                    if (i64 == targetidToCheck.Id && devidToMatch.Type == targetidToCheck.Type)
                    {
                        bIdentical = true;
                    }
                }
            }
            return bIdentical;
        }

        /// <summary>
        /// Secure online mode is treated as disabled for the device type 0x1002 and for any target
        /// whose settings set "disable_secure_online_mode"; a null device, missing settings or a
        /// thrown exception count as not disabled.
        /// </summary>
        internal static bool IsSecureOnlineModeDisabled(IDeviceObject device)
        {
            if (device != null)
            {
                try
                {
                    if (device.DeviceIdentification.Type == 0x1002)
                    {
                        return true;
                    }
                    ITargetSettings targSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
                    if (targSettings != null)
                    {
                        return targSettings.GetBoolValue("runtime_features\\disable_secure_online_mode", false);
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Supported when the settings expose the typed interface, or when they offer both the get
        /// and set extension functions; a device with the mode disabled is always reported as
        /// unsupported.
        /// </summary>
        internal static bool HasSecureOnlineMode(ICommunicationSettings commSettings, IDeviceObject device)
        {
            if (commSettings == null || IsSecureOnlineModeDisabled(device))
            {
                return false;
            }
            // The typed interface takes precedence, so the generic function route is only checked
            // for settings that lack it.
            if (commSettings is ICommunicationSettings2)
            {
                return true;
            }
            else if (commSettings is IGenericInterfaceExtensionProvider
                        && ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable("GetSecureOnlineMode")
                        && ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable("SetSecureOnlineMode"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the mode through the typed property when available, otherwise through the generic
        /// "GetSecureOnlineMode" function; disabled devices and settings offering neither always
        /// read as false.
        /// </summary>
        internal static bool GetSecureOnlineMode(ICommunicationSettings commSettings, IDeviceObject device)
        {
            if (IsSecureOnlineModeDisabled(device))
            {
                return false;
            }
            if (commSettings != null && commSettings is ICommunicationSettings2)
            {
                return ((ICommunicationSettings2)commSettings).SecureOnlineMode;
            }
            else if (commSettings != null
                        && commSettings is IGenericInterfaceExtensionProvider
                        && ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable("GetSecureOnlineMode"))
            {
                // The call takes an XML document with an empty "Input" root, and the answer's root
                // text is read as an XML boolean, so "true" or "1" give true; any other text makes
                // XmlConvert throw to the caller.
                XmlDocument input = new XmlDocument();
                input.AppendChild(input.CreateElement("Input"));
                XmlDocument output = ((IGenericInterfaceExtensionProvider)commSettings).CallFunction("GetSecureOnlineMode", input);
                return XmlConvert.ToBoolean(output.DocumentElement.InnerText);
            }
            return false;
        }

        /// <summary>
        /// Writes the mode by the same two routes as GetSecureOnlineMode; settings offering neither
        /// are left unchanged without an error.
        /// </summary>
        internal static void SetSecureOnlineMode(ICommunicationSettings commSettings, bool bSecureOnlineMode, IDeviceObject device)
        {
            if (IsSecureOnlineModeDisabled(device))
            {
                // A disabled device always stores false, whatever the caller asked for, so a later
                // read matches what the device supports.
                bSecureOnlineMode = false;
            }

            if (commSettings != null && commSettings is ICommunicationSettings2)
            {
                ((ICommunicationSettings2)commSettings).SecureOnlineMode = bSecureOnlineMode;
            }
            else if (commSettings != null
                        && commSettings is IGenericInterfaceExtensionProvider
                        && ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable("SetSecureOnlineMode"))
            {
                // Sends the new value as an "Input" root with one "value" child holding "true" or
                // "false", the form produced by XmlConvert.ToString.
                XmlDocument input = new XmlDocument();
                input.AppendChild(input.CreateElement("Input"));
                XmlNode node = input.CreateElement("value");
                node.InnerText = XmlConvert.ToString(bSecureOnlineMode);
                input.DocumentElement.AppendChild(node);
                ((IGenericInterfaceExtensionProvider)commSettings).CallFunction("SetSecureOnlineMode", input);
            }
        }

        /// <summary>
        /// Creates an instance of the first plug-in type registered for ICustomImageProvider; with
        /// no such plug-in, or if creation throws, null is returned.
        /// </summary>
        internal static ICustomImageProvider GetCustomImageProvider()
        {
            ICustomImageProvider imageProvider = null;
            try
            {
                foreach (var guidPlugIn in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICustomImageProvider).FullName, null))
                {
                    imageProvider = ComponentManager.Singleton.CreateInstance(guidPlugIn) as ICustomImageProvider;
                    // Only the first registered type is tried; if its instance does not implement
                    // the interface, null is returned without trying the others.
                    break;
                }
            }
            catch { }
            return imageProvider;
        }

        /// <summary>
        /// Compares seven properties of two scan results, skipping none; a null on either side
        /// always counts as unequal.
        /// </summary>
        internal static bool ScanInfosAreEqual(IScanInformation scan1, IScanInformation scan2)
        {
            bool bEqual = false;
            if (scan1 != null && scan2 != null)
            {
                if (scan1.IPAddressAndPort == scan2.IPAddressAndPort
                    &&
                    scan1.DeviceName == scan2.DeviceName
                    &&
                    scan1.TargetID == scan2.TargetID
                    &&
                    scan1.TargetName == scan2.TargetName
                    &&
                    scan1.TargetType == scan2.TargetType
                    &&
                    scan1.TargetVendor == scan2.TargetVendor
                    &&
                    scan1.TargetVersion == scan2.TargetVersion)
                {
                    return true;
                }
            }
            return bEqual;
        }
        #endregion
        
        #region Gateway Members
        /// <summary>
        /// Shows the gateway dialog modally over the main frame and adds a gateway from the entered
        /// name, driver and parameters only when the user confirms; cancel or a failing add returns
        /// null.
        /// </summary>
        internal static IGateway AddGatewayWithDialogue()
        {
            GatewayForm gwForm = new GatewayForm();
            DialogResult diaRes = gwForm.ShowDialog(SystemInstances.FrameForm);
            IGateway gateway = null;
            if (diaRes == DialogResult.OK)
            {
                try
                {
                    gateway = SystemInstances.OnlineMgr.AddGateway(gwForm.GatewayName, gwForm.GatewayDriverItem.Driver.DriverGuid, gwForm.GatewayDriverItem.Params);
                }
                catch { }
            }
            // The dialog is disposed on every path that returns normally, whether it was confirmed
            // or not.
            gwForm.Dispose();
            return gateway;
        }
        
        /// <summary>
        /// Returns false instead of throwing when the online manager rejects the removal.
        /// </summary>
        internal static Boolean RemoveGateway(Guid guidGateway)
        {
            try
            {
                SystemInstances.OnlineMgr.RemoveGateway(guidGateway);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Builds favorites for the visible gateways: those flagged hidden or startup are left out,
        /// and gateways whose conversion fails are skipped.
        /// </summary>
        internal static List<FavoriteData> GetFavoriteGateways()
        {
            List<FavoriteData> gateways = new List<FavoriteData>();
            IGateway[] gwArray = SystemInstances.OnlineMgr.GetGateways();
            if (gwArray != null)
            {
                FavoriteData tmp_gw;
                foreach (IGateway gwItem in gwArray)
                {
                    // Each flag is tested by masking; a non-zero result means the flag is set and
                    // the gateway is excluded.
                    if ((gwItem.Flags & GatewayFlags.Hidden) <= 0 && (gwItem.Flags & GatewayFlags.Startup) <= 0)
                    {
                        tmp_gw = CreateFavoriteGateway(gwItem);
                        if (tmp_gw != null)
                        {
                            gateways.Add(tmp_gw);
                        }
                    }
                }
            }
            return gateways;
        }

        /// <summary>
        /// creates a combination of strong and weak properties of this gateway
        /// </summary>
        /// <param name="gateway"></param>
        /// <returns></returns>
        internal static FavoriteData CreateFavoriteGateway(IGateway gateway)
        {
            // Stays null for a null gateway, a gateway without driver, missing parameter
            // descriptions or any exception while reading parameters.
            FavoriteData data = null;
            if (gateway != null && gateway.Driver != null)
            {
                try
                {
                    IGatewayParamDescription[] parameterDescription = gateway.Driver.GetParameterDescriptions();
                    if (parameterDescription != null)
                    {
                        System.Collections.Generic.List<Tuple<string, string>> itemlist = new List<Tuple<string, string>>();
                        String sValue;
                        foreach (IGatewayParamDescription paramDesc in parameterDescription)
                        {
                            // Each described parameter is looked up by its ID; only pairs where
                            // both the display name and the value are non-blank are kept for the
                            // description list.
                            sValue = gateway.DriverParameters[paramDesc.Id].ToString();
                            if (!String.IsNullOrWhiteSpace(sValue) && !String.IsNullOrWhiteSpace(paramDesc.Name))
                            {
                                Tuple<string, string> item = new Tuple<string, string>(paramDesc.Name, sValue);
                                itemlist.Add(item);
                            }
                        }
                        // Gateway favorites use the gateway name as identifier, the Online
                        // tracking mode, the gateway's own guid and an empty address.
                        data = new FavoriteData(gateway.Name, itemlist, DeviceTrackingMode.Online, gateway.GatewayGuid, String.Empty);
                    }
                }
                catch { }
            }
            return data;
        }

        /// <summary>
        /// Adds a gateway named "Gateway-1" with default parameters for the driver whose guid
        /// matches the fixed one below; returns null if that driver is not installed or adding
        /// fails.
        /// </summary>
        internal static IGateway AddStandardGateway()
        {
            IGateway gateway = null;
            Guid guidStandardDriver = new Guid("{1a8061b1-cbef-4374-910e-34758a8b914c}");

            try
            {
                IGatewayDriver[] driverArray = SystemInstances.OnlineMgr.GetGatewayDrivers();
                IGatewayParams gwPar;
                foreach (IGatewayDriver driverItem in driverArray)
                {
                    if (driverItem.DriverGuid == guidStandardDriver)
                    {
                        gwPar = driverItem.CreateParams();
                        // The loop does not stop at the first match, so if several drivers shared
                        // this guid each would add a gateway and the last one would be returned.
                        gateway = SystemInstances.OnlineMgr.AddGateway("Gateway-1", driverItem.DriverGuid, gwPar);
                    }
                }
            }
            catch { }
            return gateway;
        }
        #endregion

        #region Favourites
        /// <summary>
        /// Builds a favorite from a device's communication settings, using its scan information
        /// when present, otherwise only its address; returns null when neither route applies, for
        /// example when the settings lack ICommunicationSettings5.
        /// </summary>
        internal static FavoriteData CreateFavoritePlcFromDevice(IDeviceObject deviceObject)
        {
            FavoriteData data = null;

            String stIdentifier = string.Empty;
            String stElreviaAddress = string.Empty;
            // Default mode, replaced by the stored tracking mode when the settings expose it and
            // then adjusted below based on the scan data.
            DeviceTrackingMode addDeviceMode = DeviceTrackingMode.ElreviaAddress;
            Guid guidGateway = Guid.Empty;
            // Set only when the settings support scan information but none is stored yet, which
            // triggers the address-only fallback after the main block.
            bool bNoScanInfo = false;

            System.Collections.Generic.List<Tuple<string, string>> descriptionList = new List<Tuple<string, string>>();
            if (deviceObject != null && deviceObject.CommunicationSettings != null)
            {
                guidGateway = deviceObject.CommunicationSettings.Gateway;
                if (deviceObject.CommunicationSettings is ICommunicationSettings5)
                {
                    addDeviceMode = ((ICommunicationSettings5)deviceObject.CommunicationSettings).TrackingMode;
                    IScanInformation scanProps = ((ICommunicationSettings5)deviceObject.CommunicationSettings).ScanInformation;
                    if (scanProps != null)
                    {
                        // The device name always comes first in the description list; the address
                        // follows only when one is set.
                        Tuple<string, string> item = new Tuple<string, string>(Strings.PropertyNodeName, scanProps.DeviceName);
                        descriptionList.Add(item);
                        if (deviceObject.CommunicationSettings.Address != null)
                        {
                            stElreviaAddress = deviceObject.CommunicationSettings.Address.ToString();
                            item = new Tuple<string, string>(Strings.PropertyAddress, stElreviaAddress);
                            descriptionList.Add(item);
                        }
                        // The identifier depends on the data present. An IP address and port wins
                        // with TCP_IP. Otherwise the ElreviaAddress and Disabled modes use the
                        // bracketed address, and GatewayAndName uses the device name. Any other
                        // mode keeps an empty identifier.
                        if (!String.IsNullOrWhiteSpace(scanProps.IPAddressAndPort))
                        {
                            addDeviceMode = DeviceTrackingMode.TCP_IP;
                            stIdentifier = scanProps.IPAddressAndPort;
                            item = new Tuple<string, string>(Strings.PropertyIPAddress, scanProps.IPAddressAndPort);
                            descriptionList.Add(item);
                        }
                        else if (addDeviceMode == DeviceTrackingMode.ElreviaAddress || addDeviceMode == DeviceTrackingMode.Disabled)
                        {
                            // Disabled is normalized to ElreviaAddress, so a favorite built from a
                            // device without tracking still carries its bracketed address, for
                            // example "[0001.00A2]".
                            stIdentifier = stIdentifier = "[" + stElreviaAddress + "]";
                            addDeviceMode = DeviceTrackingMode.ElreviaAddress;
                        }
                        else if (addDeviceMode == DeviceTrackingMode.GatewayAndName)
                        {
                            // GatewayAndName needs the typed settings interface to read the name;
                            // settings without it would make this cast throw to the caller.
                            stIdentifier = ((ICommunicationSettings2)deviceObject.CommunicationSettings).Name;
                        }

                        // Each remaining scan property is added only when non-blank, so the
                        // description list holds no empty rows.
                        if (!String.IsNullOrWhiteSpace(scanProps.TargetID))
                        {
                            item = new Tuple<string, string>(Strings.PropertyTargetId, scanProps.TargetID);
                            descriptionList.Add(item);
                        }
                        if (!String.IsNullOrWhiteSpace(scanProps.TargetType))
                        {
                            item = new Tuple<string, string>(Strings.PropertyTargetType, scanProps.TargetType);
                            descriptionList.Add(item);
                        }
                        if (!String.IsNullOrWhiteSpace(scanProps.TargetVendor))
                        {
                            item = new Tuple<string, string>(Strings.PropertyTargetVendor, scanProps.TargetVendor);
                            descriptionList.Add(item);
                        }
                        if (!String.IsNullOrWhiteSpace(scanProps.TargetVersion))
                        {
                            item = new Tuple<string, string>(Strings.PropertyTargetVersion, scanProps.TargetVersion);
                            descriptionList.Add(item);
                        }
                        // The favorite carries both the chosen identifier and the plain address,
                        // plus the device's gateway guid.
                        data = new FavoriteData(stIdentifier, descriptionList, addDeviceMode, guidGateway, stElreviaAddress);
                    }
                    else
                    {
                        bNoScanInfo = true;
                    }
                }
            }

            // Fallback when no scan information is stored: the favorite is rebuilt from the
            // address alone, with the node name from the typed settings; without an address, data
            // stays null.
            if (bNoScanInfo && deviceObject.CommunicationSettings is ICommunicationSettings2)
            {
                // provide minimal info to favorite - at least addressing
                if (deviceObject.CommunicationSettings.Address != null)
                {
                    // The identifier uses the bracketed form that IsValidSystemAddress accepts, so
                    // DetermineAddDeviceMode gives ElreviaAddress for it.
                    stIdentifier = "[" + deviceObject.CommunicationSettings.Address.ToString() + "]";
                    stElreviaAddress = deviceObject.CommunicationSettings.Address.ToString();
                    addDeviceMode = DeviceTrackingMode.ElreviaAddress;

                    Tuple<string, string> item = new Tuple<string, string>(Strings.PropertyNodeName, ((ICommunicationSettings2)deviceObject.CommunicationSettings).Name);
                    descriptionList.Add(item);
                    data = new FavoriteData(stIdentifier, descriptionList, addDeviceMode, guidGateway, stElreviaAddress);
                }
            }
            return data;
        }

        /// <summary>
        /// Builds a favorite without descriptions or gateway, used when only an identifier, mode
        /// and address are known.
        /// </summary>
        internal static FavoriteData CreateBasicPlc(String stIdentifier, DeviceTrackingMode addDeviceMode, String stElreviaAddress)
        {
            return new FavoriteData(stIdentifier, new List<Tuple<string, string>>(), addDeviceMode, Guid.Empty, stElreviaAddress);
        }


        /// <summary>
        /// Rebuilds one favorite from a "PLC" element written by CreateXmlStringFromFavoritePlc;
        /// unknown child elements are ignored, and any exception makes the whole favorite null.
        /// </summary>
        internal static FavoriteData CreateFavoritePlcFromXml(XmlNode xml)
        {
            FavoriteData data = null;
            try
            {
                String stIdentifier = string.Empty;
                Guid guidGateway = Guid.Empty;
                String stElreviaAddress = string.Empty;

                System.Collections.Generic.List<Tuple<string, string>> descriptionList = new List<Tuple<string, string>>();
                // Stays ElreviaAddress when the mode element is missing or invalid.
                DeviceTrackingMode addingMode = DeviceTrackingMode.ElreviaAddress;
                // reconstruct from xml
                foreach (XmlElement innerData in xml.ChildNodes)
                {
                    switch (innerData.Name)
                    {
                        case "Identifier":
                            stIdentifier = innerData.InnerText;
                            break;
                        case "CdsAddress":
                            stElreviaAddress = innerData.InnerText;
                            break;
                        case "GatewayGuid":
                            // A guid that cannot be parsed throws and the whole favorite is
                            // dropped, not just its gateway.
                            guidGateway = new Guid(innerData.InnerText);
                            break;
                        case "AddDeviceMode":
                            ushort usMode = 0;
                            // A mode that is not numeric, or not below the number of enum names,
                            // is ignored and the default ElreviaAddress is kept. This relies on
                            // the enum values running 0..n-1.
                            if (!ushort.TryParse(innerData.InnerText, out usMode))
                            {
                                // Inside this switch, continue moves on to the next child element,
                                // which here has the same effect as break.
                                continue;
                            }
                            if (usMode >= Enum.GetNames(addingMode.GetType()).Length)
                            {
                                continue;
                            }
                            // Example: "2" with an enum of at least three names sets the mode with
                            // value 2; "7" with fewer than eight names is ignored.
                            addingMode = (DeviceTrackingMode)usMode;
                            break;
                        case "Description":
                            String sMemberName = string.Empty;
                            String sDescValue = string.Empty;
                            // The first attribute is taken as the key whatever its name; the
                            // writer always emits "name", and an element without attributes throws
                            // and drops the favorite.
                            switch (innerData.Attributes[0].Value)
                            {
                                case "DeviceName":
                                    sMemberName = Strings.PropertyNodeName;
                                    break;
                                case "TargetID":
                                    sMemberName = Strings.PropertyTargetId;
                                    break;
                                case "TargetName":
                                    sMemberName = Strings.PropertyTargetName;
                                    break;
                                case "TargetType":
                                    sMemberName = Strings.PropertyTargetType;
                                    break;
                                case "TargetVendor":
                                    sMemberName = Strings.PropertyTargetVendor;
                                    break;
                                case "TargetVersion":
                                    sMemberName = Strings.PropertyTargetVersion;
                                    break;
                                case "IPAddressAndPort":
                                    sMemberName = Strings.PropertyIPAddress;
                                    break;
                                default:
                                    // Unknown keys are kept verbatim as the row label rather than
                                    // dropped.
                                    sMemberName = innerData.Attributes[0].Value;
                                    break;
                            }
                            sDescValue = innerData.InnerText;
                            Tuple<string, string> descr = new Tuple<string, string>(sMemberName, sDescValue);
                            descriptionList.Add(descr);

                            break;
                    }
                }
                // An empty identifier means no usable favorite, so such elements are left out
                // rather than shown blank.
                if(!String.IsNullOrWhiteSpace(stIdentifier))
                {
                    data = new FavoriteData(stIdentifier, descriptionList, addingMode, guidGateway, stElreviaAddress);
                }
            }
            catch { }
            return data;
        }

        /// <summary>
        /// Loads favorites from the options string; a parse error is shown as an error message and
        /// leaves the list empty, and elements that fail to convert are skipped.
        /// </summary>
        internal static List<FavoriteData> ReadFavoritesFromOptionXml()
        {
            String xml = OptionsHelper.CommunicationFavorites;
            List<FavoriteData> favorites = new List<FavoriteData>();
            if (!String.IsNullOrWhiteSpace(xml))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    // Searches for "PLC" elements anywhere in the document, so the root element
                    // name is not checked.
                    XmlNodeList nodeList = doc.GetElementsByTagName("PLC");

                    FavoriteData dataPLC;
                    foreach (XmlNode plcData in nodeList)
                    {
                        dataPLC = CreateFavoritePlcFromXml(plcData);
                        if (dataPLC != null)
                        {
                            favorites.Add(dataPLC);
                        }
                    }
                }
                catch(Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
            // Seeding happens only on first use and only when nothing was loaded; clearing
            // IsFirstTime afterwards keeps it from running again even if the user later deletes
            // every favorite.
            if (favorites.Count == 0 && OptionsHelper.IsFirstTime)
            {
                // provide at least some initial content - of non existent
                FavoriteData local = CreateBasicPlc(System.Environment.MachineName, DeviceTrackingMode.GatewayAndName, String.Empty);
                favorites.Add(local);

                // provide a gateway - if not existent
                List<FavoriteData> gateways = DeviceCommunicationHelper.GetFavoriteGateways();
                // A standard gateway is added only when there are no visible gateways; its result
                // is not checked, so a failed add leaves the user without one.
                if (gateways == null || gateways.Count == 0)
                {
                    DeviceCommunicationHelper.AddStandardGateway();
                }
                // The seeded favorite is only returned here; it is kept across sessions only if
                // the caller later writes the list back.
                OptionsHelper.IsFirstTime = false;
            }
            return favorites;
        }

        /// <summary>
        /// Writes one favorite as a "PLC" element in the format CreateFavoritePlcFromXml reads;
        /// text values are escaped with SecurityElement.Escape so characters such as "&lt;" and
        /// "&amp;" stay valid XML, and a null favorite gives an empty string.
        /// </summary>
        internal static string CreateXmlStringFromFavoritePlc(FavoriteData data)
        {
            String xml = string.Empty;
            if (data != null)
            {
                xml = "<PLC>" + NL;
                xml += TAB + "<Identifier>" + System.Security.SecurityElement.Escape(data.Identifier) + "</Identifier>" + NL;
                xml += TAB + "<CdsAddress>" + System.Security.SecurityElement.Escape(data.ElreviaAddress) + "</CdsAddress>" + NL;
                xml += TAB + "<GatewayGuid>" + data.Gateway.ToString() + "</GatewayGuid>" + NL;
                // The mode is written as a small number, for example the enum value 2 as "2",
                // which the reader checks against the number of enum names.
                xml += TAB + "<AddDeviceMode>" + ((byte)(int)data.AddDeviceMode).ToString() + "</AddDeviceMode>" + NL;
                foreach (Tuple<String, String> item in data.Descriptions)
                {
                    // Display labels are mapped back to fixed attribute names. Only the six target
                    // and IP rows are written; the node name, address rows and any other label are
                    // not saved, so these rows are missing after a reload.
                    if (item.Item1 == Strings.PropertyTargetId)
                    {
                        xml += TAB + "<Description name=\"TargetID\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                    else if (item.Item1 == Strings.PropertyTargetName)
                    {
                        xml += TAB + "<Description name=\"TargetName\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                    else if (item.Item1 == Strings.PropertyTargetType)
                    {
                        xml += TAB + "<Description name=\"TargetType\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                    else if (item.Item1 == Strings.PropertyTargetVendor)
                    {
                        xml += TAB + "<Description name=\"TargetVendor\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                    else if (item.Item1 == Strings.PropertyTargetVersion)
                    {
                        xml += TAB + "<Description name=\"TargetVersion\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                    else if (item.Item1 == Strings.PropertyIPAddress)
                    {
                        xml += TAB + "<Description name=\"IPAddressAndPort\">" + System.Security.SecurityElement.Escape(item.Item2) + "</Description>" + NL;
                    }
                }
                xml += "</PLC>";
            }
            return xml;
        }

        /// <summary>
        /// Replaces the whole stored favorites option with a "Favorites" root holding one "PLC"
        /// element per favorite; a null or empty list stores an empty root, and null entries are
        /// skipped because their XML is empty.
        /// </summary>
        internal static void WriteFavoritesToOptionXml(List<FavoriteData> favorites)
        {
            String xml = "<Favorites>" + NL;
            if (favorites != null && favorites.Count > 0)
            {
                String stInnerXML;
                foreach (FavoriteData item in favorites)
                {
                    stInnerXML = CreateXmlStringFromFavoritePlc(item);
                    if (!String.IsNullOrWhiteSpace(stInnerXML))
                    {
                        xml += stInnerXML + NL;
                    }
                }
            }
            xml += "</Favorites>";
            OptionsHelper.CommunicationFavorites = xml;
        }

        /// <summary>
        /// Placeholder favorite for showing that no device or gateway is active; it uses the
        /// Disabled mode, no gateway and no address.
        /// </summary>
        internal static FavoriteData CreateDummyNode(bool bIsGateway)
        {
            String stIdent = Strings.NoActiveDevice;
            if (bIsGateway)
            {
                stIdent = Strings.NoActiveGateway;
            }
            return new FavoriteData(stIdent, new List<Tuple<string, string>>(), DeviceTrackingMode.Disabled, Guid.Empty, String.Empty);
        }

        /// <summary>
        /// Sorts user input into a tracking mode by trying the stricter formats first: a bracketed
        /// hex address, then an IPv4 address with optional port, then any non-empty name up to 64
        /// characters. Empty or longer input gives Disabled.
        /// </summary>
        internal static DeviceTrackingMode DetermineAddDeviceMode(String stInput)
        {
            IPAddress ip;
            ushort port;

            if (IsValidSystemAddress(stInput))
            {
                return DeviceTrackingMode.ElreviaAddress;
            }
            else if (IsValidIPAddress(stInput, out ip, out port))
            {
                return DeviceTrackingMode.TCP_IP;
            }
            else if (IsValidName(stInput))
            {
                return DeviceTrackingMode.GatewayAndName;
            }
            return DeviceTrackingMode.Disabled;
        }

        internal static bool IsValidSystemAddress(String stInput)
        {
            // Uppercasing lets lowercase hex digits pass the uppercase-only patterns below.
            stInput = stInput.ToUpperInvariant();
            if (!stInput.StartsWith("[") || !stInput.EndsWith("]"))
            {
                return false;
            }
            // Removes the brackets; "[]" leaves an empty string, which fails the four-digit
            // pattern.
            stInput = stInput.Substring(1, stInput.Length - 2);
            // Up to four characters can only be a single group, and the pattern needs four hex
            // digits, so "[00A2]" passes while "[A2]" does not.
            if (stInput.Length <= 4)
            {
                // <= 4 chars - no need to split
                System.Text.RegularExpressions.Regex regExpr = new System.Text.RegularExpressions.Regex(@"\b[A-F0-9]{4}\b");
                if (regExpr.IsMatch(stInput))
                {
                    return true;
                }
            }
            else if (stInput.Length <= 74)
            {
                // > 4 chars - split into words of 4 chars seperated by "."
                int iCount = (int)(stInput.Length / 5);
                System.Text.RegularExpressions.Regex regExpr = new System.Text.RegularExpressions.Regex(@"\b[A-F0-9]{4}([.]{1}[A-F0-9]{4}){" + iCount.ToString() + "}\\b");
                if (regExpr.IsMatch(stInput))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsValidIPAddress(String stInput, out IPAddress ip, out ushort usPort)
        {
            // Default port returned when the input has no colon; a failed check may leave it
            // changed by the port parse.
            usPort = 11740;
            ip = null;
            String stPort = String.Empty;

            int iIndex = 0;
            if (stInput.Contains(":"))
            {
                iIndex = stInput.IndexOf(":");
                stPort = stInput.Substring(iIndex + 1);
                stInput = stInput.Substring(0, iIndex);
                if (stPort.Contains(":") || !ushort.TryParse(stPort, out usPort))
                {
                    return false;
                }
            }

            int iPointCount = 0;
            foreach (char lchar in stInput.ToCharArray())
            {
                if (lchar == '.')
                {
                    iPointCount++;
                }
            }
            // At least three dots are required before parsing, so short forms such as "10.1" that
            // IPAddress.TryParse would accept are rejected here and fall through to the name
            // check.
            if (iPointCount < 3)
            {
                return false;
            }
            if (IPAddress.TryParse(stInput, out ip))
            {
                return true;
            }
            return false;
        }

        internal static bool IsValidName(String stInput)
        {
            // Any string of 1 to 64 characters counts as a name; no character set is checked.
            return stInput.Length <= 64 && stInput.Length > 0;
        }
        #endregion
    }
}
