/*
 * Defines a category under ASiCategory that shares the ASi small icon; its other members come from
 * AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{198F484A-5EA4-4e9b-95EA-B6EBAA231B1E}")]
	public class ASiMasterCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// No other category here passes 130 to the base; ASiSlaveCategory uses the next value,
		/// 131.
		/// </summary>
		public ASiMasterCategory()
			: base(130) { }		
		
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
