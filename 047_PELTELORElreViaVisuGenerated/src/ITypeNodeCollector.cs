/*
 * Collects initialize and update assignments from type nodes and returns both arrays through out
 * parameters; one overload starts from a parent node, the other from a whole tree.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITypeNodeCollector {
		void CollectAssignments(ITypeNode parentNode, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments);

		void CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments);
	}
}
