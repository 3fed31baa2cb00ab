using System;
using System.Drawing;

// standard import of PELTELOR assemblies
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
// import the namespace of the resource-file to import language dependent text
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// The IOLinkDeviceCategory declares the same parent GUID, so the master and device categories
	/// appear side by side under it.
	/// </summary>
	[TypeGuid("{d3bc7a03-99cc-4446-9d8f-d1f6fc03eb5e}")]
	public class IOLinkCategory : IDeviceCategory
	{
		#region Properties

		// the category-identifier
		public int Category
		{
			get
			{
				// This identifier is what distinguishes the master from the device categories,
				// which all return their own Constants value.
				return Constants.CT_IOLINK_MASTER;
			}
		}

		// interface-implementation: the guid of the parent deviceCategory, this category appears under
		public Guid ParentDeviceCategory
		{
			get
			{
				return new Guid("8c798324-0957-4afd-8dd6-8d2d0752322d");
			}
		}

		string IDeviceCategory.Name
		{
			get
			{
				// Name and Description return the same localized text.
				return Strings.IOLink_Master;
			}
		}

		public string Description
		{
			get
			{
				return Strings.IOLink_Master;
			}
		}

		//get the category-icons from embedded resources
		public Icon LargeIcon
		{
			get
			{
				// These icons are shared with the device group and SIO categories.
				return Resources.ResourceManager.GetIconFromResource("Resources.IO-Link_large.ico");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return Resources.ResourceManager.GetIconFromResource("Resources.IO-Link_small.ico");
			}
		}

		#endregion
	}
}
