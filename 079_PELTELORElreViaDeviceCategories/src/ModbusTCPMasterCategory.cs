/*
 * Defines a category under ModbusCategory using the shared Modbus small icon; the remaining
 * members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{3A0BC8AD-B84A-49f3-B3DC-4A021EAA5E59}")]
	public class ModbusTCPMasterCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 88 is the lowest Modbus number; the TCP slave uses 89 and the TCP slave device 115.
		/// </summary>
		public ModbusTCPMasterCategory()
			: base(88) { }		
		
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
