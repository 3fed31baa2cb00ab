/*
 * Defines a category under ModbusCategory that shows the Modbus small icon; everything else comes
 * from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{B1C26D82-A8C6-47d5-9D31-E4E169C8687A}")]
	public class ModbusTCPSlaveCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 89 follows the TCP master's 88, while the TCP slave device category uses 115 instead.
		/// </summary>
		public ModbusTCPSlaveCategory()
			: base(89) { }		
		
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
