/*
 * Defines a category under ModbusCategory with the shared Modbus small icon; all else is inherited
 * from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{7E2DDA4F-B35B-4ce5-8816-43E91EE6CD54}")]
	public class ModbusSerialMasterCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 90 is the lowest of the serial Modbus numbers; the serial slave uses 91 and the serial
		/// port 92.
		/// </summary>
		public ModbusSerialMasterCategory()
			: base(90) { }		
		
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
