/*
 * A read-only dialog that shows a managed library's title, version, company, description and
 * license requirement, plus its contents through a LibraryContentsControl. Initialize must be
 * called before the form loads, because OnLoad reads the stored library and repository. The
 * contents control gets its library item through a delegate that creates and loads the item on
 * first request. The item is released when the window handle is destroyed. The More button opens a
 * further dialog for the same library and repository.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManEditor
{
    [AssociatedOnlineHelpTopic("core.LibManObject.Installation.chm::/library_repository.htm")]
    public class ManagedLibraryDetailsDialog : Form
    {
        private IManagedLibrary _managedLibrary;
        private IManagedLibraryRepository _repository;
        private SynthesizedLibManItem _libManItem;
        private Guid _objectGuidToSelect;
        private GroupBox _generalGroupBox;
        private Label _titleLabel;
        private Label _versionLabel;
        private Label _companyLabel;
        private TextBox _versionTextBox;
        private TextBox _companyTextBox;
        private Button _closeButton;
        private TextBox _titleTextBox;
        private GroupBox _contentsGroupBox;
        private LibraryContentsControl _contentsControl;
        private Button _moreButton;
        private TextBox _licenseRequiredTextBox;
        private Label _licenseRequiredLabel;
        private Label _descriptionLabel;
        private TextBox _descriptionTextBox;
        private System.ComponentModel.Container components;

        public ManagedLibraryDetailsDialog()
        {
            InitializeComponent();
        }
        public void Initialize(IManagedLibrary managedLibrary, IManagedLibraryRepository repository, Guid objectGuidToSelect)
        {
            if (managedLibrary == null)
            {
                throw new ArgumentNullException("managedLibrary");
            }
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            _managedLibrary = managedLibrary;
            _repository = repository;
            // Passing a delegate instead of an item means the library is only loaded when the
            // contents control first asks for it.
            _contentsControl.Initialize(false, new LibraryContentsControl.LibManItemProviderDelegate(LibManItemProvider), null);
            _objectGuidToSelect = objectGuidToSelect;
        }

        ILibManItem LibManItemProvider()
        {
            // The item is cached after the first call, so later requests reuse it until
            // OnHandleDestroyed releases it.
            if (_libManItem == null)
            {
                _libManItem = new SynthesizedLibManItem(_managedLibrary, _repository);
                _libManItem.Load();
                // If the language model still has libraries queued for loading, the primary
                // project load is finished and the queued precompile contexts are processed before
                // the item is returned. This only happens with an ILanguageModelManager9.
                if (SystemInstances.LanguageModelMgr is ILanguageModelManager9 && (SystemInstances.LanguageModelMgr as ILanguageModelManager9).PendingLibrariesInLoadQueue > 0)
                {
                    SystemInstances.ObjectMgr.FinishLoadProject(SystemInstances.Engine.Projects.PrimaryProject.Handle);
                    (SystemInstances.LanguageModelMgr as ILanguageModelManager9).ProcessQueuedLibraryPreCompileContexts(true);
                }
            }
            return _libManItem;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _titleTextBox.Text = _managedLibrary.Title;
            _versionTextBox.Text = _managedLibrary.Version.ToString();
            _companyTextBox.Text = _managedLibrary.Company;

            // The description falls back to an empty string when there is no project info or its
            // Description value is not a string.
            IProjectInfoObject pio = _managedLibrary.ProjectInfo;
            if(pio != null)
                _descriptionTextBox.Text = pio.GetValue("Description") as string ?? String.Empty;
            else
                _descriptionTextBox.Text = String.Empty;

            uint lkey, llcid;
            // License info is only available through IManagedLibrary3; lkey and llcid fill the
            // YesLicenseRequired format.
            if (_managedLibrary is IManagedLibrary3 && ((IManagedLibrary3)_managedLibrary).GetRequiredLicenseInfo(out lkey, out llcid))
                _licenseRequiredTextBox.Text = String.Format(Strings.YesLicenseRequired, lkey, llcid);
            else
                _licenseRequiredTextBox.Text = Strings.No;

            // Filled last, with the object GUID given to Initialize as the one to select.
            _contentsControl.RefillNavigator(_objectGuidToSelect);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            // Clearing the field after Release prevents a second release and lets a later provider
            // call create a fresh item.
            if (_libManItem != null)
            {
                _libManItem.Release();
                _libManItem = null;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManagedLibraryDetailsDialog));
            this._generalGroupBox = new System.Windows.Forms.GroupBox();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._moreButton = new System.Windows.Forms.Button();
            this._licenseRequiredTextBox = new System.Windows.Forms.TextBox();
            this._companyTextBox = new System.Windows.Forms.TextBox();
            this._versionTextBox = new System.Windows.Forms.TextBox();
            this._titleTextBox = new System.Windows.Forms.TextBox();
            this._companyLabel = new System.Windows.Forms.Label();
            this._versionLabel = new System.Windows.Forms.Label();
            this._titleLabel = new System.Windows.Forms.Label();
            this._licenseRequiredLabel = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._contentsGroupBox = new System.Windows.Forms.GroupBox();
            this._contentsControl = new LibraryContentsControl();
            this._generalGroupBox.SuspendLayout();
            this._contentsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _generalGroupBox
            // 
            resources.ApplyResources(this._generalGroupBox, "_generalGroupBox");
            this._generalGroupBox.Controls.Add(this._licenseRequiredLabel);
            this._generalGroupBox.Controls.Add(this._descriptionLabel);
            this._generalGroupBox.Controls.Add(this._descriptionTextBox);
            this._generalGroupBox.Controls.Add(this._moreButton);
            this._generalGroupBox.Controls.Add(this._licenseRequiredTextBox);
            this._generalGroupBox.Controls.Add(this._companyTextBox);
            this._generalGroupBox.Controls.Add(this._versionTextBox);
            this._generalGroupBox.Controls.Add(this._titleTextBox);
            this._generalGroupBox.Controls.Add(this._companyLabel);
            this._generalGroupBox.Controls.Add(this._versionLabel);
            this._generalGroupBox.Controls.Add(this._titleLabel);
            this._generalGroupBox.Name = "_generalGroupBox";
            this._generalGroupBox.TabStop = false;
            // 
            // _descriptionLabel
            // 
            resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
            this._descriptionLabel.Name = "_descriptionLabel";
            // 
            // _descriptionTextBox
            // 
            resources.ApplyResources(this._descriptionTextBox, "_descriptionTextBox");
            this._descriptionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.ReadOnly = true;
            // 
            // _moreButton
            // 
            resources.ApplyResources(this._moreButton, "_moreButton");
            this._moreButton.Name = "_moreButton";
            this._moreButton.UseVisualStyleBackColor = true;
            this._moreButton.Click += new System.EventHandler(this._moreButton_Click);
            // 
            // _licenseRequiredTextBox
            // 
            resources.ApplyResources(this._licenseRequiredTextBox, "_licenseRequiredTextBox");
            this._licenseRequiredTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._licenseRequiredTextBox.Name = "_licenseRequiredTextBox";
            this._licenseRequiredTextBox.ReadOnly = true;
            // 
            // _companyTextBox
            // 
            resources.ApplyResources(this._companyTextBox, "_companyTextBox");
            this._companyTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._companyTextBox.Name = "_companyTextBox";
            this._companyTextBox.ReadOnly = true;
            // 
            // _versionTextBox
            // 
            resources.ApplyResources(this._versionTextBox, "_versionTextBox");
            this._versionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._versionTextBox.Name = "_versionTextBox";
            this._versionTextBox.ReadOnly = true;
            // 
            // _titleTextBox
            // 
            resources.ApplyResources(this._titleTextBox, "_titleTextBox");
            this._titleTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._titleTextBox.Name = "_titleTextBox";
            this._titleTextBox.ReadOnly = true;
            // 
            // _companyLabel
            // 
            resources.ApplyResources(this._companyLabel, "_companyLabel");
            this._companyLabel.Name = "_companyLabel";
            // 
            // _versionLabel
            // 
            resources.ApplyResources(this._versionLabel, "_versionLabel");
            this._versionLabel.Name = "_versionLabel";
            // 
            // _titleLabel
            // 
            resources.ApplyResources(this._titleLabel, "_titleLabel");
            this._titleLabel.Name = "_titleLabel";
            // 
            // _licenseRequiredLabel
            // 
            resources.ApplyResources(this._licenseRequiredLabel, "_licenseRequiredLabel");
            this._licenseRequiredLabel.Name = "_licenseRequiredLabel";
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            // 
            // _contentsGroupBox
            // 
            resources.ApplyResources(this._contentsGroupBox, "_contentsGroupBox");
            this._contentsGroupBox.Controls.Add(this._contentsControl);
            this._contentsGroupBox.Name = "_contentsGroupBox";
            this._contentsGroupBox.TabStop = false;
            // 
            // _contentsControl
            // 
            resources.ApplyResources(this._contentsControl, "_contentsControl");
            this._contentsControl.Name = "_contentsControl";
            // 
            // ManagedLibraryDetailsDialog
            // 
            this.AcceptButton = this._closeButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._contentsGroupBox);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._generalGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManagedLibraryDetailsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._generalGroupBox.ResumeLayout(false);
            this._generalGroupBox.PerformLayout();
            this._contentsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void _moreButton_Click(object sender, EventArgs e)
        {
            using (ManagedLibraryMoreDetailsDialog dlg = new ManagedLibraryMoreDetailsDialog())
            {
                dlg.Initialize(_repository, _managedLibrary);
                dlg.ShowDialog(this);
            }
        }
    }
}
