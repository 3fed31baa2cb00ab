using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Menus;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.TaskEditor
{
	public abstract partial class ParameterWindow : UserControl
	{
		class ParameterTag
		{
			public ParameterTag(IParameterBase config)
			{
				Configuration = config;
			}

			public string Name
			{
				get
				{
					return this._paramName;
				}
				set
				{
					this._paramName = value;
				}
			}

			public IParameterBase Configuration
			{
				get
				{
					return this._paramConfig;
				}
				set
				{
					this._paramConfig = value;
				}
			}

			private IParameterBase _paramConfig;

			private string _paramName = "";
		}

		const int INDEX_NAME_COLUMN = 0;
		const int INDEX_TYPE_COLUMN = 1;
		const int INDEX_VALUE_COLUMN = 2;
		const int INDEX_DESCRIPTION_COLUMN = 3;
		const int NUM_COLUMNS = 4;

		private IParamList _parameterConfig;

		private TaskEditor _editor;

		public ParameterWindow(TaskEditor editor)
		{
			InitializeComponent();
			this._editor = editor;
		}

		public void SetEditor(TaskEditor editor)
		{
			this._editor = editor;
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			RebuildTable();
		}

		public void Save(bool bCommit)
		{
			if (bCommit)
			{
				_parameterList.EndEdit(false);
			}
			else
			{
				_parameterList.EndEdit(true);
			}
		}

		protected abstract IParamInstanceList GetInstances(ITaskObject task);

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public bool Select(long lPosition)
		{
			return false;
		}

		public bool GetSelection(out long lPosition)
		{
			lPosition = -1;
			return false;
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return 0;
		}

		public void SetParameterConfig(IParamList paramConfig)
		{
			this._parameterConfig = paramConfig;
			RebuildTable();
		}

		public void RebuildTable()
		{
			_parameterList.EndEdit(true);
			_parameterList.BeginUpdate();
			try
			{
				_parameterList.Cells.Clear();

				IParamInstanceList instances = GetInstancesToRead();

				if (instances != null)
				{
					instances = instances.ShallowCopy() as IParamInstanceList;
				}

				if (_parameterConfig != null)
				{
					foreach (IParameterBase config in _parameterConfig)
					{
						IParamInstance instance = null;

						if (instances != null)
						{
							instance = instances.FindParameter(config.Name) as IParamInstance;
							if (instance != null)
							{
								instances.Remove(instance);
							}
						}

						AddRow(instance, config);
					}
				}

				if (instances != null)
				{
					foreach (IParamInstance instance in instances)
					{
						AddRow(instance, null);
					}
				}
			}
			finally
			{
				_parameterList.EndUpdate();
			}
		}

		protected int AddRow(IParamInstance instance, IParameterBase config)
		{
			int nNewRow = _parameterList.Cells.AddRow();
			SetRow(nNewRow, instance, config);
			return nNewRow;
		}

		protected void SetRow(int nRow, IParamInstance instance, IParameterBase config)
		{
#if DEBUG
			Debug.Assert(instance != null || config != null);
#endif
			TableCellMatrix cells = _parameterList.Cells;

			// make sure all the cells exist
			int i;
			for (i = 0; i < NUM_COLUMNS; ++i)
			{
				if (cells[nRow, i] == null)
				{
					cells[nRow, i] = new TableCell();
				}
			}

			TableCell nameCell = cells[nRow, INDEX_NAME_COLUMN];
			TableCell descriptionCell = cells[nRow, INDEX_DESCRIPTION_COLUMN];
			TableCell typeCell = cells[nRow, INDEX_TYPE_COLUMN];
			TableCell valueCell = cells[nRow, INDEX_VALUE_COLUMN];

			string type;
			string[] choices;
			GetParamType(config, out type, out choices);

			ParameterTag tag = new ParameterTag(config);
			tag.Name = (config == null) ? instance.Name : config.Name;
			nameCell.Tag = tag;
			descriptionCell.Tag = tag;
			typeCell.Tag = tag;
			valueCell.Tag = tag;

			if (config != null)
			{
				nameCell.Value = config.Name;
				nameCell.NoEdit = true;
				nameCell.ForeColor = SystemColors.GrayText;
				descriptionCell.Value = config.Description;
				descriptionCell.NoEdit = true;
				descriptionCell.ForeColor = SystemColors.GrayText;
			}
			else
			{
				nameCell.Value = instance.Name;
				descriptionCell.Value = instance.Description; 
			}


			valueCell.Value = (instance != null) ? instance.Value : string.Empty;
			valueCell.Editor = new EditableChoiceTableCellEditor(choices, false);

			typeCell.Value = type; 
			typeCell.ForeColor = SystemColors.GrayText;
		}

		protected void GetParamType(IParameterBase config, out string type, out string[] choices)
		{
			if (config == null)
			{
				type = "N/A";
				choices = new string[0];
			}
			else if (config is BoolParamConfig)
			{
				type = "BOOL";
				string[] boolChoices = { "TRUE",
								 "FALSE" };
				choices = boolChoices;
			}
			else if (config is TextParamConfig)
			{
				type = "STRING";
				choices = new string[0];
			}
			else if (config is ChoiceParamConfig)
			{
				type = "CHOICE";
				choices = ((ChoiceParamConfig)config).ChoiceValues;
			}
			else
			{
				type = "N/A";
				choices = new string[0];
			}
		}

		protected IParamInstanceList GetInstancesToRead()
		{
			return GetInstancesInternal(_editor.GetObjectToRead()); 
		}

		protected IParamInstanceList GetInstancesToModify()
		{
			return GetInstancesInternal(_editor.GetObjectToModify()); 
		}

		protected IParamInstanceList GetInstancesInternal(IMetaObject meta)
		{
			if (meta == null)
			{
				return null;
			}

			ITaskObject task = (ITaskObject)meta.Object;
			if (task == null)
			{
				return null;
			}

			return GetInstances(task);
		}

		private bool ParameterExists(string stName, IParamInstanceList instances)
		{
			if (instances.FindParameter(stName) != null)
			{
				return true;
			}

			if (_parameterConfig == null)
			{
				return false;
			}
			return !(_parameterConfig.FindParameter(stName) == null);
		}

		private void OnParameterList_AfterCellEdit(object sender, CellEditEventArgs e)
		{
			IParamInstance instance;
			IParamInstanceList instances;
			ParameterTag tag = (ParameterTag)e.Cell.Tag;
			int nRow = e.Cell.Row;
			int nColumn = e.Cell.Column;

#if DEBUG
			Debug.Assert(tag != null);
#endif
			instances = GetInstancesToModify();
			if (instances == null)
			{
				e.CancelEdit = true;
				return;
			}

			instance = instances.FindParameter(tag.Name) as IParamInstance;
			if (instance == null)
			{
				instance = instances.AddNewParameter();
				instance.Name = tag.Name;

				if (tag.Configuration != null)
				{
					instance.Description = tag.Configuration.Description;
					instance.XMLId = tag.Configuration.XMLId;
				}
			}

			if (e.Value != null)
			{
				switch (nColumn)
				{
					case INDEX_NAME_COLUMN: 
					{
						string stName = (string)e.Value;
						if (!instance.Name.Equals(stName) && ParameterExists(stName, instances))
						{
							string stDuplicateErrMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MsgDuplicateParameterName");
							SystemInstances.Engine.MessageService.Error(stDuplicateErrMsg);
							e.CancelEdit = true;
							_parameterList.BeginEdit(nRow, nColumn);
							return;
						}
						instance.Name = stName;
						break;
					}
						
					case INDEX_DESCRIPTION_COLUMN: 
						instance.Description = ((string)e.Value);
						break;

					case INDEX_VALUE_COLUMN: 
						instance.Value = (string)e.Value; 
						break;
				}
				SetRow(nRow, instance, tag.Configuration);
			}

			if (tag.Configuration != null && instance.Value.Length == 0)
			{
				instances.Remove(instance);
			}

			if (instance.Name.Length == 0 && instance.Description.Length == 0 &&
				instance.Value.Length == 0)
			{
				instances.Remove(instance);
				_parameterList.Cells.RemoveRow(nRow);
			}
		}

		protected void Restore(TableCell cell)
		{
			IParamInstanceList instancesOrg;
			instancesOrg = GetInstancesToRead();
			if (instancesOrg == null)
			{
				return;
			}
			ParameterTag tag = (ParameterTag)cell.Tag;
			IParamInstance instanceOrg = instancesOrg.FindParameter(tag.Name) as IParamInstance;
			if (instanceOrg == null && tag.Configuration == null)
			{
				return;
			}

			this.SetRow(cell.Row, instanceOrg, tag.Configuration);
		}

		protected void AddParameter()
		{
			IParamInstanceList instances = GetInstancesToModify();
			if (instances != null)
			{
				IParamInstance instance = instances.AddNewParameter();
				int nNewRow = this.AddRow(instance, null);
				_parameterList.EnsureVisible(nNewRow, INDEX_NAME_COLUMN);
				_parameterList.BeginEdit(nNewRow, INDEX_NAME_COLUMN);
			}
		}
	}
}
