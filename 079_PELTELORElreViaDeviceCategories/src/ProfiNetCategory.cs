/*
 * Describes a category under FieldbusDeviceCategory whose name and description are read on each
 * get from resource keys prefixed ProfiNetIO_, not ProfiNet_, so renaming the class does not
 * change the lookup. Only a small icon is supplied.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{
	[TypeGuid("{9774C22E-C5A3-4cec-A32C-885B3EAB1AF8}")]
	public class ProfiNetCategory : IDeviceCategory
	{
		/// <summary>
		/// Equal to the attribute value above; keep the two in step.
		/// </summary>
		internal static readonly Guid TYPEGUID = new Guid("{9774C22E-C5A3-4cec-A32C-885B3EAB1AF8}");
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "ProfiNetIO_Desc"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "ProfiNetIO_Name"); }
		}
		

		public System.Drawing.Icon SmallIcon
		{
			get 
			{
				// The icon resource also uses the ProfiNetIO prefix.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceCategories.Resources.ProfiNetIO_Small.ico");
			}
		}

		public int Category
		{
			get { return -1;; }
		}

		#endregion
	}
}
