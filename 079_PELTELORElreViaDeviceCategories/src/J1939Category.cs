/*
 * Describes a device category placed under FieldbusDeviceCategory. Name and description are looked
 * up under the J1939_ resource keys on each get, the small icon comes from the SAE_Small resource
 * rather than one named after the class, and the large icon is null.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{509AEF88-034F-434a-9C9E-FB00DF2AEEA2}")]
	public class J1939Category : IDeviceCategory
	{
		/// <summary>
		/// Same GUID as the attribute; keep both equal when editing.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{509AEF88-034F-434a-9C9E-FB00DF2AEEA2}");
  		#region IChildListCategory Members

		public System.Guid ParentDeviceCategory
		{
			get { return FieldbusDeviceCategory.TYPEGUID; }
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return null; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "J1939_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "J1939_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.SAE_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
