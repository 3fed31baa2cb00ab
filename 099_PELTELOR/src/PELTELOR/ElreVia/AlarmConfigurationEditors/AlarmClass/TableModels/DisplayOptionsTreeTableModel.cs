/*
 * Table model holding one row of display options per alarm state. The constructor adds six
 * columns: state, font, background color, image, transparent flag and transparent color. It then
 * adds a root row for each non-Undefined state that the state graph yields for the acknowledge
 * method, seeding each row from the alarm class object when one is given. The image column's
 * renderer and editor come from the component manager and are bound to the application's image
 * pool, or to the object's own pool when the application GUID is empty. Merge copies options from
 * another model by state, and the Raise methods forward change notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels
{
	public sealed class DisplayOptionsTreeTableModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Carries the changed node, its row and column, and the new cell value.
		/// </summary>
		internal delegate void DisplayOptionsEventHandler(DisplayOptionsTreeTableNode node, int iRow, int iCol, object value);

		/// <summary>
		/// Counts the rows actually added, which excludes Undefined states.
		/// </summary>
		private int _iRowCount = 0;
		private AcknowledgeMethod _acknowledgeMethod = AcknowledgeMethod.None;
		private AlarmState[] _states = null;

		/// <summary>
		/// Passes a null object, so every row starts with null display options.
		/// </summary>
		internal DisplayOptionsTreeTableModel(AcknowledgeMethod acknowledgeMethod,
			int iProjectHandle, Guid applObjectGuid, Guid objectGuid)
			: this(acknowledgeMethod, null, iProjectHandle, applObjectGuid, objectGuid)
		{
		}

		internal DisplayOptionsTreeTableModel(AcknowledgeMethod acknowledgeMethod,
			IAlarmClassObject alarmClassObject, int iProjectHandle,
			Guid applObjectGuid, Guid objectGuid)
		{
			_acknowledgeMethod = acknowledgeMethod;

			// create columns
			this.UnderlyingModel.AddColumn(Strings.DisplayModeTableAlarmState_Title,
				HorizontalAlignment.Left, new MinimumWidthLabelTreeTableViewRenderer(170),
				TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.DisplayModeTableFont_Title,
				HorizontalAlignment.Left, new ColoredFontViewRenderer(false),
				new ColoredFontTreeTableViewEditor(), true);
			// A single color editor instance is shared by the background color and transparent
			// color columns.
			ColorTreeTableViewEditor colorEditor = new ColorTreeTableViewEditor(true, true);
			this.UnderlyingModel.AddColumn(Strings.DisplayModeTableBackgroundColor_Title,
				HorizontalAlignment.Left, new MinimumWidthColorLabelTreeTableViewRenderer(),
				colorEditor, true);

			// renderer and editor are set to the image pool item value
			Guid realApplObjectGuid = applObjectGuid;
			bool bUseObjImgPool = true;
			// An empty application GUID switches to the object's GUID and turns off the
			// object-image-pool flag for the image column.
			if (Guid.Empty.Equals(realApplObjectGuid))
			{
				// use the image pool of alarmclass object
				realApplObjectGuid = objectGuid;
				bUseObjImgPool = false;
			}
			Object defaultRen = ComponentManager.Singleton.
				CreateInstance(Guids.IMAGE_POOL_ITEM_RENDERER);
			ITreeTableViewRenderer ren = defaultRen as ITreeTableViewRenderer;
			IImagePoolItemTreeTableViewRenderer imagePoolItemRen = 
				defaultRen as IImagePoolItemTreeTableViewRenderer;
			if (imagePoolItemRen != null)
			{
				// The image column gets a 120-pixel minimum width, and only when the created
				// renderer supports it.
				imagePoolItemRen.MinimumWidth = 120;
				imagePoolItemRen.Initialize(iProjectHandle, realApplObjectGuid,
					bUseObjImgPool);
			}

			Object defaultEd = ComponentManager.Singleton.
				CreateInstance(Guids.IMAGE_POOL_ITEM_EDITOR);
			ITreeTableViewEditor ted = defaultEd as ITreeTableViewEditor;
			IImagePoolItemTreeTableViewEditor imagePoolItemEd =
				defaultEd as IImagePoolItemTreeTableViewEditor;
			if (imagePoolItemEd != null)
			{
				imagePoolItemEd.Initialize(iProjectHandle, realApplObjectGuid,
					bUseObjImgPool);
			}
			this.UnderlyingModel.AddColumn(Strings.DisplayModeTableBitmap_Title,
				HorizontalAlignment.Left, ren, ted, true);
			this.UnderlyingModel.AddColumn(Strings.DisplayModeTableTransparent_Title,
				HorizontalAlignment.Center, new CheckBoxTreeTableViewRenderer(),
				new CheckBoxTreeTableViewEditor(), true);
			this.UnderlyingModel.AddColumn(
				Strings.DisplayModeTableTransparentColor_Title, HorizontalAlignment.Left,
				new MinimumWidthColorLabelTreeTableViewRenderer(), colorEditor, true);

			// instantiate alarm state graph
			IAlarmStateGraph graph = AlarmStateGraphFactory.CreateInstance(
				acknowledgeMethod);
			// Rows follow the graph's state order; for example, five states with one Undefined
			// produce four rows.
			_states = graph.States;
			_iRowCount = 0;
			// initialize grid
			if (_states != null)
			{
				for (int i = 0; i < _states.Length; i++)
				{
					if (_states[i] != AlarmState.Undefined)
					{
						IDisplayOptions displayOptions = null;
						if (null != alarmClassObject)
						{
							displayOptions = alarmClassObject.GetDisplayOptions(
								_states[i]);
						}
						// Each node keeps a reference to this model so it can raise change
						// notifications through it.
						DisplayOptionsTreeTableNode node =
							new DisplayOptionsTreeTableNode(
							displayOptions, _states[i], this);
						this.UnderlyingModel.AddRootNode(node);
						_iRowCount++;
					}
				}
			}
		}

		/// <summary>
		/// A stored column width takes priority; otherwise the width is at least the minimum. With
		/// a minimum of 170, a preferred width of 90 gives 170 and 250 gives 250.
		/// </summary>
		private sealed class MinimumWidthLabelTreeTableViewRenderer :
			PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer.
			ColumnWidthPreservingTreeTableRenderer
		{
			private int _iMinWidth = 0;

			internal MinimumWidthLabelTreeTableViewRenderer(int iMinWidth)
				: base(false)
			{
				_iMinWidth = iMinWidth;
			}

			public override int GetPreferredWidth(TreeTableViewNode node,
				int nColumnIndex, Graphics g)
			{
				if (IsStoredColumnWidthAvailable(node, nColumnIndex))
				{
					return base.GetPreferredWidth(node, nColumnIndex, g);
				}
				int columnWidth = base.GetPreferredWidth(node, nColumnIndex, g);
				// in case that the column is too small, just make it a little bit bigger
				if (_iMinWidth < columnWidth)
				{
					return columnWidth;
				}
				else
				{
					return _iMinWidth;
				}
			}
		}

		/// <summary>
		/// Unlike the label renderer above, the 200-pixel minimum applies here even when a stored
		/// column width exists.
		/// </summary>
		private sealed class MinimumWidthColorLabelTreeTableViewRenderer :
			ColorLabelTreeTableViewRenderer
		{
			private const int MIN_WIDTH = 200;

			internal MinimumWidthColorLabelTreeTableViewRenderer()
				: base(false)
			{
			}

			public override int GetPreferredWidth(TreeTableViewNode node,
				int nColumnIndex, Graphics g)
			{
				int columnWidth = base.GetPreferredWidth(node, nColumnIndex, g);
				// in case that the column is too small, just make it a little bit bigger
				if (MIN_WIDTH < columnWidth)
				{
					return columnWidth;
				}
				else
				{
					return MIN_WIDTH;
				}
			}

			public override void DrawCell(TreeTableViewNode node,
				int nColumnIndex, Graphics g)
			{
				// Cells whose value is not a Color are left undrawn instead of being passed to the
				// base renderer.
				if (node != null && node.CellValues[nColumnIndex] is Color)
				{
					base.DrawCell(node, nColumnIndex, g);
				}
			}
		}

		/// <summary>
		/// Returns a new array of the root rows, cast to the node type, each time it is read.
		/// </summary>
		internal DisplayOptionsTreeTableNode[] Nodes
		{
			get
			{
				int iNodeCount = this.UnderlyingModel.Sentinel.ChildCount;
				DisplayOptionsTreeTableNode[] nodes =
					new DisplayOptionsTreeTableNode[iNodeCount];
				for (int i = 0; i < iNodeCount; i++)
				{
					nodes[i] = (DisplayOptionsTreeTableNode)this.UnderlyingModel.Sentinel.GetChild(
						i);
				}
				return nodes;
			}
		}

		/// <summary>
		/// Builds a state-to-options map from the other model, then overwrites options only for
		/// matching states. States missing from the other model keep their current options.
		/// </summary>
		internal void Merge(DisplayOptionsTreeTableModel other)
		{
			Dictionary<AlarmState, IDisplayOptions> attributes = new Dictionary<
				AlarmState, IDisplayOptions>();

			DisplayOptionsTreeTableNode[] otherNodes = other.Nodes;
			if (otherNodes != null)
			{
				for (int i = 0; i < otherNodes.Length; i++)
				{
					attributes.Add(otherNodes[i].State,
						otherNodes[i].DisplayOptions);
				}

				DisplayOptionsTreeTableNode[] nodes = Nodes;
				if (nodes != null)
				{
					for (int i = 0; i < nodes.Length; i++) 
					{
						IDisplayOptions displayOptions = null;
						if (attributes.TryGetValue(nodes[i].State,
							out displayOptions))
						{
							nodes[i].DisplayOptions = displayOptions;
						}
					}
				}
			}
		}

		internal void RaiseChanged(DisplayOptionsTreeTableNode node)
		{
			// The row index is the node's position among the sentinel's children.
			base.RaiseChanged(new TreeTableModelEventArgs(this.Sentinel, this.Sentinel.
				GetIndex(node), node));
		}

		internal void RaiseDisplayOptionsChanged(DisplayOptionsTreeTableNode node,
			int iRow, int iCol, object value)
		{
			// The null check skips the call when nothing is subscribed.
			if (DisplayOptionsChanged != null)
			{
				DisplayOptionsChanged(node, iRow, iCol, value);
			}
		}

		internal event DisplayOptionsEventHandler DisplayOptionsChanged;
	}
}
