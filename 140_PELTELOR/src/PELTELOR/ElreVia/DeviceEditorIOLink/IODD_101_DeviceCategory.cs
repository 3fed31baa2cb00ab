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
	/// This GUID must stay distinct from the IODD 1.1 and SIO categories, which share the same
	/// parent.
	/// </summary>
	[TypeGuid("{bb5c045b-4797-4cf2-be21-cb0197cebe88}")]
	public class IODD_101_DeviceCategory : IDeviceCategory
	{
		#region Properties

		// the category-identifier
		public int Category
		{
			get
			{
				return Constants.CT_IOLINK_DEVICE_101;
			}
		}

		// interface-implementation: the guid of the parent deviceCategory, this category appears under
		public Guid ParentDeviceCategory
		{
			get
			{
				// This must equal the TypeGuid of IOLinkDeviceCategory, so that this category is
				// listed under "IO-Link devices".
				return new Guid("1BB76EB1-E7AB-46A8-9E5D-FB1D71A79264");
			}
		}

		string IDeviceCategory.Name
		{
			get
			{
				// Name and Description return the same localized text.
				return Strings.IODD_101;
			}
		}

		public string Description
		{
			get
			{
				return Strings.IODD_101;
			}
		}

		//get the category-icons from embedded resources
		public Icon LargeIcon
		{
			get
			{
				// Only the IODD 1.0.1 category uses these icons.
				return Resources.ResourceManager.GetIconFromResource("Resources.IODD_101_large.ico");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return Resources.ResourceManager.GetIconFromResource("Resources.IODD_101_small.ico");
			}
		}

		#endregion
	}
}
