/*
 * Installs a vendor description file from a package into the first source of the device repository
 * and removes it again by vendor id. The vendor id is read once from the packaged file and cached.
 * It serves as the item's data id and locates the installed copy at
 * Additional\Vendors\id\vendor.xml under that source. Change detection hashes the packaged file
 * and the installed file directly, without a temporary import.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	internal class VendorDescriptionItem: AbstractFileBasedItem, IVendorDescriptionItem
	{
		/// <summary>
		/// Cached vendor id, empty until VendorId first loads the packaged file.
		/// </summary>
		private int? _nnVendorId;

		#region Constructors
		internal VendorDescriptionItem(IEnvironment env, XmlElement element, Package package) : base(env, element, package)
		{
		}
		
		internal VendorDescriptionItem()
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
			get { return ItemKind.VendorDescription; }
		}
		public override string GetKindText()
		{
			return Properties.Resources.VendorDescriptionItem;
		}
		/// <summary>
		/// Wraps each default property with a description: only Path gets localized text, the
		/// others an empty string, and no editor is attached.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection templateKeyProperties = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection returnPropertyDescriptorCollection = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

			foreach (PropertyDescriptor propertyDescriptor in templateKeyProperties)
			{
				string stDescription = string.Empty;
				if (propertyDescriptor.Name == "Path")
				{
					stDescription = PropertyGridStrings.PropertyGridVendorDescriptionItemDescriptionAttributePath;
				}
				returnPropertyDescriptorCollection.Add(new CustomPropertyDescriptor(propertyDescriptor, stDescription));

			}

			return returnPropertyDescriptorCollection;

		}
		#endregion

		#region IOnlineHelpTopicProvider Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_VendorDescription.htm";
		}
		#endregion

		#region Implementation of abstract method in AbstractDataItem

		/// <summary>
		/// Formats with the invariant culture, so id 42 gives "42" on every machine.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return this.VendorId.ToString(CultureInfo.InvariantCulture);
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			// Hashes the single packaged file, matching the single vendor.xml hashed on the target
			// side.
			return Common.CalculateFileChecksum(Path.ExtractedLocalPath);
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			// Hashes vendor.xml at the path GetVendorPath builds, not at a path reported by the
			// repository.
			return Common.CalculateFileChecksum(GetVendorPath(this.VendorId));
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Imports explicitly into Sources[0], the same source that GetVendorPath and
			// DeleteTarget use.
			Common.GetDeviceRepository(_env).ImportVendorDescription(this.Path.ExtractedLocalPath, Common.GetDeviceRepository(_env).Sources[0]);
			
			// this one does not need restart
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Reading VendorId may load the packaged file if the id is not cached yet.
			Common.GetDeviceRepository(_env).RemoveVendorDescription(this.VendorId, Common.GetDeviceRepository(_env).Sources[0]);
			
			// this one does not need restart
			bNeedRestart = false;
		}


		/// <summary>
		/// HasValue, not the value itself, marks the cache, so an id of 0 is cached like any other
		/// and the file is loaded only once.
		/// </summary>
		private int VendorId
		{
			get
			{
				if (!_nnVendorId.HasValue)
				{
					_nnVendorId = Common.GetDeviceRepository(_env).LoadVendorDescription(this.Path.ExtractedLocalPath).VendorId;
				}

				System.Diagnostics.Debug.Assert(_nnVendorId.HasValue);
				return _nnVendorId.Value;
			}
		}
		private string GetVendorPath(int nVendorId)
		{
			Uri locationUrl = new Uri(Common.GetDeviceRepository(_env).Sources[0].LocationUrl);
						
			string vendorDir = locationUrl.LocalPath;
			vendorDir = System.IO.Path.Combine(vendorDir, "Additional");
			vendorDir = System.IO.Path.Combine(vendorDir, "Vendors");
			vendorDir = System.IO.Path.Combine(vendorDir, nVendorId.ToString(CultureInfo.InvariantCulture));
			return System.IO.Path.Combine(vendorDir, "vendor.xml");
		}
		#endregion
		#region AbstractDataItem Members

		/// <summary>
		/// Vendor import never asks for elevated rights.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
	        return false;
		}

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			//do not include the vendor description itself in the option protection
			return false;
		}

		#endregion
	}
}
