/*
 * Presents a signature's variables as a flat, read-only table for a tree-table view. The model
 * builds six columns whose order must match the COLIDX constants of the node (name, type,
 * inherited from, address, initial value, comment), and then adds one root node per qualifying
 * visible variable. Each node wraps a single VariableInfo and computes every cell on demand in
 * GetValue; the node has no children and rejects every edit. The icons for the name column are
 * loaded once, in the static constructor, and shared by all nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal class InputsOutputsTreeTableModel : AbstractTreeTableModel
	{
		#region Constructors

		/// <summary>
		/// Only the name column uses the icon-label renderer; it pairs with the
		/// IconLabelTreeTableViewCellData returned by the node for column 0.
		/// </summary>
		public InputsOutputsTreeTableModel(ISignature signature)
		{
			if (signature == null)
				throw new ArgumentNullException("signature");

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnName"),
				HorizontalAlignment.Left,
				IconLabelTreeTableViewRenderer.NormalString,
				IconTextBoxTreeTableViewEditor.TextBox,
				false);

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnType"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnInheritedFrom"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnAddress"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnInitial"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);

			base.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnComment"),
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);

			// Determine if this signature is hidden.
			if (VisibilityUtil.IsHiddenSignature(signature, GUIHidingFlags.InputsOutputsTab))
				return;

			IList<VariableInfo> inputs, outputs, locals, all;
			Common.GetAllVariables(
				signature,
				out inputs,
				out outputs,
				out locals,
				out all
				);

			InputsOutputsTreeTableNode node;

			// Null entries and variables hidden for this tab are skipped. Every other variable is
			// shown if it is global, in-out, input, output or persistent; when the signature is an
			// enumeration or a function block, every remaining variable is shown, locals included.
			for (int i = 0; i < all.Count; i++)
			{
				VariableInfo info = all[i];
				if (info == null || VisibilityUtil.IsHiddenVariable(info.Variable, GUIHidingFlags.InputsOutputsTab))
					continue;

				if (info.Variable.GetFlag(VarFlag.Global)
					|| info.Variable.GetFlag(VarFlag.InOut)
					|| info.Variable.GetFlag(VarFlag.Input)
					|| info.Variable.GetFlag(VarFlag.Output)
					|| info.Variable.GetFlag(VarFlag.Persistent)
					|| signature.POUType == Operator.EnumType
					|| signature.GetFlag(SignatureFlag.FunctionBlock)
					)
				{
					node = new InputsOutputsTreeTableNode(info);
					base.UnderlyingModel.AddRootNode(node);
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Leaf node for one variable: it is never editable, has no parent or children, and each cell
	/// is read from the wrapped variable at display time.
	/// </summary>
	internal class InputsOutputsTreeTableNode : ITreeTableNode
	{
		#region Fields

		private VariableInfo _variableInfo;
		/// <summary>
		/// Column indexes in the order the model adds its columns; the two lists must change
		/// together.
		/// </summary>
		private const int COLIDX_NAME = 0;
		private const int COLIDX_TYPE = 1;
		private const int COLIDX_INHERITEDFROM = 2;
		private const int COLIDX_ADDRESS = 3;
		private const int COLIDX_INITIAL = 4;
		private const int COLIDX_COMMENT = 5;

		#endregion
		#region Constructors

		public InputsOutputsTreeTableNode(VariableInfo variableInfo)
		{
			if (variableInfo == null)
				throw new ArgumentNullException("variableInfo");

			_variableInfo = variableInfo;
		}

		#endregion
		#region Operations

		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		/// <summary>
		/// Missing values such as a null type, address, initial value, comment or inheritance
		/// source display as empty strings instead of failing. Any index outside 0 to 5 throws.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			Image imageIcon;

			switch (nColumnIndex)
			{
				case InputsOutputsTreeTableNode.COLIDX_NAME:
					imageIcon = null;

					// The first matching flag picks the icon, in the order global, in-out, input,
					// output, persistent; a variable with both the input and output flags
					// therefore gets the input icon.
					if (_variableInfo.Variable.GetFlag(VarFlag.Global))
					{
						imageIcon = s_imageVarGlobal;
					}
					else if (_variableInfo.Variable.GetFlag(VarFlag.InOut))
					{
						imageIcon = s_imageVarInOut;
					}
					else if (_variableInfo.Variable.GetFlag(VarFlag.Input))
					{
						imageIcon = s_imageVarInput;
					}
					else if (_variableInfo.Variable.GetFlag(VarFlag.Output))
					{
						imageIcon = s_imageVarOutput;
					}
					else if (_variableInfo.Variable.GetFlag(VarFlag.Persistent))
					{
						imageIcon = s_imageVarStat;
					}
					else
					{
						imageIcon = s_imageVar;
					}

					return new IconLabelTreeTableViewCellData(imageIcon, _variableInfo.Variable.OrgName);

				case InputsOutputsTreeTableNode.COLIDX_TYPE:
					if (_variableInfo.Variable.Type == null)
						return string.Empty;

					// For enumeration types the base type is shown.
					if (_variableInfo.Variable.Type is IEnumType2)
						return ((IEnumType2)_variableInfo.Variable.Type).BaseType.ToString();

					return _variableInfo.Variable.Type.ToString();

				case InputsOutputsTreeTableNode.COLIDX_INHERITEDFROM:
					if (_variableInfo.InheritedFrom == null)
						return string.Empty;
					return _variableInfo.InheritedFrom;

				case InputsOutputsTreeTableNode.COLIDX_ADDRESS:
					if (_variableInfo.Variable.Address == null)
						return string.Empty;
					return _variableInfo.Variable.Address.ToString();

				case InputsOutputsTreeTableNode.COLIDX_INITIAL:
					if (_variableInfo.Variable.Initial == null)
						return string.Empty;
					return _variableInfo.Variable.Initial.ToString();

				case InputsOutputsTreeTableNode.COLIDX_COMMENT:
					if (_variableInfo.Variable.Comment == null)
						return string.Empty;
					return _variableInfo.Variable.Comment;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		/// <summary>
		/// Every column reports as not editable, so any write reaching this node is treated as an
		/// error.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{

		}

		/// <summary>
		/// With a ChildCount of zero, every index is out of range.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}


		#endregion

		#region Static

		/// <summary>
		/// Each resource icon is turned into a bitmap once, and all nodes share these static
		/// images.
		/// </summary>
		static InputsOutputsTreeTableNode()
		{
			System.Drawing.Icon iconVarGlobal =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarGlobalSmall.ico");
			System.Drawing.Icon iconVarInOut =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarInOutSmall.ico");
			System.Drawing.Icon iconVarInput =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarInputSmall.ico");
			System.Drawing.Icon iconVarOutput =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarOutputSmall.ico");
			System.Drawing.Icon iconVar =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarSmall.ico");
			System.Drawing.Icon iconVarStat =
				SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.VarStatSmall.ico");

			s_imageVarGlobal = Bitmap.FromHicon(iconVarGlobal.Handle);
			s_imageVarInOut = Bitmap.FromHicon(iconVarInOut.Handle);
			s_imageVarInput = Bitmap.FromHicon(iconVarInput.Handle);
			s_imageVarOutput = Bitmap.FromHicon(iconVarOutput.Handle);
			s_imageVar = Bitmap.FromHicon(iconVar.Handle);
			s_imageVarStat = Bitmap.FromHicon(iconVarStat.Handle);
		}

		private static readonly Image s_imageVarGlobal;
		private static readonly Image s_imageVarInOut;
		private static readonly Image s_imageVarInput;
		private static readonly Image s_imageVarOutput;
		private static readonly Image s_imageVar;
		private static readonly Image s_imageVarStat;

		#endregion
	}
}
