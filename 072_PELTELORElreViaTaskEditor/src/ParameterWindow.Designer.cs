using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Menus;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.TaskEditor
{
	partial class ParameterWindow
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterWindow));
			this._parameterList = new PELTELOR.ElreVia.Controls.Controls.TableView();
			this._nameColumn = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this._typeColumn = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this._valueColumn = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this._descriptionColumn = new PELTELOR.ElreVia.Controls.Controls.TableColumnHeader(this.components);
			this.SuspendLayout();
			// 
			// _parameterList
			// 
			this._parameterList.AccessibleDescription = null;
			this._parameterList.AccessibleName = null;
			resources.ApplyResources(this._parameterList, "_parameterList");
			this._parameterList.BackColor = System.Drawing.SystemColors.Window;
			this._parameterList.BackgroundImage = null;
			this._parameterList.Columns.Add(this._nameColumn);
			this._parameterList.Columns.Add(this._typeColumn);
			this._parameterList.Columns.Add(this._valueColumn);
			this._parameterList.Columns.Add(this._descriptionColumn);
			this._parameterList.Font = null;
			this._parameterList.Name = "_parameterList";
			this._parameterList.SelectedRows = new int[0];
			this._parameterList.AfterCellEdit += new PELTELOR.ElreVia.Controls.Controls.TableView.AfterCellEditHandler(this.OnParameterList_AfterCellEdit);
			this._parameterList.ContextMenuTrigger += new PELTELOR.ElreVia.Controls.Controls.TableView.ContextMenuHandler(this.OnParameterList_ContextMenuTrigger);
			// 
			// _nameColumn
			// 
			this._nameColumn.Editor = null;
			this._nameColumn.Renderer = null;
			this._nameColumn.Sorter = null;
			this._nameColumn.Text = "Name";
			this._nameColumn.Value = null;
			// 
			// _typeColumn
			// 
			this._typeColumn.Editor = null;
			this._typeColumn.NoEdit = true;
			this._typeColumn.Renderer = null;
			this._typeColumn.Sorter = null;
			this._typeColumn.Text = "Typ";
			this._typeColumn.Value = null;
			this._typeColumn.Width = 66;
			// 
			// _valueColumn
			// 
			this._valueColumn.Editor = null;
			this._valueColumn.Renderer = null;
			this._valueColumn.Sorter = null;
			this._valueColumn.Text = "Wert";
			this._valueColumn.Value = null;
			// 
			// _descriptionColumn
			// 
			this._descriptionColumn.Editor = null;
			this._descriptionColumn.Renderer = null;
			this._descriptionColumn.Sorter = null;
			this._descriptionColumn.Text = "Beschreibung";
			this._descriptionColumn.Value = null;
			this._descriptionColumn.Width = 113;
			// 
			// ParameterWindow
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._parameterList);
			this.Font = null;
			this.Name = "ParameterWindow";
			this.ResumeLayout(false);

		}
		#endregion

		private void OnParameterList_ContextMenuTrigger(object sender, TableViewExContextMenuEventArgs e)
		{
			PopupMenu popup = new PopupMenu();

			popup.MenuCommands.Add(new MenuCommand("Add parameter"));

			System.Drawing.Point pt = _parameterList.PointToScreen(e.ClientPosition);
			MenuCommand cmd = popup.TrackPopup(pt);

			if (cmd != null)
			{
				AddParameter();
			}
		}

		public void Initialize(bool firstCall)
		{
			if (_parameterList == null)
				_parameterList = new TableView();
			_parameterList.Name = "Parameter List";
		}

		private TableView _parameterList;

		private TableColumnHeader _nameColumn;

		private TableColumnHeader _typeColumn;

		private TableColumnHeader _valueColumn;

		private TableColumnHeader _descriptionColumn;
	}
}
