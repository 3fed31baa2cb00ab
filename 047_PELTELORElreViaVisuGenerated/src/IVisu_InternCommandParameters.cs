/*
 * Command parameters with two write-only slots, each settable as long or object. C# picks the
 * overload by static type, so Set_dwparam1(5L) calls the long version and a boxed value calls the
 * object version.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)3800)]
	public interface IVisu_InternCommandParameters
	{
		void Set_dwparam1(long dwparam1);
		void Set_dwparam1(object dwparam1);
		void Set_dwparam2(long dwparam2);
		void Set_dwparam2(object dwparam2);
	}
	
}
