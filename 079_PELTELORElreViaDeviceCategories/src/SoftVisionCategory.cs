/*
 * Defines a category that overrides nothing, so its parent and icons come from
 * AbstractDeviceCategory.
 */
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCategories
{	
	[TypeGuid("{90CF1A1B-9545-4b2c-9A7D-223C23161701}")]
	public class SoftVisionCategory : AbstractDeviceCategory
	{
		public SoftVisionCategory()
			: base(2048) { }		
	}
}
