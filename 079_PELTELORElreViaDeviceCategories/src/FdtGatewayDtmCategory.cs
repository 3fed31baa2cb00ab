/*
 * Defines a category under FdtCategory that reuses the Fdt small icon; all other members come from
 * AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{72205321-9752-457d-A248-AF53BB287D8D}")]
	public class FdtGatewayDtmCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 4056 lies between the communication (4055) and device (4057) Fdt categories.
		/// </summary>
		public FdtGatewayDtmCategory()
			: base(4056) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return FdtCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Fdt_Small.ico"); 
			}
		}
	}
}
