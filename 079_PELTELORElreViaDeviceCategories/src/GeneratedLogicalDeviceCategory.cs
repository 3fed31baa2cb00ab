/*
 * Defines a category under LogicalDeviceCategory with no small icon; the other members come from
 * AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{94E77E39-D6B4-4f06-9F1A-25098510DFD2}")]
	public class GeneratedLogicalDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 151 falls between the generic (150) and exchange (152) logical categories.
		/// </summary>
		public GeneratedLogicalDeviceCategory()
			: base(151) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return LogicalDeviceCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return null;
			}
		}
	}
}
