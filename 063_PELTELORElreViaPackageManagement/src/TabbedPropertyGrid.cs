/*
 * A PropertyGrid that moves its selection with Tab and Shift+Tab among the visible properties.
 * SetHandle must receive the host form's handle. It turns on the form's KeyPreview so the form
 * sees keys before its controls, and it subscribes to KeyDown. The handler acts only while the
 * mouse cursor is over the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement {
	public class TabbedPropertyGrid : PropertyGrid {
		private int _nDirection;

		public TabbedPropertyGrid() {
		}

		public TabbedPropertyGrid(IntPtr handle) {
			this.SetHandle(handle);
		}

		public void SetHandle(IntPtr handle) {
			if (handle != IntPtr.Zero) {
				Form form = Control.FromHandle(handle) as Form;
				form.KeyPreview = true;
				form.KeyDown += OnFormKeyDown;
			}
		}

		/// <summary>
		/// Collects the visible properties in display order and steps one place. For example, with
		/// 3 items and index 2 selected, Tab gives 3, which is past the end, so nothing moves;
		/// Shift+Tab at index 0 gives -1, which is clamped to 0. The Tab key is consumed even when
		/// the selection does not change.
		/// </summary>
		private void OnFormKeyDown(object sender, KeyEventArgs e) {
			if (!RectangleToScreen(ClientRectangle).Contains(Cursor.Position))
				return;
			if (e.KeyCode != Keys.Tab) {
				return;
			}
			e.Handled = true;
			e.SuppressKeyPress = true;
			if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab) {
				_nDirection = -1;
			} else {
				_nDirection = 1;
			}
			GridItem selectedGridItem = SelectedGridItem;
			if (selectedGridItem == null)
				return;
			GridItem rootGridItem = selectedGridItem;
			while (rootGridItem.GridItemType != GridItemType.Root) {
				rootGridItem = rootGridItem.Parent;
			}
			List<GridItem> gridItems = new List<GridItem>();
			FindItems(rootGridItem, gridItems);
			int nIndex = gridItems.IndexOf(selectedGridItem);
			int nIndex2 = nIndex + _nDirection;
			if (nIndex2 >= gridItems.Count)
				return;
			SelectedGridItem = gridItems[nIndex2 < 0 ? 0 : nIndex2];
			SelectedGridItem.Select();
			ExpandAllGridItems();
		}

		/// <summary>
		/// Root and category items are only walked through. A property is added and its children
		/// are walked only if it is expanded, and array values are skipped.
		/// </summary>
		private void FindItems(GridItem item, List<GridItem> gridItems) {
			switch (item.GridItemType) {
				case GridItemType.Category:
				case GridItemType.Root: {
						foreach (GridItem subItem in item.GridItems) {
							FindItems(subItem, gridItems);
						}
					}
					break;
				case GridItemType.Property: {
						gridItems.Add(item);
						if (item.Expanded) {
							foreach (GridItem subItem in item.GridItems) {
								FindItems(subItem, gridItems);
							}
						}
					}
					break;
				case GridItemType.ArrayValue: {
					}
					break;
			}
		}
	}
}
