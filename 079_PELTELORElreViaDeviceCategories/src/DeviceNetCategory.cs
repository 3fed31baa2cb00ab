/*
 * Describes a device category placed directly under FieldbusDeviceCategory, with its name and
 * description read from the string resources on each get under the DeviceNet_ keys, and no large
 * icon.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{72FB8492-238F-43ee-8646-937FB22D5DAE}")]
	public class DeviceNetCategory : IDeviceCategory
	{
		/// <summary>
		/// Duplicates the attribute's value so other code can refer to this category through the
		/// field; keep both equal.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{72FB8492-238F-43ee-8646-937FB22D5DAE}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "DeviceNet_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "DeviceNet_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				// Shares the small icon resource with EthernetIPCategory.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.EthernetIP_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
