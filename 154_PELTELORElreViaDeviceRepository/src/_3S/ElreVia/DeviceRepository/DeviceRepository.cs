/*
 * Keeps a catalogue of device and vendor descriptions stored in repository sources, of which only
 * sources with a file URL are served, and answers device lookups from an in-memory device cache.
 * Lookup, import and removal members call Initialize lazily. Initialize builds the source list,
 * instantiates device category plugins, loads or rebuilds the device cache and then asks converter
 * plugins which cached devices need reimport. Imports and removals go through
 * FileSystemRepository, update the in-memory cache, raise the installed, updated or uninstalled
 * event and delete each source's devicecache.xml. SaveDeviceCache rewrites that file from memory,
 * and ReImportDeviceRepository reruns converters over stored files after asking the user.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Repository service behind the device repository interface. Its fields below stay empty or
	/// null until the first initializing call, so any new public member that reads them must call
	/// Initialize first.
	/// </summary>
	[SystemInterface("PELTELOR.ElreVia.DeviceObject.IDeviceRepository")]
	[TypeGuid("{07710466-08C3-40fb-9676-E4A3AEF77B77}")]
	public class DeviceRepository : DeviceObject.IDeviceRepository3
	{
		/// <summary>
		/// Set only while Initialize runs, so a call that reaches Initialize again in that time
		/// returns at once instead of recursing. It is cleared in a finally block even when
		/// initialization throws.
		/// </summary>
		private bool _bInitInProgress = false;

		/// <summary>
		/// Category plugins keyed by their plugin type GUID. Filled only by Initialize, so
		/// GetDeviceCategory finds nothing until some other member has initialized the repository.
		/// </summary>
		private LDictionary<Guid, IDeviceCategory> _deviceCategoriesByGuid = new LDictionary<Guid, IDeviceCategory>(); // Type => DeviceCategory-Implementation
		/// <summary>
		/// The same plugins keyed by their category number. Only non-negative numbers are entered,
		/// and a later plugin with the same number replaces an earlier one.
		/// </summary>
		private LDictionary<int, IDeviceCategory> _deviceCategoriesById = new LDictionary<int, IDeviceCategory>(); // Type => DeviceCategory-Implementation

		/// <summary>
		/// In-memory cache that answers every device lookup. It is replaced by
		/// InitializeDeviceCache, and SaveDeviceCache serializes it per source.
		/// </summary>
		private DeviceCache _deviceCache;
		/// <summary>
		/// Created by the first GetVendorDescription call and filled only with vendors found there
		/// by scanning file sources.
		/// </summary>
		private VendorCache _vendorCache;

		/// <summary>
		/// All sources, in the order they came from the options or, failing that, the single system
		/// repository.
		/// </summary>
		private RepositorySourceList _sources;
		/// <summary>
		/// Target used whenever a caller passes a null source. It is the last options source marked
		/// Internal, or the system repository built in Initialize.
		/// </summary>
		private RepositorySource _defaultRepository;

		private bool _bInitialized = false;

		/// <summary>
		/// Work list built by ReImportDevicesCheck. It holds one entry per converter plugin, each
		/// with the devices whose import file or external converter file should be converted again.
		/// </summary>
		private LList<ReimportData> _liDevicesToUpdate = new LList<ReimportData>();

		/// <summary>
		/// Factory GUID handed to FileSystemRepository on ordinary imports. It is Guid.Empty until
		/// set through ConverterFactoryGuid; reimports pass the running plugin's GUID instead.
		/// </summary>
		private Guid _converterFactoryGuid = Guid.Empty;

		/// <summary>
		/// Handler stores for the three description events. They are combined and removed through
		/// WeakMulticastDelegate, and raising is skipped while a store is null.
		/// </summary>
		private WeakMulticastDelegate _ehDescriptionInstalled;
		private WeakMulticastDelegate _ehDescriptionUpdated;
		private WeakMulticastDelegate _ehDescriptionUninstalled;


		/// <summary>
		/// Construction does no work; sources, categories and caches are built on first use by
		/// Initialize.
		/// </summary>
		public DeviceRepository()
		{
		}


		#region IDeviceRepository

		public IDeviceIdentification CreateDeviceIdentification(int nType, string stId, string stVersion)
		{
			return new DeviceIdentification(nType, stId, stVersion );
		}

		public IModuleIdentification CreateModuleIdentification(int nType, string stId, string stVersion, string stModuleId)
		{
			// A module identification wraps the identification of its containing device together
			// with the module's own id.
			return new ModuleIdentification( new DeviceIdentification(nType, stId, stVersion ), stModuleId );
		}

		public DeviceObject.IRepositorySourceCollection Sources
		{
			// Reading Sources is enough to trigger full initialization, including a possible cache
			// rebuild with a progress display.
			get
			{
				if (!_bInitialized)
					Initialize();
				return _sources;
			}
		}

		/// <summary>
		/// Parses a description file without adding it to any repository source. The stream is
		/// closed in the finally block even when parsing throws.
		/// </summary>
		public DeviceObject.IDeviceDescription LoadDevice(string stFile)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(stFile);
				return LoadDevice(stream, Path.GetDirectoryName(stFile));
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// stSourcePath is normalized to empty here but not handed on; the description is parsed
		/// with a null source, so the result is not tied to any repository source.
		/// </summary>
		public DeviceObject.IDeviceDescription LoadDevice(Stream stream, string stSourcePath)
		{
			if (!_bInitialized)
				Initialize();

			if (stSourcePath == null)
				stSourcePath = "";

			// Need no source path parameter, its the plugin job to care about linked resources!
			IDeviceDescription res = DeviceDescriptionFile.LoadDeviceDescription(stream, null);

			return res;
		}


		/// <summary>
		/// After the import, the finally block rewrites devicecache.xml for every file source, so
		/// the cache file is saved even when the import throws or returns null.
		/// </summary>
		public IDeviceIdentification ImportDevice(string stFile, DeviceObject.IRepositorySource src)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(stFile);
				return ImportDevice(stream, src, Path.GetDirectoryName(stFile));
			}
			finally
			{
				if (stream != null)
					stream.Close();
				SaveDeviceCache();
			}
		}

		/// <summary>
		/// Same import path, but flagged as a reimport and without SaveDeviceCache. The cache file
		/// that ImportDevice deletes therefore stays absent until some later SaveDeviceCache call.
		/// </summary>
		public IDeviceIdentification ImportDeviceNoSaveDeviceCache(string stFile, DeviceObject.IRepositorySource src)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(stFile);
				return ImportDevice(stream, src, Path.GetDirectoryName(stFile), true, _converterFactoryGuid);
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}


		/// <summary>
		/// Ordinary import using the configured factory GUID. Like the core method, it deletes the
		/// cache file and does not write it again.
		/// </summary>
		public IDeviceIdentification ImportDevice(Stream stream, DeviceObject.IRepositorySource src, string stSourcePath)
		{
			return ImportDevice(stream, src, stSourcePath, false, _converterFactoryGuid);
		}

		/// <summary>
		/// Runs any customization hook, resolves the target source, makes the source path absolute,
		/// switches the working directory to it, and checks the stream as XML and as a description.
		/// It then stores the description through FileSystemRepository for a file source, restores
		/// the working directory, updates the in-memory cache and deletes the cache files. The
		/// stream must be seekable, because it is rewound to its starting position several times.
		/// </summary>
		internal IDeviceIdentification ImportDevice(Stream stream, DeviceObject.IRepositorySource src, string stSourcePath, bool bReImport, Guid converterFactoryGuid)
		{
			// An engine customization stored under DeviceRepository/ImportDevice runs before
			// anything else. If it returns false, the import is cancelled with a null result.
			// Exceptions from it are swallowed and the import goes on.
			if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization != null)
			{
				if (((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("DeviceRepository", "ImportDevice"))
				{	// customer specific import
					DeviceObject.ImportDeviceDelegate cust_import = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("DeviceRepository", "ImportDevice") as DeviceObject.ImportDeviceDelegate;
					if (cust_import != null)
					{
						// Saved so the finally block can rewind the stream after the hook reads
						// it, both when the import continues and when the hook cancels it.
						long pos = stream.Position;
						try
						{
							if (!cust_import(stream, src, stSourcePath))
								return null;
						}
						catch
						{
							// ignore
						}
						finally
						{
							stream.Position = pos;
						}
					}
				}
			}

			if (!_bInitialized)
				Initialize();

			// A null source means the default repository, so imports without a source land in the
			// internal or system repository.
			if (src == null)
				src = _defaultRepository;

			// A relative path is made absolute before the working directory changes below.
			stSourcePath = string.IsNullOrEmpty(stSourcePath) ? "" : Path.GetFullPath(stSourcePath);

			// Start of the description data. XmlDocument.Load and LoadDeviceDescription both read
			// to the end, so each is followed by a seek back to this position before the next
			// reader.
			long pos2 = stream.Position;
			DeviceDescription desc = null;
			// Remembered for the finally block. It is set to empty when no directory change is
			// needed, which tells the finally block to skip the restore.
			string stOldCurDir = System.IO.Directory.GetCurrentDirectory();
			try
			{
				// set working directory to path of the device description:
				// the import/converter plugin may load other files (like vendor descriptions) through relative pathnames
				if (!string.IsNullOrEmpty(stSourcePath))
				{
					// stSourcePath may name either the description file or its folder. An existing
					// file path is cut to its folder, so "C:\in\dev.xml" becomes "C:\in".
					string stNewCurDir = stSourcePath;
					if (File.Exists( stNewCurDir))
						stNewCurDir = Path.GetDirectoryName(stSourcePath);
					if (stNewCurDir != stOldCurDir)
						System.IO.Directory.SetCurrentDirectory(stNewCurDir);
					else
						stOldCurDir = string.Empty;
				}

				// With XmlResolver set to null, the XML parser resolves no external resources. A
				// stream that is not well-formed XML throws here, before anything is written to
				// the repository.
				XmlDocument  xmlDeviceDescription = new XmlDocument(); 
				xmlDeviceDescription.XmlResolver = null;
				xmlDeviceDescription.Load(stream);

				stream.Seek(pos2, System.IO.SeekOrigin.Begin);		// put the stream back to inital pos

				// get device description for locating files with specific formats 
				DeviceDescription desc2 = DeviceDescriptionFile.LoadDeviceDescription(stream, null);

				// The stream must be at its start again, because FileSystemRepository reads it
				// once more to store the file.
				stream.Seek(pos2, System.IO.SeekOrigin.Begin);		// put the stream back to inital pos

				// Only the "file" scheme is handled. Any other scheme throws, and the finally
				// block still restores the working directory.
				Uri url = new Uri(src.LocationUrl);
				switch (url.Scheme)
				{
					case "file":
					{
						// Same file-to-folder reduction as above, applied to the folder handed to
						// the file repository for linked resources.
						string stPathtoDeviceDescr = stSourcePath;
						if (System.IO.File.Exists(stPathtoDeviceDescr))
							stPathtoDeviceDescr = System.IO.Path.GetDirectoryName(stSourcePath);

						// Checked before storing: if a folder already exists for this
						// identification, the import counts as an update and raises
						// DescriptionUpdated, otherwise DescriptionInstalled.
						bool oldversionexists = System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(FileSystemRepository.GetPath(src, desc2.DeviceIdentification)));

						desc = FileSystemRepository.ImportDevice(stream, src, desc2, stPathtoDeviceDescr, bReImport, converterFactoryGuid);
						if (oldversionexists)
							OnDescriptionUpdated(src, desc2.DeviceIdentification);
						else
							OnDescriptionInstalled(src, desc2.DeviceIdentification);
						break;
					}
					default:
						throw new Exception(string.Format("Unknown repository type '{0}'", url.Scheme));
				}
			}
			finally
			{
				// restore working directory
				if (!string.IsNullOrEmpty(stOldCurDir))
					System.IO.Directory.SetCurrentDirectory(stOldCurDir);
			}

			// Only a non-null result enters the in-memory cache. The cache files are deleted in
			// both cases, and DeleteDeviceCache also reloads the target settings.
			if (desc != null)
				_deviceCache.AddDevice(desc, src);

			DeleteDeviceCache();

			return desc != null ? desc.DeviceIdentification : null;
		}


		/// <summary>
		/// Starts a removal with an empty visited list, so the whole dependency chain of this
		/// device is removed along with it.
		/// </summary>
		public void RemoveDevice(IDeviceIdentification device, DeviceObject.IRepositorySource src)
		{
			LList<IDeviceIdentification> liRemoved = new LList<IDeviceIdentification>();
			RemoveDevices(device, src, liRemoved);
		}

		/// <summary>
		/// Removes a device and, depth first, every device in its dependent list, all from the same
		/// source. liRemoved records visited identifications so cycles end. For example, if A
		/// depends on B and C, and B depends on A, then A is recorded, B is removed while A is
		/// skipped, then C is removed, and A is removed last. Each level removes from storage,
		/// raises DescriptionUninstalled, drops the cache entry and deletes the cache files.
		/// </summary>
		internal void RemoveDevices(IDeviceIdentification device, DeviceObject.IRepositorySource src, LList<IDeviceIdentification> liRemoved)
		{
			if (!_bInitialized)
				Initialize();

			if (src == null)
				src = _defaultRepository;

			// Modules live inside their device's description, so only whole devices can be
			// removed.
			if (device is IModuleIdentification)
				throw new ArgumentException("Cannot remove a submodule of a device");

			if (!liRemoved.Contains(device))
				liRemoved.Add(device);

			// remove all dependent devices as well
			DeviceDescription desc = GetDevice(device) as DeviceDescription;
			if (desc != null && desc.DependentDeviceList.Count > 0)
			{
				foreach (IDeviceIdentification depDevId in desc.DependentDeviceList)
				{
					if (!liRemoved.Contains(depDevId))
					{
						RemoveDevices(depDevId, src, liRemoved);
					}
				}
			}

			Uri url = new Uri(src.LocationUrl);
			switch (url.Scheme)
			{
				case "file":
					FileSystemRepository.RemoveDevice(src, device);
					break;
				default:
					throw new Exception(string.Format("Unknown repository type '{0}'", url.Scheme));
			}

			// The event is raised before the in-memory entry is removed, so handlers run while the
			// device is still in the cache.
			OnDescriptionUninstalled(src, device);
			_deviceCache.RemoveDevice(device, src);

			DeleteDeviceCache();
		}

		public void AddReference(IDeviceIdentification device, Guid guidObject)
		{
			if (!_bInitialized)
				Initialize();
		}

		public void RemoveReference(IDeviceIdentification device, Guid guidObject)
		{
			if (!_bInitialized)
				Initialize();
		}

		public DeviceObject.IDeviceCollection GetAllDevices()
		{
			if (!_bInitialized)
				Initialize();

			// Served entirely from the in-memory cache; storage is not scanned.
			return _deviceCache.GetDevices();
		}

		/// <summary>
		/// Adds the modules that share the given device's context to the full device list. Any
		/// failure in that lookup is swallowed, so the caller still gets the plain list.
		/// </summary>
		public DeviceObject.IDeviceCollection GetAllDevices(IDeviceIdentification contextDeviceId)
		{
			// return all deivces that are embedded in the same context as the given device

			DeviceCollection coll = (DeviceCollection)this.GetAllDevices();
			try
			{
				if (contextDeviceId != null)
				{
					DeviceDescriptionBase dev = this.GetDevice(contextDeviceId) as DeviceDescriptionBase;

					if (dev != null)
						coll.AddRange(dev.DevicesInSameContext);
				}
			}
			catch
			{
			}
			return coll;
		}


		public DeviceObject.IDeviceCollection GetAllDevices(DeviceObject.IRepositorySource source)
		{
			// Checked before Initialize, so a null source throws without starting initialization.
			if (source == null)
				throw new ArgumentNullException("source");

			if (!_bInitialized)
				Initialize();
			return _deviceCache.GetDevices(source);
		}

		/// <summary>
		/// Per-source variant of the context overload above. The context device is looked up across
		/// all sources, not only in the given one.
		/// </summary>
		public DeviceObject.IDeviceCollection GetAllDevices(IDeviceIdentification contextDeviceId, DeviceObject.IRepositorySource source)
		{
			// return all deivces that are embedded in the same context as the given device

			DeviceCollection coll = (DeviceCollection)this.GetAllDevices(source);
			try
			{
				if (contextDeviceId != null)
				{
					DeviceDescriptionBase dev = this.GetDevice(contextDeviceId) as DeviceDescriptionBase;

					if (dev != null)
						coll.AddRange(dev.DevicesInSameContext);
				}
			}
			catch
			{
			}
			return coll;
		}


		public DeviceObject.IDeviceCollection GetDevicesConnectableTo(string stConnectorType)
		{
			if (!_bInitialized)
				Initialize();

			DeviceCollection coll = new DeviceCollection();
			return coll;
		}


		/// <summary>
		/// A null identification returns null with a null source. A module identification is
		/// resolved in two steps: the container is found by type, id and version, and the module is
		/// then looked up inside the container's DevicesInSameContext.
		/// </summary>
		public DeviceObject.IDeviceDescription GetDevice(IDeviceIdentification device, out DeviceObject.IRepositorySource source)
		{
			if (device == null)
			{
				source = null;
				return null;
			}

			if (!_bInitialized)
				Initialize();

			// Get a module by its id
			if (device is IModuleIdentification)
			{
				// A new plain identification strips the module id so the cache, which is keyed by
				// whole devices, can find the container.
				DeviceIdentification devId = new DeviceIdentification(device.Type, device.Id, device.Version);
				DeviceDescription container = (DeviceDescription)_deviceCache.GetDevice(devId, out source);
				// When the container is missing, source keeps whatever the cache lookup set.
				if (container == null)
					return null;
				
				return container.DevicesInSameContext.GetDevice( device );
			}

			return _deviceCache.GetDevice(device, out source);
		}


		public DeviceObject.IDeviceDescription GetDevice(IDeviceIdentification device)
		{
			if (device == null)
				return null;
			else
			{
				IRepositorySource source;
				return GetDevice(device, out source);
			}
		}

		/// <summary>
		/// Reads the stored XML straight from file sources in list order, bypassing the cache. The
		/// first source that yields a reader wins, so an earlier source hides the same device in a
		/// later one.
		/// </summary>
		public XmlReader GetXmlDeviceDescription(IDeviceIdentification device)
		{
			if (device == null)
				return null;

			if (!_bInitialized)
				Initialize();

			foreach (DeviceObject.IRepositorySource src in _sources)
			{
				Uri url = new Uri(src.LocationUrl);
				if (url.IsFile)
				{
					XmlReader reader = FileSystemRepository.GetXmlDeviceDescription(src, device);
					if (reader != null)
						return reader;
				}
			}
			return null;
		}

		public XmlNode GetXmlDeviceNode(IDeviceIdentification device)
		{
			if (device == null)
				return null;

			if (!_bInitialized)
				Initialize();

			// The cast assumes every cached description derives from DeviceDescriptionBase; any
			// other type would throw InvalidCastException.
			DeviceDescriptionBase desc = (DeviceDescriptionBase)GetDevice(device);
			if (desc == null)
				return null;
			return desc.DeviceNode;
		}

		/// <summary>
		/// Searches the whole document that owns the device node and returns the first element with
		/// that tag name in document order. If the file holds two such elements, the earlier one is
		/// returned; with none, the result is null.
		/// </summary>
		public XmlNode GetXmlGlobalNode(IDeviceIdentification device, string stNodeName)
		{
			if (device == null)
				return null;

			if (!_bInitialized)
				Initialize();

			DeviceDescriptionBase desc = (DeviceDescriptionBase)GetDevice(device);
			if (desc == null || desc.DeviceNode == null || desc.DeviceNode.OwnerDocument == null)
				return null;

			XmlNodeList nodeList = desc.DeviceNode.OwnerDocument.GetElementsByTagName(stNodeName);
			if (nodeList.Count > 0)
				return nodeList[0];
			return null;
		}

		/// <summary>
		/// Does not initialize; before any initializing call the result is null for every GUID.
		/// </summary>
		public DeviceObject.IDeviceCategory GetDeviceCategory(Guid typeGuid)
		{
			IDeviceCategory cat = null;
			_deviceCategoriesByGuid.TryGetValue(typeGuid, out cat);
			return cat;
		}

		/// <summary>
		/// Does not initialize either, and categories with a negative number are never found here.
		/// </summary>
		public DeviceObject.IDeviceCategory GetDeviceCategory(int nDeviceCategory)
		{
			IDeviceCategory cat = null;
			_deviceCategoriesById.TryGetValue(nDeviceCategory, out cat);
			return cat;
		}

		/// <summary>
		/// Parses a vendor file without storing it; the stream is closed in the finally block.
		/// </summary>
		public DeviceObject.IVendorDescription LoadVendorDescription(string stFile)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(stFile);
				return LoadVendorDescription(stream, Path.GetDirectoryName(stFile));
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// The normalized stSourcePath is not passed on; only the stream is parsed.
		/// </summary>
		public DeviceObject.IVendorDescription LoadVendorDescription(Stream stream, string stSourcePath)
		{
			if (!_bInitialized)
				Initialize();

			if (stSourcePath == null)
				stSourcePath = string.Empty;

			// Need no source path parameter, its the plugin job to care about linked resources!
			return VendorDescriptionFile.LoadVendorDescription(stream);
		}

		public DeviceObject.IVendorDescription ImportVendorDescription(string stFile, DeviceObject.IRepositorySource src)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(stFile);
				return ImportVendorDescription(stream, src, Path.GetDirectoryName(stFile));
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Parses the vendor once to return it, then rewinds the stream so FileSystemRepository
		/// stores it from the same start. Only the "file" scheme is supported.
		/// </summary>
		public DeviceObject.IVendorDescription ImportVendorDescription(Stream stream, DeviceObject.IRepositorySource src, string stSourcePath)
		{
			if (!_bInitialized)
				Initialize();

			if (src == null)
				src = _defaultRepository;

			if (stSourcePath == null)
				stSourcePath = string.Empty;

			long pos = stream.Position;
			VendorDescription vendor = VendorDescriptionFile.LoadVendorDescription(stream);
			
			stream.Seek(pos, System.IO.SeekOrigin.Begin);
			
			Uri url = new Uri(src.LocationUrl);
			switch (url.Scheme)
			{
				case "file":
				{
					FileSystemRepository.ImportVendorDescription(stream, src, vendor, stSourcePath);
					return vendor;
				}
				
				default:
					throw new System.Exception(string.Format("Unknown repository type '{0}'", url.Scheme));
			}
		}


		/// <summary>
		/// Removal goes to the given source, or the default source when none is passed; other
		/// schemes throw.
		/// </summary>
		public void RemoveVendorDescription(int nVendorId, DeviceObject.IRepositorySource src)
		{
			if (!_bInitialized)
				Initialize();

			if (src == null)
				src = _defaultRepository;

			Uri url = new Uri(src.LocationUrl);

			switch (url.Scheme)
			{
				case "file":
				{
					FileSystemRepository.RemoveVendorDescription(src, nVendorId);
					break;
				}

				default:
					throw new System.Exception(string.Format("Unknown repository type '{0}'", url.Scheme));
			}
		}

		public DeviceObject.IVendorDescription GetVendorDescription(int nVendorId)
		{
			IRepositorySource src;
			return GetVendorDescription(nVendorId, out src);
		}

		/// <summary>
		/// On the first call the vendor cache is created empty, so the lookup goes straight to the
		/// sources; later calls check the cache first. On a miss, file sources are scanned in order
		/// and the first hit is cached with its source. A vendor found nowhere is not cached, so
		/// each later request for it scans the sources again.
		/// </summary>
		public DeviceObject.IVendorDescription GetVendorDescription(int nVendorId, out DeviceObject.IRepositorySource src)
		{
			if (!_bInitialized)
				Initialize();

			if (_vendorCache == null)
				_vendorCache = new VendorCache();
			else
			{
				IVendorDescription vendor = _vendorCache.GetVendor(nVendorId, out src);
				if (vendor != null)
					return vendor;
			}

			foreach (DeviceObject.IRepositorySource rsrc in _sources)
			{
				Uri url = new Uri(rsrc.LocationUrl);
				if (url.IsFile)
				{
					DeviceObject.IVendorDescription vendor = FileSystemRepository.GetVendorDescription(rsrc, nVendorId);
					if (vendor != null)
					{
						_vendorCache.AddVendor(vendor, rsrc);
						src = rsrc;
						return vendor;
					}
				}
			}

			src = null;
			return null;
		}

		/// <summary>
		/// Merges the vendors of all file sources in source order. A vendor already in the result,
		/// as judged by the list's Contains, is skipped, so the first source's copy is kept.
		/// </summary>
		public DeviceObject.IVendorDescription[] GetAllVendorDescriptions()
		{
			if (!_bInitialized)
				Initialize();

			LList<DeviceObject.IVendorDescription> liAll = new LList<DeviceObject.IVendorDescription>();
			foreach (IRepositorySource src in _sources)
			{
				LList<DeviceObject.IVendorDescription> li = null;
				Uri uri = new Uri(src.LocationUrl);

				if (uri.IsFile)
					li = FileSystemRepository.GetAllVendorDescriptions(src);

				if (li != null)
				{
					foreach (DeviceObject.IVendorDescription v in li)
					{
						if (!liAll.Contains(v))
							liAll.Add(v);
					}
				}
			}
			IVendorDescription[] v2 = new IVendorDescription[liAll.Count];
			liAll.CopyTo(v2);
			return v2;
		}

		/// <summary>
		/// A non-file source, or a null answer from the file repository, yields an empty array
		/// rather than null.
		/// </summary>
		public DeviceObject.IVendorDescription[] GetAllVendorDescriptions(DeviceObject.IRepositorySource src)
		{
			if (src == null)
				throw new ArgumentNullException("src");

			if (!_bInitialized)
				Initialize();

			Uri uri = new Uri(src.LocationUrl);
			LList<DeviceObject.IVendorDescription> li = new LList<IVendorDescription>();

			if (uri.IsFile)
				li = FileSystemRepository.GetAllVendorDescriptions(src);

			if (li != null)
			{
				IVendorDescription[] v2 = new IVendorDescription[li.Count];
				li.CopyTo(v2);
				return v2;
			}
			return new IVendorDescription[0];
		}

		/// <summary>
		/// Parses "VendorID:FamilyID". For example, "12:3" yields vendor 12 and family 3. Text
		/// without a colon or with a non-numeric part raises ArgumentException, parts after the
		/// second are ignored, and an unknown vendor returns null.
		/// </summary>
		public DeviceObject.IDeviceFamily GetDeviceFamily(string stFamily)
		{
			if (stFamily == null)
				throw new ArgumentNullException("stFamily");

			int nVendorId = -1, nFamilyId = -1;
			try
			{
				string[] aIds = stFamily.Split(':');
				nVendorId = int.Parse(aIds[0]);
				nFamilyId = int.Parse(aIds[1]);
			}
			catch
			{
				throw new ArgumentException("stFamily must be in the format VendorID:FamilyID.");
			}
			

			IVendorDescription vendor = GetVendorDescription(nVendorId);
			if (vendor == null)
				return null;
			return vendor.GetFamily(nFamilyId);
		}

		/// <summary>
		/// Reads the "Devices" key from Settings\RepositoryLocations.ini under the root folder. It
		/// looks first in the section of the active profile and only falls back to the "Default"
		/// section when that section is absent. A profile section without the key returns empty
		/// without trying Default, and any read error also returns empty.
		/// </summary>
		protected string GetSystemPath()
		{
			try
			{
				string stSettingsDir = Path.Combine( ComponentManager.Singleton.RootFolder,"Settings" );
				string stFileSettings = Path.Combine( stSettingsDir, "RepositoryLocations.ini" );

				if(File.Exists( stFileSettings ) )
				{
					IniFile ini = new IniFile();
					ini.Load( stFileSettings );

					// 1. try to read setting from current profile
					string stProfile = ComponentManager.Singleton.ActiveProfileName;
					IniSection section = ini.ReadSection( stProfile );

					// 2. try to read setting from "Default" profile
					if( section == null )
						section = ini.ReadSection( "Default" );

					if( section != null )
					{
						IniSectionEntry entry = section.GetSectionEntry("Devices");
						if( entry != null )
							return entry.GetValue();
					}
				}
			}
			catch
			{
			}

			return string.Empty;
		}

		/// <summary>
		/// The order matters: sources first, then category plugins, then the device cache, which
		/// needs the sources, then the initialized flag, then the reimport check, which needs the
		/// cache. If a step throws, _bInitialized stays false and the next call tries again from
		/// the start.
		/// </summary>
		protected void Initialize()
		{
			if (_bInitialized || _bInitInProgress)
				return;

			try
			{
				_bInitInProgress = true;

				// get repository sources
				_sources = new RepositorySourceList();

				// read from options first
				LList<IRepositorySource> liRepositories = OptionsHelper.Repositories;

				// none there -> go with defaults (local repository)
				if (liRepositories.Count > 0)
				{
					// Every configured source is added in order, and each one marked Internal
					// becomes the default, so the last such source wins.
					foreach (RepositorySource current in liRepositories)
					{
						if (current.Internal)
							_defaultRepository = current;
						_sources.Add(current);
					}
				}
				else
				{
					// get path to system repository
					string stRepository = GetSystemPath();
					// GetSystemPath returns empty when there is no setting, and then the Devices
					// folder under the root folder is used.
					if (stRepository == string.Empty)
						stRepository = System.IO.Path.Combine(ComponentManager.Singleton.RootFolder, "Devices");

					// OEM customization: check for token
					if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("DeviceRepository", "SystemRepositoryLocation"))
						stRepository = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("DeviceRepository", "SystemRepositoryLocation");

					// get description file
					Uri uri = new Uri(stRepository);
					_defaultRepository = new RepositorySource("System Repository", uri.ToString(), true);

					_sources.Add(_defaultRepository);
				}

				// Instantiate DeviceCategories
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceCategory).FullName, null))
				{
					// Each category plugin is created separately, so one plugin that fails to load
					// is skipped without stopping the others.
					try
					{
						IDeviceCategory category = (IDeviceCategory)ComponentManager.Singleton.CreateInstance(guid);
						System.Diagnostics.Debug.Assert(category != null);
						_deviceCategoriesByGuid[guid] = category;
						if (category.Category >= 0)
							_deviceCategoriesById[category.Category] = category;
					}
					catch
					{
					}
				}

				// Finally initialize cache
				InitializeDeviceCache();

				// Set only after the cache exists, so lookups made later never see a half-built
				// repository.
				_bInitialized = true;
				ReImportDevicesCheck();
			}
			finally
			{
				_bInitInProgress = false;
			}
		}


		/// <summary>
		/// Tries the devicecache.xml files first. When LoadDeviceCache reports that they are
		/// unusable, all file sources are scanned with a progress display that cannot be aborted,
		/// the devices are cached and the file is written again. A source that fails during the
		/// scan is skipped.
		/// </summary>
		internal void InitializeDeviceCache()
		{
			_deviceCache = new DeviceCache();

			if (LoadDeviceCache())
				return;

			IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();
			callback.Abortable = false;

			callback.NextTask(Strings.RebuildDeviceCache, -1, string.Empty);
			try
			{
				// Rebuild cache
				_deviceCache = new DeviceCache();
				foreach (IRepositorySource src in _sources)
				{
					try
					{
						DeviceCollection coll = null;
						Uri uri = new Uri(src.LocationUrl);
						if (uri.IsFile)
							coll = FileSystemRepository.GetAllDevices(src, callback);

						if (coll != null)
						{
							// Fill the cache
							foreach (DeviceObject.IDeviceDescription desc in coll)
								_deviceCache.AddDevice(desc, src);
						}
					}
					catch
					{
						// ignore this source
					}
				}

				callback.NextTask(Strings.RebuildSaveCache, -1, string.Empty);
				// SaveDeviceCache also rebuilds the reimport list. Initialize calls
				// ReImportDevicesCheck again afterwards, which clears and rebuilds the same list.
				SaveDeviceCache();
			}
			finally
			{
				// Finish is in the finally block so the progress display ends even when the rescan
				// or the save throws.
				callback.Finish();
			}
		}


		#endregion


		// Cache
		#region ----------------- Device Cache -----------------

		private DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDevice[] SaveLogicalDevices(LogicalDeviceList logDevices)
		{
			// Converts each logical device's matching list for the cache file. Module matches are
			// stored by module id alone, and other matches by type, id and version. An exception
			// stops the conversion silently, leaving the entries not yet filled as null.
			DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDevice[] arrLogDevices = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDevice[logDevices.Count];
			try
			{
				int i = 0;
				foreach (LogicalDevice logDev in logDevices)
				{
					arrLogDevices[i] = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDevice();
					arrLogDevices[i].MatchingLogicalDevice = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDeviceMatchingLogicalDevice[logDev.MatchingDevices.Count];

					int j = 0;
					foreach (IDeviceIdentification logDevId in logDev.MatchingDevices)
					{
						arrLogDevices[i].MatchingLogicalDevice[j] = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceLogicalDeviceMatchingLogicalDevice();

						// Submodules are identified by a guid
						if (logDevId is IModuleIdentification)
						{
							arrLogDevices[i].MatchingLogicalDevice[j].Item = (logDevId as IModuleIdentification).ModuleId;
						}
						else
						{
							// Other devices are identified by their DeviceIdentification
							DeviceCacheClass.DeviceRefTypeDeviceIdentification DeviceIdentification = new DeviceCacheClass.DeviceRefTypeDeviceIdentification();
							DeviceIdentification.deviceId = (string)logDevId.Id;
							DeviceIdentification.deviceType = (int)logDevId.Type;
							DeviceIdentification.version = logDevId.Version;
							arrLogDevices[i].MatchingLogicalDevice[j].Item = DeviceIdentification;
						}
						j++;
					}
					i++;
				}
			}
			catch
			{
			}
			return arrLogDevices;
		}

		private DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceConnector[] SaveConnectors(IConnectorCollection connectors)
		{
			// One cache entry per connector, in index order.
			DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceConnector[] dcdc = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceConnector[connectors.Count];
			for (int j = 0; j < connectors.Count; j++)
			{
				dcdc[j] = new DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceConnector();

				// mandatory items
				dcdc[j].connectorId = connectors[j].ConnectorId;
				dcdc[j].moduleType = connectors[j].ModuleType;
				dcdc[j].role = connectors[j].ConnectorRole;
				dcdc[j].@interface = connectors[j].Interface;

				dcdc[j].hostpath = connectors[j].HostPath;

				// optional items
				dcdc[j].@explicit = connectors[j].IsExplicit;

				// Additional interfaces are written only for Connector instances that have any.
				Connector conn = connectors[j] as Connector;
				if (conn != null && conn.AdditionalInterfaces.Count > 0)
				{
					dcdc[j].AdditionalInterface = new DeviceCacheClass.ConnectorTypeAdditionalInterface[conn.AdditionalInterfaces.Count];
					int i = 0;
					foreach (string stAddInterface in conn.AdditionalInterfaces)
					{
						dcdc[j].AdditionalInterface[i] = new DeviceCacheClass.ConnectorTypeAdditionalInterface();
						dcdc[j].AdditionalInterface[i].@interface = stAddInterface;
						i++;
					}
				}

				dcdc[j].InterfaceName = new DeviceCacheClass.StringRefType();
				// The name reference is built from the connector's index; the third connector,
				// with index 2, gets "local:typeConnector2".
				dcdc[j].InterfaceName.name = "local:typeConnector" + j.ToString();

				// The visible name is stored as the value only when it is non-empty; otherwise the
				// reference carries just its name.
				if (connectors[j].VisibleInterfaceName != string.Empty)
					dcdc[j].InterfaceName.Value = connectors[j].VisibleInterfaceName;

				dcdc[j].DriverInfo = new DeviceCacheClass.DriverInfoType();
				dcdc[j].DriverInfo.needsBusCycle = connectors[j].NeedsBusCycle;
			}

			return dcdc;
		}

		/// <summary>
		/// Deletes devicecache.xml in the root folder of every file source and ignores any error,
		/// such as a missing file or a locked file. Without the file, the next LoadDeviceCache
		/// finds no cached devices for that source and requests a rebuild if the source folder has
		/// subfolders. The target settings are reloaded afterwards.
		/// </summary>
		private void DeleteDeviceCache()
		{
			foreach (DeviceObject.IRepositorySource src in _sources)
			{
				Uri url = new Uri(src.LocationUrl);

				if (url.IsFile)
				{
					// Delete old cache
					try
					{
						string stCacheFile = Path.Combine(url.LocalPath, "devicecache.xml");
						File.Delete(stCacheFile);
					}
					catch
					{ }
				}
			}

			SystemInstances.TargetSettingsMgr.Reload();
		}

		/// <summary>
		/// Writes one devicecache.xml per file source from that source's devices in the in-memory
		/// cache. Each source has its own try/catch, so a failing source does not stop the others.
		/// Afterwards the target settings are reloaded and the reimport list is rebuilt from the
		/// current cache.
		/// </summary>
		public void SaveDeviceCache()
		{
			foreach (DeviceObject.IRepositorySource src in _sources)
			{
				try
				{
					Uri url = new Uri(src.LocationUrl);

					if (url.IsFile)
					{
						System.IO.Stream stream = null;

						// Delete old cache
						string stCacheFile = Path.Combine(url.LocalPath, "devicecache.xml");
						// FileMode.Create truncates an existing cache file before it is written
						// again.
						stream = File.Open(stCacheFile, FileMode.Create);
						if (stream != null)
						{
							try
							{
								XmlSerializer serializer = new XmlSerializer(typeof(PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescription));

								Encoding encoding = Encoding.UTF8;
								XmlTextWriter writer = new XmlTextWriter(stream, encoding);
								writer.Formatting = Formatting.Indented;

								PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescription cache = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescription();

								// Fill cache
								IDeviceCollection coll = _deviceCache.GetDevices(src);

								cache.Devices = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevices[coll.Count];
								int i = 0;
								foreach (IDeviceDescription desc in coll)
								{
									// Both accumulators are filled by ExportForDeviceCache for the
									// device and all its modules. They later produce the Files and
									// Strings sections of the same device entry.
									LList<StringRef> liStrings = new LList<StringRef>();
									FileTypeNameSpace NamespaceFiles = new FileTypeNameSpace();
									PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevices DCD = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevices();
									cache.Devices[i] = DCD;

									// Only DeviceDescription instances get content; any other
									// description leaves an empty entry at its index.
									if (desc is DeviceDescription)
									{
										#region ---------- fill cache --------------

										DeviceDescription devdesc = (DeviceDescription)desc;
										DeviceCollection allmodules = devdesc.DevicesInSameContext;

										DCD.ImportPluginVersion = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesImportPluginVersion();
										DCD.ImportPluginVersion.Value = devdesc.ImportPluginVersion.ToString();
										// The invalid flag is stored so that a pending reimport is
										// still known after the cache is loaded from the file.
										DCD.ImportPluginVersion.DevDescInvalid = devdesc.DevDescInvalid;	// REImport necessary

										// External Converter Plugin (new, UserdefinedDDA-Device)
										if (devdesc.ExternalConverterPluginVersionSpecified)
										{
											DCD.ExternalConverterPluginVersion = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesExternalConverterPluginVersion();
											// An invalid external converter is stored with an
											// empty version value and the invalid flag set.
											if (devdesc.ExternalConverterInvalid)
												DCD.ExternalConverterPluginVersion.Value = string.Empty;
											else
												DCD.ExternalConverterPluginVersion.Value = devdesc.ExternalConverterPluginVersion.ToString();
											DCD.ExternalConverterPluginVersion.DevDescInvalid = devdesc.ExternalConverterInvalid;	// REImport necessary
										}

										if (allmodules.Count > 0)
										{
											// Each in-context module is written with its own info,
											// module id and connectors. The casts assume every
											// entry is a ModuleDescription carrying a
											// ModuleIdentification.
											DCD.Modules = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesModule[allmodules.Count];
											int j = 0;
											foreach (ModuleDescription desc1 in allmodules)
											{
												PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesModule DCDM = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesModule();
												DCDM.hideInCatalogue = desc1.HideInCatalogue;
												DCD.Modules[j] = DCDM;

												// mandatory items
												PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceInfo DD2 = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceInfo();
												DCDM.DeviceInfo = DD2;
												DeviceInfo di = (DeviceInfo)desc1.DeviceInfo;
												// Module info feeds the same string and file
												// accumulators as the device, so module strings end
												// up in the device's Strings section.
												if (di != null)
													di.ExportForDeviceCache(DD2, NamespaceFiles, liStrings);

												if (desc1.DeviceIdentification != null)
													DCDM.ModuleId = ((ModuleIdentification)desc1.DeviceIdentification).ModuleId;

												// optional items
												DCDM.Connector = SaveConnectors(desc1.Connectors);
												j++;
											}
										}

										DCD.Device = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDevice();

										// mandatory items
										DCD.Device.hideInCatalogue = desc.HideInCatalogue;

										if (devdesc.FuncAttributes.Count > 0 || devdesc.FuncChildObjects.Count > 0)
										{
											// Child objects fill the array first and attributes
											// follow. With 2 child objects and 3 attributes, the
											// array has 5 slots: indices 0–1 hold the objects and
											// 2–4 hold the attributes.
											int ifunctionals = devdesc.FuncAttributes.Count + devdesc.FuncChildObjects.Count;
											DCD.Device.Functional = new Object[ifunctionals]; ;
											int kfunctionals = 0;
											foreach (KeyValuePair<Guid, string> fco in devdesc.FuncChildObjects)
											{
												PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.ChildObjectType CFType = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.ChildObjectType();
												CFType.ObjectGuid = fco.Key.ToString();
												CFType.ObjectName = fco.Value.ToString();
												DCD.Device.Functional[kfunctionals++] = CFType;
											}

											foreach (KeyValuePair<string, string> kvp in devdesc.FuncAttributes)
											{
												PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceAttribute attribute = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceAttribute();
												attribute.name = (string)kvp.Key.ToString();
												attribute.Value = (string)kvp.Value.ToString();
												DCD.Device.Functional[kfunctionals++] = attribute;
											}
										}

										if (devdesc.CompatibleVersions.Count > 0)
										{
											DCD.Device.CompatibleVersions = new string[devdesc.CompatibleVersions.Count];
											devdesc.CompatibleVersions.CopyTo(DCD.Device.CompatibleVersions);
										}

										if (devdesc.DependentDeviceList.Count > 0)
										{
											// The auto-insert flag and the type, id and version of
											// every dependent device are stored.
											DCD.Device.DependentDevice = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDependentDevice();
											DCD.Device.DependentDevice.AutoInsertDependentDevices = devdesc.AutoInsertDependentDevices;
											DCD.Device.DependentDevice.DeviceIdentification = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDependentDeviceDeviceIdentification[devdesc.DependentDeviceList.Count];
											for (int k = 0; k < devdesc.DependentDeviceList.Count; k++)
											{
												DCD.Device.DependentDevice.DeviceIdentification[k] = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDependentDeviceDeviceIdentification();
												DCD.Device.DependentDevice.DeviceIdentification[k].Type = (int)(devdesc.DependentDeviceList[k].Type);
												DCD.Device.DependentDevice.DeviceIdentification[k].Id = (string)(devdesc.DependentDeviceList[k].Id);
												DCD.Device.DependentDevice.DeviceIdentification[k].Version = (string)(devdesc.DependentDeviceList[k].Version);
											}
										}

										PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceIdentification DI = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceIdentification();
										DCD.Device.DeviceIdentification = DI;
										DI.Id = (string)desc.DeviceIdentification.Id;
										DI.Type = (int)(desc.DeviceIdentification.Type);
										DI.Version = (string)(desc.DeviceIdentification.Version);

										PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceInfo DD = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceInfo();
										DCD.Device.DeviceInfo = DD;
										// Unlike the module loop above, there is no null check
										// here, so a description without DeviceInfo throws and
										// leaves the source's cache file unwritten.
										DeviceInfo di1 = (DeviceInfo)desc.DeviceInfo;
										di1.ExportForDeviceCache(DD, NamespaceFiles, liStrings);

										// optional items
										DCD.Device.Connector = SaveConnectors(desc.Connectors);

										if (desc is DeviceDescription)
											DCD.Device.LogicalDevice = SaveLogicalDevices(((DeviceDescription)desc).LogicalDeviceList);

										// A Files section is written only when export collected at
										// least one language. Each file entry is copied field by
										// field into a new FileType.
										if (NamespaceFiles.languages.Count > 0)
										{
											DCD.Files = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesFiles();
											DCD.Files.@namespace = NamespaceFiles.stNameSpace;
											DCD.Files.Language = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesFilesLanguage[NamespaceFiles.languages.Count];

											int ifileslang = 0;
											foreach (FileTypeLanguageList filetypelist in NamespaceFiles.languages)
											{
												DCD.Files.Language[ifileslang] = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesFilesLanguage();
												DCD.Files.Language[ifileslang].lang = filetypelist.stLanguage;
												PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.FileType[] arrayFiles = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.FileType[filetypelist.filelist.Count];
												DCD.Files.Language[ifileslang].File = arrayFiles;
												int ifile = 0;
												foreach (PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.FileType filetype in filetypelist.filelist)
												{
													arrayFiles[ifile] = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.FileType();
													arrayFiles[ifile].fileref = filetype.fileref;
													arrayFiles[ifile].identifier = filetype.identifier;
													arrayFiles[ifile].Item = filetype.Item;
													ifile++;
												}
												ifileslang++;
											}
										}

										// For each collected string reference, the whole localized
										// table is scanned for entries with the same identifier
										// and namespace, in every language. Results are grouped by
										// namespace and then by language. For example, reference
										// "local"/"Name" with English and German entries gives one
										// "local" group holding two languages with one string
										// each. Failures are swallowed, so the device entry is
										// still written without strings.
										if (desc is DeviceDescription)
										{
											try
											{
												LList<DescriptionDevicesStrings> allStrings = new LList<DescriptionDevicesStrings>();
												// fill cache
												LocalizedStringTable descStringTable = ((DeviceDescription)desc).StringTable3 as LocalizedStringTable;
												if (descStringTable != null && descStringTable.Dictionary != null && descStringTable.Dictionary.Count > 0)
												{
													foreach (StringRef strRef in liStrings)
													{
														foreach (KeyValuePair<LangRefKey, string> kvpEntry in descStringTable.Dictionary)
														{
															LangRefKey currentStringRefKey = kvpEntry.Key;
															if (strRef.Identifier == currentStringRefKey._stIdentifier &&
																strRef.Namespace == currentStringRefKey._stNamespace)
															{
																PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString newStringRef = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString();
																newStringRef.identifier = currentStringRefKey._stIdentifier;
																newStringRef.Value = kvpEntry.Value;

																DescriptionDevicesStrings currentStringsEntry = null;
																// find entry with the same namespace
																foreach (DescriptionDevicesStrings currentStringEntry in allStrings)
																{
																	if (currentStringEntry.stNamespace == currentStringRefKey._stNamespace)
																	{
																		currentStringsEntry = currentStringEntry;
																		break;
																	}
																}
																// if no entry can be found, create it
																if (currentStringsEntry == null)
																{
																	currentStringsEntry = new DescriptionDevicesStrings();
																	currentStringsEntry.stNamespace = currentStringRefKey._stNamespace;
																	allStrings.Add(currentStringsEntry);
																}

																DescriptionDevicesStringsLanguage currentStringsLanguage = null;
																// find corresponding language
																foreach (DescriptionDevicesStringsLanguage currentLanguage in currentStringsEntry.liLanguages)
																{
																	if (currentLanguage.stLanguage == currentStringRefKey._stLang)
																	{
																		currentStringsLanguage = currentLanguage;
																		break;
																	}
																}
																// if no entry can be found, create it
																if (currentStringsLanguage == null)
																{
																	currentStringsLanguage = new DescriptionDevicesStringsLanguage();
																	currentStringsLanguage.stLanguage = currentStringRefKey._stLang;
																	currentStringsEntry.liLanguages.Add(currentStringsLanguage);
																}

																// avoid double entries
																bool bEntryExists = false;
																foreach (PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString currString in currentStringsLanguage.liLanguageStrings)
																{
																	if (currString.identifier == newStringRef.identifier && currString.Value == newStringRef.Value)
																	{
																		bEntryExists = true;
																		break;
																	}
																}
																// add string entry
																if (!bEntryExists)
																	currentStringsLanguage.liLanguageStrings.Add(newStringRef);
															}
														}
													}
												}
												// write all strings to cache
												if (allStrings.Count > 0)
												{
													// Each namespace group becomes one Strings element,
													// and each of its languages gets an array sized
													// exactly to its string count.
													DCD.Strings = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStrings[allStrings.Count];
													for (int stringsIndex = 0; stringsIndex < allStrings.Count; stringsIndex++)
													{
														DescriptionDevicesStrings currStringsTable = allStrings[stringsIndex];
														PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStrings DCDStrings = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStrings();
														DCD.Strings[stringsIndex] = DCDStrings;
														DCDStrings.@namespace = currStringsTable.stNamespace;
														DCDStrings.Language = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguage[currStringsTable.liLanguages.Count];
														for (int languageIndex = 0; languageIndex < currStringsTable.liLanguages.Count; languageIndex++)
														{
															DescriptionDevicesStringsLanguage currLanguage = currStringsTable.liLanguages[languageIndex];
															PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguage DCDLanguage = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguage();
															DCDStrings.Language[languageIndex] = DCDLanguage;
															DCDLanguage.lang = currLanguage.stLanguage;
															DCDLanguage.String = new PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString[currLanguage.liLanguageStrings.Count];
															currLanguage.liLanguageStrings.CopyTo(DCDLanguage.String);
														}
													}
												}
											}
											catch
											{
											}
										}
										#endregion
									}
									// Counts every device, described or not, so cache.Devices
									// stays aligned with the collection.
									i++;
								}

								// if (coll.Count > 0) to avoid creation of empty XML files
								if (coll.Count > 0)
									serializer.Serialize(writer, cache);
							}
							catch
							{
							}
							stream.Close();
						}
					}
				}
				catch
				{
				}
			}
			// Runs after every source is written, whether or not any write succeeded.
			SystemInstances.TargetSettingsMgr.Reload();

			ReImportDevicesCheck();
		}


		/// <summary>
		/// Fills the in-memory cache from each source's cache file. It returns false only when some
		/// source yields no cached devices while its folder exists and has at least one subfolder,
		/// meaning stored devices are missing from the cache. A missing or empty source folder
		/// still counts as loaded. A false result makes InitializeDeviceCache rebuild from storage.
		/// </summary>
		public bool LoadDeviceCache()
		{
			bool reimport = true;
			foreach (DeviceObject.IRepositorySource src in _sources)
			{
				IDeviceCollection coll = FileSystemRepository.GetAllDevicesFromCache(src);

				if (coll != null && coll.Count > 0)
				{
					// Fill the cache
					foreach (DeviceObject.IDeviceDescription desc in coll)
						_deviceCache.AddDevice(desc, src);
				}
				else
				{
					// only reload cache if version information has been read
					Uri uri = new Uri(src.LocationUrl);
					if( System.IO.Directory.Exists( uri.LocalPath ) && System.IO.Directory.GetDirectories( uri.LocalPath ).Length > 0 )
					{
						reimport = false;
					}
				}
			}

			return reimport;
		}

		// Import devices

		public void ReImportDevicesCheck()
		{
			// Start time for the elapsed time written to debug output at the end.
			DateTime overall = DateTime.Now;
			IDeviceCollection coll = _deviceCache.GetDevices();

			// Clear current array
			_liDevicesToUpdate.Clear();

			// Each converter factory plugin whose converter supports reimport gets an entry. Every
			// cached device of a type the converter handles is then checked twice: once for its
			// import file, and, for converters with the newer interface and a recorded external
			// version, once for the external converter file. A failing plugin is skipped.
			foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceDescriptionConverterFactory).FullName, null))
			{
				try
				{
					// Create plugin
					IDeviceDescriptionConverterFactory factory = (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(guid);
					IDeviceDescriptionConverter3 converter = factory.Create() as IDeviceDescriptionConverter3;
					if (converter != null)
					{
						// Create new reimport data
						ReimportData data = new ReimportData();
						data.converter = converter;
						data.factory = factory;
						_liDevicesToUpdate.Add(data);

						// For all handled device types
						uint[] types = converter.ResponsibleDeviceTypes;
						if (types != null)
						{
							// Iterate all devices in cache
							foreach (DeviceDescription desc in coll)
							{
								foreach (uint uType in types)
								{
									if (uType == desc.DeviceIdentification.Type)
									{	// check import and external converter plugin versions
										if (converter.CheckUpdateImportFile(desc.ImportPluginVersion, desc))
										{
											data.descriptions.Add(desc);
										}
										if (converter is IDeviceDescriptionConverter4 && desc.ExternalConverterPluginVersionSpecified &&
											(converter as IDeviceDescriptionConverter4).CheckUpdateExternalConverterFile(desc.ExternalConverterPluginVersion, desc))
										{
											data.descriptionsExternalConverter.Add(desc);
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
			}

			DateTime next = DateTime.Now;
			TimeSpan diff = next - overall;
			Debug.WriteLine("--- Performance of ReimportDevicesCheck: ---");
			Debug.WriteLine("Overall: " + diff.ToString());

			// With nothing flagged anywhere, the list is emptied so ReImportDeviceRepository does
			// nothing.
			if (NumberDevicesToReimport == 0)
				_liDevicesToUpdate.Clear();
		}


		public bool ReimportDevicesAdvised
		{
			get
			{
				// True as soon as any converter flags at least one device, for either pass.
				return (NumberDevicesToReimport > 0);
			}
		}


		/// <summary>
		/// Check if DevDecrsiption is on the reimport list
		/// </summary>
		/// <param name="devdesc"></param>
		/// <returns></returns>
		public bool DevDescShouldReimport(DeviceObject.IDeviceDescription devdesc)
		{
			// Linear search across every converter's import list, using the list's equality.
			foreach (ReimportData LiDevice in _liDevicesToUpdate)
			{
				if (LiDevice.descriptions.Contains(devdesc))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Check if DevDecrsiption is invalid (converter has been newly installed)
		/// </summary>
		/// <param name="devdesc"></param>
		/// <returns></returns>
		public bool DevDescInvalid(DeviceObject.IDeviceDescription devdesc)
		{
			// Reads the invalid flag that a failed reimport stamped on the description; any other
			// description type gives false.
			return (devdesc is DeviceDescription && (devdesc as DeviceDescription).DevDescInvalid);
		}

		/// <summary>
		/// Check if Converter Plugin is on the reimport list
		/// </summary>
		/// <param name="devdesc"></param>
		/// <returns></returns>
		public bool ExternalConverterShouldReimport(DeviceObject.IDeviceDescription devdesc)
		{
			// Same search over the external converter lists.
			foreach (ReimportData LiDevice in _liDevicesToUpdate)
			{
				if (LiDevice.descriptionsExternalConverter.Contains(devdesc))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Check if Converter Plugin is invalid (converter has been newly installed)
		/// </summary>
		/// <param name="devdesc"></param>
		/// <returns></returns>
		public bool ExternalConverterInvalid(DeviceObject.IDeviceDescription devdesc)
		{
			return (devdesc is DeviceDescription && (devdesc as DeviceDescription).ExternalConverterInvalid
				// special case: a device description doesn't need an external converter, but one is installed
				// this is the case if device description has been installed by FDT PlugIn -> external converter version is set to 0.0.0.0
				// it is okay, so don't mark as invalid
				&& (devdesc as DeviceDescription).ExternalConverterPluginVersion.Major != 0);
		}

		private int NumberDevicesToReimport
		{
			get
			{
				// Both lists are summed, so a device flagged in both counts twice. For example, 2
				// import entries and 1 external entry give 3, which is also the progress total for
				// the reimport.
				int count = 0;
				foreach (ReimportData LiDevice in _liDevicesToUpdate)
				{
					count += LiDevice.descriptions.Count;
					count += LiDevice.descriptionsExternalConverter.Count;
				}
				return count;
			}
		}


		/// <summary>
		/// Runs only when the check found work and the user answers yes; the default answer is no.
		/// For each converter it calls StartReImport, works through the import list and then the
		/// external list, and ends with EndReImport and CleanUp. An exception skips the rest of
		/// that converter but not the others. SaveDeviceCache at the end writes the results and
		/// rebuilds the reimport list.
		/// </summary>
		public void ReImportDeviceRepository(PELTELOR.ElreVia.Controls.Controls.TreeTableView treetableFiles)
		{
			if (_liDevicesToUpdate.Count > 0)
			{
				// Line-break markers "\r" in the resource text are replaced with real newlines
				// before the prompt is shown.
				PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.QueryReimportRepository.Replace(@"\r", Environment.NewLine), PromptChoice.YESNO, PromptResult.NO);
				if (result == PromptResult.YES)
				{
					IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();
					callback.Abortable = false;
					callback.NextTask(Strings.MessageUpdate, NumberDevicesToReimport, string.Empty);

					foreach (ReimportData data in _liDevicesToUpdate)
					{
						try
						{
							IDeviceDescriptionConverter3 converter = data.converter as IDeviceDescriptionConverter3;
							IDeviceDescriptionConverterFactory factory = data.factory;

							// check for special converter, see FDT CommunicationManager
							bool bIsFdtFactory = false;
							// For this factory type, device.xml and sdd.xml files are converted
							// too; for any other factory they are skipped below.
							if (factory is IFdtCreateDevDescFactory3)
								bIsFdtFactory = true;

							// Type guid of the converter factory
							Guid guidPlugin = ((TypeGuidAttribute)factory.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;

							// Start import of device descriptions
							converter.StartReImport();
							// Each pass takes the first remaining entry. Every path removes it,
							// either on a matching result or through the fallback at the end, so
							// the loop always terminates.
							while (data.descriptions.Count > 0)
							{
								// Current device description
								IDeviceDescription devdesc = data.descriptions[0];

								// Repository source
								IRepositorySource src;
								// The source comes from the cache lookup, and its local folder
								// gives the stored files' location.
								DeviceDescriptionBase devdesc1 = (DeviceDescriptionBase)_deviceCache.GetDevice(devdesc.DeviceIdentification, out src);
								Uri url = new Uri(src.LocationUrl);

								// Get location in repository source
								string stLocation = url.LocalPath;
								string stDevId = FileSystemRepository.EscapeString(devdesc.DeviceIdentification.Id);
								string stVersion = FileSystemRepository.EscapeString(devdesc.DeviceIdentification.Version);
								// The stored layout is <source folder>\<type>\<escaped
								// id>\<escaped version>\. Type 5, id "X" and version "1.0" give
								// "...\5\X\1.0\" when EscapeString leaves those values unchanged.
								stLocation = System.IO.Path.Combine(stLocation, devdesc.DeviceIdentification.Type + "\\" + stDevId + "\\" + stVersion + "\\");

								try
								{
									// Get all files
									LList<string> files = new LList<string>();
									// FileFilter uses dialog filter syntax, with descriptions and
									// patterns alternating around '|'. Only the odd-index parts
									// are split on ';' into patterns. "Device files|*.xml;*.gsd"
									// searches "*.xml" and "*.gsd", and a file matching two
									// patterns is listed twice.
									string[] arrfilters = factory.FileFilter.Split('|');
									for (int i = 0; i < arrfilters.Length; i += 2)
									{
										string[] arrItems = arrfilters[i + 1].Split(';');
										foreach (string stItem in arrItems)
											files.AddRange(System.IO.Directory.GetFiles(stLocation, stItem));
									}

									// Start importing the source file
									foreach (string stProject in files)
									{
										// EndsWith compares only the end of the name, so
										// "mydevice.xml" is skipped just like "device.xml".
										if ((!stProject.ToLowerInvariant().EndsWith("sdd.xml") && !stProject.ToLowerInvariant().EndsWith("device.xml")) ||
											bIsFdtFactory)
										{	// Take care of special converter from FDT CommunicationManager
											// and don't import device.xml or SmartDesignerDevice.xml
											FileStream stream = File.OpenRead(stProject);

											// Add new item to tree
											DeviceInstallModel.Instance.AddNode(null, devdesc.DeviceInfo.Name, string.Empty, PELTELOR.ElreVia.DeviceObject.DeviceDescriptionMessageSeverity.INFORMATION);
											// The tree is refreshed for each file so the install
											// view follows progress while the conversion runs.
											treetableFiles.Update();
											treetableFiles.FitToControl(false, false);
											// Update progress
											callback.TaskProgress(devdesc.DeviceInfo.Name, 1);

											// call reimport for every project file (mostly only one file inside!)
											if (converter.ReImport(stream, stProject, devdesc))
											{
												// Because the converter may have changed the DeviceDescription
												// we need to cache new devices and save them
												for (int iConv = 0; iConv < converter.DeviceDescriptionCount; iConv++)
												{
													// Get reimported data
													ChunkedMemoryStream streamReimport = new ChunkedMemoryStream();
													// The converter can emit several descriptions from
													// one file. Each one is written into a memory stream
													// whose position afterwards marks the data's length.
													converter.GetDeviceDescription(iConv, streamReimport);

													// Only the written bytes, up to that position, are
													// copied for parsing, so streamReimport keeps its
													// data for writing device.xml or for importing.
													ChunkedMemoryStream devstreamReimport = new ChunkedMemoryStream(streamReimport.ToArray(), 0, (int)streamReimport.Position);
													IDeviceDescription desc = DeviceDescriptionFile.LoadDeviceDescription(devstreamReimport, src);

													// If current device has been reimported, do not call reimport again
													if (devdesc.DeviceIdentification.Equals(desc.DeviceIdentification))
													{	// add to cache
														// Save device.xml file again
														string stDevicexml = System.IO.Path.Combine(stLocation, "device.xml");
														// A result with the same identification replaces
														// device.xml in the device's folder and its cache
														// entry and leaves the work list. break stops
														// reading further results from this conversion, but
														// any remaining project files are still converted.
														FileStream stm = File.Create(stDevicexml);
														stm.Write(streamReimport.ToArray(), 0, (int)streamReimport.Position);
														streamReimport.Close();
														stm.Close();

														// Re-cache
														_deviceCache.AddDevice(desc, src);
														data.descriptions.Remove(devdesc);
														break;
													}
													else
													{
														// A result with a different identification is a
														// further device. It is rewound and imported as a
														// reimport under this plugin's GUID, which raises
														// events and deletes the cache files like any
														// import.
														streamReimport.Position = 0;

														string sSourceFilePath = System.IO.Path.GetDirectoryName(stProject);

														// Place imported devices in the cache and remove them from the current reimport list
														ImportDevice(streamReimport, src, sSourceFilePath, true, guidPlugin);

														if (converter is PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages)
														{	// Get all errors, warnings and infos:
															// Messages are attached under the last root node
															// added to the install model and then cleared, so
															// the same messages are not shown again.
															foreach (ConverterMessage cMsg in (converter as PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages).Messages)
															{
																DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, cMsg.Message, cMsg.Tooltip, cMsg.Severity);
															}
															// delete old messages
															(converter as PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages).Messages.Clear();
														}
													}
												}
											}
											// Messages are collected after every project file,
											// whether or not the converter reported success.
											if (converter is PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages)
											{	// Get all errors, warnings and infos:
												foreach (ConverterMessage cMsg in (converter as PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages).Messages)
												{
													DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, cMsg.Message, cMsg.Tooltip, cMsg.Severity);
												}
												// delete old messages
												(converter as PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages).Messages.Clear();
											}

											// Close project file
											stream.Close();
										}
									} // foreach project
								}
								catch { }

								// this is crucial to ensure, that we get out of this while loop (may be devdesc does not receive any message from a converter)
								if (data.descriptions.Contains(devdesc))
								{
									(devdesc as DeviceDescription).ImportPluginVersion = converter.GetImportPluginVersion(devdesc);
									(devdesc as DeviceDescription).DevDescInvalid = true;
									// The description is stamped with the converter's version and
									// flagged invalid, and SaveDeviceCache later writes both into
									// the cache file.
									data.descriptions.Remove(devdesc);
								}
							}

							// Now reimport ExternalConverter data
							while (data.descriptionsExternalConverter.Count > 0)
							{
								// Current device description
								IDeviceDescription devdesc = data.descriptionsExternalConverter[0];

								// Repository source
								IRepositorySource src;
								// The external converter pass mirrors the import pass, with three
								// differences: device.xml and sdd.xml are skipped for every
								// factory, no tree node is added and no converter messages are
								// collected.
								DeviceDescriptionBase devdesc1 = (DeviceDescriptionBase)_deviceCache.GetDevice(devdesc.DeviceIdentification, out src);
								Uri url = new Uri(src.LocationUrl);

								// Get location in repository source
								string stLocation = url.LocalPath;
								string stDevId = FileSystemRepository.EscapeString(devdesc.DeviceIdentification.Id);
								string stVersion = FileSystemRepository.EscapeString(devdesc.DeviceIdentification.Version);
								stLocation = System.IO.Path.Combine(stLocation, devdesc.DeviceIdentification.Type + "\\" + stDevId + "\\" + stVersion + "\\");

								try
								{
									// Get all files
									LList<string> files = new LList<string>();
									string[] arrfilters = factory.FileFilter.Split('|');
									for (int i = 0; i < arrfilters.Length; i += 2)
									{
										string[] arrItems = arrfilters[i + 1].Split(';');
										foreach (string stItem in arrItems)
											files.AddRange(System.IO.Directory.GetFiles(stLocation, stItem));
									}

									// Start importing the source file
									foreach (string stProject in files)
									{
										// Unlike the first pass, this filter has no factory
										// exception.
										if ((!stProject.ToLowerInvariant().EndsWith("device.xml") && !stProject.ToLowerInvariant().EndsWith("sdd.xml")))
										{
											FileStream stream = File.OpenRead(stProject);

											// Update progress
											callback.TaskProgress(devdesc.DeviceInfo.Name, 1);

											// call reimport for every project file (mostly only one file inside!)
											if (converter.ReImport(stream, stProject, devdesc))
											{
												// Because the converter may have changed the DeviceDescription
												// we need to cache new devices and save them
												for (int iConv = 0; iConv < converter.DeviceDescriptionCount; iConv++)
												{
													// Get reimported data
													ChunkedMemoryStream streamReimport = new ChunkedMemoryStream();
													converter.GetDeviceDescription(iConv, streamReimport);

													ChunkedMemoryStream devstreamReimport = new ChunkedMemoryStream(streamReimport.ToArray(), 0, (int)streamReimport.Position);
													IDeviceDescription desc = DeviceDescriptionFile.LoadDeviceDescription(devstreamReimport, src);

													// If current device has been reimported, do not call reimport again
													if (devdesc.DeviceIdentification.Equals(desc.DeviceIdentification))
													{	// add to cache
														// Save device.xml file again
														string stDevicexml = System.IO.Path.Combine(stLocation, "device.xml");
														FileStream stm = File.Create(stDevicexml);
														stm.Write(streamReimport.ToArray(), 0, (int)streamReimport.Position);
														streamReimport.Close();
														stm.Close();

														// Re-cache
														_deviceCache.AddDevice(desc, src);
														data.descriptionsExternalConverter.Remove(devdesc);
														break;
													}
													else
													{
														streamReimport.Position = 0;
														string sSourceFilePath = System.IO.Path.GetDirectoryName(stProject);
														// Place imported devices in the cache and remove them from the current reimport list
														ImportDevice(streamReimport, src, sSourceFilePath, true, guidPlugin);
													}
												}
											}

											// Close project file
											stream.Close();
										}
									} // foreach project
								}
								catch { }

								// this is crucial to ensure, that we get out of this while loop
								if (data.descriptionsExternalConverter.Contains(devdesc))
								{
									// The version stamp and invalid flag are applied only for
									// converters with the newer interface; the entry is dropped
									// from the list either way.
									if (converter is IDeviceDescriptionConverter4)
									{
										(devdesc as DeviceDescription).ExternalConverterPluginVersion = (converter as IDeviceDescriptionConverter4).GetExternalConverterPluginVersion(devdesc);
										(devdesc as DeviceDescription).ExternalConverterInvalid = true;
									}
									data.descriptionsExternalConverter.Remove(devdesc);
								}
							}

							// Runs only when both passes finished without an exception escaping to
							// the catch below.
							converter.EndReImport();
							converter.CleanUp();
						}
						catch
						{ }
					}  // foreach converter

					// Save cache
					SaveDeviceCache();

					// Called after the save without a finally block, so an exception from
					// SaveDeviceCache would leave the progress display open.
					callback.Finish();
				}
			}
		}

		public Guid ConverterFactoryGuid
		{
			// Read by the ordinary import paths; reimports pass the running plugin's GUID instead.
			get { return _converterFactoryGuid; }
			set { _converterFactoryGuid = value; }
		}
		#endregion


		#region -------------- events --------------

		/// <summary>
		/// The event arguments are built even when no handler is attached. Handlers receive this
		/// repository and the arguments as an object array.
		/// </summary>
		protected virtual void OnDescriptionInstalled(IRepositorySource src, IDeviceIdentification devId)
		{
			DeviceRepositoryEventArgs e = new DeviceRepositoryEventArgs(src, devId);
			if (_ehDescriptionInstalled != null)
				_ehDescriptionInstalled.Invoke(new object[] { this, e });
		}

		/// <summary>
		/// Raised by ImportDevice when a folder for the identification already existed before
		/// storing.
		/// </summary>
		protected virtual void OnDescriptionUpdated(IRepositorySource src, IDeviceIdentification devId)
		{
			DeviceRepositoryEventArgs e = new DeviceRepositoryEventArgs(src, devId);
			if (_ehDescriptionUpdated != null)
				_ehDescriptionUpdated.Invoke(new object[] { this, e });
		}

		/// <summary>
		/// Raised once for each device removed, including each dependent device.
		/// </summary>
		protected virtual void OnDescriptionUninstalled(IRepositorySource src, IDeviceIdentification devId)
		{
			DeviceRepositoryEventArgs e = new DeviceRepositoryEventArgs(src, devId);
			if (_ehDescriptionUninstalled != null)
				_ehDescriptionUninstalled.Invoke(new object[] { this, e });
		}

		public event DeviceObject.DescriptionEventHandler DescriptionInstalled
		{
			// Handlers are combined with CombineUnique and taken out with Remove; the same pattern
			// is used for all three events.
			add
			{
				_ehDescriptionInstalled = WeakMulticastDelegate.CombineUnique(_ehDescriptionInstalled, value);
			}
			remove
			{
				_ehDescriptionInstalled = WeakMulticastDelegate.Remove(_ehDescriptionInstalled, value);
			}
		}

		public event DeviceObject.DescriptionEventHandler DescriptionUpdated
		{
			add
			{
				_ehDescriptionUpdated = WeakMulticastDelegate.CombineUnique(_ehDescriptionUpdated, value);
			}
			remove
			{
				_ehDescriptionUpdated = WeakMulticastDelegate.Remove(_ehDescriptionUpdated, value);
			}
		}

		public event DeviceObject.DescriptionEventHandler DescriptionUninstalled
		{
			add
			{
				_ehDescriptionUninstalled = WeakMulticastDelegate.CombineUnique(_ehDescriptionUninstalled, value);
			}
			remove
			{
				_ehDescriptionUninstalled = WeakMulticastDelegate.Remove(_ehDescriptionUninstalled, value);
			}
		}

		#endregion
	}
}
