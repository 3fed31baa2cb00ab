/*
 * Defines a category under ASiCategory, alongside ASiMasterCategory, with the same small icon; the
 * remaining members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{C9C8E1C1-2E30-4ca8-9492-26D5F348E326}")]
	public class ASiSlaveCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// Passes 131 to the base, one above ASiMasterCategory's 130; no other category here uses
		/// it.
		/// </summary>
		public ASiSlaveCategory()
			: base(131) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return ASiCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.ASi_Small.ico"); 
			}
		}
	}
}
