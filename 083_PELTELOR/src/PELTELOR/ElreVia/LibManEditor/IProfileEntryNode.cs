using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Denotes items in tree nodes representing profile entries
	/// (<see cref="ILibraryProfileEntry"/>)
	/// </summary>
	internal interface IProfileEntryNode : ITreeTableNode
	{
		/// <summary>
		/// The entry this node represents
		/// </summary>
		ILibraryProfileEntry Entry { get; }
	}
}
