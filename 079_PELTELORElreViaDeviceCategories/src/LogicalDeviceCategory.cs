/*
 * Describes a category with no parent (Guid.Empty) and no icons, which
 * GenericLogicalDeviceCategory, GeneratedLogicalDeviceCategory and LogicalExchangeDeviceCategory
 * name as their parent. Its name and description come from the LogicalDevice_ resource keys.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{899FA328-350A-4921-80C5-8FBB4A661FF0}")]
	public class LogicalDeviceCategory : IDeviceCategory
	{
		/// <summary>
		/// The three logical subcategories return this field, so it must match the attribute value.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{899FA328-350A-4921-80C5-8FBB4A661FF0}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "LogicalDevice_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "LogicalDevice_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				return null;
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
