using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Tracker for the hovered tree table node in a NavigatorControl instance.
	/// </summary>
	internal interface IHoveredNodeTracker
	{
		/// <summary>
		/// Gets the hovered node.
		/// </summary>
		ITreeTableNode HoveredNode { get; }

		/// <summary>
		/// Sets the hovered node.
		/// </summary>
		/// <param name="hoveredNode">The hovered node to set.</param>
		/// <returns>Whether the node has changed as a result of the operation.</returns>
		bool SetHoveredNode(ITreeTableNode hoveredNode);
	}
}
