/*
 * Describes a device category placed directly under FieldbusDeviceCategory. Its name and
 * description are looked up in the string resources on every get under the CANopen_ keys, the
 * small icon is loaded from an embedded resource path, and no large icon is supplied.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{AAB7FC26-D5C3-40e7-8E73-30032D3B553C}")]
	public class CANopenCategory : IDeviceCategory
	{
		/// <summary>
		/// Same value as the TypeGuid attribute above; keep the two identical if either changes.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{AAB7FC26-D5C3-40e7-8E73-30032D3B553C}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "CANopen_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "CANopen_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.CANopen_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
