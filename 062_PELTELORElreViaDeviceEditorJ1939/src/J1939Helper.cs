/*
 * Static helpers for the J1939 editors. They locate the database folder and the current database
 * file, walk the project object tree up to the top-level PLC or the nearest J1939 manager, and
 * read whether an ECU is a local device. They also turn free text into IEC identifiers that are
 * unique in the PLC's global scope. Object-tree walks go through SystemInstances.ObjectMgr and
 * follow ParentObjectGuid until it is Guid.Empty, which marks the top-level object. Identifier
 * checks use the precompile context of the PLC's IO application.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IniFiles;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    public static class J1939Helper
    {
        /// <summary>
        /// get the Database folder
        /// </summary>
        public static string GetDatabaseFolder()
        {
            // The settings lookup reads Settings\RepositoryLocations.ini under the component root.
            // It tries the active profile's section first, then "Default", then its "J1939
            // Databases" entry, and returns that entry's value as stored.
            string folder = String.Empty;
            try
            {
                folder = Path.Combine(ComponentManager.Singleton.RootFolder, @"Settings");
                // Obtain the repository’s unresolved location
                string filename = Path.Combine(folder, @"RepositoryLocations.ini");
                // A missing file or section, or any exception thrown while reading it, falls
                // through to the default folder below.
                if (File.Exists(filename) == true)
                {
                    IniFile settingsFile = new IniFile();
                    settingsFile.Load(filename);
                    string activeProfileName = ComponentManager.Singleton.ActiveProfileName;
                    IniSection profileSection = settingsFile.ReadSection(activeProfileName);
                    if (profileSection == null)
                    {
                        // if we have no specific section for this profile, use the ‚Default‘ one:
                        profileSection = settingsFile.ReadSection("Default");
                    }
                    if (profileSection != null)
                    {
                        IniSectionEntry repositoryEntry = profileSection.GetSectionEntry("J1939 Databases");
                        if (repositoryEntry != null)
                        {
                            return repositoryEntry.GetValue();
                        }
                    }
                }
            }
            catch { }

            //Pfad aus der RepositoryLocations.ini Datei hat nicht geklappt, jetzt damit probieren
            folder = ComponentManager.Singleton.RootFolder;
            // Fallback result, for example "<root>\J1939 Databases".
            folder = Path.Combine(folder, @"J1939 Databases");

            return folder;
        }

        public static string GetCurrentDatabasePath(IDeviceObject J1939Manager)
        {
            // The database name parameter is combined with this folder; if that name is an
            // absolute path, Path.Combine returns it unchanged.
            string database = GetDatabaseFolder();

            if (J1939Manager != null)
            {
                IConnector connector = null;
                // Only the first connector of the manager module type is used.
                foreach (IConnector a in J1939Manager.Connectors)
                {
                    if (a.ModuleType == J1939Constants.MANAGER_TYPE)
                    {//find the "big" connector (containing all base parameters)
                        connector = a;
                        break;
                    }
                }
                if ((connector != null) && (connector.HostParameterSet != null) && (connector.HostParameterSet.Contains(J1939Constants.MANAGER_DATABASE_NAME)))
                {
                    IParameter param = connector.HostParameterSet.GetParameter(J1939Constants.MANAGER_DATABASE_NAME);
                    if (param != null)
                    {
                        return Path.Combine(database, param.Value);
                    }
                }
            }
            // An empty string means there is no manager device, no matching connector or no
            // database name parameter.
            return string.Empty;
        }

        /// <summary>
        /// Gets the PLC device, which can contain user defined variables.
        /// </summary>
        /// <returns>The PLC device for the specified object.</returns>
        public static IDeviceObject GetPLCDevice(IDeviceObject device)
        {
            // The read below uses the primary project's handle (0 when there is no primary
            // project), while the parent walk uses each stub's own handle.
            int projectHandle = 0;
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            IMetaObjectStub deviceMetaObject = null;
            if (device != null && device.MetaObject != null) {
                deviceMetaObject = device.MetaObject as IMetaObjectStub;
                // Climbs to the top-level ancestor; the result is the root of the tree, not the
                // nearest PLC above the device.
                while (deviceMetaObject != null && deviceMetaObject.ParentObjectGuid != Guid.Empty) {
                    deviceMetaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceMetaObject.ProjectHandle, deviceMetaObject.ParentObjectGuid);
                }
            }

            IDeviceObject J1939PLC = null;
            if (deviceMetaObject != null) {
                IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, deviceMetaObject.ObjectGuid);
                // Returns null when the top-level object is not a device object.
                if (parent != null && parent.Object != null && parent.Object is IDeviceObject) {
                    J1939PLC = parent.Object as IDeviceObject;
                }
            }
            return J1939PLC;
        }

        /// <summary>
        /// Gets the IOApplicationGUID to a given PLC device.
        /// </summary>
        /// <returns>The IOApplication GUID .</returns>
        public static Guid GetIoApplicationGuid(IDeviceObject PLC)
        {
            // Guid.Empty comes back unless the PLC implements IDeviceObject2 and its driver info
            // implements IDriverInfo2.
            Guid IoApplicationGuid = Guid.Empty;
            if (PLC != null)
            {
                IDeviceObject2 do2 = (PLC as IDeviceObject2);
                if (do2 != null)
                {
                    if (do2.DriverInfo != null)
                    {
                        if (do2.DriverInfo is IDriverInfo2)
                        {
                            IoApplicationGuid = (do2.DriverInfo as IDriverInfo2).IoApplication;
                        }
                    }
                }
            }
            return IoApplicationGuid;
        }

        /// <summary>
        /// Gets the first J1939 device, which contains the given ECU (deviceobject)
        /// </summary>
        /// <returns>The first J1939 device whic contains the given device.</returns>
        public static IDeviceObject GetJ1939ManagerDevice(IDeviceObject ECU)
        {
            // ECU must not be null. The walk starts at its parent, so the ECU itself is never
            // tested, and the top-level object is still tested before the loop ends.
            IMetaObject parent = ECU.MetaObject;
            while (parent != null && parent.ParentObjectGuid != Guid.Empty)
            {
                parent = SystemInstances.ObjectMgr.GetObjectToRead(parent.ProjectHandle, parent.ParentObjectGuid);
                if (parent != null)
                {
                    // Parents that are not device objects make the cast throw; the exception is
                    // swallowed and the walk continues upward.
                    try
                    {
                        IDeviceObject obj = (IDeviceObject)parent.Object;
                        if (obj != null && obj.DeviceIdentification.Type == J1939Constants.MANAGER_TYPE)
                        {
                            return obj;
                        }
                    }
                    catch { }
                }
            }
            // Null when no ancestor has the manager device type.
            return null;
        }

        /// <summary>
        /// Gets true if the given device is a local device
        /// </summary>
        /// <returns>Returns true if the given device is a local device.</returns>
        public static bool IsLocalDevice(IDeviceObject device)
        {
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            // Returns false when the device, its connectors or the IEC converter is missing, or
            // when it has no connectors.
            if (device != null && device.Connectors != null && device.Connectors.Count > 0 && converter != null)
            {
                IConnector connector = null;
                foreach (IConnector a in device.Connectors)
                {
                    if (a.ModuleType == J1939Constants.DEVICE_TYPE)
                    {
                        //find the connector containing the ECU_LOCALDEVICE parameter
                        connector = a;
                        break;
                    }
                }
                if ((connector != null) && (connector.HostParameterSet != null) && (connector.HostParameterSet.Contains(J1939Constants.ECU_LOCALDEVICE)))
                {
                    // The parameter holds an IEC literal, which the language model converter turns
                    // into a bool.
                    return converter.GetBoolean(connector.HostParameterSet.GetParameter(J1939Constants.ECU_LOCALDEVICE).Value);
                }
            }
            return false;
        }

        /// <summary>
        /// generates an valid iec identifier
        /// </summary>
        /// <param name="stBase">The base.</param>
        public static string BuildIecIdentifier(string stBase)
        {
            // stBase must be non-empty, since its first character is read before the loop. Letters
            // and digits pass through, and each run of any other characters becomes one
            // underscore. Example: "2 Engine-Speed (rpm)" gets "_" for the leading digit, then
            // becomes "_2_Engine_Speed_rpm_".
            bool lastCharacterBad = false;
            StringBuilder builder = new StringBuilder();
            if ("0123456789".IndexOf(stBase[0]) >= 0)
            {
                builder.Append('_');
                lastCharacterBad = true;
            }

            for (int i = 0; i < stBase.Length; i++)
            {
                char c = stBase[i];
                // Only ASCII letters and digits count; accented letters are replaced like
                // punctuation.
                if ((c >= '0') && (c <= '9') ||
                    (c >= 'a') && (c <= 'z') ||
                    (c >= 'A') && (c <= 'Z'))
                {
                    builder.Append(c);
                    lastCharacterBad = false;
                }
                else
                {
                    if (!lastCharacterBad)
                    {
                        builder.Append('_');
                        lastCharacterBad = true;
                    }
                }
            }
            string identifier = builder.ToString();

            // The built text is passed through the IEC scanner; when its first token is not
            // classified as an identifier, an underscore is appended to make it one.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(identifier, false, false, false, false);
            IToken token;
            scanner.GetNext(out token);
            if (token.Type != TokenType.Identifier)
                return identifier + '_';

            return identifier;
        }

        /// <summary>
        /// creates unique identifier for PLC
        /// </summary>
        /// <param name="stBaseName">name of the base identifier</param>
        /// <param name="PLC">plc</param>
        public static string CreateUniqueIdentifier(string stBaseName, IDeviceObject PLC)
        {
            // Tries the base name first, then numbered variants until one is free. Example: if
            // "Speed" and "Speed_1" are taken, the result is "Speed_2"; a base ending in "_" gives
            // "Speed_1" rather than "Speed__1". An empty base is rejected by the check, so it
            // yields "_1".
            int counter = 1;
            string identifier = stBaseName;

            while (CheckUniqueIdentifier(identifier, PLC) == false)
            {
                if (stBaseName.EndsWith("_") == true)
                {
                    identifier = stBaseName + counter.ToString();
                }
                else
                {
                    identifier = stBaseName + "_" + counter.ToString();
                }
                counter++;
            }

            return (identifier);
        }

        /// <summary>
        /// checks if ident is unique in plc scope
        /// </summary>
        /// <param name="stIdentifier">identifier</param>
        /// <param name="PLC">plc</param>
        public static bool CheckUniqueIdentifier(string stIdentifier, IDeviceObject PLC)
        {
            // An empty identifier always counts as taken, which forces CreateUniqueIdentifier to
            // add a suffix.
            if (stIdentifier == "")
                return false;
            IVariable variable;
            ISignature signature;
            IPrecompileScope scope;
            Guid IoApplication = GetIoApplicationGuid(PLC);
            IPreCompileContext preCompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(IoApplication);

            // Only the global scope (Guid.Empty) of the PLC's IO application is searched; the name
            // is unique when no variable or signature is declared there.
            IPrecompileScope globalScope = preCompileContext.CreatePrecompileScope(Guid.Empty);
            return (globalScope.FindDeclaration(stIdentifier, out variable, out signature, out scope) == false);
        }

        internal static IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
        {
            // Returns null for an empty guid or an object that does not exist in the project.
            if
            (ObjectGuid != Guid.Empty
            && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid)
            )
            {
                IMetaObjectStub objMetaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                // Follows parents until the top-level stub, which is returned as the host.
                while (objMetaStub.ParentObjectGuid != Guid.Empty
                  )
                    objMetaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objMetaStub.ParentObjectGuid);
                return objMetaStub;
            }

            return null;
        }
    }
}
