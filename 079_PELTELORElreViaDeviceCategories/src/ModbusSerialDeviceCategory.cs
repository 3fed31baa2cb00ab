/*
 * Defines a category under ModbusCategory using the shared Modbus small icon; members not
 * overridden here come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{7D663CAE-6880-4056-840B-C2D410FC1DC6}")]
	public class ModbusSerialDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 94 is the highest of the serial Modbus numbers, coming after 90, 91 and 92.
		/// </summary>
		public ModbusSerialDeviceCategory()
			: base(94) { }		
		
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
