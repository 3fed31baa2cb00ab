/*
 * Defines one of three categories under EthernetIPCategory, all sharing the EthernetIP small icon;
 * the other members come from AbstractDeviceCategory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{FACE6A46-703C-4483-8085-0D11E7827ABE}")]
	public class EthernetIPSlaveCategory : AbstractDeviceCategory
	{
		/// <summary>
		/// Hands 101 to the base, the lowest value among the EthernetIP subcategories.
		/// </summary>
		public EthernetIPSlaveCategory()
			: base(101) { }		
		
		public override System.Guid ParentDeviceCategory
		{
			get { return EthernetIPCategory.TYPEGUID; }
		}
		
		public override System.Drawing.Icon SmallIcon
		{
			get 
			{ 
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.EthernetIP_Small.ico"); 
			}
		}
	}
}
