/*
 * Adds a bundle overload that also takes the visualization and visual object, and a tree overload
 * that also takes a web visualization XML generator.
 */
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITypeNodeCollector3 : ITypeNodeCollector2 {
		IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement, IVisualisationIEC visualisation, IVisualObject visualObject);
		/// <summary>
		/// Has the same out parameters as the inherited tree overload, with the generator appended
		/// last.
		/// </summary>
		void CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments, IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator);
	}
}
