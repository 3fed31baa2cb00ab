/*
 * Collects the name and optional base interfaces of a new interface, checks them, and renders them
 * as a declaration header. Validate checks the name and, when EXTENDS is ticked, the base list. On
 * success it stores the EXTENDS state and text in per-project user options, which OnLoad restores
 * the next time the page loads. The browse button opens an input assistant that lists interfaces
 * and is scoped to the application containing the current selection. FillFromInterfaceText parses
 * existing text back into the EXTENDS controls.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.InputAssistant;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Debug = System.Diagnostics.Debug;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// UI component for an IInterfaceObject
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Object_Interface.htm")]
	public class InterfaceWizardPage : UserControl, IValidateableControl
	{
		private Label _nameLabel;
		private TextBox _nameTextBox;
		private CheckBox _extendsCheckBox;
		private TextBox _extendsTextBox;
		private Button _extendsBrowseButton;
		private GroupBox _inheritanceGroupBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InterfaceWizardPage()
		{
			InitializeComponent();
		}


		public Control ObjectNameControl
		{
			get { return this._nameTextBox; }
		}


		internal string InterfaceText
		{
			get
			{
				// Text goes in as typed, without trimming. For example, name Foo with base list A,
				// B gives INTERFACE Foo EXTENDS A, B followed by a newline.
				if (this._extendsCheckBox.Checked)
				{
					return string.Format("INTERFACE {0} EXTENDS {1}\n"
						, this._nameTextBox.Text
						, this._extendsTextBox.Text);
				}
				return string.Format("INTERFACE {0}\n"
					, this._nameTextBox.Text);
			}
		}


		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			// The identifier check runs on trimmed text, so surrounding spaces do not fail
			// validation.
			string sName = this._nameTextBox.Text.Trim();
			if (!PELTELOR.ElreVia.InterfaceObject.InterfaceObject.CheckIdentifier(sName))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = this._nameTextBox;
				return false;
			}


			// The base list is checked only while EXTENDS is ticked; with the box unticked, any
			// base text passes.
			if (this._extendsCheckBox.Checked)
			{
				string sExtends = this._extendsTextBox.Text.Trim();
				if (!PELTELOR.ElreVia.InterfaceObject.InterfaceObject.CheckIdentifierList(sExtends))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExtendsMustBeIdentifierList");
					failedControl = this._extendsTextBox;
					return false;
				}
			}

			// Reached only after all checks pass. The untrimmed base text is stored even when
			// EXTENDS is unticked, so it reappears on the next load.
			OptionsHelper.Extends = this._extendsCheckBox.Checked;
			OptionsHelper.ExtendsTypes = this._extendsTextBox.Text;

			return true;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components stays null unless designer code creates it, hence the check.
				if (this.components != null) {
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Setting Checked raises CheckedChanged only when the value actually changes. That
			// event runs UpdateControlStates, which enables or disables the base controls.
			this._extendsCheckBox.Checked = OptionsHelper.Extends;
			this._extendsTextBox.Text = OptionsHelper.ExtendsTypes;
		}


		private void UpdateControlStates()
		{
			// The base text box and the browse button are usable only while EXTENDS is ticked.
			this._extendsTextBox.Enabled = this._extendsCheckBox.Checked;
			this._extendsBrowseButton.Enabled = this._extendsCheckBox.Checked;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InterfaceWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._extendsCheckBox = new System.Windows.Forms.CheckBox();
			this._extendsTextBox = new System.Windows.Forms.TextBox();
			this._extendsBrowseButton = new System.Windows.Forms.Button();
			this._inheritanceGroupBox = new System.Windows.Forms.GroupBox();
			this._inheritanceGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _nameLabel
			// 
			this._nameLabel.AccessibleDescription = null;
			this._nameLabel.AccessibleName = null;
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Font = null;
			this._nameLabel.Name = "_nameLabel";
			// 
			// _nameTextBox
			// 
			this._nameTextBox.AccessibleDescription = null;
			this._nameTextBox.AccessibleName = null;
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.BackgroundImage = null;
			this._nameTextBox.Font = null;
			this._nameTextBox.Name = "_nameTextBox";
			// 
			// _extendsCheckBox
			// 
			this._extendsCheckBox.AccessibleDescription = null;
			this._extendsCheckBox.AccessibleName = null;
			resources.ApplyResources(this._extendsCheckBox, "_extendsCheckBox");
			this._extendsCheckBox.BackgroundImage = null;
			this._extendsCheckBox.Font = null;
			this._extendsCheckBox.Name = "_extendsCheckBox";
			this._extendsCheckBox.CheckedChanged += new System.EventHandler(this._extendsCheckBox_CheckedChanged);
			// 
			// _extendsTextBox
			// 
			this._extendsTextBox.AccessibleDescription = null;
			this._extendsTextBox.AccessibleName = null;
			resources.ApplyResources(this._extendsTextBox, "_extendsTextBox");
			this._extendsTextBox.BackgroundImage = null;
			this._extendsTextBox.Font = null;
			this._extendsTextBox.Name = "_extendsTextBox";
			// 
			// _extendsBrowseButton
			// 
			this._extendsBrowseButton.AccessibleDescription = null;
			this._extendsBrowseButton.AccessibleName = null;
			resources.ApplyResources(this._extendsBrowseButton, "_extendsBrowseButton");
			this._extendsBrowseButton.BackgroundImage = null;
			this._extendsBrowseButton.Font = null;
			this._extendsBrowseButton.Name = "_extendsBrowseButton";
			this._extendsBrowseButton.Click += new System.EventHandler(this.OnExtendsBrowseButtonClick);
			// 
			// _inheritanceGroupBox
			// 
			this._inheritanceGroupBox.AccessibleDescription = null;
			this._inheritanceGroupBox.AccessibleName = null;
			resources.ApplyResources(this._inheritanceGroupBox, "_inheritanceGroupBox");
			this._inheritanceGroupBox.BackgroundImage = null;
			this._inheritanceGroupBox.Controls.Add(this._extendsCheckBox);
			this._inheritanceGroupBox.Controls.Add(this._extendsTextBox);
			this._inheritanceGroupBox.Controls.Add(this._extendsBrowseButton);
			this._inheritanceGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._inheritanceGroupBox.Font = null;
			this._inheritanceGroupBox.Name = "_inheritanceGroupBox";
			this._inheritanceGroupBox.TabStop = false;
			// 
			// InterfaceWizardPage
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._inheritanceGroupBox);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Name = "InterfaceWizardPage";
			this._inheritanceGroupBox.ResumeLayout(false);
			this._inheritanceGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void _extendsCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}


		#region Event handlers

		private Guid ApplicationGuid
		{
			get
			{
				// The parent at which we should start looking determines the guid of the application
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert(project != null);
				ISVNode[] svSelected = project.SelectedSVNodes;
				// With no selection, or with more than one selected node, no search is made and
				// Guid.Empty results.
				if (svSelected != null && svSelected.Length == 1)
				{
					for (ISVNode objNode = svSelected[0]; null != objNode; objNode = objNode.Parent)
					{
						// Nodes without an object GUID are skipped, but the walk still moves on to
						// their parent.
						if (objNode.ObjectGuid != Guid.Empty)
						{
							IMetaObjectStub objMeta = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objNode.ObjectGuid);
							// The first node whose object type is an application supplies the
							// result, starting from the selected node itself and moving upward.
							if (objMeta != null && typeof(ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(objMeta.ObjectType))
							{
								return objMeta.ObjectGuid;
							}
						}
					}
				}
				return Guid.Empty;
			}
		}


		private const string GUID_INPUTASSISTANTSERVICE = "{D2F02EDB-8505-46aa-A9FA-C12B12910F74}";

		private static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");

		private void OnExtendsBrowseButtonClick(object sender, EventArgs e)
		{
			try
			{
				IInputAssistantService objService = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(new Guid(GUID_INPUTASSISTANTSERVICE));
				Debug.Assert(objService != null);

				// create list of categories
				IInputAssistantCategory[] lstCategories = new IInputAssistantCategory[1];

				// sort types by POU category
				IStructuredTypesInputAssistantCategory objTypesByPou =
					(IStructuredTypesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				// Limits the assistant's single category to interface types.
				objTypesByPou.POUTypes = new ElreVia.Core.LanguageModel.Operator[] { ElreVia.Core.LanguageModel.Operator.Interface };
				objTypesByPou.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Interfaces");
				lstCategories[0] = objTypesByPou;

				// set context for invocation
				int nContextHandle = -1;
				// The context handle stays -1 unless an enclosing application was found. In that
				// case the primary project's handle is passed along with that application's GUID.
				Guid guidContext = this.ApplicationGuid;
				if (guidContext != Guid.Empty)
				{
					nContextHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				}

				// invoke input assistant
				string stAnswer = objService.Invoke(lstCategories,
					null,//dataTypesFormatter,
					null,//iForFormatter1,
					null,//iForFormatter2,
					null,//iForFormatter3,
					null,//standardFunctionsFormatter,
					nContextHandle, guidContext, this);
				// A null answer leaves the base text as it was. Any other answer replaces the text
				// rather than being appended.
				if (stAnswer != null)
				{
					_extendsTextBox.Text = stAnswer;
				}
			}
			catch { }
		}
		#endregion

		internal void FillFromInterfaceText(string stItf)
		{
			if (stItf == null)
			{
				throw new ArgumentNullException("stItf");
			}

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;
			// If the parser lacks IParser3, or the result lacks ISignature2, the controls are left
			// unchanged.
			if (parser != null)
			{
				ISignature2 signature = parser.ParseInterface() as ISignature2;
				if (signature != null)
				{
					if (signature.BaseExpression != null)
					{
						this._extendsCheckBox.Checked = true;
						this._extendsTextBox.Text = signature.BaseExpression.ToString();
					}
					else
					{
						// Only the box is cleared; any earlier base text stays in the text box.
						this._extendsCheckBox.Checked = false;
					}
				}
			}
		}
	}
}
