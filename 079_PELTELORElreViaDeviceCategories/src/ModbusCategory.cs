/*
 * Describes a category under FieldbusDeviceCategory that seven Modbus serial and TCP categories
 * name as their parent. Name and description are read from the Modbus_ resource keys on every get,
 * and the Modbus small icon is shared with those children.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{1576EB36-7E49-400e-9BA2-919CDFACE5C0}")]
	public class ModbusCategory : IDeviceCategory
	{
		/// <summary>
		/// Returned as the parent by each Modbus subcategory, so keep it equal to the attribute.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{1576EB36-7E49-400e-9BA2-919CDFACE5C0}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Modbus_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Modbus_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Modbus_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
