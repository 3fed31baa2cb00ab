using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
 	/// <summary>
	/// Specifies an Assignmenttype
	/// </summary>
	internal enum AssignmentType
	{
		/// <summary>
		/// Assignment for initializing a visual element
		/// </summary>
		Initialize,
		/// <summary>
		/// Assignment for updating a visual element
		/// </summary>
		Update
	}
}
