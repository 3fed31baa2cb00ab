/*
 * Draws an access-rights cell as an icon centred in the cell's content area. ReadWrite gets the
 * read-write icon, and any other rights value except NotAvailable gets the read icon.
 * NotAvailable, or a cell holding something else, draws nothing. Both icons are loaded once into
 * static fields and shared by every instance, including the one exposed through CheckBox. The cell
 * has no text form, and its preferred width is the read-write icon's width.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	public class AccessRightTreeTableViewRenderer : ITreeTableViewRenderer
	{
		#region ITreeTableViewRenderer Members

		public virtual void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			object oValue = node.CellValues[nColumnIndex];
			
			Rectangle checkBoxRect = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentArea);

			if (oValue is DataSourceAccessRights && (DataSourceAccessRights) oValue != DataSourceAccessRights.NotAvailable)
			{
				Icon accessIcon = ((DataSourceAccessRights)oValue == DataSourceAccessRights.ReadWrite) ? _iconReadWrite : _iconRead;
			    // Example: a content area 40 wide starting at left 10, with a 16-wide icon, puts
			    // the icon at 10 + (40 − 16) / 2 = 22. Integer division drops any odd pixel.
			    Rectangle accessRect = new Rectangle(checkBoxRect.Left + (checkBoxRect.Width - accessIcon.Width) /2,
			                                       checkBoxRect.Top  + (checkBoxRect.Height - accessIcon.Height)/2,
													accessIcon.Width, accessIcon.Height);
			    g.DrawIcon(accessIcon, accessRect);
			}
		}

		public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// The whole content area is reported as editable.
			return node.GetBounds(nColumnIndex, CellBoundsPortion.ContentArea);
		}

		public virtual int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
		    return _iconReadWrite.Width;
		}

		public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			return String.Empty;
		}

		#endregion

		/// <summary>
		/// These initializers run when the type is first used, so the resource manager must be
		/// available by then.
		/// </summary>
		private static Icon _iconReadWrite = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AccessRightTreeTableViewRenderer), "PELTELOR.ElreVia.DataSourceEditor.Resources.ReadWrite.ico");
		private static Icon _iconRead      = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AccessRightTreeTableViewRenderer), "PELTELOR.ElreVia.DataSourceEditor.Resources.Read.ico");
		
		private static ITreeTableViewRenderer s_checkBox = new AccessRightTreeTableViewRenderer();

		public static ITreeTableViewRenderer CheckBox
		{
			get
			{
				return s_checkBox;
			}
		}

	}
}
