/*
 * Defines a category under ModbusCategory with the Modbus small icon; members not overridden here
 * come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{E103CE9E-383D-4890-9C20-5718D5804187}")]
	public class ModbusTCPSlaveDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 115 stands apart from the 88 and 89 used by the other TCP categories.
		/// </summary>
		public ModbusTCPSlaveDeviceCategory()
			: base(115) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return ModbusCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Modbus_Small.ico"); 
			}
		}
	}
}
