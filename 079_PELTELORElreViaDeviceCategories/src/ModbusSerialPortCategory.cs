/*
 * Defines a category under ModbusCategory that reuses the Modbus small icon; the rest comes from
 * AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{4B535B87-160A-4fac-972C-787D1E3616B3}")]
	public class ModbusSerialPortCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 92 sits between the serial slave's 91 and the serial device's 94.
		/// </summary>
		public ModbusSerialPortCategory()
			: base(92) { }		
		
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
