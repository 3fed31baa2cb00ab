using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VarDeclObject;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.AutoDeclare;

using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.DUTObject
{
	/// <summary>
	/// This page is displayed while creating new Simple DUTs.
	/// </summary>
	/// <remarks>
	/// The user selects here the type of the Simple DUT: Structure, Alias, Enumeration
	/// the identifier is also queried.
	/// </remarks>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Object_Data_type_Unit.htm")]
	public partial class SimpleDUTWizardPage : UserControl, IDUTWizardPage, IValidateableControl
	{
		#region GUIDs

		/// <summary>
		/// Input Assistant service GUID.
		/// </summary>
		private static readonly Guid	GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");

		/// <summary>
		/// ArrayTypeDialog service GUID.
		/// </summary>
		private static readonly Guid	GUID_ARRAYTYPEDIALOGSERVICE = new Guid("{97E98211-CB1D-4607-9030-DF4499C7FB6B}");

		/// <summary>
		/// GUID of the CATEGORY user defined types.
		/// </summary>
		private static readonly Guid	GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");		

		/// <summary>
		/// GUID of the CATEGORY standard datatypes.
		/// </summary>
		private static readonly Guid	GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");		
		
		#endregion

		#region fields

		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.RadioButton _structureRadioButton;
		private System.Windows.Forms.Label _aliasBaseTypeLabel;
		private System.Windows.Forms.Button _aliasBaseTypeBrowseButton;
		private System.Windows.Forms.TextBox _aliasBaseTypeTextBox;
		private System.Windows.Forms.RadioButton _aliasRadioButton;
		private System.Windows.Forms.RadioButton _enumerationRadioButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Context menu shown by the browse button.
		/// </summary>
		private ContextMenu _browseMenu = null;

		#endregion

		#region constructor

		/// <summary>
		/// Creates an instance of the SimpleDUTWizardPage class.
		/// </summary>
		public SimpleDUTWizardPage()
		{
			InitializeComponent();
		}

		#endregion
	
		#region properties

		/// <summary>
		/// Gets the Control implementing the interface.
		/// </summary>
		/// <value>This instance is used as view.</value>
		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Gets the control representing the editable name of the object.
		/// </summary>
		/// <value>Returns <see cref="_nameTextBox"/>.</value>
		public Control ObjectNameControl
		{
			get
			{
				return _nameTextBox;
			}
		}

		/// <summary>
		/// Returns the interface text that has to be written into the .itf-file of the object.
		/// </summary>
		/// <value>The structure depends on the selected option.</value>
		public string InterfaceText
		{
			get
			{
				if (_structureRadioButton.Checked)
					return string.Format("TYPE {0} :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n", _nameTextBox.Text);
				if (_enumerationRadioButton.Checked)
					return string.Format("TYPE {0} :\n(\n\tenum_member := 0\n);\nEND_TYPE\n", _nameTextBox.Text);
				else if (_aliasRadioButton.Checked)
					return string.Format("TYPE {0} : {1}; END_TYPE\n", _nameTextBox.Text, _aliasBaseTypeTextBox.Text);
				else 
					return string.Empty;
			}
		}

		#endregion

		#region methods
		
		#region public
		
		#region Validate

		/// <summary>
		/// Implementation of IValidateableControl.
		/// </summary>
		/// <param name="stMessage">Is set depending on the result. </param>
		/// <param name="failedControl">The control that caused the validation to fail.</param>
		/// <returns><c>true</c> when validation succeeds else <c>false</c></returns>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string stName = _nameTextBox.Text.Trim();

			// check identifier
			if (DUTObject.CheckIdentifier(stName) == false)
			{
				stMessage			= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl	= _nameTextBox;
				return false;
			}

			// check for alias base type
			if (_aliasRadioButton.Checked)
			{
				string stType = _aliasBaseTypeTextBox.Text.Trim();

				if (DUTObject.CheckType(stType) == false)
				{
					stMessage			= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BaseTypeMustBeType");
					failedControl	= _aliasBaseTypeTextBox;
					return false;
				}
			}

			return true;
		}

		#endregion
		
		#region Dispose

		/// <summary>
		/// Disposes all resources allocated.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to just release unmanaged resources</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
				if( _browseMenu != null )
				{
					_browseMenu.Dispose();
					_browseMenu = null;
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region OnLoad

		/// <summary>
		/// When overridden in a derived class, <see cref="Control.OnLoad">OnLoad(EventArgs)</see> is called when the control 
		/// is first loaded.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControlStates();
		}

		#endregion
		
		#endregion

		#region private
		
		#region UpdateControlStates

		/// <summary>
		/// Updates control states depending on the selected radio button.
		/// </summary>
		private void UpdateControlStates()
		{
			_aliasBaseTypeLabel.Enabled		=	_aliasRadioButton.Checked;
			_aliasBaseTypeTextBox.Enabled	=	_aliasRadioButton.Checked;
			_aliasBaseTypeBrowseButton.Enabled	=	_aliasRadioButton.Checked;
		}

		#endregion
		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.GroupBox	groupBox1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleDUTWizardPage));
			this._aliasBaseTypeLabel = new System.Windows.Forms.Label();
			this._aliasBaseTypeBrowseButton = new System.Windows.Forms.Button();
			this._aliasBaseTypeTextBox = new System.Windows.Forms.TextBox();
			this._aliasRadioButton = new System.Windows.Forms.RadioButton();
			this._enumerationRadioButton = new System.Windows.Forms.RadioButton();
			this._structureRadioButton = new System.Windows.Forms.RadioButton();
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			groupBox1 = new System.Windows.Forms.GroupBox();
			groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(this._aliasBaseTypeLabel);
			groupBox1.Controls.Add(this._aliasBaseTypeBrowseButton);
			groupBox1.Controls.Add(this._aliasBaseTypeTextBox);
			groupBox1.Controls.Add(this._aliasRadioButton);
			groupBox1.Controls.Add(this._enumerationRadioButton);
			groupBox1.Controls.Add(this._structureRadioButton);
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// _aliasBaseTypeLabel
			// 
			resources.ApplyResources(this._aliasBaseTypeLabel, "_aliasBaseTypeLabel");
			this._aliasBaseTypeLabel.Name = "_aliasBaseTypeLabel";
			// 
			// _aliasBaseTypeBrowseButton
			// 
			resources.ApplyResources(this._aliasBaseTypeBrowseButton, "_aliasBaseTypeBrowseButton");
			this._aliasBaseTypeBrowseButton.Name = "_aliasBaseTypeBrowseButton";
			this._aliasBaseTypeBrowseButton.Click += new System.EventHandler(this._aliasBaseTypeBrowseButton_Click);
			// 
			// _aliasBaseTypeTextBox
			// 
			resources.ApplyResources(this._aliasBaseTypeTextBox, "_aliasBaseTypeTextBox");
			this._aliasBaseTypeTextBox.Name = "_aliasBaseTypeTextBox";
			// 
			// _aliasRadioButton
			// 
			resources.ApplyResources(this._aliasRadioButton, "_aliasRadioButton");
			this._aliasRadioButton.Name = "_aliasRadioButton";
			this._aliasRadioButton.TabStop = true;
			this._aliasRadioButton.UseVisualStyleBackColor = true;
			this._aliasRadioButton.CheckedChanged += new System.EventHandler(this._aliasRadioButton_CheckedChanged);
			// 
			// _enumerationRadioButton
			// 
			resources.ApplyResources(this._enumerationRadioButton, "_enumerationRadioButton");
			this._enumerationRadioButton.Name = "_enumerationRadioButton";
			this._enumerationRadioButton.TabStop = true;
			this._enumerationRadioButton.UseVisualStyleBackColor = true;
			this._enumerationRadioButton.CheckedChanged += new System.EventHandler(this._enumerationRadioButton_CheckedChanged);
			// 
			// _structureRadioButton
			// 
			resources.ApplyResources(this._structureRadioButton, "_structureRadioButton");
			this._structureRadioButton.Checked = true;
			this._structureRadioButton.Name = "_structureRadioButton";
			this._structureRadioButton.TabStop = true;
			this._structureRadioButton.UseVisualStyleBackColor = true;
			this._structureRadioButton.CheckedChanged += new System.EventHandler(this._structureRadioButton_CheckedChanged);
			// 
			// _nameLabel
			// 
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Name = "_nameLabel";
			// 
			// _nameTextBox
			// 
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.Name = "_nameTextBox";
			// 
			// SimpleDUTWizardPage
			// 
			this.Controls.Add(groupBox1);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "SimpleDUTWizardPage";
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region ApplicationGuid

		/// <summary>
		/// Returns the GUID of the application object in whose folder we are.
		/// </summary>
		/// <value><see cref="Guid.Empty"/> when we aren't in an application's folder.</value>
		private Guid	ApplicationGuid
		{
			get
			{
				IProject	project = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert(project != null);

				ISVNode[]	selectedNodes = project.SelectedSVNodes;
				if (selectedNodes!=null && selectedNodes.Length==1)
				{
					for (ISVNode currentNode=selectedNodes[0]; currentNode!=null; currentNode=currentNode.Parent)
					{
						if (currentNode.ObjectGuid != Guid.Empty)
						{
							IMetaObjectStub	metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, currentNode.ObjectGuid);
							if (metaObjectStub!=null && typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
								return metaObjectStub.ObjectGuid;
						}	// if (currentNode.ObjectGuid...
					}	// for (ISVNode currentNode...
				}	// if (selectedNodes!=null...

				return Guid.Empty;
			}
		}

		#endregion

		private void _aliasBaseTypeBrowseButton_Click(object sender, System.EventArgs e)
		{
			if (_browseMenu != null)
				_browseMenu.Dispose();
			ContextMenu	menu = new ContextMenu();
			_browseMenu = menu;
			menu.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputAssistant"), new EventHandler(OnInputAssistant));
			menu.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ArrayWizard"), new EventHandler(OnArrayWizard));
			menu.Show(_aliasBaseTypeBrowseButton, new Point(0, _aliasBaseTypeBrowseButton.Height+1));
		}

		private void OnArrayWizard(object sender, EventArgs e)
		{
			try
			{
				IArrayTypeDialogService		service = (IArrayTypeDialogService)ComponentManager.Singleton.CreateInstance(GUID_ARRAYTYPEDIALOGSERVICE);
				Debug.Assert(service!=null);

				string stNewType = service.Invoke(this, _aliasBaseTypeTextBox.Text);
				if (stNewType!=null)
					_aliasBaseTypeTextBox.Text = stNewType;
			}
			catch
			{
			}
		}

		public void FillFromInterfaceText(string stItf)
		{
		}

		private void _structureRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _enumerationRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _aliasRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}
		#endregion
		#endregion
	}
}
