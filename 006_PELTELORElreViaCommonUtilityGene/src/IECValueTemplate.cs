using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// This is a default implementation for IGenericTemplate for types
	/// defined as IEC-16131-3 types, int as example.
	/// </summary>
	[TypeGuid("{7576F34D-6CAF-4414-8B41-4E49665080E3}"),StorageVersion("3.3.0.0")]
	public class IECValueTemplate : ValueTemplate, IIECValueTemplate
	{
		/// <summary>
		/// Default ctor
		/// </summary>
		public IECValueTemplate()
		: base()
		{
		}
	}
}
