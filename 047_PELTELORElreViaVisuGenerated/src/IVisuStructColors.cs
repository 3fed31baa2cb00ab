/*
 * Color data whose only member returns a deep copy typed as plain object, so callers must cast it
 * to use it as a typed value.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)4300)]	
	public interface IVisuStructColors
	{
		object __getDeepCopy(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}
}
