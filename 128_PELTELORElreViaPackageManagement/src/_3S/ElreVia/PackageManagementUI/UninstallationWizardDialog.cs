/*
 * Runs a three-page wizard (confirm, progress, completed) that uninstalls one or more packages
 * through the shared package engine. The caller must pass the contexts to Initialize before the
 * form loads, because OnLoad rejects a null or empty array. Entering the progress page starts a
 * 500 ms timer. Its single tick uninstalls each context in turn on the UI thread, sending
 * component and item progress to the bars and labels and pumping messages so they repaint. If any
 * context needs a restart, a flag is set and the completed page shows it. An exception stops the
 * remaining uninstalls and is reported as an error, and the wizard still moves to the last page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.PackageManagement;

namespace PELTELOR.ElreVia.PackageManagementUI {
    public class UninstallationWizardDialog : WizardDialog {

        /// <summary>
        /// Set by Initialize, and uninstalled in array order by the timer tick.
        /// </summary>
        IPackageInstallationContext[] _contexts;

        /// <summary>
        /// Holds the OR of NeedRestart over the contexts processed so far, so once true it stays
        /// true. It is read when the completed page is entered.
        /// </summary>
        bool _bNeedRestart;

        #region Construction

        public UninstallationWizardDialog() : base() {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown, or OnLoad throws. The array reference is stored
        /// as given.
        /// </summary>
        internal void Initialize(IPackageInstallationContext[] contexts) {
            _contexts = contexts;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            if (_contexts == null || _contexts.Length == 0) {
                throw new InvalidOperationException("contexts have not been initialized.");
            }

            // With one package the title reads "Name [Version]". With several, only the first
            // package's name appears until the tick rewrites the title for each package.
            if (_contexts.Length == 1) {
                wizardControl.Title = String.Format("{0} [{1}]",
                    _contexts[0].Package.Name.LocalizedString, _contexts[0].Package.Version);
            }
            else {
                wizardControl.Title = _contexts[0].Package.Name.LocalizedString;
            }

            // Only the first package's icon is used, even when several are uninstalled.
            if (_contexts[0].Package.Icon != null) {
                wizardControl.Picture = Bitmap.FromHicon(_contexts[0].Package.Icon.Handle);
            }

            // These four buttons stay disabled for the whole dialog. Cancel, Finish and Next are
            // set again on each page entry.
            wizardControl.EnableBackButton   = WizardControl.Status.Disabled;
            wizardControl.EnableCloseButton  = WizardControl.Status.Disabled;
            wizardControl.EnableHelpButton   = WizardControl.Status.Disabled;
            wizardControl.EnableUpdateButton = WizardControl.Status.Disabled;

            Activate();
        }

        protected override void OnWizardPageEnter(WizardPage wp, WizardControl wc) {
            base.OnWizardPageEnter (wp, wc);
            
            if (wp == _confirmPage) {
                wizardControl.EnableCancelButton = WizardControl.Status.Enabled;
                wizardControl.EnableFinishButton = WizardControl.Status.Disabled;
                wizardControl.EnableNextButton   = WizardControl.Status.Enabled;
            }
            else if (wp == _progressPage) {
                wizardControl.EnableCancelButton = WizardControl.Status.Disabled;
                wizardControl.EnableFinishButton = WizardControl.Status.Disabled;
                wizardControl.EnableNextButton   = WizardControl.Status.Disabled;

                _currentComponentLabel.Text = String.Empty;
                _currentItemLabel.Text = String.Empty;

                // The uninstall runs on a later timer tick rather than inside page entry, so this
                // method returns and the progress page can be displayed first.
                _startInstallationTimer.Enabled = true;
            }
            else if (wp == _completedPage) {
                wizardControl.EnableCancelButton = WizardControl.Status.Disabled;
                wizardControl.EnableFinishButton = WizardControl.Status.Enabled;
                wizardControl.EnableNextButton   = WizardControl.Status.Disabled;

                _restartLabel.Visible = _bNeedRestart;
            }
        }

        private void _startInstallationTimer_Tick(object sender, EventArgs e) {
            // Disabling the timer first makes the tick one-shot. Otherwise it would fire again
            // every 500 ms, and the DoEvents calls in the progress handlers could start a second
            // run.
            _startInstallationTimer.Enabled = false;

            try {
                foreach (IPackageInstallationContext context in _contexts) {
                    wizardControl.Title = String.Format("{0} [{1}]", context.Package.Name.LocalizedString, context.Package.Version);

                    try {
                        // Handlers are attached for each context and detached in finally, so an
                        // uninstall that throws does not leave them subscribed.
                        context.ComponentProgress += OnComponentProgress;
                        context.ItemProgress += OnItemProgress;

                        // The UAC-aware path is taken only when the engine implements
                        // IPackageEngine5 and reports support. Otherwise the plain Uninstall is
                        // called.
                        if (Common.PackageEngine is IPackageEngine5
                            && ((IPackageEngine5)Common.PackageEngine).SupportsUAC()) {
                            ((IPackageEngine5)Common.PackageEngine).UACAwareUninstall(context);
                        }
                        else {
                            Common.PackageEngine.Uninstall(context);
                        }

                        _bNeedRestart = _bNeedRestart || context.NeedRestart;
                    }
                    finally {
                        context.ComponentProgress -= OnComponentProgress;
                        context.ItemProgress -= OnItemProgress;
                    }
                }
            }
            catch (Exception ex) {
                // Only the message is shown, and any contexts after the failing one are not
                // uninstalled.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }

            // With the three pages added in InitializeComponent, Count is 3, so index 2 selects
            // the completed page. It is reached after success or failure alike.
            wizardControl.SelectedIndex = wizardControl.WizardPages.Count - 1; // Go to completited page...
        }

        void OnComponentProgress(object sender, global::PELTELOR.ElreVia.PackageManagement.ComponentProgressEventArgs e) {
            _currentComponentLabel.Text = e.CurrentComponent;

            // Value must lie between Minimum and Maximum. For example, 2 of 5 finished components
            // gives Maximum 5 and Value 2.
            _componentProgressBar.Minimum = 0;
            _componentProgressBar.Maximum = e.TotalComponents;
            _componentProgressBar.Value = e.FinishedComponents;

            // The handlers run on the UI thread inside the blocking uninstall call, so pending
            // messages have to be pumped here for the labels and bars to repaint.
            Application.DoEvents(); // To update dialog...
        }

        void OnItemProgress(object sender, global::PELTELOR.ElreVia.PackageManagement.ItemProgressEventArgs e) {
            // Item events also refresh the component label, so it names the component these items
            // belong to.
            _currentComponentLabel.Text = e.CurrentComponent;
            _currentItemLabel.Text = e.CurrentItem;

            _itemProgressBar.Minimum = 0;
            _itemProgressBar.Maximum = e.TotalItems;
            _itemProgressBar.Value = e.FinishedItems;

            Application.DoEvents(); // To update dialog...
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if(disposing) {
                // The container owns the start timer, so disposing it releases the timer as well.
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Created with the components container, so it is disposed together with the form.
        /// </summary>
        private System.Windows.Forms.Timer _startInstallationTimer;
        private System.Windows.Forms.ProgressBar _componentProgressBar;
        private System.Windows.Forms.Label _currentComponentLabel;
        private System.Windows.Forms.Label _currentItemLabel;
        private System.Windows.Forms.ProgressBar _itemProgressBar;
        private System.Windows.Forms.Label _restartLabel;
        /// <summary>
        /// The pages are added to the wizard in the order confirm, progress, completed. The tick
        /// relies on completed being last.
        /// </summary>
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _confirmPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _progressPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _completedPage;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UninstallationWizardDialog));
			this._confirmPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
			this._progressPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
			this._itemProgressBar = new System.Windows.Forms.ProgressBar();
			this._currentItemLabel = new System.Windows.Forms.Label();
			this._currentComponentLabel = new System.Windows.Forms.Label();
			this._componentProgressBar = new System.Windows.Forms.ProgressBar();
			this._completedPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
			this._restartLabel = new System.Windows.Forms.Label();
			this._startInstallationTimer = new System.Windows.Forms.Timer(this.components);
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
			this._confirmPage.SuspendLayout();
			this._progressPage.SuspendLayout();
			this._completedPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// wizardControl
			// 
			this.wizardControl.Picture = global::PELTELOR.ElreVia.PackageManagementUI.Properties.Resources.Bmp_Maintain;
			this.wizardControl.SelectedIndex = 0;
			resources.ApplyResources(this.wizardControl, "wizardControl");
			this.wizardControl.WizardPages.AddRange(new PELTELOR.ElreVia.Controls.Controls.WizardPage[] {
            this._confirmPage,
            this._progressPage,
            this._completedPage});

			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// label8
			// 
			resources.ApplyResources(label8, "label8");
			label8.Name = "label8";
			// 
			// _confirmPage
			// 
			resources.ApplyResources(this._confirmPage, "_confirmPage");
			this._confirmPage.Controls.Add(label1);
			this._confirmPage.FullPage = false;
			this._confirmPage.Name = "_confirmPage";
			// 
			// _progressPage
			// 
			resources.ApplyResources(this._progressPage, "_progressPage");
			this._progressPage.Controls.Add(this._itemProgressBar);
			this._progressPage.Controls.Add(this._currentItemLabel);
			this._progressPage.Controls.Add(this._currentComponentLabel);
			this._progressPage.Controls.Add(this._componentProgressBar);
			this._progressPage.FullPage = false;
			this._progressPage.Name = "_progressPage";
			this._progressPage.Selected = false;
			// 
			// _itemProgressBar
			// 
			resources.ApplyResources(this._itemProgressBar, "_itemProgressBar");
			this._itemProgressBar.Name = "_itemProgressBar";
			// 
			// _currentItemLabel
			// 
			resources.ApplyResources(this._currentItemLabel, "_currentItemLabel");
			this._currentItemLabel.Name = "_currentItemLabel";
			// 
			// _currentComponentLabel
			// 
			resources.ApplyResources(this._currentComponentLabel, "_currentComponentLabel");
			this._currentComponentLabel.Name = "_currentComponentLabel";
			// 
			// _componentProgressBar
			// 
			resources.ApplyResources(this._componentProgressBar, "_componentProgressBar");
			this._componentProgressBar.Name = "_componentProgressBar";
			// 
			// _completedPage
			// 
			resources.ApplyResources(this._completedPage, "_completedPage");
			this._completedPage.Controls.Add(this._restartLabel);
			this._completedPage.Controls.Add(label8);
			this._completedPage.FullPage = false;
			this._completedPage.Name = "_completedPage";
			this._completedPage.Selected = false;
			// 
			// _restartLabel
			// 
			resources.ApplyResources(this._restartLabel, "_restartLabel");
			this._restartLabel.Name = "_restartLabel";
			// 
			// _startInstallationTimer
			// 
			this._startInstallationTimer.Interval = 500;
			this._startInstallationTimer.Tick += new System.EventHandler(this._startInstallationTimer_Tick);
			// 
			// UninstallationWizardDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UninstallationWizardDialog";
			this.ShowInTaskbar = false;
			this.TitleMode = PELTELOR.ElreVia.Controls.Forms.WizardDialog.TitleModes.None;
			this._confirmPage.ResumeLayout(false);
			this._progressPage.ResumeLayout(false);
			this._completedPage.ResumeLayout(false);
			this.ResumeLayout(false);

        }
        #endregion

    }
}
