/*
 * Defines a category with Guid.Empty as its parent, the same as FieldbusDeviceCategory, that
 * borrows the SoftMotion small icon; the other members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{C142DE4D-DE5C-4677-8C72-15833D1E9897}")]
	public class DriveCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 4099 is the largest number any category here passes to the base.
		/// </summary>
		public DriveCategory()
			: base(4099) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return System.Guid.Empty; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.SoftMotion_Small.ico"); 
			}
		}
	}
}
