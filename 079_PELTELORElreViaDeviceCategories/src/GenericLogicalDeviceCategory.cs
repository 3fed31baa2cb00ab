/*
 * Defines a category under LogicalDeviceCategory that returns no small icon; everything else is
 * inherited from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{5AE03355-98F1-4e94-BC40-492474941B12}")]
	public class GenericLogicalDeviceCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 150 is the lowest of the three logical category numbers.
		/// </summary>
		public GenericLogicalDeviceCategory()
			: base(150) { }		
		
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
