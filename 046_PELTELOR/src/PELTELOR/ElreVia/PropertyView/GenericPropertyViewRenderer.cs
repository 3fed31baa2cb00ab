/*
 * Picks the cell renderer for each property row and delegates every ITreeTableViewRenderer call to
 * it. Each call maps the view node to its PropertyNode model node and chooses by column and by the
 * item's PropertyViewType. Column 0 gets a plain or category caption. Other columns get a
 * factory-made renderer when the item has a RendererFactory, otherwise a built-in renderer for its
 * type. The choice is stored in the static _renderer field, which all instances share and every
 * call overwrites, so it holds only the latest call's renderer. FixedChoice, MultiLine,
 * UserManagement, DropDownEditable and factory items get a new renderer object on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.PropertyView
{
	public class GenericPropertyViewRenderer : ITreeTableViewRenderer
	{
		#region Members

		/// <summary>
		/// Starts as the plain string label and is reassigned by DrawCell, GetEditableArea,
		/// GetPreferredWidth and GetStringRepresentation.
		/// </summary>
		static private ITreeTableViewRenderer _renderer = LabelTreeTableViewRenderer.NormalString;
		static private GenericPropertyViewRenderer _control = new GenericPropertyViewRenderer();

		/// <summary>
		/// Shared instance to assign as a column's renderer.
		/// </summary>
		public static GenericPropertyViewRenderer Control
		{
			get { return _control; }
		}

		#endregion

        #region ITreeTableViewRenderer implementation

        /// <summary>
        /// Repeats the node-to-property-item checks of GetRendererFromTreeTableViewNode inline. It
        /// falls back to the plain label when no renderer comes back, so drawing never goes through
        /// a null renderer.
        /// </summary>
        public  void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			TreeTableView tv = node.View;
			if (tv == null)
				throw new ArgumentException("The node is not associated with a view.");
			ITreeTableNode modelNode = tv.GetModelNode(node);
			if (modelNode == null)
				throw new ArgumentException("The node is not associated with a model node.");

			var pn = modelNode as PropertyNode;
			if (pn == null)
				throw new ArgumentException("The model node is no property node.");

			// The direct cast throws InvalidCastException when PropertyItem does not implement
			// IPropertyViewItem.
			var propertyViewItem = (IPropertyViewItem)pn.PropertyItem;
            _renderer = GetRendererFromPropertyItem(propertyViewItem, nColumnIndex);
			
			if (_renderer == null)
			{
				_renderer = LabelTreeTableViewRenderer.NormalString;
			}
            _renderer.DrawCell(node, nColumnIndex, g);
        }

        public  Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
            _renderer = GetRendererFromTreeTableViewNode(node, nColumnIndex);
			// Without a renderer, the whole value portion of the cell counts as editable.
			Rectangle  rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
            if (_renderer == null)
				return rc;
            return _renderer.GetEditableArea(node, nColumnIndex, g);
        }

        public  int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
            _renderer = GetRendererFromTreeTableViewNode(node, nColumnIndex);
			// 100 pixels is the fallback width when no renderer is found.
			if (_renderer == null)
				return 100;
            return _renderer.GetPreferredWidth(node, nColumnIndex, g);
        }

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
            _renderer = GetRendererFromTreeTableViewNode(node, nColumnIndex);
            if (_renderer == null)
				return "";
            return _renderer.GetStringRepresentation(node, nColumnIndex);
        }
 
        #endregion

		ITreeTableViewRenderer GetRendererFromTreeTableViewNode(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			TreeTableView tv = node.View;
			if (tv == null)
				throw new ArgumentException("The node is not associated with a view.");
			ITreeTableNode modelNode = tv.GetModelNode(node);
			if (modelNode == null)
				throw new ArgumentException("The node is not associated with a model node.");

			var pn = modelNode as PropertyNode;
			if (pn == null)
				throw new ArgumentException("The model node is no property node.");

			var propertyViewItem = (IPropertyViewItem)pn.PropertyItem;
            return GetRendererFromPropertyItem(propertyViewItem, nColumnIndex);
		}

		ITreeTableViewRenderer GetRendererFromPropertyItem(IPropertyViewItem propertyViewItem, int nColumnIndex)
		{
			ITreeTableViewRenderer rend = null;
			// Column 0 is the caption column: category items get the category caption style and
			// all other items the plain label, whatever their type.
			if (nColumnIndex == 0)
			{
				if (propertyViewItem.Type == PropertyViewType.Category)
				{
					rend = CategoryLabelTreeTableViewRenderer.CategoryString;
				}
				else
				{
					rend = LabelTreeTableViewRenderer.NormalString;
				}
			}
			else if (propertyViewItem.RendererFactory != null)
			{
				rend = new GenericPropertyViewRendererWrapper(propertyViewItem.RendererFactory.CreatePropertyViewRenderer(propertyViewItem.RendererGuid));
			}
			else
			{
				switch (propertyViewItem.Type)
				{
					case PropertyViewType.CheckBox:
						rend = CheckBoxTreeTableViewRenderer.CheckBox;
						break;
					case PropertyViewType.Category:
						rend = CategoryLabelTreeTableViewRenderer.CategoryString;
						break;
					case PropertyViewType.Color:
						rend = ColorLabelTreeTableViewRenderer.ColorLabel;
						break;
					case PropertyViewType.ColorFont:
						// A Tag holding named font descriptions selects NamedFontRenderer;
						// otherwise the cell value is drawn as a ColorFontView.
						if (propertyViewItem.Tag is IEnumerable<INamedFontDescription>)
						{
							rend = NamedFontRenderer.Singleton;
						}
						else
						{
							rend = ColorFontViewRenderer.ColorLabel;
						}
						break;
					case PropertyViewType.FixedChoice:
						ArrayList ar = null;
						// The localized choice list is preferred. The plain ArrayListObject is
						// used when the wrapper is not localizable or its localized list is null.
						ILocalizablePropertyViewObjectWrapper localizableObject = propertyViewItem.ObjectWrapper as ILocalizablePropertyViewObjectWrapper;
						if (localizableObject != null)
						{
							ar = localizableObject.LocalizedArrayListObject;
						}
						if (ar == null)
						{
							ar = propertyViewItem.ObjectWrapper.ArrayListObject;
						}
						rend = new FixedChoiceTreeTableViewRenderer(ar);
						break;
					case PropertyViewType.MultiLine:
						rend = new MultiLineLabelTreeTableViewRenderer(false);
						break;
					case PropertyViewType.GradientView:
						rend = GradientViewRenderer.GradientLabel;
						break;
					case PropertyViewType.UserManagement:
						rend = new UserManagementRenderer();
						break;
					case PropertyViewType.DropDownEditable:
						// The Tag text is "width" or "width;content". For example, "120;abc" gives
						// width 120 and content "abc", and "80" gives width 80 and empty content.
						// Any other number of pieces leaves width 0. A null Tag throws at
						// ToString, and a non-numeric or out-of-range width makes Convert.ToInt16
						// throw.
						string[] propertiesPieces = propertyViewItem.Tag.ToString().Split(new char[] {';'});
						short width = 0;
						string otherContent = string.Empty;
						if (propertiesPieces.Length == 1)
						{
							width = Convert.ToInt16(propertiesPieces[0]);
						}
						else if (propertiesPieces.Length == 2)
						{
							width = Convert.ToInt16(propertiesPieces[0]);
							otherContent = propertiesPieces[1];
						}
						rend = new DropDownEditableTreeTableViewRenderer(false, width, otherContent );
						break;
					// Types not listed above fall back to the plain label.
					default:
						rend = LabelTreeTableViewRenderer.NormalString;
						break;
				}
			}
			return rend;
		}
	}
}
