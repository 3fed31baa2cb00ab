/*
 * Static helpers for the data source object, built on the SystemInstances services. They find
 * devices, applications and owning objects by climbing parent links in the project's object tree.
 * They read a device's communication settings and map a library path to a project handle. They
 * gather a signature's variables together with those of its base signatures. They decide which
 * variables and types are kept out of the data source, depending on flags, attributes and the
 * compiler version. They also read and set the attributes that control write access. The methods
 * do not depend on each other's state; each one reads the object manager or compile context it is
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.LibManObject;
using System.Diagnostics;


namespace PELTELOR.ElreVia.DataSourceObject
{
#region public abstract class Utilities 

    /// <summary>
    /// Holds only static members and is never created as an instance.
    /// </summary>
    internal abstract class Utilities
    {
        #region public static IEnumerable<IMetaObjectStub> GetAllPlcLogicDevices

        /// <summary>
        /// Collects, for each PLC logic object in the project, its nearest enclosing device that is
        /// not hidden, sorted by name. Nothing is removed as a duplicate, so a device holding two
        /// PLC logic objects is listed twice. A negative project handle gives an empty list.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> GetAllPlcLogicDevices(int nProjectHandle, Guid ownDeviceGuid, bool bWithoutOwnObjectGuid)
        {
            // all plclogic objects are subobjects of plclogic devices
			
			List<IMetaObjectStub> mosPlcLogicObjects = new List<IMetaObjectStub>();
			if (nProjectHandle >= 0)
			{
				Guid[] guidObjects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
				Debug.Assert(guidObjects != null);
				foreach (Guid guidObject in guidObjects)
				{
					IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
					Debug.Assert(mosObj != null);
					if (typeof(IPlcLogicObject).IsAssignableFrom(mosObj.ObjectType))
					{
						//find the top-level object
						IMetaObjectStub mosTopLevel = null;
						// Hidden devices and non-device parents are passed over and the climb goes
						// on. If the top of the tree is reached with no match, nothing is added
						// for this object.
						while (mosObj.ParentObjectGuid != Guid.Empty)
						{
							mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosObj.ParentObjectGuid);
							Debug.Assert(mosObj != null);

							if (typeof(IDeviceObject).IsAssignableFrom(mosObj.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(mosObj.ObjectType))
							{
								mosTopLevel = mosObj;
								break;
							}
						}
						if (mosTopLevel != null)
						{
							//further conditions should also be checked:
							//- mosTopLevel is of type IDeviceObject -> ok because they all have IDeviceObject.Identification
							//- mosTopLevel is a hidden object (i.e., it supports IHiddenObject) -> we are not interested in hidden objects

							if (bWithoutOwnObjectGuid && mosTopLevel.ObjectGuid == ownDeviceGuid)
							{
								//do not add ourselves
								continue;
							}
							else
							{
								mosPlcLogicObjects.Add(mosTopLevel);
							}
						}
					}
				}
			}
			// CompareMOSByName orders the result by object name.
			mosPlcLogicObjects.Sort(CompareMOSByName);
			return mosPlcLogicObjects;
        }
        #endregion

        #region public static IEnumerable<IMetaObjectStub> GetSubApplications

        /// <summary>
        /// Looks only at the direct children of gdParent, so applications nested deeper are not
        /// returned. The result is sorted by name.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> GetSubApplications(int nProjectHandle, Guid gdParent)
        {
            List<IMetaObjectStub> mosApps = new List<IMetaObjectStub>();
            IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdParent);
            foreach (Guid guidChild in mosParent.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild);
                if (typeof(IApplicationObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    mosApps.Add(mosChild);
                }
            }
            mosApps.Sort(CompareMOSByName);
            return mosApps;
        }
        #endregion
        #region private static int CompareMOSByName

        /// <summary>
        /// Null entries sort before all others. Names are compared with string.CompareTo, which
        /// uses the current culture.
        /// </summary>
        private static int CompareMOSByName(IMetaObjectStub mos1, IMetaObjectStub mos2)
        {
            if (mos1 == null && mos2 == null)
            {
                return 0;
            }
            else if (mos1 == null && mos2 != null)
            {
                return -1;
            }
            else if (mos1 != null && mos2 == null)
            {
                return +1;
            }
            else
            {
                return mos1.Name.CompareTo(mos2.Name);
            }
        }
        #endregion

        #region private static ICommunicationSettings GetDeviceCommSettings
        /// <summary>
        /// Opens the object for reading and casts it to IDeviceObject, so a stub that is not a
        /// device causes an InvalidCastException.
        /// </summary>
        private static ICommunicationSettings GetDeviceCommSettings(IMetaObjectStub mosDev)
        {
            if (mosDev == null)
            {
                throw new ArgumentNullException("mosDev");
            }
            IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(mosDev.ProjectHandle, mosDev.ObjectGuid);
            IDeviceObject devObj = (IDeviceObject)metaObj.Object;
            return devObj.CommunicationSettings;
        }
        #endregion
        #region public static string GetDeviceCommAddress(IMetaObjectStub mosDev)        
        /// <summary>
        /// Gives the address text, or an empty string when the settings hold no address.
        /// </summary>
        public static string GetDeviceCommAddress(IMetaObjectStub mosDev)
        {
            ICommunicationSettings commSettings = GetDeviceCommSettings(mosDev);
            Debug.Assert(commSettings != null, "commSettings != null");
            if (commSettings.Address != null)
            {
                return commSettings.Address.ToString();
            }
            return string.Empty;
        }
        #endregion
        #region internal static IScanInformation GetDeviceCommScanInfo(IMetaObjectStub mosDev)
        /// <summary>
        /// Gives null when the settings do not implement ICommunicationSettings5, which is the
        /// interface that carries scan information.
        /// </summary>
        internal static IScanInformation GetDeviceCommScanInfo(IMetaObjectStub mosDev)
        {
            ICommunicationSettings commSettings = GetDeviceCommSettings(mosDev);
            Debug.Assert(commSettings != null, "commSettings != null");
            ICommunicationSettings5 commSettings5 = commSettings as ICommunicationSettings5;
            if (commSettings5 != null)
            {
                return commSettings5.ScanInformation;
            }
            else
                return null;
        }
        #endregion
        #region public static void GetDeviceCommunicationSettings(IMetaObjectStub mosDev, StandardPLCDataSourceCommunication communication)

        /// <summary>
        /// Fills the scan target fields first from the device's own identification. If the device's
        /// gateway is known, the version and node name are then taken from the gateway's cached
        /// device that has the same address.
        /// </summary>
        public static void GetDeviceCommunicationSettings(IMetaObjectStub mosDev, StandardPLCDataSourceCommunication communication)
        {
            if (mosDev == null)
            {
                throw new ArgumentNullException("mosDev");
            }
            IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(mosDev.ProjectHandle, mosDev.ObjectGuid);
            IDeviceObject devObj = (IDeviceObject)metaObj.Object;
            communication.NetworkScanTargetId = devObj.DeviceIdentification.Id;
            communication.NetworkScanTargetVersion = devObj.DeviceIdentification.Version;
            communication.NetworkScanTargetType = devObj.DeviceIdentification.Type;
            communication.NetworkScanTargetVersion = devObj.DeviceIdentification.Version;

            //look for more detailed information in cached devices
            PELTELOR.ElreVia.Core.Online.IGateway curGateway = SystemInstances.OnlineMgr.GetGateway(devObj.CommunicationSettings.Gateway);
            if (curGateway != null)
            {
                PELTELOR.ElreVia.Core.Online.ITargetDescription[] curTargets = curGateway.GetCachedDevices();
                foreach (PELTELOR.ElreVia.Core.Online.ITargetDescription curTarget in curTargets)
                {
                    // Every cached device with a matching address is applied in turn, so the last
                    // match decides the values.
                    if (curTarget.Address.Equals(devObj.CommunicationSettings.Address))
                    {
                        long lTDVersion = curTarget.Ident.Version;
                        communication.NetworkScanTargetVersion = string.Format("{0}.{1}.{2}.{3}", new object[] { (lTDVersion >> 24) & 0xFF, (lTDVersion >> 16) & 0xFF, (lTDVersion >> 8) & 0xFF, (lTDVersion) & 0xFF });
                        communication.NetworkScanNodeName = curTarget.Name;
                        continue;
                    }
                }
            }
        }
        #endregion

        #region public static IMetaObjectStub GetOwningDevice(int nProjectHandle, Guid guidObject)
        public static IMetaObjectStub GetOwningDevice(int nProjectHandle, Guid guidObject)
        {
            // Returns the nearest enclosing device, or null if there is none.
            return FindOwningObject(nProjectHandle, guidObject, typeof(IDeviceObject));
        }
        #endregion
        #region public static IMetaObjectStub GetOwningApplication(int nProjectHandle, Guid guidObject)        
        public static IMetaObjectStub GetOwningApplication(int nProjectHandle, Guid guidObject)
        {
            // Returns the nearest enclosing application, or null if there is none.
            return FindOwningObject(nProjectHandle, guidObject, typeof(IApplicationObject));
        }
        #endregion
        #region public static IMetaObjectStub GetOwningDataServer(int nProjectHandle, Guid guidObject)
        public static IMetaObjectStub GetOwningDataServer(int nProjectHandle, Guid guidObject)
        {
            // Returns the nearest enclosing data server, or null if there is none.
            return FindOwningObject(nProjectHandle, guidObject, typeof(IDataServerObject));
        }
        #endregion
        #region private static IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
        /// <summary>
        /// The search starts at the parent, so the object itself is never returned even when it
        /// matches. The first ancestor assignable to typeToFind wins; if none is found, the result
        /// is null.
        /// </summary>
        private static IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
        {
            IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectChild);
            IMetaObjectStub mosOwningObject = null;

            while (mosChild.ParentObjectGuid != Guid.Empty)
            {
                mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosChild.ParentObjectGuid);
                Debug.Assert(mosChild != null);

                if (typeToFind.IsAssignableFrom(mosChild.ObjectType))
                {
                    mosOwningObject = mosChild;
                    break;
                }
            }
            return mosOwningObject;
        }
        #endregion

        #region public static int FindProjectHandleFromCompileContext(IPreCompileContext comcon)        
        /// <summary>
        /// Resolves the handle from the context's library path through
        /// FindProjectHandleFromLibraryPath.
        /// </summary>
        public static int FindProjectHandleFromCompileContext(IPreCompileContext comcon)
        {
            if (comcon == null)
            {
                throw new ArgumentNullException("comcon");
            }
            return FindProjectHandleFromLibraryPath(comcon.LibraryPath);
        }
        #endregion
        #region public static int FindProjectHandleFromLibraryPath(string stLibPath)
        /// <summary>
        /// An empty path means the primary project, when there is one. Otherwise the project whose
        /// Id equals the path is returned, and -1 means no project matched.
        /// </summary>
        public static int FindProjectHandleFromLibraryPath(string stLibPath)
        {
            if (stLibPath == null)
            {
                throw new ArgumentNullException("stLibPath");
            }
            //not defined == primary project
            if (stLibPath == string.Empty && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                return SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (project.Id == stLibPath)
                {
                    return project.Handle;
                }
            }
            return -1;
        }
        #endregion

        #region public static IVariable[] GetAllVariablesInclBase(ISignature sign, ICompileContext comcon)
        /// <summary>
        /// The variables of the signature itself come first, followed by those of its base, then
        /// the base's base, and so on up the chain.
        /// </summary>
        public static IVariable[] GetAllVariablesInclBase(ISignature sign, ICompileContext comcon)
        {
            if (sign == null)
            {
                throw new ArgumentNullException("sign");
            }
            if (comcon == null)
            {
                throw new ArgumentNullException("comcon");
            }
            ArrayList al = new ArrayList();
            GetAllVariablesInclBaseRec(sign, comcon, al);
            IVariable[] vars = new IVariable[al.Count];
            al.CopyTo(vars);
            return vars;
        }
        #endregion
        #region public static string GetIconFromVariable(IVariable variable)
        /// <summary>
        /// The first matching flag decides the icon, in the order Input, Output, InOut,
        /// RetainAlways, Temp, Constant. For example, a variable flagged both Input and Constant
        /// gets the input icon. A variable with none of these flags gets the plain variable icon.
        /// </summary>
        public static string GetIconFromVariable(IVariable variable)
        {
            if (variable == null)
            {
                return null;
            }
            string stIcon = "";
            if (variable.GetFlag(VarFlag.Input))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarInputSmall.ico";
            }
            else if (variable.GetFlag(VarFlag.Output))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarOutputSmall.ico";
            }
            else if (variable.GetFlag(VarFlag.InOut))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarInOutSmall.ico";
            }
            else if (variable.GetFlag(VarFlag.RetainAlways))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarStatSmall.ico";
            }
            else if (variable.GetFlag(VarFlag.Temp))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarTempSmall.ico";
            }
            else if (variable.GetFlag(VarFlag.Constant))
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.EnumSmall.ico";
            }
            else
            {
                stIcon = "PELTELOR.ElreVia.DataSourceObject.Resources.VarSmall.ico";
            }
            return stIcon;
        }
        #endregion

        public static string GetSignatureFlagAttribute(SignatureFlag sf)
        {
            if (sf == SignatureFlag.NONE)
                return string.Empty;
            return string.Format("{{attribute '{0}' := '{1}'}}", CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, (long)sf); 
        }
        /// <summary>
        /// A line is appended even for NONE, in which case it is an empty line.
        /// </summary>
        public static void AppendSignatureFlag(System.Text.StringBuilder sb, SignatureFlag sf)
        {
            if (sb == null)
                throw new ArgumentNullException("sb");

            sb.AppendLine(GetSignatureFlagAttribute(sf));
        }
        #region private static void GetAllVariablesInclBaseRec(ISignature sign, ICompileContext comcon, ArrayList al)
        /// <summary>
        /// Recurses through BaseSignatureId until GetSignatureById returns null.
        /// </summary>
        private static void GetAllVariablesInclBaseRec(ISignature sign, ICompileContext comcon, ArrayList al)
        {
            al.AddRange(sign.All);
            ISignature signBase = comcon.GetSignatureById(sign.BaseSignatureId);
            if (signBase != null)
            {
                GetAllVariablesInclBaseRec(signBase, comcon, al);
            }
        }
        #endregion

        #region public static bool ItemCanWrite(IDataSourceItem item)
        /// <summary>
        /// An item counts as writable unless it has a "Writable" attribute whose value is "false",
        /// compared without regard to case. A missing attribute or any other value, such as "no",
        /// leaves the item writable.
        /// </summary>
        public static bool ItemCanWrite(IDataSourceItem item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            return !(item.HasAttribute("Writable") && string.Compare(item.GetAttributeValue("Writable"), "false",
                      StringComparison.OrdinalIgnoreCase) == 0);
        }
        #endregion

        #region public static void ItemSetReadonly(IDataSourceItem item)
        public static void ItemSetReadonly(IDataSourceItem item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            // The old attribute is removed first so that the item ends up with exactly one
            // "Writable" entry.
            item.RemoveAttribute("Writable");
            item.AddAttribute("Writable", "false");
            // Variable items also get their access right set to ReadOnly, in addition to the
            // attribute.
            if (item is IVariableDataSourceItem)
            {
                ((IVariableDataSourceItem)item).AccessRight = DataSourceAccessRights.ReadOnly;
            }
        }
        #endregion

        #region public static bool SignatureIsWriteOnlyByOtherApplication(ISignature sign, Guid gdUsingApplication)
        /// <summary>
        /// Without a "write_by" attribute the result is false. Otherwise the stored text is
        /// compared exactly with the lowercase, hyphenated form that Guid.ToString produces. Text
        /// for the same GUID in another format, such as upper case or with braces, is therefore
        /// treated as another application.
        /// </summary>
        public static bool SignatureIsWriteOnlyByOtherApplication(ISignature sign, Guid gdUsingApplication)
        {
            if (sign == null)
            {
                throw new ArgumentNullException("sign");
            }
            if (sign.HasAttribute("write_by"))
            {
                string stGuid = sign.GetAttributeValue("write_by");
                return stGuid != gdUsingApplication.ToString();
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region public static bool VariableIsWriteOnlyByOtherApplication(IVariable var, Guid gdUsingApplication)
        /// <summary>
        /// Works the same way as SignatureIsWriteOnlyByOtherApplication, reading the variable's own
        /// "write_by" attribute.
        /// </summary>
        public static bool VariableIsWriteOnlyByOtherApplication(IVariable var, Guid gdUsingApplication)
        {
            if (var == null)
            {
                throw new ArgumentNullException("var");
            }
            if (var.HasAttribute("write_by"))
            {
                string stGuid = var.GetAttributeValue("write_by");
                return stGuid != gdUsingApplication.ToString();
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region public static bool IsVariableToIgnore(IVariable variable, ICompileContext comcon)
        /// <summary>
        /// The checks run in order, and the first one that matches returns true. A variable is kept
        /// only if none of them matches.
        /// </summary>
        public static bool IsVariableToIgnore(IVariable variable, ICompileContext comcon)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            if (comcon == null)
            {
                throw new ArgumentNullException("comcon");
            }
            if (string.Compare(variable.Name, "__VFTABLEPOINTER", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // pseudo variable for virtual function table for IEC PLCs requires the old NG Operator syntax
				// and an "vtable" operator which does not lead to nice IDL definitions                 				
                return true;
            }
			// Any one of these flags is enough to leave the variable out.
			if (variable.GetFlag(VarFlag.Literal)
                || variable.GetFlag(VarFlag.Temp)
                || variable.GetFlag(VarFlag.Constant)
                || variable.GetFlag(VarFlag.VirtualFunctionAble)
                || variable.GetFlag(VarFlag.InOut)
                || variable.GetFlag(VarFlag.AnonymousUnion))
            {
                return true;
            }

            // The type is checked only when the variable has one.
            if (variable.Type != null && IsTypeToIgnore(variable.Type, comcon))
                return true;

            // The "DataSourceIgnore" attribute takes effect only when the GE_V35_1 compiler
            // version flag is set.
            if (variable.HasAttribute("DataSourceIgnore") && CompilerVersions.GE_V35_1) //variable is marked to be ignored from datasource -> don't add this variable
            {
                return true;
            }	
            return false;
        }

        private static bool IsTypeToIgnore(IType type, ICompileContext comcon)
        {
            System.Diagnostics.Debug.Assert(type != null, "type != null");
            System.Diagnostics.Debug.Assert(comcon != null, "comcon != null");
            if (type.Class == TypeClass.Reference
                && (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 1, 13))
            {
                return true;
            }

            if (type.Class == TypeClass.IecRef && CompilerVersions.GE_V34)
            {
                return true;
            }
            else
            {
                if (CompilerVersions.GE_V35_1)
                {
                    //Array of ref? variable is not possible!
                    if (type.Class == TypeClass.Array)
                    {
                        IArrayType arrayType = type as IArrayType;
                        if (arrayType != null && arrayType.Base != null && IsTypeToIgnore(arrayType.Base, comcon))
                            return true;
                    }
                    //a Structure having a Ref? member is a problem
                    //(checking each member might be obsolete, because the compiler 
                    //should have marked the whole structure + all usages as TypeClass.IecRef... 
                    //as long as this is not the case: check each member --

                    else if (type.Class == TypeClass.Structure)
                    {
                        IUserdefType structType = type as IUserdefType;
                        if (structType != null)
                        {
                            ISignature signSt = comcon.GetSignatureById(structType.SignatureId);
                            if (signSt.GetFlag(SignatureFlag.RefMemberFlag))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region internal static bool IsValidIdentifier(string ident, bool allowImplicit)
        /// <summary>
        /// Scans the text with the language model's scanner and reports true when its Match for an
        /// Identifier token returns a positive value. The allowImplicit argument controls whether
        /// multiple underscores are accepted.
        /// </summary>
        internal static bool IsValidIdentifier(string ident, bool allowImplicit)
        {
            if (ident == null)
            {
                throw new ArgumentNullException("ident");
            }
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(ident, true, true, true, true);
            scanner.AllowMultipleUnderlines = allowImplicit;
            Debug.Assert(scanner != null);
            IToken curToken;
            return (scanner.Match(TokenType.Identifier, true, out curToken) > 0);
        }
        #endregion
    }
    #endregion
}
