/*
 * Describes a device category placed under FieldbusDeviceCategory, which ASiMasterCategory and
 * ASiSlaveCategory in turn name as their parent. Name and description are fetched from the string
 * resources on each get, keyed with the ASi_ prefix, and only a small icon is provided.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{ABE23532-3F0B-45bf-863C-6ACF62A9E530}")]
	public class ASiCategory : IDeviceCategory
	{
		/// <summary>
		/// Repeats the attribute's value; the child categories return this field as their parent,
		/// so keep both in step.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{ABE23532-3F0B-45bf-863C-6ACF62A9E530}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "ASi_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "ASi_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.ASi_Small.ico");
			}
		}

		public int Category
		{
			get { return -1; ; }
		}

		#endregion
	}
}
