/*
 * Gives the ProfinetIO code two helpers. The first wraps a converter component that is created by
 * GUID through ComponentManager and reached only through reflection: the constructor keeps the
 * instance only if its runtime type name matches, then looks up four methods by exact signature,
 * and each public method forwards its arguments to one of them. The second is a static cache of
 * deserialized GSDML profiles, one entry per registered editor. GetGsdml fills an entry lazily,
 * shares a profile between editors whose device identification matches, and any DeviceUpdated
 * event from the device manager empties every entry.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using System.Reflection;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region GSDML2SDDConverterItf classes
	
	/// <summary>
	/// Wraps a converter object that is never referenced by type, so every call goes through
	/// MethodInfo.Invoke on the instance created in the constructor.
	/// </summary>
	class GSDML2SDDConverterItf 
	{
		static readonly Guid		_gsdml2SddConverterGuid					= new Guid("{41FEA661-7340-49d3-8530-BFDD21540E5A}");
		static readonly string		_gsdml2SddConverterType					= "GSDML2SDDConverter";
        static readonly string		_importMethodName                       = "Import";
        static readonly string		_createSddXmlForVirtualSubmoduleItemOfDapMethodName         = "CreateSddXmlForVirtualSubmoduleItemOfDap";
        static readonly string		_createSddXmlForVirtualSubmoduleItemOfModuleItemMethodName         = "CreateSddXmlForVirtualSubmoduleItemOfModuleItem";
        static readonly string		_createSddXmlForSubmoduleItemMethodName = "CreateSddXmlForSubmoduleItem";

		/// <summary>
		/// Null means the converter is unusable. It is set to null when creation fails, when the
		/// type name does not match, or when a public method finds its MethodInfo missing. After
		/// the first such failure the error is reported once, and later calls return false or an
		/// empty string silently.
		/// </summary>
		object	 	_gsdml2SddConverterInstance;

		MethodInfo	_importMethod;
		MethodInfo	_createSddXmlForVirtualSubmoduleItemOfDapMethod;
		MethodInfo	_createSddXmlForVirtualSubmoduleItemOfModuleItemMethod;
		MethodInfo  _createSddXmlForSubmoduleItemMethod;

		public object GSDML2SDDConverterInstance
		{
			get { return _gsdml2SddConverterInstance; }
		}

		public GSDML2SDDConverterItf()
		{
			try
			{
				// Any exception from creation is swallowed and the instance stays null, so every
				// public method later returns its failure value.
				_gsdml2SddConverterInstance = ComponentManager.Singleton.CreateInstance(_gsdml2SddConverterGuid);
			}
			catch {}

			if (_gsdml2SddConverterInstance != null)
			{
				Type t = _gsdml2SddConverterInstance.GetType();
				// Only the simple type name is compared, not the namespace or assembly.
				if (t.Name != _gsdml2SddConverterType)
				{
					_gsdml2SddConverterInstance = null;
					return;
				}
				// GetMethod with a parameter-type array returns null unless a public method with
				// exactly these parameter types exists. A null result is not rejected here; it is
				// only detected when the matching public method is first called.
				_importMethod = t.GetMethod(_importMethodName, new Type[] { typeof(Stream), typeof(string) });
				_createSddXmlForVirtualSubmoduleItemOfDapMethod = t.GetMethod(_createSddXmlForVirtualSubmoduleItemOfDapMethodName, new Type[] { typeof(string), typeof(string) });
				_createSddXmlForVirtualSubmoduleItemOfModuleItemMethod = t.GetMethod(_createSddXmlForVirtualSubmoduleItemOfModuleItemMethodName, new Type[] { typeof(string), typeof(string) });
				_createSddXmlForSubmoduleItemMethod = t.GetMethod(_createSddXmlForSubmoduleItemMethodName, new Type[] { typeof(string) });
			}
		}

        // Kompletter SDD-XML Import
		public bool Import(Stream stream, String stStreamName)
		{
			if (_gsdml2SddConverterInstance == null)
				return false;

			// A missing Import method also disables the other three wrappers, because they all
			// test the shared instance field first.
			if (_importMethod == null)
			{
                _gsdml2SddConverterInstance = null;
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorGsdml2SddConverterMethodNotFound, "GSDML2SDDConverter.Import") + " " 
                                                                                          + Strings.ErrorCreateSddXmlFiles);
                return false;
			}
			// Exceptions thrown inside the target surface as TargetInvocationException and are not
			// caught. A non-bool return value fails the unboxing cast.
			return (bool)_importMethod.Invoke(_gsdml2SddConverterInstance, new object[] { stream, stStreamName});
		}

		/// <summary>
		///		Returns the SDD-XML which contains the virtual submodule
		///		coded into id_ref or an empty string on error.
		/// </summary>
        /// <param name="stDapId">DAP id_ref</param>
        /// <param name="stSubmoduleId">Submodule id</param>
		/// <returns>
        ///		SDD-XML string which contains the virtual submodule.<br/>
        ///		Empty string on error.
		/// </returns>
		public string CreateSddXmlForVirtualSubmoduleOfDap(string stDapId, string stSubmoduleId)
		{
			if (_gsdml2SddConverterInstance == null)
				return string.Empty;

			if (_createSddXmlForVirtualSubmoduleItemOfDapMethod == null)
			{
				_gsdml2SddConverterInstance = null;
				SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorGsdml2SddConverterMethodNotFound, "GSDML2SDDConverter.CreateSddXmlForVirtualSubmoduleItemOfDap") + " " 
                                                                                         + Strings.ErrorCreateSddXmlFiles);
				return string.Empty;
			}
            // If the target returns null, this method returns null rather than the empty string
            // its documentation promises for errors.
            return (string)_createSddXmlForVirtualSubmoduleItemOfDapMethod.Invoke(_gsdml2SddConverterInstance, new object[] { stDapId, stSubmoduleId});
		}
		
		/// <summary>
		///		Returns the virtual submodule out of a module,
        ///		coded into id_ref or an empty string on error.
		/// </summary>
        /// <param name="stModuleId">Module id_ref</param>
        /// <param name="stSubmoduleId">Submodule id</param>
		/// <returns>
		///		SDD-XML string which contains the virtual submodule.<br/>
		///		Empty string on error.
		/// </returns>
		public string CreateSddXmlForVirtualSubmoduleOfModuleItem(string stModuleId, string stSubmoduleId)
		{
			if (_gsdml2SddConverterInstance == null)
				return string.Empty;

			if (_createSddXmlForVirtualSubmoduleItemOfModuleItemMethod == null)
			{
				_gsdml2SddConverterInstance = null;
				SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorGsdml2SddConverterMethodNotFound, "GSDML2SDDConverter.CreateSddXmlForVirtualSubmoduleItemOfModuleItem") + " " 
                                                                                         + Strings.ErrorCreateSddXmlFiles);
				return string.Empty;
			}
            return (string)_createSddXmlForVirtualSubmoduleItemOfModuleItemMethod.Invoke(_gsdml2SddConverterInstance, new object[] { stModuleId, stSubmoduleId});
		}

		/// <summary>
		///		Returns the SDD-XML which contains the submodule
		///		coded into id_ref or an empty string on error.
		/// </summary>
		/// <param name="stSubmoduleId">Submodule ref_id</param>
		/// <returns>
		///		SDD-XML string which contains the submodule.<br/>
		///		Empty string on error.
		/// </returns>
		public string CreateSddXmlForSubmoduleItem(string stSubmoduleId)
		{
			if (_gsdml2SddConverterInstance == null)
				return string.Empty;

			if (_createSddXmlForSubmoduleItemMethod == null)
			{
				_gsdml2SddConverterInstance = null;
				SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorGsdml2SddConverterMethodNotFound, "GSDML2SDDConverter.CreateSddXmlForSubmoduleItem") + " "
                                                                                         + Strings.ErrorCreateSddXmlFiles);
				return string.Empty;
			}
			return (string)_createSddXmlForSubmoduleItemMethod.Invoke(_gsdml2SddConverterInstance, new object[] { stSubmoduleId });
		}

	}
	#endregion

	/// <summary>
	/// Caches deserialized profiles per editor, so editors for the same device type share one
	/// parsed file instead of reading the repository file again.
	/// </summary>
	internal static class GsdmlBuffer
    {
        class GsdmlData
        {
            internal IDeviceIdentification deviceID;
            internal ISO15745Profile xml;

            internal void Clear()
            {
                deviceID = null;
                xml = null;
            }
        }

        /// <summary>
        /// Keys are editor objects, using their Equals and GetHashCode. Each GsdmlData entry holds
        /// the device identification it was filled for and the profile loaded for it.
        /// </summary>
        static Dictionary<Object, GsdmlData> editorRefs = new Dictionary<object, GsdmlData>();

        internal static void AddEditor(Object editor)
        {
            Init();
            // Registering an editor again replaces its entry with a new empty one, which drops any
            // cached profile.
            editorRefs[editor] = new GsdmlData();
        }


        internal static void RemoveEditor(Object editor)
        {
            editorRefs.Remove(editor);
        }

        private static PELTELOR.ElreVia.DeviceObject.IDeviceManager deviceManager;

        /// <summary>
        /// The handler is subscribed only once, because deviceManager stays non-null after the
        /// first successful lookup. If the lookup returns null, it is retried on the next
        /// AddEditor.
        /// </summary>
        private static void Init()
        {
            if (deviceManager == null)
            {
                deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
                if (deviceManager != null)
                {
                    deviceManager.DeviceUpdated += new DeviceEventHandler(deviceManager_DeviceUpdated);
                }

            }
        }

        /// <summary>
        /// Clears every entry without unregistering any editor, so each editor's next GetGsdml call
        /// repeats the identification and loading steps.
        /// </summary>
        static void deviceManager_DeviceUpdated(object sender, DeviceEventArgs e)
        {
            foreach (GsdmlData refs in editorRefs.Values)
            {
                refs.Clear();
            }
        }


        /// <summary>
        /// An editor that is null or not registered gets a fresh load on every call, and nothing is
        /// cached. For a registered editor, the first call records the device identification and
        /// reuses the same profile object from another entry with equal Id, Type and Version.
        /// Example: editors A and B both show a device with Id 5, Type 2 and the same Version; A's
        /// call loads the file, and B's first call takes A's profile without reading it again.
        /// </summary>
        internal static ISO15745Profile GetGsdml(object editor, IDeviceObject device)
        {
            GsdmlData refs = null;
            if (editor != null && editorRefs.TryGetValue(editor, out refs))
            {
                // Once deviceID is set, the device argument is not compared again, and the cached
                // profile is returned until a DeviceUpdated event clears the entry.
                if (refs.deviceID == null)
                {
                    refs.deviceID = device.DeviceIdentification;
                    foreach (GsdmlData other in editorRefs.Values)
                    {
                        if (!object.ReferenceEquals(other, refs) && other.deviceID != null)
                        {
                            Boolean isequal = other.deviceID.Id == refs.deviceID.Id
                                && other.deviceID.Type == refs.deviceID.Type
                                && other.deviceID.Version == refs.deviceID.Version;
                            if (isequal)
                            {
                                refs.xml = other.xml;
                                break;
                            }
                        }
                    }
                    if (refs.xml == null)
                    {
                        refs.xml = LoadGsdmlFile(device);
                    }
                }
                // If loading failed, deviceID stays set while xml stays null. Later calls then
                // skip the lookup and fall through to an uncached load every time.
                if (refs.xml != null)
                {
                    return refs.xml;
                }
            }
            return LoadGsdmlFile(device);
        }

        /// <summary>
        /// Returns the additional file stored under the native-description key, or null when the
        /// device has no AdditionalFiles collection.
        /// </summary>
        internal static IRepositoryFileReference GetFileRef(IDeviceObject device)
        {
            if (device.DeviceInfo.AdditionalFiles != null)
            {
                IRepositoryFileReference fileref = device.DeviceInfo.AdditionalFiles[GsdmlDeviceDescriptionConverter.NATIVE_DESCRIPTION];
                return fileref;
            }
            return null;
        }


        private static ISO15745Profile LoadGsdmlFile(IDeviceObject device)
        {
            IRepositoryFileReference fileref = GetFileRef(device);
            return LoadGsdmlFile(fileref);
        }

        /// <summary>
        /// Returns null when fileref is null, when CanDeserialize rejects the root element, or on
        /// any exception. An exception's message is shown as an information message rather than an
        /// error. The stream is closed in the finally block on every path.
        /// </summary>
        private static ISO15745Profile LoadGsdmlFile(IRepositoryFileReference fileref)
        {
            if (fileref != null)
            {
                Stream stream = null;
                try
                {
                    DateTime profilestart = DateTime.Now;
                    stream = fileref.OpenFileStream();
                    XmlReader reader = XmlReader.Create(stream);
                    XmlSerializer serializer = new XmlSerializer(typeof(ISO15745Profile));
                    if (serializer.CanDeserialize(reader))
                    {
                        ISO15745Profile profile = (ISO15745Profile)serializer.Deserialize(reader);
                        if (profile != null)
                        {
                            // The culture is taken from the calling thread's current UI culture at
                            // load time. Profiles shared through GsdmlBuffer therefore keep the
                            // culture of whichever thread loaded them first.
                            profile.CultureInfo = Thread.CurrentThread.CurrentUICulture;
                        }
                        profile.RebuildBuffers();
                        return profile;
                    }
                }
                catch (Exception e)
                {
                    SystemInstances.Engine.MessageService.Information(e.Message);
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            return null;
        }
    }
}
