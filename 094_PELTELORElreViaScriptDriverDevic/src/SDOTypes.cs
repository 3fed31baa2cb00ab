/*
 * Gives scripts access to device objects. Shared helpers run commands and turn their errors into
 * exceptions, wait on a condition while pumping the UI message loop, and search the device
 * repository by type, ID, module and version. ScriptConnectorSet and ScriptDeviceConnector present
 * a device's connectors as a read-only list. Their items keep only a connector id and look the
 * connector up again on every access, so they see the object's current state.
 * ScriptCommonBaseObject builds the argument arrays for the plug and insert commands and climbs
 * the object tree to unplug. Its generic subclass reads the object through the object manager and
 * edits it by fetching a modifiable copy, running an action on it and handing it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Static helpers and lookups that all script wrappers in this file share, all resolved from
	/// the running engine instances.
	/// </summary>
	internal static class Common
	{
		/// <summary>
		/// An empty read-only list. Every mutating member of ScriptConnectorSet forwards here, so
		/// those calls throw NotSupportedException and the set cannot be changed from a script.
		/// </summary>
		internal static readonly IList<object> READONLY = new ReadOnlyCollection<object>(new Object[0]);

        /// <summary>
        /// Cast to ICommandManager7 because only that interface offers the CommandRaisedException
        /// event that ExecuteCommand listens to.
        /// </summary>
        private static readonly ICommandManager7 MANAGER = (ICommandManager7)SystemInstances.Engine.CommandManager;
		internal static readonly IConverterFromIEC ConverterFromIec = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
		internal static readonly IConverterToIEC ConverterToIec = SystemInstances.LanguageModelMgr.GetConverterToIEC(false, false, DisplayMode.Full);

		/// <summary>
		/// Runs a command synchronously by its GUID. A failure that the manager reports through its
		/// event, rather than by throwing, is rethrown to the caller as a wrapped Exception.
		/// </summary>
		public static void ExecuteCommand(Guid guid, string[] batchArguments)
		{
			Exception exception = null;
			// The handler keeps only exceptions from this command's GUID. It suppresses the
			// manager's own message so the error reaches the caller once, as an exception, and not
			// also as a dialog.
			EventHandler<CommandExceptionEventArgs> evExcp = delegate(object sender, CommandExceptionEventArgs args)
			{
				if (args.CommandGuid == guid)
				{
					exception = args.Exception;
					args.SuppressMessage();
				}
			};
			// Subscribing just before execution and unsubscribing in finally limits the handler to
			// this one call. If the handler stayed attached, later runs of the same command would
			// write into a stale closure.
			try
			{
				MANAGER.CommandRaisedException += evExcp;
				MANAGER.ExecuteCommand(guid, batchArguments);
			}
			finally
			{
				// The captured exception is thrown from finally, so it replaces any exception that
				// ExecuteCommand itself may have thrown.
				MANAGER.CommandRaisedException -= evExcp;
				if (exception != null)
					throw new Exception(String.Format(Strings.ExceptionWasRaisedX0, exception.Message), exception);
			}
		}

		/// <summary>
		/// Cached instance of the projects plug-in, created on the first read of Projects.
		/// </summary>
		private static IScriptDriverProjects s_Projects;
		internal static IScriptDriverProjects Projects
		{
			get
			{
				if (s_Projects == null)
				{
					// Asks the plug-in cache for every type that implements IScriptDriverProjects,
					// with no version constraint. When several are registered, the first GUID
					// returned is used.
					Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypes(
						typeof (IScriptDriverProjects).FullName, 
						(VersionConstraint) null);
					if (guids.Length == 0)
						throw new InvalidOperationException(Strings.ScriptDriverProjectsPluginIsNotInstalled);
					s_Projects = (IScriptDriverProjects) ComponentManager.Singleton.InstanceFactory.CreateInstance(guids[0], null);
				}

				return s_Projects;
			}
		}

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool WaitMessage();

		/// <summary>
		/// Blocks until condition returns true or timeout milliseconds have passed, and keeps
		/// processing window messages meanwhile. The timer is the Windows Forms one, so timeout
		/// must be at least 1. The method throws TimeoutException if the condition is still false
		/// at the end.
		/// </summary>
		internal static void WaitForCondition(Func<bool> condition, int timeout)
		{
			// Pumping once before the first check lets messages that are already queued satisfy
			// the condition without starting a timer.
			Application.DoEvents();
			if (condition())
				return;

			bool bHaveToWait = true;
			// A Windows Forms timer ticks through the message loop, which is pumped below. Its
			// Tick handler clears bHaveToWait and ends the loop.
			using (var timer = new Timer())
			{
				timer.Interval = timeout;
				timer.Tick += (s, a) =>
				{
					timer.Stop();
					bHaveToWait = false;
				};

				timer.Start();

				while (bHaveToWait && !condition())
				{
					// WaitMessage sleeps until some message arrives, so the loop does not spin.
					// DoEvents then dispatches that message, which may be the timer tick or
					// whatever makes the condition true.
					WaitMessage();
					Application.DoEvents();
				}
			}

			// The condition is checked one last time after the loop, so a condition that became
			// true on the final tick still counts as success.
			if (!condition())
				throw new TimeoutException();
		}

		/// <summary>
		/// Builds a dotted path by recursing from a section up through its parents. For example,
		/// section "B" inside top-level section "A" gives "A.B", and a null section gives an empty
		/// string.
		/// </summary>
		internal static string  MakeSectionString(IParameterSection section)
		{
			if (section == null)
				return "";
			if (section.Section == null)
				return section.Name;

			return MakeSectionString(section.Section) + "." + section.Name;
		}

        /// <summary>
        /// Checks that a matching device description exists and returns its version in
        /// stFoundVersion. When the version is empty, that is the newest match. When no match
        /// exists, it throws InvalidOperationException that names the criteria that failed.
        /// </summary>
        internal static void CheckDeviceIdentification(int iDeviceType, string stDeviceID, string stModuleID, string stDeviceVersion, out string stFoundVersion)
        {
            const string delimiter = ", ";
            bool bFoundType, bFoundDeviceID, bFoundModuleID, bFoundVersion;
            IDeviceDescription foundDevice = FindDeviceDescription(
                iDeviceType, stDeviceID, stModuleID, stDeviceVersion,
                out bFoundType, out bFoundDeviceID, out bFoundModuleID, out bFoundVersion);
            if (foundDevice == null)
            {
                string type = String.Format(Strings.DeviceType0, iDeviceType);
                string id = String.Format(Strings.DeviceID0, stDeviceID);
                string module = String.Format(Strings.ModuleID0, stModuleID);
                string version = String.Format(Strings.DeviceVersion0,
                    string.IsNullOrEmpty(stDeviceVersion) ? Strings.Newest : stDeviceVersion);
                // All four criteria can be met by different descriptions without any single
                // description meeting them all. In that case no part alone is missing, so the
                // message lists the full identification.
                if (bFoundType)
                {
                    if (bFoundDeviceID)
                    {
                        if (bFoundModuleID)
                        {
                            if (bFoundVersion)
                            {
                                throw new InvalidOperationException(Strings.NoDeviceWithTheFollowingIdentificationFound + String.Join(delimiter, new string[] { type, id, module, version }));
                            }
                        }
                    }
                }
                // Otherwise only the criteria that no description satisfied are listed. For
                // example, a known type with an unknown device ID lists only the ID, together with
                // any other criteria that also failed.
                List<string> words = new List<string>(4);
                if (!bFoundType)
                    words.Add(type);
                if (!bFoundDeviceID)
                    words.Add(id);
                if (!bFoundModuleID)
                    words.Add(module);
                if (!bFoundVersion)
                    words.Add(version);
                throw new InvalidOperationException(Strings.NoDeviceDescriptionWasFoundBecauseTheFollowingConfiguration + String.Join(delimiter, words.ToArray()));
            }

            stFoundVersion = foundDevice.DeviceIdentification.Version;
        }

        /// <summary>
        /// Scans every description in the device repository once. Matching needs type and ID, plus
        /// the module ID and version when those are non-empty. The out flags report whether each
        /// criterion was met by any description, even one that failed the others.
        /// </summary>
        internal static IDeviceDescription FindDeviceDescription(int iDeviceType, string stDeviceID, string stModuleID, string stVersion, out bool bFoundDeviceType, out bool bFoundDeviceID, out bool bFoundModuleID, out bool bFoundVersion)
        {
            IDeviceRepository rep = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            bool bExpectedModule = !String.IsNullOrEmpty(stModuleID);
            bool bExpectedVersion = !String.IsNullOrEmpty(stVersion);

            // By setting the values like this it will appear that all conditions have been found, when nothing was set initially.
            // Therefore, the messages lists all those conditions as missing, which are set and which can be found.
            bFoundDeviceType = false;
            bFoundDeviceID = false;
            bFoundModuleID = !bExpectedModule;
            bFoundVersion = !bExpectedVersion;

            IDeviceDescription foundDescription = null;
            // Module and version flags start true when that criterion was not requested, so they
            // are never listed as missing.
            foreach (IDeviceDescription desc in rep.GetAllDevices())
            {
                IDeviceIdentification di = desc.DeviceIdentification;
                IModuleIdentification mi = null;

                if (di.Type == iDeviceType)
                    bFoundDeviceType = true;

                if (di.Id == stDeviceID)
                    bFoundDeviceID = true;

                if (bExpectedModule)
                {
                    mi = desc as IModuleIdentification;
                    if (mi != null && mi.ModuleId == stModuleID)
                        bFoundModuleID = true;
                }

                if (bExpectedVersion && di.Version == stVersion)
                    bFoundVersion = true;

                // The module match is tested through mi, which is assigned only when a module ID
                // was requested. Without a module ID, any description with the right type and ID
                // qualifies.
                if (di.Type == iDeviceType && di.Id == stDeviceID)
                {
                    if (!bExpectedModule || (mi != null && mi.ModuleId == stModuleID))
                    {
                        if (!bExpectedVersion)
                        {
                            if (foundDescription == null ||
                                CompareDeviceVersion(foundDescription.DeviceIdentification.Version, desc.DeviceIdentification.Version) < 0)
                            {
                                foundDescription = desc;
                            }
                        }
                        else if (di.Version == stVersion)
                        {
                            // With a version requested, the first exact match is returned at once.
                            // By then that description has already set all four flags.
                            foundDescription = desc;
                            break;
                        }
                    }
                }
            }

            return foundDescription;
        }


        /// <summary>
        /// Compares two version strings and returns a negative, zero or positive result. When both
        /// parse as System.Version the comparison is numeric, so "1.2" is below "1.10". Otherwise
        /// it falls back to culture-sensitive string comparison.
        /// </summary>
        internal static int CompareDeviceVersion(string stVersion1, string stVersion2)
        {
            Version parseV1 = ParseVersion(stVersion1);
            Version parseV2 = ParseVersion(stVersion2);

            if (parseV1 != null && parseV2 != null)
            {
                if (parseV1 < parseV2)
                    return -1;
                if (parseV1 == parseV2)
                    return 0;

                return 1;
            }

            return stVersion1.CompareTo(stVersion2);
        }

        /// <summary>
        /// Returns null rather than throwing when the text is not a valid Version. For example, a
        /// single number such as "3" fails, because Version.TryParse needs two to four components.
        /// </summary>
        internal static Version ParseVersion(string stVersion)
        {
            Version v;
            if (Version.TryParse(stVersion, out v))
                return v;

            return null;
        }
	}

	/// <summary>
	/// Immutable value holding a device's type, ID and version. It is built either from a
	/// repository identification or from separate values, and is passed to plug and insert.
	/// </summary>
	internal sealed class DeviceId : IDeviceId
	{
		private readonly int _type;
		private readonly string _id;
		private readonly string _version;

		internal DeviceId(IDeviceIdentification original)
		{
			_type = original.Type;
			_id = original.Id;
			_version = original.Version;
		}
		
		public DeviceId(int iType, string stId, string stVersion)
		{
			_type = iType;
			_id = stId;
			_version = stVersion;
		}

		public int type
		{
			get { return _type; }
		}

		public string id
		{
			get { return _id; }
		}

		public string version
		{
			get { return _version; }
		}

		public override string ToString()
		{
			// Argument indexes differ from parameter order: type 1, ID "x" and version "2.0" give
			// DeviceID(type=1, Id='x', Version='2.0').
			return String.Format("DeviceID(type={1}, Id='{0}', Version='{2}')", id, type, version);
		}
	}

    /// <summary>
    /// Read-only list view of one device's connectors. It keeps only the script device object and
    /// re-reads that device's connector collection on each access, so it reflects changes made
    /// after it was created.
    /// </summary>
    public class ScriptConnectorSet : IScriptDeviceConnectorSet, IEquatable<ScriptConnectorSet>
    {
        private readonly ScriptDeviceObject _scriptDeviceObject;

        internal ScriptConnectorSet(ScriptDeviceObject scriptDeviceObject)
        {
            _scriptDeviceObject = scriptDeviceObject;
        }

        /// <summary>
        /// Returns the extender of the underlying script object. Equals uses this to compare sets
        /// by the device they belong to.
        /// </summary>
        public IExtendedObject<IScriptObject> get_device_object()
        {
            return _scriptDeviceObject.BaseObject.Extender;
        }

        private IConnectorCollection Connectors
        {
            get
            {
                return _scriptDeviceObject.GetReadable().Connectors;
            }
        }

        /// <summary>
        /// The same collection cast to IConnectorCollection2. That interface provides lookup by
        /// connector id rather than by position.
        /// </summary>
        internal IConnectorCollection2 Connectors2
        {
            get { return (IConnectorCollection2) _scriptDeviceObject.GetReadable().Connectors; }
        }

        /// <summary>
        /// The integer indexer addresses a position in the collection, not a connector id; by_id is
        /// the lookup by connector id. Each read creates a new wrapper.
        /// </summary>
        public IScriptDeviceConnector this[int id]
        {
            get
            {
                IConnector conn = Connectors[id];
                return new ScriptDeviceConnector(this, conn);
            }
            set
            {
                // Assignment goes to the empty read-only list, so it throws NotSupportedException.
                Common.READONLY[id] = value;
            }
        }

        public IScriptDeviceConnector by_id(int id)
        {
            return new ScriptDeviceConnector(this, Connectors2.GetById(id));
        }

        /// <summary>
        /// Returns the first connector whose visible interface name equals the key with ordinal
        /// string equality. Throws KeyNotFoundException when none matches.
        /// </summary>
        public IScriptDeviceConnector this[string visible_name]
        {
            get
            {
                foreach (IConnector conn in Connectors)
                {
                    if (conn.VisibleInterfaceName == visible_name)
                    {
                        return new ScriptDeviceConnector(this, conn);
                    }
                }
                throw new KeyNotFoundException(visible_name);
            }
        }

        public IEnumerator<IScriptDeviceConnector> GetEnumerator()
        {
            foreach (IConnector connector in Connectors)
                yield return new ScriptDeviceConnector(this, connector);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The integer overloads of contains test connector ids through the collection. They do not
        /// test positions, unlike the integer indexer.
        /// </summary>
        public bool contains(int id)
        {
            return Connectors2.ContainsConnectorId(id);
        }

        public bool contains(string visible_name)
        {
            foreach (IConnector conn in Connectors)
            {
                if (conn.VisibleInterfaceName == visible_name)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// The __contains__ overloads only forward to the matching contains.
		/// </summary>
		public bool __contains__(int id)
		{
			return contains(id);
		}

		public bool __contains__(string visible_name)
		{
			return contains(visible_name);
		}

		/// <summary>
		/// Returns the position of a connector wrapper within this set, or -1. A wrapper whose
		/// parent set belongs to a different device is rejected before any connector ids are
		/// compared.
		/// </summary>
		public int IndexOf(IScriptDeviceConnector item)
        {
            if (!this.Equals(item.parent))
                return -1;

            IConnectorCollection conns = Connectors;
            for (int i = 0; i < conns.Count; i++)
            {
                if (item.connector_id.Equals(conns[i].ConnectorId))
                    return i;
            }
            return -1;
        }

        public void Insert(int index, IScriptDeviceConnector item)
        {
            Common.READONLY.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Common.READONLY.RemoveAt(index);
        }

        public void Add(IScriptDeviceConnector item)
        {
            Common.READONLY.Add(item);
        }

        public void Clear()
        {
            Common.READONLY.Clear();
        }

        public bool Contains(IScriptDeviceConnector item)
        {
            return IndexOf(item)>=0;
        }

        public bool contains(IScriptDeviceConnector item)
        {
            return IndexOf(item) >= 0;
        }

        public bool __contains__(IScriptDeviceConnector item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Checks the whole range before writing anything, so nothing is copied when the array is
        /// too small. For example, arrayIndex 2 with 3 connectors needs length 5, so a 4-element
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public void CopyTo(IScriptDeviceConnector[] array, int arrayIndex)
        {
            IConnectorCollection conns = Connectors;
            int newSize = arrayIndex + conns.Count;
            if (newSize > array.Length)
                throw new IndexOutOfRangeException(string.Format("arrayIndex={0} + Count={1} > array.Length={2}", arrayIndex, conns.Count, array.Length));
            foreach (IConnector connector in conns)
            {
                array[arrayIndex] = new ScriptDeviceConnector(this, connector);
                arrayIndex++;
            }

        }

        public int Count
        {
            get { return Connectors.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Routed to the read-only list like the other mutators, so it throws NotSupportedException
        /// rather than returning false.
        /// </summary>
        public bool Remove(IScriptDeviceConnector item)
        {
            return Common.READONLY.Remove(item);
        }

        /// <summary>
        /// Any IScriptDeviceConnectorSet may compare equal, not only a ScriptConnectorSet. Two sets
        /// are equal when their device objects' base objects are equal, which matches GetHashCode.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as IScriptDeviceConnectorSet);
        }

        public bool Equals(IScriptDeviceConnectorSet other)
        {
            if (other == null)
                return false;
            IScriptObject otherDev = other.get_device_object().BaseObject;
            if (otherDev == null)
                return false;
            IScriptObject devObj = this._scriptDeviceObject.BaseObject;
            return devObj.Equals(otherDev);
        }

        public override int GetHashCode()
        {
            return _scriptDeviceObject.BaseObject.GetHashCode();
        }

        public bool Equals(ScriptConnectorSet other)
        {
            return Equals((IScriptDeviceConnectorSet) other);
        }

        /// <summary>
        /// Lets connector wrappers edit the connector collection of a modifiable copy of the
        /// device. The copy is committed when the action returns.
        /// </summary>
        internal void PerformWithWriteableCopy(Action<IConnectorCollection2> action)
        {
            _scriptDeviceObject.PerformWithWriteableCopy(deviceObject =>
            {
                action.Invoke((IConnectorCollection2)deviceObject.Connectors);
            });
        }
    }

    /// <summary>
    /// Script wrapper for one connector. It stores only the parent set and the connector id, and
    /// every property looks the connector up by id in the parent's current collection.
    /// </summary>
    class ScriptDeviceConnector : IScriptDeviceConnector, IEquatable<ScriptDeviceConnector>, IParameterSetContainer
    {
        private readonly ScriptConnectorSet _parent;
        private readonly int _connectorId;

        public ScriptDeviceConnector(ScriptConnectorSet parent, IConnector connector)
        {
            _parent = parent;
            _connectorId = connector.ConnectorId;
        }

        private IConnector Connector
        {
            get { return _parent.Connectors2.GetById(_connectorId); }
        }

        /// <summary>
        /// Edits the host parameter set of this connector in a modifiable copy of the device. The
        /// connector is found again by id inside that copy, and the change is committed through the
        /// parent.
        /// </summary>
        void IParameterSetContainer.PerformWithWriteableCopy(Action<IParameterSet> action)
        {
            _parent.PerformWithWriteableCopy(collection => action.Invoke(collection.GetById(_connectorId).HostParameterSet));
        }

        public int module_type
        {
            get { return Connector.ModuleType; }
        }

        public string @interface
        {
            get { return Connector.Interface; }
        }

        public string interface_name
        {
            get { return Connector.VisibleInterfaceName; }
        }

        public int connector_id
        {
            get { return _connectorId; }
        }

        public int host_path
        {
            get { return Connector.HostPath; }
        }

        public ConnectorRole connector_role
        {
            get { return Connector.ConnectorRole; }
        }

        public bool is_explicit
        {
            get { return Connector.IsExplicit; }
        }

        /// <summary>
        /// Returns a new parameter-set wrapper on each read, built around this connector.
        /// </summary>
        public IScriptDeviceParameterSet host_parameters
        {
            get { return new ScriptDeviceParameterSet(this); }
        }

        public IParameterSet ParameterSet
        {
            get { return Connector.HostParameterSet; }
        }

        public IExtendedObject<IScriptObject> get_device_object()
        {
            return _parent.get_device_object();
        }

        public IScriptDeviceConnectorSet parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Two connectors are equal when their connector ids match and their parent sets are equal,
        /// meaning they belong to the same device.
        /// </summary>
        public bool Equals(IScriptDeviceConnector other)
        {
            if (other == null)
                return false;

            if (other.connector_id != connector_id)
                return false;

            return other.parent.Equals(parent);
        }

        public bool Equals(ScriptDeviceConnector other)
        {
            return Equals((IScriptDeviceConnector)other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IScriptDeviceConnector);
        }

        /// <summary>
        /// Combines the connector id with the parent's hash using unchecked arithmetic. For
        /// example, id 2 gives 26 plus the parent hash.
        /// </summary>
        public override int GetHashCode()
        {
            return _connectorId * 13 + _parent.GetHashCode();
        }
    }

    /// <summary>
    /// Base for script wrappers around a project object, identified by its handle and GUID.
    /// Provides plug, add, insert and unplug for child devices.
    /// </summary>
    internal abstract class ScriptCommonBaseObject : IEquatable<ScriptCommonBaseObject>
    {
        /// <summary>
        /// GUIDs of the engine commands that plug and insert devices. They are run through
        /// Common.ExecuteCommand.
        /// </summary>
        private static readonly Guid DEVICE_PLUG_COMMAND = new Guid("{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}");
        private static readonly Guid DEVICE_INSERT_COMMAND = new Guid("{99c26731-71f6-42cd-8184-434991a5bbc2}");
        internal readonly IScriptObject BaseObject;

        public override int GetHashCode()
        {
            return BaseObject.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptCommonBaseObject);
        }

        public bool Equals(ScriptCommonBaseObject other)
        {
            if (other == null)
                return false;
            // Equality also requires the same runtime type, so two different wrapper kinds around
            // the same base object are not equal.
            if (!GetType().Equals(other.GetType()))
                return false;

            return BaseObject.Equals(other.BaseObject);
        }


        protected ScriptCommonBaseObject(IScriptObject baseObject)
        {
            BaseObject = baseObject;
        }

        public void plug(string stName, IDeviceId id, string stModuleId)
        {
            this.plug(stName, id.type, id.id, id.version, stModuleId);
        }

        /// <summary>
        /// Runs the plug command without checking the repository first, so the version is passed
        /// exactly as given. The arguments are, in order: handle, GUID, type, ID, version, the
        /// module ID only when it is non-empty, and the name.
        /// </summary>
        public void plug(string stName, int iType, string stId, string stVersion, string stModuleId)
        {
            string[] batchArguments;
            if (string.IsNullOrEmpty(stModuleId))
            {
                batchArguments = new[]
                {
                    BaseObject.handle.ToString(NumberFormatInfo.CurrentInfo),
                    BaseObject.guid.ToString(),
                    iType.ToString(NumberFormatInfo.CurrentInfo),
                    stId,
                    stVersion,
                    stName
                };
            }
            else
            {
                batchArguments = new[]
                {
                    BaseObject.handle.ToString(NumberFormatInfo.CurrentInfo),
                    BaseObject.guid.ToString(),
                    iType.ToString(NumberFormatInfo.CurrentInfo),
                    stId,
                    stVersion,
                    stModuleId,
                    stName
                };
            }
            // Numbers are formatted with the current culture, and the argument count, 6 or 7,
            // tells the command whether a module ID is present.
            Common.ExecuteCommand(DEVICE_PLUG_COMMAND, batchArguments);
        }

        /// <summary>
        /// Both add overloads forward to insert with index -1.
        /// </summary>
        public void add(string stName, IDeviceId id, string stModuleId)
        {
            insert(stName, -1, id, stModuleId);
        }

        public void add(string stName, int iType, string stId, string stVersion, string stModuleId)
        {
            insert(stName, -1, iType, stId, stVersion, stModuleId);
        }

        public void insert(string stName, int iIndex, IDeviceId id, string stModuleId)
        {
            insert(stName, iIndex, id.type, id.id, id.version, stModuleId);
        }

        
        /// <summary>
        /// Validates the identification before inserting, so an unknown device fails with a
        /// descriptive message and not inside the command. The resolved version is passed on, which
        /// means an empty version becomes the newest available one.
        /// </summary>
        public void insert(string stName, int iIndex, int iType, string stId, string stVersion, string stModuleId)
        { 
            string foundVersion;

            Common.CheckDeviceIdentification(iType, stId, stModuleId, stVersion, out foundVersion);

            string[] batchArguments;
            // The argument layout is the plug layout with the index after the GUID, giving 7 or 8
            // arguments depending on whether a module ID is present.
            if (string.IsNullOrEmpty(stModuleId))
            {
                batchArguments = new[]
                {
                    BaseObject.handle.ToString(NumberFormatInfo.CurrentInfo),
                    BaseObject.guid.ToString(),
                    iIndex.ToString(NumberFormatInfo.CurrentInfo),
                    iType.ToString(NumberFormatInfo.CurrentInfo),
                    stId,
                    foundVersion,
                    stName
                };
            }
            else
            {
                batchArguments = new[]
                {
                    BaseObject.handle.ToString(NumberFormatInfo.CurrentInfo),
                    BaseObject.guid.ToString(),
                    iIndex.ToString(NumberFormatInfo.CurrentInfo),
                    iType.ToString(NumberFormatInfo.CurrentInfo),
                    stId,
                    foundVersion,
                    stModuleId,
                    stName
                };
            }
            Common.ExecuteCommand(DEVICE_INSERT_COMMAND, batchArguments);
        }

        /// <summary>
        /// Starts at this object and climbs through parent objects in the same project. The first
        /// object that is an IDeviceObject8, or a slot whose owning device is one, unplugs this
        /// object by GUID.
        /// </summary>
        public void unplug()
        {
            IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(BaseObject.handle, BaseObject.guid);
            while (true)
            {
                IDeviceObject8 parent = meta.Object as IDeviceObject8;
                if (parent == null)
                {
                    ISlotDeviceObject slotDeviceObject = meta.Object as ISlotDeviceObject;
                    if (slotDeviceObject != null)
                    {
                        parent = slotDeviceObject.GetDeviceObject() as IDeviceObject8;
                    }
                }
                if (parent != null)
                {
                    parent.UnplugDeviceFromSlot(BaseObject.guid);
                    return;
                }

                // An empty parent GUID marks the top of the tree. Reaching it without finding a
                // device means there is nothing to unplug from, so the method throws.
                if (meta.ParentObjectGuid == Guid.Empty)
                    throw new InvalidOperationException(Strings.NoSuitableParentFoundToCallUnplug);

                meta = SystemInstances.ObjectMgr.GetObjectToRead(meta.ProjectHandle, meta.ParentObjectGuid);
            }
        }

    }

    /// <summary>
    /// Adds typed access to the wrapped object: read-only reads through the object manager, and
    /// edits done on a modifiable copy that is then handed back.
    /// </summary>
    internal abstract class ScriptCommonBaseGeneric<T> : ScriptCommonBaseObject where T : class, IObject
    {
        protected ScriptCommonBaseGeneric(IScriptObject baseObject)
            : base(baseObject)
        {
        }
        
        /// <summary>
        /// Fetches the object for reading on each call and casts it to T. There is no caching, so
        /// callers always see the current stored state.
        /// </summary>
        protected internal T GetReadable()
        {
            return (T) SystemInstances.ObjectMgr.GetObjectToRead(BaseObject.handle, BaseObject.guid).Object;
        }

        protected Modifyable GetModifyable()
        {
            return new Modifyable(SystemInstances.ObjectMgr.GetObjectToModify(BaseObject.handle, BaseObject.guid));
        }

        /// <summary>
        /// Hands a modifiable copy to the action and commits it afterwards. If the action throws,
        /// Commit is skipped and only Dispose hands the object back.
        /// </summary>
        internal void PerformWithWriteableCopy(Action<T> action)
        {
            using (Modifyable m = GetModifyable())
            {
                action.Invoke(m.DeviceObject);
                m.Commit();
            }
        }

        /// <summary>
        /// Wraps an object obtained for modification and guarantees it is returned to the object
        /// manager.
        /// </summary>
        protected struct Modifyable : IDisposable
        {
            private IMetaObject _metaObject;
            internal readonly T DeviceObject;

            internal Modifyable(IMetaObject meta)
            {
                _metaObject = meta;
                DeviceObject = (T)meta.Object;
            }

            /// <summary>
            /// Hands the object back with the flag set to false, for the path where Commit has not
            /// run. Clearing _metaObject stops this instance from handing it back a second time.
            /// </summary>
            public void Dispose()
            {
                if (_metaObject != null)
                {
                    SystemInstances.ObjectMgr.SetObject(_metaObject, false, null);
                    _metaObject = null;
                }
            }

            /// <summary>
            /// Hands the object back with the flag set to true. It then clears _metaObject so that
            /// a later Dispose on the same instance does nothing.
            /// </summary>
            internal void Commit()
            {
                if (_metaObject != null)
                {
                    SystemInstances.ObjectMgr.SetObject(_metaObject, true, null);
                    _metaObject = null;
                }
            }
        }
    }

}
