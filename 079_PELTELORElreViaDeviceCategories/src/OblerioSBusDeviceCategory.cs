/*
 * Defines a category placed directly under FieldbusDeviceCategory, with its own OblerioSBus small
 * icon; the other members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{CE1739E1-D2A2-4341-96FD-04C4C4EA0CBA}")]
	public class OblerioSBusDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// Passes 140 to the base; no other category here uses that number.
		/// </summary>
		public OblerioSBusDeviceCategory()
			: base(140) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return FieldbusDeviceCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.OblerioSBus_Small.ico"); 
			}
		}
	}
}
