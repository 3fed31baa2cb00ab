using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>Device descriptions; GetDevice finds one by its identification.</summary>
	public class DeviceCollection : LList<IDeviceDescription>, IDeviceCollection
	{
		/// <summary>The description of the identification, null for none.</summary>
		public IDeviceDescription GetDevice(IDeviceIdentification deviceId)
		{
			foreach (IDeviceDescription desc in this)
			{
				if (desc.DeviceIdentification.Equals(deviceId))
					return desc;
			}
			return null;
		}
	}

	/// <summary>The logical devices of a description.</summary>
	public class LogicalDeviceList : LList<LogicalDevice>
	{
	}

	/// <summary>The identifications of the devices a logical device stands for.</summary>
	public class MatchingLogicalDeviceList : LList<IDeviceIdentification>
	{
	}

	/// <summary>
	/// The installed descriptions in memory, per repository location in the order the locations
	/// were added. A description found in an earlier location shadows the same one in a later
	/// location.
	/// </summary>
	internal class DeviceCache
	{
		private LList<KeyValuePair<IRepositorySource, DeviceCollection>> _sources = new LList<KeyValuePair<IRepositorySource, DeviceCollection>>();

		private DeviceCollection GetCollection(IRepositorySource src, bool bCreate)
		{
			foreach (KeyValuePair<IRepositorySource, DeviceCollection> pair in _sources)
			{
				if (pair.Key.Equals(src))
					return pair.Value;
			}
			if (!bCreate)
				return null;
			DeviceCollection coll = new DeviceCollection();
			_sources.Add(new KeyValuePair<IRepositorySource, DeviceCollection>(src, coll));
			return coll;
		}

		/// <summary>Adds the description to the location; it replaces one of the same identification.</summary>
		internal void AddDevice(IDeviceDescription desc, IRepositorySource src)
		{
			DeviceCollection coll = GetCollection(src, true);
			IDeviceDescription old = coll.GetDevice(desc.DeviceIdentification);
			if (old != null)
				coll.Remove(old);
			coll.Add(desc);
		}

		internal void RemoveDevice(IDeviceIdentification deviceId, IRepositorySource src)
		{
			DeviceCollection coll = GetCollection(src, false);
			if (coll == null)
				return;
			IDeviceDescription old = coll.GetDevice(deviceId);
			if (old != null)
				coll.Remove(old);
		}

		/// <summary>A new collection of the descriptions of all locations, each identification once.</summary>
		internal IDeviceCollection GetDevices()
		{
			DeviceCollection result = new DeviceCollection();
			LHashSet<IDeviceIdentification> seen = new LHashSet<IDeviceIdentification>();
			foreach (KeyValuePair<IRepositorySource, DeviceCollection> pair in _sources)
			{
				foreach (IDeviceDescription desc in pair.Value)
				{
					if (seen.Add(desc.DeviceIdentification))
						result.Add(desc);
				}
			}
			return result;
		}

		/// <summary>A new collection of the descriptions of the location.</summary>
		internal IDeviceCollection GetDevices(IRepositorySource src)
		{
			DeviceCollection result = new DeviceCollection();
			DeviceCollection coll = GetCollection(src, false);
			if (coll != null)
				result.AddRange(coll);
			return result;
		}

		/// <summary>The description from the first location that holds it, null for none.</summary>
		internal IDeviceDescription GetDevice(IDeviceIdentification deviceId, out IRepositorySource src)
		{
			foreach (KeyValuePair<IRepositorySource, DeviceCollection> pair in _sources)
			{
				IDeviceDescription desc = pair.Value.GetDevice(deviceId);
				if (desc != null)
				{
					src = pair.Key;
					return desc;
				}
			}
			src = null;
			return null;
		}
	}

	/// <summary>The vendor descriptions found so far, with their locations.</summary>
	internal class VendorCache
	{
		private LDictionary<int, KeyValuePair<IVendorDescription, IRepositorySource>> _vendors = new LDictionary<int, KeyValuePair<IVendorDescription, IRepositorySource>>();

		internal void AddVendor(IVendorDescription vendor, IRepositorySource src)
		{
			_vendors[vendor.VendorId] = new KeyValuePair<IVendorDescription, IRepositorySource>(vendor, src);
		}

		internal IVendorDescription GetVendor(int nVendorId, out IRepositorySource src)
		{
			KeyValuePair<IVendorDescription, IRepositorySource> pair;
			if (_vendors.TryGetValue(nVendorId, out pair))
			{
				src = pair.Value;
				return pair.Key;
			}
			src = null;
			return null;
		}
	}

	/// <summary>The descriptions that one converter has to import again.</summary>
	internal class ReimportData
	{
		internal IDeviceDescriptionConverter3 converter;
		internal IDeviceDescriptionConverterFactory factory;
		internal LList<IDeviceDescription> descriptions = new LList<IDeviceDescription>();
		internal LList<IDeviceDescription> descriptionsExternalConverter = new LList<IDeviceDescription>();
	}

	/// <summary>The files of a description written to the device cache, by language.</summary>
	internal class FileTypeNameSpace
	{
		internal string stNameSpace;
		internal LList<FileTypeLanguageList> languages = new LList<FileTypeLanguageList>();
	}

	internal class FileTypeLanguageList
	{
		internal string stLanguage;
		internal LList<DeviceCacheClass.FileType> filelist = new LList<DeviceCacheClass.FileType>();
	}

	/// <summary>The strings of a description written to the device cache, by namespace and language.</summary>
	internal class DescriptionDevicesStrings
	{
		internal string stNamespace;
		internal LList<DescriptionDevicesStringsLanguage> liLanguages = new LList<DescriptionDevicesStringsLanguage>();
	}

	internal class DescriptionDevicesStringsLanguage
	{
		internal string stLanguage;
		internal LList<DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString> liLanguageStrings = new LList<DeviceCacheClass.DeviceCacheDescriptionDevicesStringsLanguageString>();
	}
}
