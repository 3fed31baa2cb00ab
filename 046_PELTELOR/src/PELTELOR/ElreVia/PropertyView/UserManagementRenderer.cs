/*
 * Draws a user-management cell as one of two localized strings: the default text for an empty
 * list, or the limited-rights text once the list has any entry. Colors, string format and font
 * style come from the inherited label helpers.
 */
using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	public class UserManagementRenderer : LabelTreeTableViewRenderer
	{

		public UserManagementRenderer()
			: base(false)
		{
		}

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");
			TreeTableView tv = node.View;
			if (tv == null)
				throw new ArgumentException("The node is not associated with a view.");
			// Direct cast; a null cell value throws at the Count check.
			ArrayList value = (ArrayList)node.CellValues[nColumnIndex];
			string strValue = Strings.GetString("UserMgmt_Default");
			if (value.Count > 0)
			{
				strValue = Strings.GetString("UserMgmt_IsSet_LimitedRights");
			} 
			StringFormat sf = GetStringFormat(node.View, nColumnIndex);    
			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);

			using (Brush backBrush = GetBackColorBrush(node, nColumnIndex))
			using (Brush br = GetForeColorBrush(node, nColumnIndex))
			using (Font valueFont = new Font(node.View.Font, GetFontStyle(node, nColumnIndex)))
			{
				// The background is filled before the text so that the string is drawn on top of
				// it.
				g.FillRectangle(backBrush, rc);
				g.DrawString(strValue, valueFont, br, rc, sf);
			}
		}
	}
}
