/*
 * Adds a bundle overload that also receives all visualization elements in a dictionary keyed by
 * string.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITypeNodeCollector4 : ITypeNodeCollector3 {
		IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement, IVisualisationIEC visualisation, IVisualObject visualObject, Dictionary<string, IVisualElementIEC> htAllVisualisationElements);
    }
}
