/*
 * Describes a category placed under FieldbusDeviceCategory, with its name and description taken
 * from the Sercos3_ resource keys and no large icon.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{C4D9F02C-F7B6-4e59-9F33-D2CD4E561ED9}")]
	public class Sercos3Category : IDeviceCategory
	{
		/// <summary>
		/// Matches the attribute GUID; keep them identical.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{C4D9F02C-F7B6-4e59-9F33-D2CD4E561ED9}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Sercos3_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "Sercos3_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				// The icon resource is named sercos_Small.ico, lower-case and without the 3, so it
				// does not follow the Sercos3_ string key prefix.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.sercos_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
