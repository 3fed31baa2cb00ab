using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AutoDeclare
{
	/// <summary>
	/// Edits the init value of a variable: one expression for an elementary type (the values of an
	/// enumeration offered), one per member for a structured type; the members left empty keep their
	/// default, the others give the init value "(member := value, ...)".
	/// </summary>
	public class InitValueDialog : Form
	{
		private readonly Label _variableLabel = new Label();
		private readonly ComboBox _valueComboBox = new ComboBox();
		private readonly DataGridView _membersGrid = new DataGridView();
		private readonly Button _okButton = new Button();
		private readonly Button _cancelButton = new Button();

		public InitValueDialog()
		{
			Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InitValueDialogTitle");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 260);
			_variableLabel.SetBounds(12, 12, 396, 20);
			_valueComboBox.SetBounds(12, 38, 396, 22);
			_membersGrid.SetBounds(12, 38, 396, 176);
			_membersGrid.AllowUserToAddRows = _membersGrid.AllowUserToDeleteRows = false;
			_membersGrid.RowHeadersVisible = false;
			_membersGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			_membersGrid.Columns.Add("Expression", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InitValueColumnExpression"));
			_membersGrid.Columns.Add("Type", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InitValueColumnType"));
			_membersGrid.Columns.Add("InitValue", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InitValueColumnInitValue"));
			_membersGrid.Columns[0].ReadOnly = _membersGrid.Columns[1].ReadOnly = true;
			_membersGrid.Visible = false;
			_okButton.Text = "OK";
			_okButton.DialogResult = DialogResult.OK;
			_okButton.SetBounds(252, 226, 75, 23);
			_cancelButton.Text = "Cancel";
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.SetBounds(333, 226, 75, 23);
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			Controls.AddRange(new Control[] { _variableLabel, _valueComboBox, _membersGrid, _okButton, _cancelButton });
		}

		/// <summary>
		/// Shows the variable and its type; the members of a structured type (known to the precompile
		/// context of the invoking object's application) in the grid, else the value, with the values of
		/// an enumeration to choose.
		/// </summary>
		internal void Initialize(string stVariable, string stType, string stInitValue, IMetaObjectStub invokedBy)
		{
			_variableLabel.Text = stVariable + " : " + stType;
			_valueComboBox.Text = stInitValue ?? string.Empty;
			IPreCompileContext pcc = null;
			if (invokedBy != null)
			{
				Guid applicationGuid = Common.GetAncestorApplicationGuid(invokedBy);
				pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(applicationGuid == Guid.Empty ? Common.GetAncestorPlcLogicGuid(invokedBy) : applicationGuid);
			}
			if (pcc == null || string.IsNullOrEmpty(stType))
				return;
			// An alias is edited as its base type, the type of its signature's one variable of no name (an alias's as its base type too).
			ISignature[] aliases = pcc.FindSignature(stType);
			for (int nDepth = 0; nDepth < 8 && aliases != null && aliases.Length == 1 && aliases[0].GetFlag(SignatureFlag.Type) && aliases[0].All.Length == 1; nDepth++, aliases = pcc.FindSignature(stType))
				stType = aliases[0].All[0].Type.ToString();
			NamedType type = new NamedType(stType);
			IIdentifierInfo[] items = Common.GetEnumerationItems(pcc, Guid.Empty, type);
			if (items != null)
			{
				foreach (IIdentifierInfo item in items)
					_valueComboBox.Items.Add(item.Name);
				return;
			}
			ISignature[] signatures = pcc.FindSignature(stType);
			if (signatures == null || signatures.Length != 1 || signatures[0].POUType != Operator.STRUCT)
				return;
			Dictionary<string, string> values = ParseStructuredValue(stInitValue);
			// A structure that EXTENDS another has the base's members first (the base's base's before them).
			List<IVariable> members = new List<IVariable>(signatures[0].All);
			ISignature2 sign = signatures[0] as ISignature2;
			for (int nDepth = 0; nDepth < 8 && sign != null && sign.BaseExpression != null; nDepth++)
			{
				sign = pcc.GetSignature(sign.BaseExpression.ToString()) as ISignature2;
				if (sign != null)
					members.InsertRange(0, sign.All);
			}
			foreach (IVariable member in members)
			{
				string stValue;
				values.TryGetValue(member.OrgName.ToUpperInvariant(), out stValue);
				_membersGrid.Rows.Add(member.OrgName, member.Type != null ? member.Type.ToString() : string.Empty, stValue ?? string.Empty);
			}
			_membersGrid.Visible = _membersGrid.Rows.Count > 0;
			_valueComboBox.Visible = _membersGrid.Rows.Count == 0;
		}

		/// <summary>The init value entered; empty where none.</summary>
		internal string GetInitValue()
		{
			if (_membersGrid.Rows.Count == 0)
				return _valueComboBox.Text.Trim();
			List<string> assignments = new List<string>();
			foreach (DataGridViewRow row in _membersGrid.Rows)
			{
				string stValue = Convert.ToString(row.Cells[2].Value).Trim();
				if (stValue.Length > 0)
					assignments.Add(row.Cells[0].Value + " := " + stValue);
			}
			return assignments.Count > 0 ? "(" + string.Join(", ", assignments.ToArray()) + ")" : string.Empty;
		}

		/// <summary>The member values of "(a := 1, b := 2)", by upper case member name.</summary>
		private static Dictionary<string, string> ParseStructuredValue(string stInitValue)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			string stText = (stInitValue ?? string.Empty).Trim();
			if (!stText.StartsWith("(") || !stText.EndsWith(")"))
				return values;
			foreach (string stAssignment in stText.Substring(1, stText.Length - 2).Split(','))
			{
				int nAssign = stAssignment.IndexOf(":=");
				if (nAssign > 0)
					values[stAssignment.Substring(0, nAssign).Trim().ToUpperInvariant()] = stAssignment.Substring(nAssign + 2).Trim();
			}
			return values;
		}

		/// <summary>A type known by its name only.</summary>
		private class NamedType : IType
		{
			private readonly string _stName;

			internal NamedType(string stName)
			{
				_stName = stName;
			}

			public TypeClass Class
			{
				get { return TypeClass.UserDef; }
			}

			public override string ToString()
			{
				return _stName;
			}
		}
	}
}
