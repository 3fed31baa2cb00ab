/*
 * Defines a category placed directly under the fieldbus root that uses the NetworkAdapter icon;
 * members not overridden here come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{B29B026F-7B19-4084-8D14-E50C852F9184}")]
	public class EthernetAdapterCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// The number 110 handed to the base is not used by any other category here.
		/// </summary>
		public EthernetAdapterCategory()
			: base(110) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			// Sits directly under the Fieldbus root, like OblerioSBusDeviceCategory.
			get { return FieldbusDeviceCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.NetworkAdapter.ico"); 
			}
		}
	}
}
