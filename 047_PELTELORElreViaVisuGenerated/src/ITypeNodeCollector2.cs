/*
 * Adds an Initialize that supplies the factory arguments, search algorithms, visualization and
 * three processor delegates, a tree overload returning a single array, and a per-element bundle
 * overload.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITypeNodeCollector2 : ITypeNodeCollector {
		void Initialize(IVisualisationFactoryCreateArguments createArguments, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2, IVisualisationIEC visualisationIec, IDynamicArrayProcessorDelegate dynamicArrayProcessorDelegate, IVisualizationNodeProcessorDelegate visualizationNodeProcessorDelegate, IComplexElementCallProcessorDelegate complexElementCallProcessorDelegate);
		/// <summary>
		/// Returns only one array, unlike the inherited tree overload, which splits initialize and
		/// update assignments into two out parameters.
		/// </summary>
		IAssignment[] CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition);
		[Obsolete("No longer used. Replaced by ITypeNodeCollector3.CollectAssignments(IVisualisationElement, IVisualisationIEC, IVisualObject)")]
		IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement);
	}
}
