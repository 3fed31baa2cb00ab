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
	/// This GUID must stay distinct from the IODD 1.0.1 and 1.1 categories, which share the same
	/// parent.
	/// </summary>
	[TypeGuid("{7d966650-d002-4def-869e-8f9c448e2162}")]
	public class IOLINK_SIO_DeviceCategory : IDeviceCategory
	{
		#region Properties

		// the category-identifier
		public int Category
		{
			get
			{
				return Constants.CT_IOLINK_SIO;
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
				// Unlike the other categories, Name and Description use different texts.
				return Strings.SIO;
			}
		}

		public string Description
		{
			get
			{
				return Strings.SIODesc;
			}
		}

		//get the category-icons from embedded resources
		public Icon LargeIcon
		{
			get
			{
				// These icons are shared with the master category.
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
