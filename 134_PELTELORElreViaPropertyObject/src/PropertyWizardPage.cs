/*
 * Builds the wizard page that gathers a new property's name, return type, implementation language
 * and access modifier, and turns them into declaration text. The two constructor flags decide
 * which controls are hidden and which checks Validate applies. OnHandleCreated fills the language
 * list from plug-in factories and restores the last saved choice, while Validate stores the chosen
 * language back through OptionsHelper. FillFromInterfaceText reads an existing declaration to
 * prefill the return type.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using System.Collections;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Wizard page for property required parts
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Properties.htm")]
	public partial class PropertyWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.Button _returnTypeBrowseButton;
		private System.Windows.Forms.TextBox _returnTypeTextBox;
		private System.Windows.Forms.Label _returnTypeLabel;
		private System.Windows.Forms.ComboBox _languageComboBox;
		private System.Windows.Forms.Label _languageLabel;
		private System.Windows.Forms.ComboBox _accessComboBox;
		private System.Windows.Forms.Label _accessLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");
		private static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

		/// <summary>
		/// Defaults to true for the designer constructor; false hides the language and access
		/// controls and skips the language check.
		/// </summary>
		private bool _bPOUMethod = true;
		private bool _bPropertyAccessor;
		public PropertyWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// bPropertyAccessor hides the name and return-type inputs, and Validate then skips their
		/// checks.
		/// </summary>
		public PropertyWizardPage(bool bPOUMethod, bool bPropertyAccessor)
			: this()
		{
			_bPOUMethod = bPOUMethod;
			if (bPropertyAccessor)
			{
				_nameLabel.Hide();
				_nameTextBox.Hide();

				_returnTypeBrowseButton.Hide();
				_returnTypeTextBox.Hide();
				_returnTypeLabel.Hide();
			}
			if (!bPOUMethod)
			{
				_languageComboBox.Hide();
				_languageLabel.Hide();
				_accessLabel.Hide();
				_accessComboBox.Hide();
			}

			_bPropertyAccessor = bPropertyAccessor;
		}

		/// <summary>
		/// True only for an accessor that is not a POU method; Validate accepts such a page without
		/// any checks.
		/// </summary>
		internal bool InterfaceAccessor
		{
			get
			{
				return !_bPOUMethod && _bPropertyAccessor;
			}
		}


		internal Control ObjectNameControl
		{
			get
			{
				return _nameTextBox;
			}
		}

		/// <summary>
		/// For an accessor, a selected modifier is followed by a line break and an empty
		/// VAR/END_VAR block; the blank first entry still adds a leading line break. For a
		/// property, name Foo, type INT and the blank entry give "PROPERTY Foo : INT", and a
		/// modifier's trailing space separates it from the name.
		/// </summary>
		internal string InterfaceText
		{
			get
			{
				if (_bPropertyAccessor)
				{
					string result = string.Empty;
					if (_accessComboBox.Enabled && _accessComboBox.SelectedItem != null)
						result = _accessComboBox.SelectedItem.ToString() + "\r\n";
					return result + "VAR\r\nEND_VAR\r\n";
				}
				else
				{
					string strName = string.Empty;
					if (_accessComboBox.Enabled && _accessComboBox.SelectedItem != null)
						strName = _accessComboBox.SelectedItem.ToString();
					return string.Format("PROPERTY {2}{0} : {1}", _nameTextBox.Text, _returnTypeTextBox.Text, strName);
				}
			}
		}

		/// <summary>
		/// Null unless this is a POU method with a language selected.
		/// </summary>
		internal IImplementationObjectFactory ImplementationObjectFactory
		{
			get 
			{
				if (_bPOUMethod && _languageComboBox.SelectedItem != null)
					return ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).Factory;
				else
					return null;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Each factory registered for IImplementationObjectFactory is instantiated; ones that are
		/// null or implement IRequiresState are dropped, and IImplementationObjectFactory2 ones are
		/// listed only when IsAvailable.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			ArrayList language = new ArrayList();
			foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(PELTELOR.ElreVia.ImplementationObject.IImplementationObjectFactory).FullName, null))
			{
				// A factory that throws while being created is skipped, so it cannot stop the
				// remaining factories from being listed.
				try
				{
					object implObjectFactory = ComponentManager.Singleton.CreateInstance(guid);
					if (implObjectFactory != null && !typeof(IRequiresState).IsAssignableFrom(implObjectFactory.GetType()))
						language.Add(implObjectFactory);
				}
				catch { }
			}
			_languageComboBox.Items.Clear();
			foreach (IImplementationObjectFactory factory in language)
			{
				if (!(factory is IImplementationObjectFactory2) || (factory as IImplementationObjectFactory2).IsAvailable)
					_languageComboBox.Items.Add(new ImplObjectFactoryEntry(factory));
			}
			// Restores the language last stored by Validate.
			SelectLanguage(OptionsHelper.Language);

			ICompilerVersionManager mgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
			System.Version v = new Version("3.4.4.0");

			_accessComboBox.Items.Clear();

			// Access modifiers are offered only for POU methods when the compiler in use is at
			// least version v; otherwise the box stays empty and disabled, which makes
			// InterfaceText omit any modifier.
			if (mgr.CompilerVersionToUse() >= v && _bPOUMethod)
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
				// The blank first entry, selected by default, means no modifier; every other entry
				// ends in a space so it can prefix the name directly.
				_accessComboBox.Items.Add(string.Empty);
				_accessComboBox.Items.Add(scanner.GetOperatorText(Operator.OP_PROPERTY_PUBLIC) + " ");
				_accessComboBox.Items.Add(scanner.GetOperatorText(Operator.OP_PROPERTY_PRIVATE) + " ");
				_accessComboBox.Items.Add(scanner.GetOperatorText(Operator.OP_PROPERTY_INTERNAL) + " ");
				_accessComboBox.Items.Add(scanner.GetOperatorText(Operator.OP_PROPERTY_PROTECTED) + " ");
				_accessComboBox.SelectedIndex = 0;
				_accessComboBox.Enabled = true;
			}
			else
				_accessComboBox.Enabled = false;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._returnTypeBrowseButton = new System.Windows.Forms.Button();
			this._returnTypeTextBox = new System.Windows.Forms.TextBox();
			this._returnTypeLabel = new System.Windows.Forms.Label();
			this._languageComboBox = new System.Windows.Forms.ComboBox();
			this._languageLabel = new System.Windows.Forms.Label();
			this._accessComboBox = new System.Windows.Forms.ComboBox();
			this._accessLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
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
			// _returnTypeBrowseButton
			// 
			resources.ApplyResources(this._returnTypeBrowseButton, "_returnTypeBrowseButton");
			this._returnTypeBrowseButton.Name = "_returnTypeBrowseButton";
			this._returnTypeBrowseButton.Click += new System.EventHandler(this.OnReturnTypeBrowseButtonClick);
			// 
			// _returnTypeTextBox
			// 
			resources.ApplyResources(this._returnTypeTextBox, "_returnTypeTextBox");
			this._returnTypeTextBox.Name = "_returnTypeTextBox";
			// 
			// _returnTypeLabel
			// 
			resources.ApplyResources(this._returnTypeLabel, "_returnTypeLabel");
			this._returnTypeLabel.Name = "_returnTypeLabel";
			// 
			// _languageComboBox
			// 
			this._languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._languageComboBox, "_languageComboBox");
			this._languageComboBox.Name = "_languageComboBox";
			this._languageComboBox.Sorted = true;
			// 
			// _languageLabel
			// 
			resources.ApplyResources(this._languageLabel, "_languageLabel");
			this._languageLabel.Name = "_languageLabel";
			// 
			// _accessComboBox
			// 
			this._accessComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._accessComboBox, "_accessComboBox");
			this._accessComboBox.Name = "_accessComboBox";
			// 
			// _accessLabel
			// 
			resources.ApplyResources(this._accessLabel, "_accessLabel");
			this._accessLabel.Name = "_accessLabel";
			// 
			// PropertyWizardPage
			// 
			this.Controls.Add(this._accessComboBox);
			this.Controls.Add(this._accessLabel);
			this.Controls.Add(this._languageComboBox);
			this.Controls.Add(this._languageLabel);
			this.Controls.Add(this._returnTypeBrowseButton);
			this.Controls.Add(this._returnTypeTextBox);
			this.Controls.Add(this._returnTypeLabel);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "PropertyWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region IValidateableControl Members

		/// <summary>
		/// Checks run in the order name, return type, language; the first failure sets the message
		/// and the control to focus and returns false. A passing language check also saves that
		/// language's GUID string as the default for the next page.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			if (InterfaceAccessor)
				return true;

			if (!_bPropertyAccessor)
			{
				string stName = _nameTextBox.Text.Trim();
				if (!PropertyObject.CheckIdentifier(stName))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
					failedControl = _nameTextBox;
					return false;
				}

				string stReturnType = _returnTypeTextBox.Text.Trim();
				if (stReturnType.Length == 0)
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EmptyReturnType");
					failedControl = _returnTypeTextBox;
					return false;
				}
			}

			if (_bPOUMethod)
			{
				if (_languageComboBox.SelectedItem == null)
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoLanguageSelected");
					failedControl = _languageComboBox;
					return false;
				}
				else
					OptionsHelper.Language = (_languageComboBox.SelectedItem != null) ? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString : string.Empty;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Walks from the single selected tree node up through its parents and returns the first
		/// object GUID whose meta stub is an application object; with no or several selected nodes,
		/// or no match, it returns Guid.Empty.
		/// </summary>
		Guid ApplicationGuid
		{
			get
			{
				IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
				System.Diagnostics.Debug.Assert(proj != null);
				var nodes = proj.SelectedSVNodes;
				if (nodes != null && nodes.Length == 1)
				{
					for (ISVNode node=nodes[0];node!=null;node=node.Parent)
					{
						if (node.ObjectGuid != System.Guid.Empty)
						{
							var stub=SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, node.ObjectGuid);
							if (stub!=null && typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(stub.ObjectType))
							{
								return stub.ObjectGuid;
							}
						}
					}
				}
				return System.Guid.Empty;
			}
		}

		/// <summary>
		/// Index 0 is the fallback when the saved GUID string matches no entry; because the list is
		/// sorted, that is the first name alphabetically. An empty list leaves the selection
		/// unchanged.
		/// </summary>
		internal void SelectLanguage(string stLanguage)
		{
			if (_languageComboBox.Items.Count > 0)
			{
				int selected = ImplObjectFactoryEntry.FindLanguage(_languageComboBox, stLanguage);
				if (selected < 0)
					selected = 0;

				_languageComboBox.SelectedIndex = selected;
			}
		}

		/// <summary>
		/// Prefills only the return type: the text must start with the PROPERTY operator, an
		/// identifier and a colon, and the parser then reads the type from the remaining tokens.
		/// Any other shape, or a type that fails to parse, leaves the text box untouched.
		/// </summary>
		internal void FillFromInterfaceText(string stItf)
		{
			if (stItf == null)
				throw new ArgumentNullException("stItf");

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IToken token = null;
			if (scanner.GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.OP_PROPERTY
				&& scanner.GetNext(out token) == TokenType.Identifier
				&& scanner.GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.OP_COLON)
			{
				IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
				ICompiledType type = parser.ParseTypeDeclaration();

				if (type != null)
					_returnTypeTextBox.Text = type.ToString();
			}
		}
	}

	/// <summary>
	/// Wraps a factory as a combo item: ToString supplies the displayed name, and TypeGuidString
	/// gives the key stored in options and matched by FindLanguage.
	/// </summary>
	internal class ImplObjectFactoryEntry
	{
		private IImplementationObjectFactory _factory;

		public ImplObjectFactoryEntry(IImplementationObjectFactory factory)
		{
			_factory = factory;
		}

		public IImplementationObjectFactory Factory
		{
			get
			{
				return _factory;
			}
		}

		public override string ToString()
		{
			return _factory.Name;
		}

		public string TypeGuidString
		{
			get
			{
				return TypeGuid(_factory.GetType()).ToString();
			}
		}

		/// <summary>
		/// Returns the index of the first entry whose factory type GUID string equals
		/// stLanguageGuid, or -1 for null, an empty list or no match. The comparison is exact, so
		/// it relies on the same Guid.ToString format used when saving.
		/// </summary>
		public static int FindLanguage(System.Windows.Forms.ComboBox combo, string stLanguageGuid)
		{
			if (stLanguageGuid != null && combo.Items.Count > 0)
			{
				for (int index = 0; index < combo.Items.Count; index++)
				{
					var entry = combo.Items[index] as ImplObjectFactoryEntry;
					if (entry != null && entry.TypeGuidString == stLanguageGuid)
						return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Reads the TypeGuid attribute declared directly on the type, ignoring inherited ones; a
		/// type without it yields Guid.Empty.
		/// </summary>
		public static Guid TypeGuid(Type type)
		{
			TypeGuidAttribute[] attributes = type.GetCustomAttributes(typeof(TypeGuidAttribute), false) as TypeGuidAttribute[];
			if (attributes != null && attributes.Length > 0)
				return attributes[0].Guid;
			else
				return Guid.Empty;
		}
	}

}
