/*
 * Defines a category under FdtCategory that shares the Fdt small icon with its two siblings; the
 * other members are inherited from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{8A5971AC-5361-4883-99A2-E4B133C7B87C}")]
	public class FdtDeviceDtmCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// Passes 4057, the highest of the three Fdt category numbers.
		/// </summary>
		public FdtDeviceDtmCategory()
			: base(4057) { }		
		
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
