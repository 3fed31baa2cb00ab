/*
 * Wraps one trace variable as a leaf row of the record tree table, so a tree view can show it next
 * to its record. GetValue turns the variable into display data: its visible name plus an effective
 * colour, which comes from a visualization style when the variable has a style colour. The node
 * never has children, cannot be edited, and rejects writes. Invalidate reports the node's own
 * change through its owning model, so the model and parent must be set first, either in the
 * constructor or through the setters.
 */
#region Using Directives

using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualStyles;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using PELTELOR.ElreVia.Core.Online;

#endregion Using Directives

namespace PELTELOR.ElreVia.VisualElem.Trace.TableModel
{
	/// <summary>
	/// All variables of a trace are stored in records. For tree representation with
	/// TreeTableViews they have to be wrapped in this VariableNode.
	/// </summary>
	[TypeGuid("{F2C0AA4A-70F2-41A5-A84C-FA9EFB2DC992}")]
	[StorageVersion("3.5.2.0")]
	public sealed class VariableNode : GenericObject2, IArchivable, ITraceNode, ITreeTableNode
	{
		/// <summary>
		/// Only this field carries storage attributes, so a node made by the parameterless
		/// constructor has no model, parent or style data until the internal setters and Parent are
		/// assigned.
		/// </summary>
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("Variable")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private TraceMgrVariable _traceMgrVariable;

		private RecordSetTreeTableModel _model;
		private ITreeTableNode _nodeParent;

		private ICollection<IVisualizationStyleEntry> _styleColors = null;
		private IVisualizationStyle _visualizationStyle = null;


		#region constructors

		/// <summary>
		/// Needed for GenericObject (storage mechanism)
		/// </summary>
		public VariableNode()
		{
		}

		internal VariableNode(ITraceMgrVariable traceMgrVariable, ITraceNode parentNode, RecordSetTreeTableModel model, ICollection<IVisualizationStyleEntry> styleColors, IVisualizationStyle visualizationStyle)
		{
			// The `as` cast keeps the variable only if it is a TraceMgrVariable; any other
			// ITraceMgrVariable is stored as null.
			_traceMgrVariable = traceMgrVariable as TraceMgrVariable;
			Parent = parentNode;
			_model = model;
			_styleColors = styleColors;
			_visualizationStyle = visualizationStyle;
		}
		#endregion constructors


		#region internal properties so we may use the view independent with more than one view.

		/// <summary>
		/// Setters only, so the same node can be moved to another model or style set without being
		/// rebuilt.
		/// </summary>
		internal RecordSetTreeTableModel OwningModel
		{
			set { _model = value; }
		}

		internal ICollection<IVisualizationStyleEntry> StyleColors
		{
			set { _styleColors = value; }
		}

		internal IVisualizationStyle VisualizationStyle
		{
			set { _visualizationStyle = value; }
		}

		internal ITraceMgrVariable Variable
		{
			get { return _traceMgrVariable; }
		}
		#endregion internal properties so we may use the view independent with more than one view.

		#region ITraceNode

		/// <summary>
		/// The column index is ignored: every column gets the same TraceTreeData, built from the
		/// visible name and the colour.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			// For VisuPairs, the name (VariableName) will be param.#mod.name, we need name.
			string variableName = _traceMgrVariable.VariableName;
			// Parameter-location names are reduced to their visible part. Any other name is shown
			// unchanged.
			if (AbstractTraceConfigController.ParamHelper.IsParamLoc(variableName))
			{
				variableName = AbstractTraceConfigController.ParamHelper.VisibleName(variableName, false);
			}
			// GraphColor is a packed ARGB integer, so this is the base colour when no style colour
			// applies.
			System.Drawing.Color color = System.Drawing.Color.FromArgb(_traceMgrVariable.GraphColor);

			ITraceMgrVariable2 arc = _traceMgrVariable as ITraceMgrVariable2;
			// A style colour wins over the plain colour only if the variable also implements
			// ITraceMgrVariable2 and has one set. The plain graph colour is passed along to the
			// derivation.
			if (arc != null && arc.GraphStyleColor != null)
			{
				color = Utils.DeriveEffectiveStyleColor(_visualizationStyle, _styleColors, arc.GraphStyleColor, ((ITraceMgrVariable)arc).GraphColor);
			}

			return new TraceTreeData(color, variableName, true);
		}

		/// <summary>
		/// Variables are read-only in the tree, which matches IsEditable returning false.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new ArgumentOutOfRangeException();
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		/// <summary>
		/// A leaf has no child at any index.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException();
		}

		public ITreeTableNode Parent
		{
			get { return _nodeParent; }
			set { _nodeParent = value; }
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}
		#endregion ITraceNode

		#region internals

		internal void Invalidate()
		{
			// Looks up this node's index in its parent and passes both to the model's change
			// event, so Parent and _model must be non-null here.
			_model.RaiseChanged(new TreeTableModelEventArgs(Parent, Parent.GetIndex(this), this));
		}

		/// <summary>
		/// The dialog uses this false result to show the variable settings control rather than the
		/// record one.
		/// </summary>
		public bool IsRecord()
		{
			return false;
		}

		/// <summary>
		/// clone
		/// </summary>
		internal ITraceNode Duplicate(bool bUniqueBuffer)
		{
			// The copy gets a duplicated variable and no parent, but shares this node's model and
			// style settings. The flag argument is not used.
			return new VariableNode((ITraceMgrVariable) _traceMgrVariable.Duplicate(), null, _model, _styleColors, _visualizationStyle);
		}
		#endregion internals
	}
}
