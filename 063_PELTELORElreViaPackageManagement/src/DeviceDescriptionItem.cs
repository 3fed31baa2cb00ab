/*
 * Represents a packaged device description file as an installable item. Its identity comes from
 * loading the file through the device repository, and install, overwrite and removal go through
 * that repository's ImportDevice and RemoveDevice calls. To detect changes, it hashes the
 * directory the device occupies in the first repository source. It compares that with the
 * directory the same file lands in when imported into a throwaway repository source. Both
 * directories are built from the source location plus type, escaped id and escaped version, so the
 * two checksums cover equivalent layouts.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using System.Text;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	internal class DeviceDescriptionItem : AbstractFileBasedItem, IDeviceDescriptionItem
	{
		/// <summary>
		/// Identification read from the device file on first use of DeviceId; null until then.
		/// </summary>
		private IDeviceIdentification _deviceId;

		#region Constructors
		internal DeviceDescriptionItem(IEnvironment env, XmlElement element, Package package) : base(env, element, package)
		{
		}
		public DeviceDescriptionItem()
		{
		}
		#endregion
		#region AbstractFileBasedItem Member

		/// <summary>
		/// Only Path and Annotation child elements are accepted, with no attributes.
		/// </summary>
		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"Path", "Annotation");
		}

		#endregion

		#region IItem Members
		
		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.DeviceDescription; }
		}
		public override string GetKindText()
		{
			return Properties.Resources.DeviceDescriptionItem;
		}
		/// <summary>
		/// Rebuilds the property list the grid shows by wrapping every default descriptor in a
		/// CustomPropertyDescriptor; Path gets a localized description and the device description
		/// editor, every other property an empty description and no editor.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			// Passing true bypasses any custom type descriptor on this object, so the plain
			// reflected properties are returned.
			PropertyDescriptorCollection templateKeyProperties = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection returnPropertyDescriptorCollection = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

			foreach (PropertyDescriptor propertyDescriptor in templateKeyProperties)
			{
				string stDescription = string.Empty;
				if (propertyDescriptor.Name == "Path" && this != null)
				{
					stDescription = PropertyGridStrings.PropertyGridDeviceDescriptionItemDescriptionAttributePath;
				}
				// Only Path gets the device description editor.
				returnPropertyDescriptorCollection.Add(new CustomPropertyDescriptor(propertyDescriptor, stDescription, propertyDescriptor.Name == "Path" ? new DeviceDescriptionEditor() : null));
			}

			return returnPropertyDescriptorCollection;

		}
		#endregion

		#region IOnlineHelpTopicProvider Members

		/// <summary>
		/// No keyword is offered; help is located through the URL below instead.
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_DeviceDescription.htm";
		}
		#endregion

		#region Implementation of abstract method in AbstractDataItem

		/// <summary>
		/// Built from the cached identification, so the first call loads the device file; e.g. type
		/// 4096, id "0001", version "1.0" give "Type=4096; Id=0001; Version=1.0".
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return string.Format("Type={0}; Id={1}; Version={2}", 
				this.DeviceId.Type.ToString(System.Globalization.CultureInfo.InvariantCulture), 
				this.DeviceId.Id, 
				this.DeviceId.Version);
		}

		/// <summary>
		/// The file is not hashed directly: importing it into a temporary source yields the same
		/// directory layout an installation would, so the result is comparable with
		/// GetTargetChecksum; the using block disposes the temporary source after hashing.
		/// </summary>
		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			// import the device description into a temporary device repository
			using(TemporaryDeviceRepositorySource source = new TemporaryDeviceRepositorySource())
			{
				// The identification returned by this import, not the cached DeviceId, locates the
				// imported directory.
				IDeviceIdentification devId = Common.GetDeviceRepository(_env).ImportDevice(Path.ExtractedLocalPath, source);

				// ... then retrieve the directory where the device was imported to
				string deviceDir = GetDirectory(source, devId);

				// ... and calculate the checksum over this directory
				return Common.CalculateDirectoryChecksum(deviceDir);
			}
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			// The path is computed from the identification whether or not the device is actually
			// present in the first source.
			string targetDir = GetDirectory(Common.GetDeviceRepository(_env).Sources[0], DeviceId);
			
			return Common.CalculateDirectoryChecksum(targetDir);
		}
		
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Imports with a null source argument, unlike GetSourceChecksum, which names the
			// temporary source.
			Common.GetDeviceRepository(_env).ImportDevice(Path.ExtractedLocalPath, null);
			
			// this one does not need restart
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Overwriting is a plain re-import; nothing is removed first.
			CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Removes by the identification read from the packaged file, so that file must still
			// be loadable if nothing is cached yet.
			Common.GetDeviceRepository(_env).RemoveDevice(DeviceId, null);
			
			bNeedRestart = false;
		}
		#endregion
		/// <summary>
		/// Nothing here clears the cache, so the first loaded identification is kept for the item's
		/// lifetime.
		/// </summary>
		private IDeviceIdentification DeviceId
		{
			get
			{
				if (_deviceId == null)
				{
					_deviceId = Common.GetDeviceRepository(_env).LoadDevice(this.Path.ExtractedLocalPath).DeviceIdentification;
				}

				Debug.Assert(_deviceId != null);

				return _deviceId;
			}
		}

		private static string GetDirectory(IRepositorySource source, IDeviceIdentification deviceId)
		{
			if (source == null)
			{
				return null;
			}

			if (deviceId == null)
			{
				return null;
			}

			// LocationUrl must be an absolute URI, because the Uri constructor throws on a
			// relative string.
			Uri locationUrl = new Uri(source.LocationUrl);

			string deviceDir = locationUrl.LocalPath;
			//for internationalization
			string id = EscapeString(deviceId.Id);
			string version = EscapeString(deviceId.Version);
			deviceDir = System.IO.Path.Combine(deviceDir, deviceId.Type.ToString());
			deviceDir = System.IO.Path.Combine(deviceDir, id);
			deviceDir = System.IO.Path.Combine(deviceDir, version);

			return deviceDir;
		}
		
		/// <summary>
		/// Keeps ASCII letters, digits, underscore, hyphen, dot and space, and turns every other
		/// character into its UTF-8 bytes as uppercase %XX; e.g. 'ä' becomes "%C3%A4" and ':'
		/// becomes "%3A". Null yields null.
		/// </summary>
		private static string EscapeString(string st)
		{
			if (st == null)
			{
				return null;
			}
			char[] chBuffer = new char[1];
			// Capacity of twice the input length is only an initial size; the builder grows if
			// escaping needs more.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(st.Length * 2);
			foreach (char ch in st)
			{
				if ((ch >= 'a' && ch <= 'z')
					|| (ch >= 'A' && ch <= 'Z')
					|| (ch >= '0' && ch <= '9')
					|| "_-. ".IndexOf(ch) >= 0)
				{
					sb.Append(ch);
				}
				else
				{
					chBuffer[0] = ch;
					byte[] bbuffer = Encoding.UTF8.GetBytes(chBuffer);
					for (int i = 0; i < bbuffer.Length; ++i)
					{
						sb.AppendFormat("%{0:X2}", bbuffer[i]);
					}
				}
			}
			return sb.ToString();
		}
		#region AbstractDataItem Members

		/// <summary>
		/// Device import never asks for elevated rights.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
	        return false;
		}

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			//do not include the device itself in the option protection
			return false;
		}

		#endregion
	}
}
