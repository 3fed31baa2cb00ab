/*
 * Holds the immutable icon, text, detail text, tooltip and font style that a row's first column
 * shows, as returned by GetPrimaryNodeData and read by GetToolTipText.
 */
namespace PELTELOR.ElreVia.LibManEditor
{
	using System.Drawing;


	internal class LibraryBrowserPrimaryNodeData
	{
		internal Icon Icon
		{
			get;
			private set;
		}

		internal string Text
		{
			get;
			private set;
		}

		internal string DetailText
		{
			get;
			private set;
		}

		internal string ToolTipText
		{
			get;
			private set;
		}

		internal FontStyle FontStyle
		{
			get;
			private set;
		}


		internal LibraryBrowserPrimaryNodeData(Icon icon, string text, string detailText, string toolTipText, FontStyle fontStyle)
		{
			this.Icon = icon;
			this.Text = text;
			this.DetailText = detailText;
			this.ToolTipText = toolTipText;
			this.FontStyle = fontStyle;
		}
	}
}
