using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls
{
	/// <summary>
	/// condition setting of a language condition: the languages (separated by ',' or ';') in which
	/// the conversion applies. Its changes go to the host as undo actions, as those of the variable
	/// condition.
	/// </summary>
	public class ConditionLanguageControl : UserControl
	{
		private bool _bDuringLoad = false;
		private UnitConversionObject.IConversionTypeControlHost _Hosteditor;
		private Label _label;
		private TextBox _tbLanguages;

		public ConditionLanguageControl()
		{
			_label = new Label();
			_tbLanguages = new TextBox();
			SuspendLayout();
			_label.Text = Strings.ConditionLanguage + ":";
			_label.AutoSize = true;
			_label.Location = new Point(3, 6);
			_tbLanguages.Location = new Point(3, 24);
			_tbLanguages.Width = 200;
			_tbLanguages.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_tbLanguages.TextChanged += new EventHandler(_tbLanguages_TextChanged);
			Controls.Add(_label);
			Controls.Add(_tbLanguages);
			Size = new Size(210, 50);
			ResumeLayout(false);
		}

		internal void InitializeLanguageControl(UnitConversionObject.IConversionTypeControlHost Hosteditor, int iProjectHandle, Guid applObjectGuid)
		{
			_Hosteditor = Hosteditor;
		}

		/// <summary>
		/// The language condition has one field, 1.
		/// </summary>
		internal void Select(int iSubIndex)
		{
			if (iSubIndex == 1)
				_tbLanguages.Focus();
		}

		/// <summary>
		/// Returns 1 while the languages field has focus, else -1.
		/// </summary>
		internal int GetSelection()
		{
			return _tbLanguages.Focused ? 1 : -1;
		}

		/// <summary>
		/// Shows the setting without creating an undo action.
		/// </summary>
		internal void ReloadValues(string conditionSetting)
		{
			_bDuringLoad = true;
			try
			{
				_tbLanguages.Text = conditionSetting ?? string.Empty;
				_tbLanguages.Select(_tbLanguages.Text.Length, 0);
			}
			finally
			{
				_bDuringLoad = false;
			}
		}

		internal string GetCurrentSetting()
		{
			return _tbLanguages.Text;
		}

		private void _tbLanguages_TextChanged(object sender, EventArgs e)
		{
			if (_bDuringLoad || _Hosteditor == null)
				return;
			UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
			ConversionTable.ConversionTableNode[] nodes = editor.SelectedNodes;
			if (nodes == null || nodes.Length == 0 || nodes[0] == null)
				return;
			ConversionTable.ConversionTableNode currentNode = nodes[0];
			string OldValue;
			if (currentNode.Conversion.ConversionType is UnitConversionObject.IConversionTypeUsesConditionSetting)
				OldValue = ((UnitConversionObject.IConversionTypeUsesConditionSetting)currentNode.Conversion.ConversionType).GetOldConditionValueOfSelection(editor.GetCurrentTypeControlControl());
			else
				OldValue = currentNode.Conversion.ConditionValue;
			UnitConversionObject.IUnitConversionObject obj = editor.GetConversionObject(false);
			if (obj == null)
				return;
			if (obj.GetConversion(currentNode.Conversion.ConversionName) != null)
				_Hosteditor.ExecuteUndoAction(new ConditionSettingUndoAction(currentNode, OldValue, _tbLanguages.Text, _Hosteditor));
			else
				ReloadValues(OldValue);
		}
	}
}
