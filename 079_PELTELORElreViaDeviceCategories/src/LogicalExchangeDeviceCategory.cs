/*
 * Defines a category under LogicalDeviceCategory that supplies no small icon; the other members
 * come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{03EB889A-541D-4e29-8B1F-AA9C52F04FE4}")]
	public class LogicalExchangeDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 152 is the highest of the three logical category numbers.
		/// </summary>
		public LogicalExchangeDeviceCategory()
			: base(152) { }		
		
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
