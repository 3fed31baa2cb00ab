/*
 * Describes the fieldbus category that ASiCategory, ModbusCategory, EthernetIPCategory and several
 * others name as their parent. It returns Guid.Empty as its own parent and null for both icons,
 * and reads its name and description from the Fieldbus_ resource keys on each get.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{8c798324-0957-4afd-8dd6-8d2d0752322d}")]
	public class FieldbusDeviceCategory : IDeviceCategory
	{
		/// <summary>
		/// Every child's ParentDeviceCategory returns this field, so it must match the attribute.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{8c798324-0957-4afd-8dd6-8d2d0752322d}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Fieldbus_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Fieldbus_Name"); }
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public int Category
		{
			get { return -1; ; }
		}

		#endregion
	}
}
