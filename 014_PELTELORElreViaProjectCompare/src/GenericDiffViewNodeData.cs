using System.Xml;
using System.Drawing;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Data used in rendering GenericDiffViewNodes.
	/// </summary>
	internal class GenericDiffViewNodeData
	{
		/// <summary>
		/// Null on the empty side of an added or deleted row. The colour and font fields are still
		/// set for that side.
		/// </summary>
		internal readonly XmlNode	Node;
		internal readonly Color		ForeColor;
		internal readonly Color		BackColor;
		internal readonly FontStyle	FontStyle;

		/// <summary>
		/// Initializes a new instance of GenericDiffViewNodeData.
		/// </summary>
		/// <param name="node">The node the data is associated with.</param>
		/// <param name="foreColor">The foreground color.</param>
		/// <param name="backColor">The background color.</param>
		/// <param name="fontStyle">The font style.</param>
		internal GenericDiffViewNodeData(XmlNode node, Color foreColor, Color backColor, FontStyle fontStyle)
			: base()
		{
			this.Node = node;
			this.ForeColor = foreColor;
			this.BackColor = backColor;
			this.FontStyle = fontStyle;
		}
	}
}
