/*
 * Stores and reads the active visualization profile, the list of extension profiles and a "don't
 * ask again" flag in the option storage, each under the subkey SUB_KEY. Profiles are turned into
 * Base64 text by a binary archive writer and rebuilt by a binary archive reader through the nested
 * wrapper. Reads go to the project root and return null on any missing value or failing load. The
 * two setters first write into the project option key and then save the whole project option root
 * into the workspace object's OptionData, so the caller must first get that workspace object in a
 * modifiable state.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Options;
    using PELTELOR.ElreVia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    internal class OptionsHelper
    {
        /// <summary>
        /// Each instance works in one direction, chosen by the constructor used: LoadedObject needs
        /// the string constructor and SerializeString needs the object constructor, and the other
        /// direction throws InvalidOperationException.
        /// </summary>
        private class ArchiveAsStringWrapper
        {
            private IArchivable _objToSave;
            private string _stSerializeString;

            /// <summary>
            /// create an instance for saving to a string
            /// </summary>
            public ArchiveAsStringWrapper(IArchivable objToSave)
            {
                if (objToSave == null) throw new ArgumentNullException("objToSave");
                _objToSave = objToSave;
            }

            /// <summary>
            /// create an instance for loading from a string
            /// </summary>
            public ArchiveAsStringWrapper(string stSerialized)
            {
                if (stSerialized == null) throw new ArgumentNullException("stSerialized");
                _stSerializeString = stSerialized;
            }

            /// <summary>
            /// load the object
            /// </summary>
            public IArchivable LoadedObject
            {
                get
                {
                    if (_stSerializeString == null) throw new InvalidOperationException("no string for loading assigned");
                    // Text that is not valid Base64 throws a FormatException here; the loading
                    // callers catch it and return null.
                    byte[] data = Convert.FromBase64String(_stSerializeString);
                    IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
                    ChunkedMemoryStream stream = new ChunkedMemoryStream(data);
                    // The reader has to be initialized on the stream before Load reads an object
                    // from it.
                    reader.Initialize(stream);
                    return reader.Load();
                }
            }

            /// <summary>
            /// serialize and convert the given object
            /// </summary>
            public string SerializeString
            {
                get
                {
                    if (_objToSave == null) throw new InvalidOperationException("ob object for saving assigned");
                    IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
                    ChunkedMemoryStream stream = new ChunkedMemoryStream();
                    // The writer is initialized before Save, and the bytes are taken only after
                    // Save, then Base64-encoded so they fit into a string option value.
                    writer.Initialize(stream, Encoding.UTF8);
                    writer.Save(_objToSave);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }
        /// <summary>
        /// The extensions key is also used as a prefix: a list of two is stored as
        /// "ActiveVisuExtensionsLength" = 2, "ActiveVisuExtensions_0" and "ActiveVisuExtensions_1".
        /// </summary>
        private const string ACTIVE_PROFILE_KEY = "ActiveVisuProfile";
        private const string ACTIVE_EXTENSIONS_KEY = "ActiveVisuExtensions";
        private const string LIBRARIES_TO_ADD_KEY = "LibrariesToAdd";
        private const string DONTASKFORPROFILEASSIGNMENT = "DontAskForProfileAssignInExistingProject";

        /// <summary>
        /// Each of the three key getters creates or opens this subkey under its own root (user,
        /// project or project-user).
        /// </summary>
        internal const string SUB_KEY = "{40450F57-0AA3-4216-96F3-5444ECB29763}";

        /// <summary>
        /// loads the active profile of the current project 
        /// </summary>
        public static IVisualizationProfile ActiveProfile
        {
            // Every read loads the stored string again and deserializes a new object, and it
            // returns null if the value is missing or cannot be loaded.
            get { return LoadProfileFromOptions(GetProjectOptionKey(), ACTIVE_PROFILE_KEY); }            
        }

        /// <summary>
        /// loads the raw value (string) of the active profile of the current project 
        /// </summary>
        public static string ActiveProfileRawValue
        {
            get { return LoadProfileRawValueFromOptions(GetProjectOptionKey(), ACTIVE_PROFILE_KEY); }
        }

        /// <summary>
        /// loads the extension list of the current project 
        /// </summary>
        public static IVisualizationProfile[] ActiveExtensions
        {
            // Returns null if the length value is missing or if any single entry fails to load; an
            // entry that loads but is not a profile gives a null element.
            get { return LoadExtensionsFromOptions(GetProjectOptionKey(), ACTIVE_EXTENSIONS_KEY); }
        }

        /// <summary>
        /// loads the raw value (string) of the extension list of the current project 
        /// </summary>
        public static string ActiveExtensionsRawValue
        {
            // The stored Base64 strings are joined with no separator, so entries "AB==" and "CD=="
            // give "AB==CD==".
            get { return LoadExtensionsRawValueFromOptions(GetProjectOptionKey(), ACTIVE_EXTENSIONS_KEY); }
        }

        /// <summary>
        /// determine is the current project's option MetaObject can be opened for editing
        /// </summary>
        public static bool IsGetOptionsObjectToModify()
        {
            // Opens the primary project's workspace object for reading only, then asks the object
            // manager whether it can be modified.
            IMetaObject moWorkspace = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, Guids.WorkspaceObject);
            return SystemInstances.ObjectMgr.IsObjectToModify(moWorkspace);
        }

        /// <summary>
        /// returns the option object
        /// </summary>
        public static IMetaObject GetOptionsObjectToModify()
        {
            // The result is meant to be passed as moWorkspace to SetActiveProfile or
            // SetActiveExtensions, which reject null or an object that is not an IWorkspaceObject.
            return SystemInstances.ObjectMgr.GetObjectToModify(SystemInstances.Engine.Projects.PrimaryProject.Handle, Guids.WorkspaceObject);
        }

        /// <summary>
        /// save the given IVisualizationProfile into the project's registry
        /// </summary>
        /// <param name="profile">the profile to save</param>
        public static void SetActiveProfile(IVisualizationProfile profile, IMetaObject moWorkspace)
        {
            if (moWorkspace == null) throw new ArgumentNullException("moWorkspace");
            if (!(moWorkspace.Object is WorkspaceObject.IWorkspaceObject)) throw new ArgumentException("moWorkspace");
            
            WorkspaceObject.IWorkspaceObject workspaceObject = (WorkspaceObject.IWorkspaceObject)moWorkspace.Object;            
            // The key must be written before the save below, or OptionData would not contain the
            // new value; a null profile makes the wrapper throw ArgumentNullException, and a
            // profile that is not IArchivable throws InvalidCastException.
            SaveProfileToOptions(GetProjectOptionKey(), ACTIVE_PROFILE_KEY, profile);
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            // Saves the whole project option root, not only this subkey, and stores the bytes on
            // the workspace object.
            SystemInstances.OptionStorage.Save(OptionRoot.Project, stream);
            workspaceObject.OptionData = stream.ToArray();
        }

        /// <summary>
        /// save the given extension list into the project's registry
        /// </summary>
        /// <param name="extensions">the profile list to save</param>
        public static void SetActiveExtensions(IVisualizationProfile[] extensions, IMetaObject moWorkspace)
        {
            if (moWorkspace == null) throw new ArgumentNullException("moWorkspace");
            if (!(moWorkspace.Object is WorkspaceObject.IWorkspaceObject)) throw new ArgumentException("moWorkspace");

            WorkspaceObject.IWorkspaceObject workspaceObject = (WorkspaceObject.IWorkspaceObject)moWorkspace.Object;
            // A null array throws on Length. Entries past the new length are not removed: saving
            // three and then one leaves "_1" and "_2" in place, but reads stop at the stored
            // length of 1.
            SaveExtensionsToOptions(GetProjectOptionKey(), ACTIVE_EXTENSIONS_KEY, extensions);            
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            SystemInstances.OptionStorage.Save(OptionRoot.Project, stream);
            workspaceObject.OptionData = stream.ToArray();
        }

        /// <summary>
        /// Gets or sets whether to ask the user to assign a profile for an existing project with visualization. When ask, the user can dicline to open the same question again.
        /// </summary>
        public static bool DontAskForProfileAssignInExistingProject
        {
            get
            {
                IOptionKey optionKey = GetProjectUserOptionKey();
                // A missing key or a value that is not stored as a bool counts as false.
                if ((optionKey == null) || (optionKey.HasValue(DONTASKFORPROFILEASSIGNMENT, typeof(bool)) == false))
                    return false;
                return (bool)optionKey[DONTASKFORPROFILEASSIGNMENT];
            }
            set
            {
                // Only changes the project-user option key; nothing here saves the option storage.
                GetProjectUserOptionKey()[DONTASKFORPROFILEASSIGNMENT] = value;
            }
        }        

        /// <summary>
        /// loads the raw value (as string) from the option key
        /// </summary>
        private static string LoadProfileRawValueFromOptions(IOptionKey key, String stValue)
        {
            // The value must exist with type string, otherwise null is returned.
            if (key != null && key.HasValue(stValue, typeof(string)))
            {
                return (string)key[stValue];
            }
            return null;
        }

        /// <summary>
        /// loads a visualization profile from the option key
        /// </summary>
        private static IVisualizationProfile LoadProfileFromOptions(IOptionKey key, String stValue)
        {
            String sProfile = LoadProfileRawValueFromOptions(key, stValue);
            if (sProfile != null)
            {
                try
                {
                    // The "as" cast gives null when the loaded object is not a profile, and any
                    // exception during loading also ends in null.
                    return new ArchiveAsStringWrapper(sProfile).LoadedObject as IVisualizationProfile;
                }
                catch
                { /* do nothing */ }
            }
            return null;
        }

        private static String LoadExtensionsRawValueFromOptions(IOptionKey key, String stValue)
        {
            // The loop reads exactly the stored count of entries; a missing entry or one that is
            // not a string throws, and the catch turns that into null.
            if (key != null && key.HasValue(stValue + "Length", typeof(int)))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    int iLength = (int)key[stValue + "Length"];
                    for (int i = 0; i < iLength; i++)
                    {
                        sb.Append((string)key[stValue + "_" + i]);
                    }
                    return sb.ToString();
                }
                catch
                { /* do nothing */ }
            }
            return null;
        }

        private static IVisualizationProfile[] LoadExtensionsFromOptions(IOptionKey key, String stValue)
        {
            if (key != null && key.HasValue(stValue + "Length", typeof(int)))
            {
                try
                {
                    List<IVisualizationProfile> list = new List<IVisualizationProfile>();
                    int iLength = (int)key[stValue + "Length"];
                    for (int i = 0; i < iLength; i++)
                        list.Add(new ArchiveAsStringWrapper((string)key[stValue + "_" + i]).LoadedObject as IVisualizationProfile);
                    return list.ToArray();
                }
                catch
                { /* do nothing */ }
            }
            return null;
        }

        private static void SaveProfileToOptions(IOptionKey key, String stValue, IVisualizationProfile profile)
        {
            // These asserts are checked only in debug builds; in release a null key would fail at
            // the indexer below.
            Debug.Assert(key != null);
            Debug.Assert(stValue != null);            
            key[stValue] = new ArchiveAsStringWrapper((IArchivable)profile).SerializeString;                
        }

        private static void SaveExtensionsToOptions(IOptionKey key, String stValue, IVisualizationProfile[] extensions)
        {
            Debug.Assert(key != null);
            Debug.Assert(stValue != null);
            // The length is written before the entries, and the loaders use it as the number of
            // "_i" values to read.
            key[stValue + "Length"] = extensions.Length;
            for (int i = 0; i < extensions.Length; i++)
            {
                IVisualizationProfile extension = extensions[i];
                // Each extension is serialized on its own, so every index holds a complete Base64
                // archive of one profile.
                key[stValue + "_" + i] = new ArchiveAsStringWrapper((IArchivable)extension).SerializeString;                                            
            }
        }

        private static IOptionKey GetUserOptionKey()
        {
            return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(OptionsHelper.SUB_KEY);
        }

        /// <summary>
        /// Used by the public properties and both setters, so profiles and extensions always go to
        /// the project root and never to the user or project-user roots.
        /// </summary>
        internal static IOptionKey GetProjectOptionKey()
        {
            return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(OptionsHelper.SUB_KEY);
        }

        /// <summary>
        /// Per-user values of the current project live here; only the "don't ask" flag uses this
        /// root.
        /// </summary>
        private static IOptionKey GetProjectUserOptionKey()
        {
            return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ProjectUser).CreateSubKey(OptionsHelper.SUB_KEY);
        }
    }
}
