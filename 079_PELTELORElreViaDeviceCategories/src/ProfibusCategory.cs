/*
 * Describes a category placed directly under FieldbusDeviceCategory. Name and description are read
 * from the Profibus_ resource keys each time they are asked for, the small icon comes from an
 * embedded resource, and the large icon is null.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{18d3c2db-0c47-4058-95f3-463b4b813259}")]
	public class ProfibusCategory : IDeviceCategory
	{
		/// <summary>
		/// The lower-case GUID text is identical to the attribute; System.Guid parses either case
		/// to the same value.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{18d3c2db-0c47-4058-95f3-463b4b813259}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Profibus_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Profibus_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.Profibus_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
