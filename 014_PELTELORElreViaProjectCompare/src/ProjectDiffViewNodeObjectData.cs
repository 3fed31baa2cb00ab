/*
 * Carries what a name cell in column 0 or 2 displays: the icon, text, foreground and background
 * colors, and font style, all set once in the constructor into readonly fields.
 */
using System.Drawing;

namespace PELTELOR.ElreVia.ProjectCompare
{
	class ProjectDiffViewNodeObjectData
	{
		internal ProjectDiffViewNodeObjectData(
			Image image,
			string stName,
			Color foreColor,
			Color backColor,
			FontStyle fontStyle)
		{
			Image = image;
			Name = stName;
			ForeColor = foreColor;
			BackColor = backColor;
			FontStyle = fontStyle;
		}
		
		internal readonly Image Image;
		internal readonly string Name;
		internal readonly Color ForeColor;
		internal readonly Color BackColor;
		internal readonly FontStyle FontStyle;
	}
}
