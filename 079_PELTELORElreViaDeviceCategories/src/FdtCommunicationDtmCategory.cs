/*
 * Defines a category whose parent is FdtCategory.TYPEGUID and whose small icon is the shared Fdt
 * resource; the remaining members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{EC42EC8B-8CDC-4650-9C89-A9E45B987376}")]
	public class FdtCommunicationDtmCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// 4055 is the lowest of the three Fdt category numbers, followed by 4056 and 4057.
		/// </summary>
		public FdtCommunicationDtmCategory()
			: base(4055) { }		
		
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
