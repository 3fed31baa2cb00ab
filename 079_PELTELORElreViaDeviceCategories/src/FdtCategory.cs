/*
 * Describes one device category to the engine, placed under the fieldbus category, with its name
 * and description read from string resources and its small icon from an embedded icon resource.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
	
namespace PELTELOR.ElreVia.DeviceCategories
{
	#region IDeviceCategory Member
	[TypeGuid("{862B301C-8BB5-432e-82C0-7F13F3CC30CB}")]
	public class FdtCategory : IDeviceCategory
	{
		/// <summary>
		/// Holds the same value as the TypeGuid attribute, so both identify this category.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{862B301C-8BB5-432e-82C0-7F13F3CC30CB}");

		#region IDeviceCategory Members

		public Guid ParentDeviceCategory
		{
			// The parent is given by the fieldbus category's GUID, not by an object reference.
			get { return FieldbusDeviceCategory.TYPEGUID; }
		}
        public Icon LargeIcon
		{
			// No large icon is supplied, so callers receive null.
			get { return null; }
		}
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"Fdt_Desc"); }
		}
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"Fdt_Name"); }
		}
        public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Fdt_Small.ico"); }
		}
		public int Category
		{
			get { return -1; }
		}
		#endregion //IDeviceCategory  Member
	}
	#endregion //IDeviceCategory
}
