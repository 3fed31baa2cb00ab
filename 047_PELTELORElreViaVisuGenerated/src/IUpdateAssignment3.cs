/*
 * Adds the shorter Initialize that the obsolete IUpdateAssignment2 overload points to; it drops
 * that overload's Guid and takes visualization data instead.
 */
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IUpdateAssignment3 : IUpdateAssignment2 {
		void Initialize(long lId, object value, string stCompletePath, IVisualizationData visualizationData, bool bExpressionAllowed, long lSourcePosition, string stType);
	}
}
