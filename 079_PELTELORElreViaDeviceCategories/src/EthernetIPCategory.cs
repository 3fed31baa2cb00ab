/*
 * Describes a device category under FieldbusDeviceCategory that is itself the parent of
 * EthernetIPModulCategory, EthernetIPSlaveCategory and EthernetIPSlaveDeviceCategory. Its strings
 * come from resources under the EthernetIP_ keys on each get, and only a small icon is given.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{C77BBD93-FA03-489d-81B4-DD65B3A128D0}")]
	public class EthernetIPCategory : IDeviceCategory
	{
		/// <summary>
		/// The three child categories return this field as their parent, so it must equal the
		/// attribute's GUID.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{C77BBD93-FA03-489d-81B4-DD65B3A128D0}");
  		#region IChildListCategory Members

		public System.Guid ParentDeviceCategory
		{
			get { return FieldbusDeviceCategory.TYPEGUID; }
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return null; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "EthernetIP_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "EthernetIP_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.EthernetIP_Small.ico");
			}
		}

		public int Category
		{
			// Fixed at -1, whereas the EthernetIP subcategories hand positive numbers to
			// AbstractDeviceCategory.
			get { return -1; ; }
		}

		#endregion
	}
}
