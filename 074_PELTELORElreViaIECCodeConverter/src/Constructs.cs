#region Using directives

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// Defines the delegate used to add special initialization statements to a variable.
	/// </summary>
	[ReleasedDelegate]
	public delegate string Finalization(IConverterContext converterContext);
}
