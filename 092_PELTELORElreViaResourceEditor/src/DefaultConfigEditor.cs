using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// A user control that is shown when the selected element is a gateway with a driver.
	/// This user control allows the user to alter this gateway's parameters.
	/// </summary>
	public class DefaultConfigEditor : UserControl, IGatewayConfigEditor
	{
		#region members

		// the underlying model the editor's input and output is based on
		private DefaultEditorModel _editorModel;
		private TreeTableView _parameterTableView;
		// holds the current instance of a gateway driver that needs an instance of this control, may be null
		private IGatewayDriver _gwDriver;
		private Label _descriptionLabel;
		private TableColumnHeader _paramColumnHeader;
		private TableColumnHeader _valueColumnHeader;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#endregion // members

		#region construction and destruction

		/// <summary>
		/// Creates a new parameter editor.
		/// </summary>
		public DefaultConfigEditor()
		{
			InitializeComponent();

			// setup everything needed for the table control
			_editorModel = new DefaultEditorModel();
			// Set after InitializeComponent, because the designer code assigns Model = null and
			// would otherwise overwrite it.
			_parameterTableView.Model = _editorModel;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region component designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DefaultConfigEditor));
			this._descriptionLabel = new System.Windows.Forms.Label();
			this._paramColumnHeader = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this._valueColumnHeader = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this._parameterTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _descriptionLabel
			// 
			this._descriptionLabel.AccessibleDescription = resources.GetString("_descriptionLabel.AccessibleDescription");
			this._descriptionLabel.AccessibleName = resources.GetString("_descriptionLabel.AccessibleName");
			this._descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_descriptionLabel.Anchor")));
			this._descriptionLabel.AutoSize = ((bool)(resources.GetObject("_descriptionLabel.AutoSize")));
			this._descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._descriptionLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_descriptionLabel.Dock")));
			this._descriptionLabel.Enabled = ((bool)(resources.GetObject("_descriptionLabel.Enabled")));
			this._descriptionLabel.Font = ((System.Drawing.Font)(resources.GetObject("_descriptionLabel.Font")));
			this._descriptionLabel.Image = ((System.Drawing.Image)(resources.GetObject("_descriptionLabel.Image")));
			this._descriptionLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_descriptionLabel.ImageAlign")));
			this._descriptionLabel.ImageIndex = ((int)(resources.GetObject("_descriptionLabel.ImageIndex")));
			this._descriptionLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_descriptionLabel.ImeMode")));
			this._descriptionLabel.Location = ((System.Drawing.Point)(resources.GetObject("_descriptionLabel.Location")));
			this._descriptionLabel.Name = "_descriptionLabel";
			this._descriptionLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_descriptionLabel.RightToLeft")));
			this._descriptionLabel.Size = ((System.Drawing.Size)(resources.GetObject("_descriptionLabel.Size")));
			this._descriptionLabel.TabIndex = ((int)(resources.GetObject("_descriptionLabel.TabIndex")));
			this._descriptionLabel.Text = resources.GetString("_descriptionLabel.Text");
			this._descriptionLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_descriptionLabel.TextAlign")));
			this._descriptionLabel.Visible = ((bool)(resources.GetObject("_descriptionLabel.Visible")));
			// 
			// _paramColumnHeader
			// 
			this._paramColumnHeader.Editor = null;
			this._paramColumnHeader.NoEdit = true;
			this._paramColumnHeader.Renderer = null;
			this._paramColumnHeader.Sorter = null;
			this._paramColumnHeader.Text = "Parameter";
			this._paramColumnHeader.Value = null;
			// 
			// _valueColumnHeader
			// 
			this._valueColumnHeader.Editor = null;
			this._valueColumnHeader.Renderer = null;
			this._valueColumnHeader.Sorter = null;
			this._valueColumnHeader.Text = "Value";
			this._valueColumnHeader.Value = null;
			// 
			// _parameterTableView
			// 
			this._parameterTableView.AccessibleDescription = resources.GetString("_parameterTableView.AccessibleDescription");
			this._parameterTableView.AccessibleName = resources.GetString("_parameterTableView.AccessibleName");
			this._parameterTableView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_parameterTableView.Anchor")));
			this._parameterTableView.AutoScroll = ((bool)(resources.GetObject("_parameterTableView.AutoScroll")));
			this._parameterTableView.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_parameterTableView.AutoScrollMargin")));
			this._parameterTableView.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_parameterTableView.AutoScrollMinSize")));
			this._parameterTableView.BackColor = System.Drawing.SystemColors.Window;
			this._parameterTableView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_parameterTableView.BackgroundImage")));
			this._parameterTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parameterTableView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_parameterTableView.Dock")));
			this._parameterTableView.Enabled = ((bool)(resources.GetObject("_parameterTableView.Enabled")));
			this._parameterTableView.Font = ((System.Drawing.Font)(resources.GetObject("_parameterTableView.Font")));
			this._parameterTableView.GridLines = false;
			this._parameterTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._parameterTableView.HideSelection = true;
			this._parameterTableView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_parameterTableView.ImeMode")));
			this._parameterTableView.ImmediateEdit = false;
			this._parameterTableView.Indent = 20;
			this._parameterTableView.KeepColumnWidthsAdjusted = false;
			this._parameterTableView.Location = ((System.Drawing.Point)(resources.GetObject("_parameterTableView.Location")));
			this._parameterTableView.Model = null;
			this._parameterTableView.MultiSelect = true;
			this._parameterTableView.Name = "_parameterTableView";
			this._parameterTableView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_parameterTableView.RightToLeft")));
			this._parameterTableView.Scrollable = true;
			this._parameterTableView.ShowLines = true;
			this._parameterTableView.ShowPlusMinus = true;
			this._parameterTableView.ShowRootLines = true;
			this._parameterTableView.Size = ((System.Drawing.Size)(resources.GetObject("_parameterTableView.Size")));
			this._parameterTableView.TabIndex = ((int)(resources.GetObject("_parameterTableView.TabIndex")));
			this._parameterTableView.Visible = ((bool)(resources.GetObject("_parameterTableView.Visible")));
			// 
			// DefaultConfigEditor
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this._parameterTableView);
			this.Controls.Add(this._descriptionLabel);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "DefaultConfigEditor";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);
		}
		#endregion

		#endregion // construction and destruction

		// from IGatewayConfigEditor:
		#region properties

		/// <summary>
		/// Provides the control's content. 
		/// </summary>
		public IGatewayParams Params
		{
			get
			{
				// Returns the same set that was assigned. Cell edits are written into it in place,
				// so no copy is needed to read the result.
				return _editorModel.GetGatewayParams();
			}
			set
			{
				// Initialize must run first; until then _gwDriver is null and this setter throws.
				// The rows come from the driver's descriptions, and the values come from the
				// assigned set.
				_editorModel.Refill(_gwDriver.GetParameterDescriptions(), value);
			}
		}

		/// <summary>
		/// Provides the control.
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion // properties

		#region methods

		/// <summary>
		/// Initializes the control.
		/// </summary>
		/// <param name="gwDriver">The gateway driver that needs an instance of this control. 
		/// Must not be null</param>
		/// <exception cref="ArgumentNullException">
		/// Will be thrown if <paramref name="gwDriver"/> is null</exception>
		public void Initialize(IGatewayDriver gwDriver)
		{
			if(gwDriver == null)
			{
				throw new ArgumentNullException("gwDriver");
			}
			_gwDriver = gwDriver;
		}

		#endregion // methods

	}

	#region class DefaultEditorModel

	/// <summary>
	/// Model for a DefaultConfigEditor.
	/// </summary>
	class DefaultEditorModel : AbstractTreeTableModel
	{
		internal DefaultEditorModel()
		{
			// setup the structure of the underlying model
			UnderlyingModel.AddColumn("Parameter", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			// Column order must match COLUMNINDEX_PARAMETER = 0 and COLUMNINDEX_VALUE = 1 in
			// ParameterNode.
			UnderlyingModel.AddColumn("Value", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
		}

		// current parameter set
		private IGatewayParams _gwParams;
		// all available parameter descriptions
		private IGatewayParamDescription[] _gwParamDescs;

		/// <summary>
		/// Sets new available parameter descriptions and editing parameter set, discarding the old ones.
		/// </summary>
		/// <param name="gwParamDescs">All available parameter descriptions.
		/// Might be null</param>
		/// <param name="gwParams">The editing parameter set. Might be null</param>
		internal void Refill(IGatewayParamDescription[] gwParamDescs, IGatewayParams gwParams)
		{
			_gwParams = gwParams;
			_gwParamDescs = gwParamDescs;

			// tell underlying model that the root nodes must be refilled
			this.UnderlyingModel.ClearRootNodes();
			// The old rows are cleared before this check, so null descriptions leave an empty
			// table rather than stale rows.
			if (_gwParamDescs == null)
			{
				return;
			}
			foreach(IGatewayParamDescription i in _gwParamDescs)
			{
				// One flat row per description, in array order. Two descriptions with the same Id
				// give two rows that read and write the same value.
				this.UnderlyingModel.AddRootNode(new ParameterNode(this, i));
			}
		}

		/// <summary>
		/// Provides the parameter set, this model is based on.
		/// </summary>
		/// <returns>The parameter set this model is based on. Might be null</returns>
		internal IGatewayParams GetGatewayParams()
		{
			return _gwParams;
		}

		/// <summary>
		/// Provides the gateway parameter a node represents.
		/// </summary>
		/// <param name="node">The node whose corresponding gateway parameter shall
		/// be provided.</param>
		/// <returns>The node's corresponding gateway parameter.</returns>
		internal object GetGatewayParameter(ParameterNode node)
		{
			// Once rows exist, _gwParams must be non-null. Every row reads through this indexer by
			// the description's Id.
			return _gwParams[node.ParameterId];
		}

		/// <summary>
		/// Sets a node's corresponding gateway parameter.
		/// </summary>
		/// <param name="node">The node whose corresponding gateway parameter shall
		/// be changed.</param>
		/// <param name="value">The gateway parameter's new value. The type must match
		/// the required type indicated by the node's corresponding gateway parameter description.</param>
		internal void SetGatewayParameter(ParameterNode node, object value)
		{
			_gwParams[node.ParameterId] = value;
			// The value is stored first, then the change is raised with this node's index among
			// the root rows, so the view redraws that one row.
			RaiseChanged(new TreeTableModelEventArgs(null, this.Sentinel.GetIndex(node), node));
		}

	}

	#endregion // class DefaultEditorModel

	#region class ParameterNode

	/// <summary>
	/// This node represents a gateway parameter for a DefaultEditorModel. It is a proxy
	/// to the underlying model.
	/// </summary>
	class ParameterNode : ITreeTableNode
	{
		// indices for column access
		private const int COLUMNINDEX_PARAMETER = 0;
		private const int COLUMNINDEX_VALUE = 1;

		// holds the model this node belongs to
		private DefaultEditorModel _model;
		// holds the gateway parameter description this node is representing
		private IGatewayParamDescription _gwParamDesc;

		/// <summary>
		/// Creates a new parameter node.
		/// </summary>
		/// <param name="model">The model the node will belong to. Must not be null.</param>
		/// <param name="gwParamDesc">The gateway parameter description this node will represent. Must not be null.</param>
		internal ParameterNode(DefaultEditorModel model, IGatewayParamDescription gwParamDesc)
		{
			_model = model;
			_gwParamDesc = gwParamDesc;
		}

		#region ITreeNode Members

		/// <summary>
		/// Indicates whether this node has child nodes. Will always indicate FALSE.
		/// </summary>
		public bool HasChildren
		{
			// The table is a flat list, and every parameter is a leaf.
			get
			{
				// actually, we do not provide access to our gateway description structure.
				return false;
			}
		}

		/// <summary>
		/// Indicates the number of child nodes. Will always indicate 0.
		/// </summary>
		public int ChildCount
		{
			get
			{
				// actually, we do not provide access to our gateway description structure.
				return 0;
			}
		}

		/// <summary>
		/// Provides the value of the denoted column.
		/// </summary>
		/// <param name="nColumnIndex">The column's index, must fit the <see cref="DefaultEditorModel"/>'s column structure.
		/// Otherwise, an exception will be thrown</param>
		/// <returns>The column's value. Might be null.</returns>
		/// <exception cref="ArgumentException">Thrown if <paramref name="nColumnIndex"/> does not fit the
		/// <see cref="DefaultEditorModel"/>'s column structure.</exception>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_PARAMETER:
					// name of the parameter
					return _gwParamDesc.Name;
				case COLUMNINDEX_VALUE:
					// actually, we do not provide access to our gateway description structure. Though, the
					// values will still be shown. But since we provide no access, we do not need to differ
					// between de parameter description to read and the value. We simply show the parameter's value.
					object parameterValue = _model.GetGatewayParameter(this);
					// A missing value shows as an empty cell rather than "null".
					return ((parameterValue != null) ? parameterValue.ToString() : string.Empty);
				default:
					throw new ArgumentException("nColumnIndex");
			}
		}

		/// <summary>
		/// Changes the value of the denoted column.
		/// </summary>
		/// <param name="nColumnIndex">The column's index. Must fit the internal <see cref="DefaultEditorModel"/>'s 
		/// column structure.</param>
		/// <param name="value">The value to set into the column.</param>
		/// <exception cref="ArgumentException">Thrown if <paramref name="nColumnIndex"/> does not fit the
		/// <see cref="DefaultEditorModel"/>'s column structure or if the value cannot be set to due to
		/// any semantical restriction of the column.</exception>
		public void SetValue(int nColumnIndex, object value)
		{
			switch (nColumnIndex)
			{
				// IsEditable already reports this column as not editable. The throw covers direct
				// calls.
				case COLUMNINDEX_PARAMETER:
					// parameter name is READONLY
					throw new ArgumentException("Cannot change the name of the parameter", "nColumnIndex");
				// Order matters: convert, then validate, then store. A parse or validation
				// exception propagates before SetGatewayParameter, so a rejected entry leaves the
				// stored value unchanged.
				case COLUMNINDEX_VALUE:
					// convert value to the gateway parameter type required by the gateway parameter description
					object parameterValue = ConvertToGatewayParameter(value, _gwParamDesc.ParamType);
					// be sure the gateway parameter fits the parameter description.
					// throws an exception currently if not.
					_gwParamDesc.Validate(parameterValue);
					// set altered gateway parameter.
					// actually, we do not provide access to our gateway description structure.
					_model.SetGatewayParameter(this, parameterValue);
					break;
				default:
					throw new ArgumentException("", "nColumnIndex");
			}
		}

		/// <summary>
		/// Provides the index of a child node. Will always return -1.
		/// </summary>
		/// <param name="node">The child node to provide its index for.</param>
		/// <returns><c>-1</c></returns>
		public int GetIndex(ITreeTableNode node)
		{
			// we cannot have any children
			return -1;
		}

		/// <summary>
		/// Indicates whether the child nodes shall be re-sorted. This affects the child nodes'
		/// sequence in the tree table view. Will do nothing.
		/// </summary>
		/// <param name="nIndex1">The index of a child node to be re-sorted.</param>
		/// <param name="nIndex2">The child node's new index.</param>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// we cannot have any children
			return;
		}

		/// <summary>
		/// Provides a child node of this node. Will always return null.
		/// </summary>
		/// <param name="nIndex">Ignored</param>
		/// <returns>Always null.</returns>
		public ITreeTableNode GetChild(int nIndex)
		{
			// we cannot have any children
			return null;
		}

		/// <summary>
		/// Indicates whether a column may be edited
		/// </summary>
		/// <param name="nColumnIndex">The column's index to check for editability.</param>
		/// <returns>TRUE if the denoted column may be edited in the tree table view. FALSE otherwise.</returns>
		public bool IsEditable(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				// Must stay consistent with SetValue: only the value column accepts writes.
				case COLUMNINDEX_PARAMETER:
					return false;
				case COLUMNINDEX_VALUE:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Provides this node's parent node. Will always return null.
		/// </summary>
		/// <returns>Always null.</returns>
		public ITreeTableNode Parent
		{
			get
			{
				// we cannot have any children
				return null;
			}
		}

		#endregion

		#region internal members
		internal object _Value
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region private members

		/// <summary>
		/// Provides the internal number id of this node's corresponding gateway parameter.
		/// </summary>
		internal uint ParameterId
		{
			get
			{
				return (uint)_gwParamDesc.Id;
			}
		}

		/// <summary>
		/// Converts an object to a gateway parameter of a given type.
		/// No type safety, no memory management. Everything is as it was in C.
		/// </summary>
		/// <param name="obj">The object to convert. Must be what is intended to be converted into.
		/// Otherwise, the conversion will fail.</param>
		/// <param name="paramType">The type the object shall be converted into.</param>
		/// <returns>The converted object. Might be null.</returns>
		private static object ConvertToGatewayParameter(object obj, ParamType paramType)
		{
			// we cannot convert null
			if (obj == null)
			{
				// Null is passed on unconverted and reaches Validate as null.
				return null;
			}
			// Text is parsed with the invariant culture, so the same input gives the same value on
			// every locale. Integer types use the default Integer style: surrounding blanks and a
			// leading sign are allowed, but "0x10" and "1,000" throw FormatException.
			switch (paramType)
			{
				case ParamType.INT8:
					// sbyte
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					// Range -128..127, so "-129" throws OverflowException.
					return sbyte.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.UINT8:
					// byte
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					// Range 0..255, so "300" or "-1" throws OverflowException.
					return byte.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.INT16:
					// short
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return short.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.UINT16:
					// ushort
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return ushort.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.INT32:
					// int
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return int.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.UINT32:
					// uint
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return uint.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.INT64:
					// long
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return long.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.UINT64:
					// ulong
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return ulong.Parse((string)obj, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.CHAR:
					// char
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					// Needs exactly one character; "" or "ab" throws FormatException. No culture
					// is involved.
					return char.Parse((string)obj);
				case ParamType.FLOAT:
					// float
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					// The Float style accepts "1.5" and "1e3" but no group separators, so "1,5"
					// throws FormatException even on a comma-decimal locale.
					return float.Parse((string)obj, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.LFLOAT:
					// double
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					return double.Parse((string)obj, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
				case ParamType.BOOL:
					// cows wish that Type.Parse() is available everywhere
					if (obj is Boolean)
					{
						// A Boolean coming from the editor is kept as is. Strings go through
						// Boolean.Parse, which accepts "true" or "False" in any case and rejects
						// "1" or "yes".
						return obj;
					}
					else if (obj is string)
					{
						// bool
						return Boolean.Parse((string)obj);
					}
					else
					{
						System.Diagnostics.Debug.Fail("Unexpected type of a boolean value");
						// Other types are passed through unchanged and left to Validate.
						return obj;
					}
				case ParamType.STRING:
				case ParamType.WSTRING:
					// string
					// cows wish that Type.Parse() is available everywhere
					System.Diagnostics.Debug.Assert(obj is string);
					// Strings are stored exactly as typed, with no trimming.
					return obj;
				default:
					// no need to convert
					return obj;
			}
		}

		#endregion
	}

	#endregion // class ParameterNode
}
