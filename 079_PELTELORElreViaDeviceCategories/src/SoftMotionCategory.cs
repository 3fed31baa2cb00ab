/*
 * Describes a category with no parent (Guid.Empty), so it stands beside FieldbusDeviceCategory and
 * LogicalDeviceCategory rather than under them. Name and description come from the SoftMotion_
 * resource keys on each get, and DriveCategory shares its small icon.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{5735B7D0-1AB9-4f41-A2CA-07B12E1D078F}")]
	public class SoftMotionCategory : IDeviceCategory
	{
		/// <summary>
		/// Repeats the attribute's GUID; keep both values the same.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{5735B7D0-1AB9-4f41-A2CA-07B12E1D078F}");
  		#region IChildListCategory Members

		public System.Guid ParentDeviceCategory
		{
			get { return Guid.Empty; }
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return null; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "SoftMotion_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "SoftMotion_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.SoftMotion_Small.ico");
			}
		}

		public int Category
		{
			// Fixed at -1, as in every IDeviceCategory implementation here.
			get { return -1;; }
		}

		#endregion
	}
}
