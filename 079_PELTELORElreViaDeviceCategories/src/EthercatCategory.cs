/*
 * Describes a device category that sits under FieldbusDeviceCategory. Name and description come
 * from the string resources under the Ethercat_ keys, looked up again on every get, and the small
 * icon comes from an embedded resource; the large icon is null.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{0aba1613-054f-4e22-b9cf-880dcc3965c8}")]
	public class EthercatCategory : IDeviceCategory
	{
		/// <summary>
		/// Copies the TypeGuid attribute text exactly; System.Guid parses hex digits in either case
		/// to the same value.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{0aba1613-054f-4e22-b9cf-880dcc3965c8}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Ethercat_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Ethercat_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Ethercat_Small.ico");
			}
		}

		public int Category
		{
			get { return -1; ; }
		}

		#endregion
	}
}
