/*
 * Defines a category under ModbusCategory with the Modbus small icon shared by its siblings; the
 * other members are inherited from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{1E216387-CD21-43a1-966B-282BE2DD2876}")]
	public class ModbusSerialSlaveCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 91 follows the serial master's 90, and no other category here uses it.
		/// </summary>
		public ModbusSerialSlaveCategory()
			: base(91) { }		
		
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
