/*
 * Defines a category under EthernetIPCategory, next to the slave and module categories, with the
 * EthernetIP small icon; the rest is inherited from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{4C8D754E-8DD4-49f1-BAF8-6342B83721C7}")]
	public class EthernetIPSlaveDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// Passes 120 to the base, set apart from the 101 and 102 used by its siblings.
		/// </summary>
		public EthernetIPSlaveDeviceCategory()
			: base(120) { }		
		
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
