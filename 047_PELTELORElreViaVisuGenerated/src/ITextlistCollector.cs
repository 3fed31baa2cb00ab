/*
 * Returns the text list objects for a searching project as an array, in the order they are to be
 * searched.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITextlistCollector {
		ITextListObject[] GetTextlistsInSearchOrder(int iSearchingProject);
	}
}
