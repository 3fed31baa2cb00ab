/*
 * Collects the inputs for creating a method: its name, a return type and, for a POU method, an
 * implementation language and an access modifier. Initialize chooses the mode and must run before
 * the page loads, because OnLoad reads that flag to fill the language and access lists. Validate
 * checks the entries and saves the chosen language to the user options. InterfaceText and
 * ImplementationObjectFactory then hand the result on. ImplObjectFactoryEntry wraps each factory
 * for the combo box, and OptionsHelper keeps the last language across sessions.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ImplementationObject;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.POUObject;


namespace PELTELOR.ElreVia.MethodObject
{
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/pou_method.htm")]
	public partial class MethodWizardPage : UserControl, IValidateableControl
	{
		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");
		private static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

		/// <summary>
		/// True in POU method mode, where the language and access controls are shown, filled and
		/// checked; false leaves both lists empty and ignored.
		/// </summary>
		private bool _bPOUMethod;
		private Label _nameLabel;
		private TextBox _nameTextBox;
		private Label _languageLabel;
		private ComboBox _languageComboBox;
		private Label _returnTypeLabel;
		private TextBox _returnTypeTextBox;
		private Button _returnTypeBrowseButton;
		private ComboBox _accessComboBox;
		private Label _accessLabel;
		private Container components;

		public MethodWizardPage()
		{
			InitializeComponent();
			// The factory keeps this page, so the next Add Object shows the return type typed before. Mono selects
			// a text box's text only the first time it gets the focus: entered again, the kept text is selected,
			// so that what is typed replaces it (it was appended: BOOLBOOL).
			_returnTypeTextBox.Enter += delegate { _returnTypeTextBox.SelectAll(); };
		}
		

		/// <summary>
		/// Call before the control loads: OnLoad only fills the language and access lists when this
		/// flag is already set.
		/// </summary>
		public void Initialize(bool bPOUMethod)
		{
			_bPOUMethod = bPOUMethod;

			_languageLabel.Visible = _bPOUMethod;
			_languageComboBox.Visible = _bPOUMethod;
			_accessLabel.Visible = _bPOUMethod;
			_accessComboBox.Visible = _bPOUMethod;
		}

		public Control ObjectNameControl
		{ get { return _nameTextBox; } }

		/// <summary>
		/// Builds the declaration header from the fields. For example, name Foo, access item "A "
		/// and return type INT give "METHOD A Foo : INT\nVAR_INPUT\nEND_VAR\n", while a blank
		/// return type drops the " : type" part.
		/// </summary>
		internal string InterfaceText
		{
			get
			{
				// Access items carry their own trailing space, so concatenating them separates the
				// keyword from the name; the empty item and a disabled box add nothing.
				string stAccess = string.Empty;
				if (_accessComboBox.Enabled && _accessComboBox.SelectedItem != null)
					stAccess = _accessComboBox.SelectedItem.ToString();
				string stRet = _returnTypeTextBox.Text.Trim();
				if (stRet == string.Empty)
					return string.Format("METHOD {1}{0}\nVAR_INPUT\nEND_VAR\n", _nameTextBox.Text, stAccess);
				else
					return string.Format("METHOD {2}{0} : {1}\nVAR_INPUT\nEND_VAR\n", _nameTextBox.Text, stRet, stAccess);
			}
		}

		/// <summary>
		/// Null outside POU mode or when no language is selected; callers must handle both cases.
		/// </summary>
		internal IImplementationObjectFactory ImplementationObjectFactory
		{
			get
			{
				if (_bPOUMethod)
				{
					if (_languageComboBox.SelectedItem != null)
					{
						ImplObjectFactoryEntry factoryEntry = (ImplObjectFactoryEntry)_languageComboBox.SelectedItem;
						return factoryEntry.Factory;
					}
					else
						return null;
				}
				else
					return null;
			}
		}

		#region IValidateableControl

		/// <summary>
		/// Checks the name before the language, so only the first problem is reported and focused.
		/// On success in POU mode it saves the chosen language as a side effect.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string stName = _nameTextBox.Text.Trim();
			string stRet = _returnTypeTextBox.Text.Trim();
			if (!AbstractMethodObject.CheckIdentifier(stName))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}

			if (_bPOUMethod)
			{
				if (_languageComboBox.SelectedItem == null)
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoLanguageSelected");
					failedControl = _languageComboBox;
					return false;
				}

				// Saving here makes the next page preselect this language through SelectLanguage
				// in OnLoad.
				OptionsHelper.Language = _languageComboBox.SelectedItem != null ? ((ImplObjectFactoryEntry)_languageComboBox.SelectedItem).TypeGuidString : String.Empty;
			}

			return true;
		}

		#endregion

		#region Euqals/Guid/...

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Lists every plug-in implementation factory that can be created without state,
			// skipping any whose creation throws, so one faulty plug-in only drops out of the
			// list.
			if (_bPOUMethod)
			{
				ArrayList allPous = new ArrayList();
				object factoryObject;
				foreach (Guid factoryTypeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IImplementationObjectFactory).FullName, null))
				{
					try
					{
						factoryObject = ComponentManager.Singleton.CreateInstance(factoryTypeGuid);
						if (factoryObject != null)
						{
							bool requireState = typeof(IRequiresState).IsAssignableFrom(factoryObject.GetType());
							if (!requireState)
								allPous.Add(factoryObject);
						}
					}
					catch
					{
						//nothing
					}
				}

				_languageComboBox.Items.Clear();

				foreach (IImplementationObjectFactory imo in allPous)
				{
					// Factories exposing the extended interface are listed only while they report
					// themselves available.
					if ((!(imo is IImplementationObjectFactory2) || (imo as IImplementationObjectFactory2).IsAvailable))
					{
						ImplObjectFactoryEntry entry = new ImplObjectFactoryEntry(imo);
						_languageComboBox.Items.Add(entry);
					}
				}

				// The combo box is sorted by display name, so the saved choice is found by type
				// guid rather than by position.
				SelectLanguage(OptionsHelper.Language);
        ICompilerVersionManager cym = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

        Version v33 = new Version(3, 4, 4, 0);
        _accessComboBox.Items.Clear();
        if (((Version)cym.CompilerVersionToUse()) >= v33 && _bPOUMethod)
        {
          IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
          // The empty first item, selected by default, means no modifier.
          _accessComboBox.Items.Add("");
          _accessComboBox.Items.Add(scanner.GetOperatorText(Operator.ReservedInternal) + " ");
          _accessComboBox.Items.Add(scanner.GetOperatorText(Operator.ReservedPrivate) + " ");
          _accessComboBox.Items.Add(scanner.GetOperatorText(Operator.ReservedPublic) + " ");
          _accessComboBox.Items.Add(scanner.GetOperatorText(Operator.ReservedProtected) + " ");
          _accessComboBox.SelectedIndex = 0;
          _accessComboBox.Enabled = true;
        }
        else
          _accessComboBox.Enabled = false;

      }
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MethodWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._languageLabel = new System.Windows.Forms.Label();
			this._languageComboBox = new System.Windows.Forms.ComboBox();
			this._returnTypeLabel = new System.Windows.Forms.Label();
			this._returnTypeTextBox = new System.Windows.Forms.TextBox();
			this._returnTypeBrowseButton = new System.Windows.Forms.Button();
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
			// _languageLabel
			// 
			resources.ApplyResources(this._languageLabel, "_languageLabel");
			this._languageLabel.Name = "_languageLabel";
			// 
			// _languageComboBox
			// 
			this._languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._languageComboBox, "_languageComboBox");
			this._languageComboBox.Name = "_languageComboBox";
			this._languageComboBox.Sorted = true;
			// 
			// _returnTypeLabel
			// 
			resources.ApplyResources(this._returnTypeLabel, "_returnTypeLabel");
			this._returnTypeLabel.Name = "_returnTypeLabel";
			// 
			// _returnTypeTextBox
			// 
			resources.ApplyResources(this._returnTypeTextBox, "_returnTypeTextBox");
			this._returnTypeTextBox.Name = "_returnTypeTextBox";
			// 
			// _returnTypeBrowseButton
			// 
			resources.ApplyResources(this._returnTypeBrowseButton, "_returnTypeBrowseButton");
			this._returnTypeBrowseButton.Name = "_returnTypeBrowseButton";
			this._returnTypeBrowseButton.Click += new System.EventHandler(this.OnReturnTypeBrowseButtonClick);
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
      // MethodWizardPage
      // 
      this.Controls.Add(this._accessComboBox);
      this.Controls.Add(this._accessLabel);
      this.Controls.Add(this._returnTypeBrowseButton);
			this.Controls.Add(this._returnTypeTextBox);
			this.Controls.Add(this._returnTypeLabel);
			this.Controls.Add(this._languageComboBox);
			this.Controls.Add(this._languageLabel);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "MethodWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Walks from the single selected node up through its parents and returns the guid of the
		/// first object whose type is an application object. No selection, several selected nodes
		/// or no such ancestor give Guid.Empty.
		/// </summary>
		private Guid ApplicationGuid
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert(!(project == null));

				ISVNode[] selectedNodes = project.SelectedSVNodes;
				if (selectedNodes != null && selectedNodes.Length == 1)
				{
					for (ISVNode node = selectedNodes[0]; node != null; node = node.Parent)
					{
						if (node.ObjectGuid != Guid.Empty)
						{
							IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, node.ObjectGuid);
							if (stub != null && typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
								return stub.ObjectGuid;
						}
					}
				}
		
				return Guid.Empty;
			}
		}

		#region XML Import

		/// <summary>
		/// Parses an existing declaration and copies the type of its first output into the return
		/// type box; with no typed output the box keeps its text.
		/// </summary>
		internal void FillFromInterfaceText(string stItf)
		{
			if (stItf == null)
				throw new ArgumentNullException("stItf");

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stItf, false, false, false, false);
			IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;
			if (parser != null)
			{
				ISignature sig = parser.ParseInterface();
				if ((sig.Outputs.Length > 0) && (sig.Outputs[0].Type != null))
					_returnTypeTextBox.Text = sig.Outputs[0].Type.ToString();
			}
		}

		/// <summary>
		/// Falls back to the first entry when the saved guid is null or not found; an empty list is
		/// left unselected.
		/// </summary>
		internal void SelectLanguage(string stLanguage)
		{
			if (_languageComboBox.Items.Count > 0)
			{
				int idx = ImplObjectFactoryEntry.FindLanguage(_languageComboBox, stLanguage);
				if (idx < 0)
					idx = 0;
				_languageComboBox.SelectedIndex = idx;
			}
		}

		#endregion
	}

	/// <summary>
	/// Wraps a factory so the combo box shows the factory's Name and the saved option can be
	/// matched by its type guid.
	/// </summary>
	class ImplObjectFactoryEntry
	{
		IImplementationObjectFactory _factory;

		public ImplObjectFactoryEntry(IImplementationObjectFactory factory)
		{
			_factory = factory;
		}

		public IImplementationObjectFactory Factory
		{ get { return _factory; } }

		public override string ToString ()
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
		/// Returns -1 for a null guid, an empty list or no match; items that are not entries are
		/// skipped.
		/// </summary>
		public static int FindLanguage(ComboBox combo, string stLanguageGuid)
		{
			if (stLanguageGuid != null && combo.Items.Count > 0)
			{
				for (int i = 0; i < combo.Items.Count; ++i)
				{
					ImplObjectFactoryEntry entry = combo.Items[i] as ImplObjectFactoryEntry;
					if (entry != null)
					{
						if (entry.TypeGuidString == stLanguageGuid)
							return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Reads only a TypeGuidAttribute declared directly on the type, not an inherited one;
		/// without it the result is Guid.Empty.
		/// </summary>
		public static Guid TypeGuid(Type type)
		{
			TypeGuidAttribute [] attr = type.GetCustomAttributes(typeof(TypeGuidAttribute), false) as TypeGuidAttribute[];
			if (attr != null && attr.Length > 0)
				return attr[0].Guid;
			else
				return Guid.Empty;
		}
	}

	/// <summary>
	/// Used only as the type argument when looking up the validation message strings.
	/// </summary>
	class Strings
	{
	}

	abstract class OptionsHelper
	{
		private static readonly string LANGUAGE = "Language";
		private static readonly string SUB_KEY = "{18056FEF-E91C-42a2-B529-161882EA752E}";
		private static readonly string SUB_KEY_POU = "{91F4EF55-61BF-4caf-982C-521337499789}";

		
		/// <summary>
		/// Reads the first sub key and falls back to the second, so once this page has saved a
		/// language it takes precedence. The setter writes only the first key.
		/// </summary>
		public static string Language
		{
			get
			{
				if (OptionKey.HasValue(LANGUAGE, typeof(string)))
					return (string)OptionKey[LANGUAGE];
				
				if (OptionKeyPOU.HasValue(LANGUAGE, typeof(string)))
					return (string)OptionKeyPOU[LANGUAGE];
				
				return string.Empty;
			}
			
			set
			{ OptionKey[LANGUAGE] = value; }
		}
		
		/// <summary>
		/// Each access asks the user-level option root for the sub key through CreateSubKey.
		/// </summary>
		private static IOptionKey OptionKey
		{ get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.HKCU).CreateSubKey(SUB_KEY); } }

		private static IOptionKey OptionKeyPOU
		{ get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.HKCU).CreateSubKey(SUB_KEY_POU); } }
	}
}
