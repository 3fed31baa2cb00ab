/*
 * Category object of transition attributes; it only supplies the key prefix that
 * AbstractAttribute's Title and Description use to look up localized text.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Implements the category object of transition attributes.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{679ADACF-F2A4-4167-A3F7-D21CFC5D451F}")]
	public class SFCAttributeCategory : AbstractAttribute, ISFCAttributeCategory
	{
		public override string StringIdPrefix
		{
			get { return SFCAttributeFactory.TOKEN_CATEGORY; }
		}
	}
}
