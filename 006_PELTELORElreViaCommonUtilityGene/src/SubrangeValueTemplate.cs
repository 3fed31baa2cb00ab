using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Default implementation for IGenericValueTemplate for the specific extension 
	/// for IEC16131-3 subrange type declaration and uses this objects directly as value.
	/// </summary>
	[TypeGuid("{A2DFF4B8-4F31-447b-9D12-1BA1A80D2108}"),StorageVersion("3.3.0.0")]
	public class SubrangeValueTemplate : ValueTemplate, ISubrangeValueTemplate
	{
		/// <summary>
		/// The lower value of the range
		/// </summary>
		[DefaultSerialization("Lower"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected long _lLower;
		/// <summary>
		/// The upper value of the range
		/// </summary>
		[DefaultSerialization("Upper"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected long _lUpper;

		/// <summary>
		/// Default Ctor with lower = upper = 0
		/// </summary>
		public SubrangeValueTemplate()
		{
		}

		#region ISubrangeValueTemplate Members

		/// <summary>
		/// The lower value of the range
		/// </summary>
		public long LowerBound
		{
			get
			{
				return _lLower;
			}
			set
			{
				// The bounds are copied into each SubrangeValue when it is created. Changing them
				// later does not affect values that already exist.
				_lLower = value;
			}
		}

		/// <summary>
		/// The upper value of the range
		/// </summary>
		public long UpperBound
		{
			get
			{
				return _lUpper;
			}
			set
			{
				// The order of the bounds is not checked. SubrangeValue.Validate treats both as
				// inclusive limits.
				_lUpper = value;
			}
		}

		#endregion
	}


}
