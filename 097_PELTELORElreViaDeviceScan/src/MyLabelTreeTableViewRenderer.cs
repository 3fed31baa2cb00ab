/*
 * Renderer for the scan tree that colours and styles each cell from the ScannedDevice flags. It
 * draws each cell as one line of text cut to 4096 characters, and adds a drop-down arrow in the
 * type column when several descriptions exist. NormalString is one shared instance, which
 * DeviceScanModel uses for both of its columns.
 */
namespace PELTELOR.ElreVia.DeviceScan {
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

class MyLabelTreeTableViewRenderer : LabelTreeTableViewRenderer {
	public MyLabelTreeTableViewRenderer(bool bPathEllipses) : base(bPathEllipses) { }

	/// <summary>
	/// Each call returns a new brush; DrawCell disposes it through its using block.
	/// </summary>
	protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
	{
		DeviceScanNode scannode = node.View.GetModelNode(node) as DeviceScanNode;
		if (nColumnIndex < 2 && scannode != null) {
			// With comparison on, name and type turn red on a device error or mismatch and green
			// when the device matches.
			if (scannode.ItemData.bShowDifferencesActive)
			{
				if (scannode.ItemData.bDeviceError || false == scannode.ItemData.bDeviceIsEqual)
					return new SolidBrush(Color.Red);
				else if (scannode.ItemData.bDeviceIsEqual)
					return new SolidBrush(Color.Green);
			}
			// Also used when comparison is off: a very light shade of the view's fore colour.
			return new SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
		} else if (scannode != null) {
			// additional parameters
			if (scannode.ItemData.AdditionalParams != null) {
				foreach (DeviceScanAdditionalParameters p in scannode.ItemData.AdditionalParams) {
					if (p.nColumnIndex == nColumnIndex && scannode.ItemData.AdditionalInfo.ContainsKey(p)) {
						// Higher columns turn orange when the stored info says the value differs
						// from the configuration.
						if (scannode.ItemData.AdditionalInfo[p].bValueEqualToConfig == false)
							return new SolidBrush(Color.Orange);
					}
				}
			}
		}
		return base.GetForeColorBrush( node, nColumnIndex );
	}
	
	/// <summary>
	/// Name and type are italic for a mismatch while comparison is on, and bold when several
	/// descriptions exist. Higher columns are italic once SetValue has marked them edited.
	/// </summary>
	protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
	{
		DeviceScanNode scannode = node.View.GetModelNode(node) as DeviceScanNode;
		if (nColumnIndex < 2 ) {
			FontStyle style = base.GetFontStyle( node, nColumnIndex ); 
			if( scannode != null) 
			{
				if (scannode.ItemData.bShowDifferencesActive && false == scannode.ItemData.bDeviceIsEqual)
					style |= FontStyle.Italic;
				if (scannode.ItemData.DevDescCount > 1)
					style |= FontStyle.Bold;
				return style;
			}
		} else if (scannode != null) {
		// additional parameters
			if (scannode.ItemData.AdditionalParams != null) {
				foreach (DeviceScanAdditionalParameters p in scannode.ItemData.AdditionalParams) {
					if (p.nColumnIndex == nColumnIndex && scannode.ItemData.AdditionalInfo.ContainsKey(p)) {
						if (scannode.ItemData.AdditionalInfo[p].bEdited) {
							FontStyle style = base.GetFontStyle( node, nColumnIndex );
							style |= FontStyle.Italic;
							return style;
						}
					}
				}
			}
		}
		return base.GetFontStyle( node, nColumnIndex );
	}

	/// <summary>
	/// Hides the base NormalString so callers of this class get the subclass renderer.
	/// </summary>
	public static new ITreeTableViewRenderer NormalString
	{
		get { return s_normalString; }
	}

	/// <summary>
	/// Created with bPathEllipses false.
	/// </summary>
	static ITreeTableViewRenderer s_normalString = new MyLabelTreeTableViewRenderer( false );

	public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
	{
		if (node == null)
			throw new ArgumentNullException("node");
		if (g == null)
			throw new ArgumentNullException("g");

		TreeTableView view = node.View;
		if (view == null)
			throw new ArgumentException("The node is not associated with a view.");

		
		DeviceScanNode dsNode = node.View.GetModelNode(node) as DeviceScanNode;
		bool bDrawDropDownArrow = false;
		string stText = ConvertToString(node.CellValues[nColumnIndex]);
		// The arrow is drawn only in the type column and only when more than one description
		// exists, the same case in which IsEditable allows a type edit.
		if (dsNode != null && dsNode.ItemData.DevDescCount > 1 && nColumnIndex == 1)
			bDrawDropDownArrow = true;
		
		// A null cell value draws nothing, not even the background.
		if (stText != null)
		{
			// Line breaks become two spaces so the text stays on one line in the cell.
			stText = stText.Replace("\r\n", "  ");
			stText = stText.Replace("\r", "  ");
			stText = stText.Replace("\n", "  ");

			StringFormat stringFormat = GetStringFormat (view, nColumnIndex);
			Rectangle boundsToFill = node.GetBounds( nColumnIndex, CellBoundsPortion.Content );
			// Leaves a 2-pixel gap on the left of the content area.
			boundsToFill.X += 2;
			boundsToFill.Width -= 2;

			using (Brush backColorBrush = GetBackColorBrush(node, nColumnIndex)) {
				g.FillRectangle( backColorBrush, boundsToFill );
			}
			using (Brush foreColorBrush = GetForeColorBrush(node, nColumnIndex)) {
				using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex))) {
					if (stText.Length > MAX_STRING_LENGTH)
						stText = stText.Substring( 0, MAX_STRING_LENGTH );
					g.DrawString(stText, font, foreColorBrush, boundsToFill, stringFormat);
					// Skipped where visual styles are not supported. Example: content X=10, W=100
					// becomes X=12, W=98 after the inset, and the arrow then sits at X=90 with
					// W=20, one pixel lower and shorter.
					if (bDrawDropDownArrow && ComboBoxRenderer.IsSupported)
					{
						boundsToFill.Y += 1;
						boundsToFill.Height -= 1;
						boundsToFill.X += boundsToFill.Width - 20;
						boundsToFill.Width = 20;
						ComboBoxRenderer.DrawDropDownButton(g, boundsToFill, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
					}
					
				}				
			}
		}
	}

	static readonly int MAX_STRING_LENGTH = 4096;
}
}
