/*
 * Defines a category under EthernetIPCategory using the shared EthernetIP small icon; everything
 * else is inherited from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{ABFC0ED0-DB7F-41b8-AD42-760071136F82}")]
	public class EthernetIPModulCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 102 follows EthernetIPSlaveCategory's 101, while EthernetIPSlaveDeviceCategory uses 120.
		/// </summary>
		public EthernetIPModulCategory()
			: base(102) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return EthernetIPCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.EthernetIP_Small.ico"); 
			}
		}
	}
}
