/*
 * A wizard page that asks for a new action's name and implementation language. On load it creates
 * one instance of each plug-in type registered for IImplementationObjectFactory. Instances that
 * fail to construct, are null, need state, or report themselves unavailable are dropped, and the
 * rest fill a sorted drop-down list. The page then preselects the language stored in the options.
 * When Validate succeeds, it writes the chosen factory's type GUID back to the options, so the
 * next load starts on the same language. ImplObjectFactoryEntry wraps each factory, shows its Name
 * and identifies it by its TypeGuid attribute.
 */
namespace PELTELOR.ElreVia.TransitionObject
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
    using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.ImplementationObject;
	using PELTELOR.ElreVia.Core.Components;

	/// <summary>
	/// wizard page for actions
	/// </summary>
	public class ActionWizardPage : UserControl, IValidateableControl
	{
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.ComboBox _languageComboBox;
		private System.Windows.Forms.Label _languageLabel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		public ActionWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
	
        /// <summary>
        /// Returns the text box control itself, not its text.
        /// </summary>
        internal Control ObjectNameControl
		{
			get { return _nameTextBox;}
		}
	
		/// <summary>
		/// Null until an item is selected; the drop-down style only lets entries added in OnLoad be
		/// chosen.
		/// </summary>
		internal IImplementationObjectFactory ImplementationObjectFactory
		{
			get 
			{ 
				if (_languageComboBox.SelectedItem != null) 
					return ((ImplObjectFactoryEntry)(_languageComboBox.SelectedItem)).Factory;
				return null;
			}
		}

		#region WindowsFormDesigner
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._languageComboBox = new System.Windows.Forms.ComboBox();
			this._languageLabel = new System.Windows.Forms.Label();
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
			// _languageComboBox
			// 
			this._languageComboBox.AccessibleDescription = null;
			this._languageComboBox.AccessibleName = null;
			resources.ApplyResources(this._languageComboBox, "_languageComboBox");
			this._languageComboBox.BackgroundImage = null;
			this._languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._languageComboBox.Font = null;
			this._languageComboBox.Name = "_languageComboBox";
			this._languageComboBox.Sorted = true;
			// 
			// _languageLabel
			// 
			this._languageLabel.AccessibleDescription = null;
			this._languageLabel.AccessibleName = null;
			resources.ApplyResources(this._languageLabel, "_languageLabel");
			this._languageLabel.Font = null;
			this._languageLabel.Name = "_languageLabel";
			// 
			// ActionWizardPage
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._languageComboBox);
			this.Controls.Add(this._languageLabel);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Name = "ActionWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);

			// Candidates are gathered first, so the combo box is filled only after every instance
			// has been filtered.
			ArrayList implementations = new ArrayList();
			foreach(Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
				typeof(IImplementationObjectFactory).FullName, (VersionConstraint)null))
			{
				try
				{
					object implementation = ComponentManager.Singleton.CreateInstance(guid);
					// Null results and objects implementing IRequiresState are left out of the
					// list.
					if (implementation != null && ! typeof(IRequiresState).IsAssignableFrom(implementation.GetType()))
						implementations.Add(implementation);
				}
				catch //if no default constructor is available, creating the instance results in an exception
				{
				}
			}

			// Clearing first keeps a repeated load from adding every entry twice.
			_languageComboBox.Items.Clear();
			// Factories that do not implement IImplementationObjectFactory2 are always listed;
			// those that do appear only while IsAvailable is true.
			foreach (IImplementationObjectFactory implementation in implementations)
				if (!(implementation is IImplementationObjectFactory2) || (implementation as IImplementationObjectFactory2).IsAvailable)
					_languageComboBox.Items.Add(new ImplObjectFactoryEntry(implementation));

            // Falls back to the first entry when the stored language is not among the listed
            // factories.
            SelectLanguage (OptionsHelper.Language);

        }



		#region IValidateableControl Members

		/// <summary>
		/// Checks run in order and the first failure sets the message and control. The name is
		/// trimmed before the identifier check. The options are changed only when both checks pass.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string stName = _nameTextBox.Text.Trim();
			if (!TransitionObject.CheckIdentifier(stName))
			{
				stMessage = Strings.GetString("Error.NameMustBeIdentifier");
				failedControl = _nameTextBox ;
				return false;
			}
			if (_languageComboBox.SelectedItem == null)
			{
				stMessage = Strings.GetString("Error.NoLanguageSelected");
				failedControl = _languageComboBox;
				return false;
			}
            OptionsHelper.Language = ((_languageComboBox.SelectedItem != null) ? ((ImplObjectFactoryEntry)(_languageComboBox.SelectedItem)).TypeGuidString : String.Empty);
			return true;
		}

		#endregion

        /// <summary>
        /// An empty list leaves nothing selected. A null or unmatched GUID selects index 0, which
        /// is the alphabetically first name because the list is sorted.
        /// </summary>
        internal void SelectLanguage (string stLanguage)
        {
			if (_languageComboBox.Items.Count > 0)
			{
				int index = ImplObjectFactoryEntry.FindLanguage(_languageComboBox, stLanguage);
				if (index < 0)
					index = 0;
				_languageComboBox.SelectedIndex = index;
			}
        }

    }



	internal class ImplObjectFactoryEntry
	{
        private IImplementationObjectFactory _factory;

		public ImplObjectFactoryEntry(IImplementationObjectFactory factory)
		{
			_factory = factory;
		}

        public IImplementationObjectFactory Factory
		{
			get { return _factory; }
		}
	
		/// <summary>
		/// The combo box displays this text and also sorts by it.
		/// </summary>
		public override string ToString()
		{
			return _factory.Name;
		}

		/// <summary>
		/// A factory type without the attribute gives the string form of Guid.Empty.
		/// </summary>
		public string TypeGuidString
		{
			get	{ return TypeGuid(_factory.GetType()).ToString();	}
		}

		/// <summary>
		/// Linear search that compares GUID strings exactly. It skips items that are not entries
		/// and returns -1 for a null GUID, an empty list or no match.
		/// </summary>
		public static int FindLanguage(ComboBox combo, string stLanguageGuid)
		{
			if ((stLanguageGuid != null) && (combo.Items.Count > 0))
			{
				for (int i=0 ; i<combo.Items.Count; ++i)
				{
					ImplObjectFactoryEntry entry = combo.Items[i] as ImplObjectFactoryEntry;
					if ((entry != null) && (entry.TypeGuidString == stLanguageGuid))
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Reads only an attribute declared directly on the type, not an inherited one, and takes
		/// the first.
		/// </summary>
		public static Guid TypeGuid(Type type)
		{
            TypeGuidAttribute[] attributes = type.GetCustomAttributes(typeof(TypeGuidAttribute), false) as TypeGuidAttribute[];
			if (attributes != null && attributes.Length > 0)
				return attributes[0].Guid;
			return Guid.Empty;
		}
	}

}
