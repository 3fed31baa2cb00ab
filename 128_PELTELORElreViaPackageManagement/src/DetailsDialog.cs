/*
 * Shows the details of one installed package in a fixed-size dialog with tabs. Initialize must
 * store the installation context before the form loads, because OnLoad reads it without a null
 * check. OnLoad then fills the summary text with bold headings, sets the icon, enables the "more"
 * link and shows the license page. It also loads or removes the read-me tab and copies the
 * installation log. Dispose releases the bold heading font along with the designer components.
 */
using PELTELOR.ElreVia.PackageManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.PackageManagementUI.Properties;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    public class DetailsDialog : Form
    {
        /// <summary>
        /// Set by Initialize and read by OnLoad and the link handler.
        /// </summary>
        private IPackageInstallationContext _context;
        /// <summary>
        /// Bold copy of the form font, used for headings; the dialog owns it and frees it in
        /// Dispose.
        /// </summary>
        private Font _boldFont;

        public DetailsDialog()
        {
            InitializeComponent();
            // Created after InitializeComponent so it copies the font that the resources applied
            // to the form.
            _boldFont = new Font( this.Font, FontStyle.Bold );
        }

        #region methods

        internal void Initialize(IPackageInstallationContext context)
        {
            _context = context;
        }

        #endregion methods

        #region overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _richTextBox.Clear();

            // Each block sets SelectionFont and then SelectedText, which appends the text at the
            // caret in that font: a bold heading line, then the value in the normal font and a
            // blank line. Optional fields are skipped when their localized string is null.
            if(Common.GetLocalizedString(_context.Package.Name) != null)
            {
                _richTextBox.SelectionFont = _boldFont;
                _richTextBox.SelectedText = Resources.NameColon + "\n";
                _richTextBox.SelectionFont = this.Font;
                _richTextBox.SelectedText = Common.GetLocalizedString(_context.Package.Name) + "\n" + "\n";
            }

            // Version and installation date are written unconditionally, so the package must have
            // a version.
            _richTextBox.SelectionFont = _boldFont;
            _richTextBox.SelectedText = Resources.VersionColon + "\n";
            _richTextBox.SelectionFont = this.Font;
            _richTextBox.SelectedText = _context.Package.Version.ToString() + "\n" + "\n";

            if(Common.GetLocalizedString(_context.Package.Vendor) != null)
            {
                _richTextBox.SelectionFont = _boldFont;
                _richTextBox.SelectedText = Resources.VendorColon + "\n";
                _richTextBox.SelectionFont = this.Font;
                _richTextBox.SelectedText = Common.GetLocalizedString(_context.Package.Vendor) + "\n" + "\n";
            }

            if(Common.GetLocalizedString(_context.Package.Copyright) != null)
            {
                _richTextBox.SelectionFont = _boldFont;
                _richTextBox.SelectedText = Resources.CopyrightColon + "\n";
                _richTextBox.SelectionFont = this.Font;
                _richTextBox.SelectedText = Common.GetLocalizedString(_context.Package.Copyright) + "\n" + "\n";
            }
            
            if(Common.GetLocalizedString(_context.Package.Description) != null)
            {
                _richTextBox.SelectionFont = _boldFont;
                _richTextBox.SelectedText = Resources.DescriptionColon + "\n";
                _richTextBox.SelectionFont = this.Font;
                _richTextBox.SelectedText = Common.GetLocalizedString(_context.Package.Description) + "\n" + "\n";
            }

            _richTextBox.SelectionFont = _boldFont;
            _richTextBox.SelectedText = Resources.InstallationDateColon + "\n";
            _richTextBox.SelectionFont = this.Font;
            // Uses the current culture, giving the long date, a space and the short time.
            _richTextBox.SelectedText = _context.Timestamp.ToLongDateString() + " " + _context.Timestamp.ToShortTimeString() + "\n" + "\n";

            _pictureBox.Image = null;

            if (_context.Package.Icon != null)
            {
                try
                {
                    // Any failure converting the icon handle is swallowed, which leaves the
                    // picture box empty.
                    _pictureBox.Image = System.Drawing.Bitmap.FromHicon(_context.Package.Icon.Handle);
                }
                catch { }
            }
            _moreLinkLabel.Enabled = _context.Package.Html != null;

            if (_context.Package.LicenseAgreement != null)
            {
                _webBrowser.Navigate(_context.Package.LicenseAgreement.LocalizedPath.ExtractedLocalPath);
            }

            // Only IPackage2 exposes a read-me. The extension match is exact, so a ".RTF" or
            // ".doc" file loads nothing and leaves the tab empty.
            if (_context.Package is IPackage2)
            {
                IPackage2 package2 = (IPackage2)_context.Package;
                if (package2.ReadMe != null)
                {
                    if (Path.GetExtension(package2.ReadMe.LocalizedPath.ExtractedLocalPath) == ".rtf")
                    {
                        _readMeRichTextBox.LoadFile(package2.ReadMe.LocalizedPath.ExtractedLocalPath, RichTextBoxStreamType.RichText);
                    }
                    else if (Path.GetExtension(package2.ReadMe.LocalizedPath.ExtractedLocalPath) == ".txt")
                    {
                        _readMeRichTextBox.LoadFile(package2.ReadMe.LocalizedPath.ExtractedLocalPath, RichTextBoxStreamType.PlainText);
                    }
                }
                else 
                { 
                    // Detaching the page from its TabControl hides the tab.
                    _readMeTabPage.Parent.Controls.Remove(_readMeTabPage);
                }

            }
            else
            {
                _readMeTabPage.Parent.Controls.Remove(_readMeTabPage);
            }

            _logTextBox.Text = _context.Log;
        }

        /// <summary>
        /// Turns the local path of the extracted HTML file into a Uri, for example a file: URI, and
        /// hands it to the shell to open. Failures are reported through the message service.
        /// </summary>
        private void _moreLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (_context.Package.Html == null)
                return;

            Uri uri = null;

            try
            {
                uri = new Uri(_context.Package.Html.LocalizedPath.ExtractedLocalPath);
                System.Diagnostics.Process.Start(uri.ToString());
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }


        /// <summary>
        /// Frees the designer container, then the bold font, which is nulled so a second call skips
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (_boldFont != null))
            {
                _boldFont.Dispose();
                _boldFont = null;
            }
            base.Dispose(disposing);
        }

        #endregion overrides

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox _richTextBox;
        private System.Windows.Forms.PictureBox _pictureBox;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.WebBrowser _webBrowser;
        private System.Windows.Forms.LinkLabel _moreLinkLabel;
        private System.Windows.Forms.TextBox _logTextBox;
        private System.Windows.Forms.TabPage _readMeTabPage;
        private System.Windows.Forms.RichTextBox _readMeRichTextBox;

        /// <summary>
        /// Tab order is summary, license, log, read-me. The close button is both AcceptButton and
        /// CancelButton with DialogResult OK, so Enter and Esc both close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TabControl tabControl1;
            System.Windows.Forms.TabPage tabPage1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailsDialog));
            this._moreLinkLabel = new System.Windows.Forms.LinkLabel();
            this._richTextBox = new System.Windows.Forms.RichTextBox();
            this._pictureBox = new System.Windows.Forms.PictureBox();
            this._webBrowser = new System.Windows.Forms.WebBrowser();
            this._logTextBox = new System.Windows.Forms.TextBox();
            this._readMeTabPage = new System.Windows.Forms.TabPage();
            this._readMeRichTextBox = new System.Windows.Forms.RichTextBox();
            this._closeButton = new System.Windows.Forms.Button();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            System.Windows.Forms.TabPage tabPage2 = new System.Windows.Forms.TabPage();
            System.Windows.Forms.TabPage tabPage3 = new System.Windows.Forms.TabPage();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
            tabPage2.SuspendLayout();
            tabPage3.SuspendLayout();
            this._readMeTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Controls.Add(this._readMeTabPage);
            resources.ApplyResources(tabControl1, "tabControl1");
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(this._moreLinkLabel);
            tabPage1.Controls.Add(this._richTextBox);
            tabPage1.Controls.Add(this._pictureBox);
            resources.ApplyResources(tabPage1, "tabPage1");
            tabPage1.Name = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // _moreLinkLabel
            // 
            resources.ApplyResources(this._moreLinkLabel, "_moreLinkLabel");
            this._moreLinkLabel.Name = "_moreLinkLabel";
            this._moreLinkLabel.TabStop = true;
            this._moreLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
            this._moreLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._moreLinkLabel_LinkClicked);
            // 
            // _richTextBox
            // 
            this._richTextBox.BackColor = System.Drawing.Color.White;
            this._richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._richTextBox, "_richTextBox");
            this._richTextBox.Name = "_richTextBox";
            // 
            // _pictureBox
            // 
            resources.ApplyResources(this._pictureBox, "_pictureBox");
            this._pictureBox.Name = "_pictureBox";
            this._pictureBox.TabStop = false;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(this._webBrowser);
            resources.ApplyResources(tabPage2, "tabPage2");
            tabPage2.Name = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // _webBrowser
            // 
            this._webBrowser.AllowNavigation = false;
            this._webBrowser.AllowWebBrowserDrop = false;
            this._webBrowser.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this._webBrowser, "_webBrowser");
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "_webBrowser";
            this._webBrowser.ScriptErrorsSuppressed = true;
            this._webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(this._logTextBox);
            resources.ApplyResources(tabPage3, "tabPage3");
            tabPage3.Name = "tabPage3";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // _logTextBox
            // 
            resources.ApplyResources(this._logTextBox, "_logTextBox");
            this._logTextBox.Name = "_logTextBox";
            this._logTextBox.ReadOnly = true;
            // 
            // _readMeTabPage
            // 
            this._readMeTabPage.Controls.Add(this._readMeRichTextBox);
            resources.ApplyResources(this._readMeTabPage, "_readMeTabPage");
            this._readMeTabPage.Name = "_readMeTabPage";
            this._readMeTabPage.UseVisualStyleBackColor = true;
            // 
            // _readMeRichTextBox
            // 
            this._readMeRichTextBox.BackColor = System.Drawing.Color.White;
            this._readMeRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._readMeRichTextBox, "_readMeRichTextBox");
            this._readMeRichTextBox.Name = "_readMeRichTextBox";
            this._readMeRichTextBox.ReadOnly = true;
            // 
            // _closeButton
            // 
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.Name = "_closeButton";
            this._closeButton.UseVisualStyleBackColor = true;
            // 
            // DetailsDialog
            // 
            this.AcceptButton = this._closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._closeButton);
            this.Controls.Add(tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DetailsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
            tabPage2.ResumeLayout(false);
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            this._readMeTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
