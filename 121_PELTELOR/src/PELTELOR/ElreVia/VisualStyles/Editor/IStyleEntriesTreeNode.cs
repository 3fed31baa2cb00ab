using PELTELOR.ElreVia.Controls;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	/// <summary>
	/// Interface for StyleEntriesTreeNode and derived class StyleEntriesTreeSummaryNode.
	/// The node can be presented in a tree.
	/// </summary>
	internal interface IStyleEntriesTreeNode : IEnumerable<IStyleEntriesTreeNode>
	{
		/// <summary>
		/// Retrieves the name presented in the tree or index column of the tree by callback
		/// methods.
		/// </summary>
		string NodeName { get; }
		/// <summary>
		/// Gets a reference to the StyleDataEntry of the hosting node.
		/// </summary>
		StyleDataEntry Entry { get; }

		/// <summary>
		/// How value and index are applied is defined by the implementing node classes.
		/// </summary>
		void SetNameToken(string value, int index);
	}
}
