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
	/// This GUID is the ParentDeviceCategory of the IODD 1.0.1, IODD 1.1 and SIO categories.
	/// Changing it detaches all three.
	/// </summary>
	[TypeGuid("{1BB76EB1-E7AB-46A8-9E5D-FB1D71A79264}")]
	public class IOLinkDeviceCategory : IDeviceCategory
	{
		#region Properties

		// the category-identifier
		public int Category
		{
			get
			{
				// -1 is returned instead of a Constants value. The concrete device kinds are the
				// child categories that point at this class's GUID.
				return -1;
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
				return Strings.IOLink_Devices;
			}
		}

		public string Description
		{
			get
			{
				return Strings.IOLink_Devices;
			}
		}

		//get the category-icons from embedded resources
		public Icon LargeIcon
		{
			get
			{
				// These icons are shared with the master and SIO categories.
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
