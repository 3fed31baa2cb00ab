/*
 * Collects version details for display and export. On load it fills labels with the active profile
 * name and the OS and runtime versions, then lists each cached plug-in that has a version
 * satisfying the active profile's version constraint. The export button writes the same data as a
 * dotted plain-text report to a file the user picks. Both paths walk the plug-in cache the same
 * way: they take the plug-in ids, pick the matching version, look up its information and add an
 * informational version found through loaded assemblies. Extensions get an " (ext)" suffix, and on
 * screen they are also drawn in blue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace Zallevia.Brandlabeling.About
{
  public class DetailedAboutDialog : Form
  {
    #region Construction

    public DetailedAboutDialog()
    {
      InitializeComponent();
    }

    #endregion

    #region Help

    /// <summary>
    /// Scans every assembly loaded in the current app domain and returns the first one whose first
    /// PlugInGuidAttribute carries the given id, or null if none does. Only index 0 of each
    /// attribute array is compared.
    /// </summary>
    private Assembly FindAssembly(Guid pluginID)
    {
      foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
      {
        // check if the assembly is the owner of the plugin
        //
        object[] pluginIDAttributes = asm.GetCustomAttributes(typeof(PlugInGuidAttribute), false);
        if (pluginIDAttributes.Length > 0)
          if (((PlugInGuidAttribute)pluginIDAttributes[0]).Guid == pluginID) // found it!
            return asm;
      }
      return null;
    }

    /// <summary>
    /// Returns the plug-in's informational version text, or an empty string when none is found. If
    /// no loaded assembly declares the id and the company name contains a fixed lowercase substring
    /// (compared culture-invariantly), the assembly of the plug-in's first type, resolved through
    /// the component manager, is used instead.
    /// </summary>
    private string GetInfoVersion(Guid pluginID, PlugInInformation plugInInformation)
    {
      Assembly asm = FindAssembly(pluginID);

      if (asm == null && plugInInformation.Company.ToLower(CultureInfo.InvariantCulture).Contains("zallevia"))
      {
        TypeInformation[] types = plugInInformation.TypeInfos;
        if (types != null && types.Length > 0)
          asm = ComponentManager.Singleton.GetPlugInType(types[0].TypeGuid, false).Assembly;
      }

      // Attributes stays null when no assembly was found, and the next line turns that into an
      // empty string.
      object[] Attributes = (asm != null) ? asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) : null;
      return (Attributes != null && Attributes.Length > 0) ? ((AssemblyInformationalVersionAttribute)Attributes[0]).InformationalVersion : String.Empty;
    }

    protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

      // The list is filled between BeginUpdate and EndUpdate under a wait cursor. The finally
      // block restores both even if a lookup throws, but the exception itself still leaves OnLoad.
      try
      {
        Cursor = Cursors.WaitCursor;
        _listView.BeginUpdate();

        // get profile data
        //
        _profileLabel.Text = _componentMgr.ActiveProfileName;

        // get os data
        //
        _osVersionLabel2.Text = Environment.OSVersion.ToString();
        _netVersionLabel2.Text = Environment.Version.ToString();

        // get list of available plugins
        //
        foreach (Guid id in _componentMgr.PlugInCache.GetPlugInsFast())
        {
          IEnumerable<Version> allVers = _componentMgr.PlugInCache.GetPlugInVersionsFast(id);
          VersionConstraint vc = _componentMgr.ActiveProfile.GetVersionConstraint(id);
          // A plug-in is left out when it has no cached versions, no constraint in the active
          // profile, or no version that satisfies the constraint.
          if (allVers != null && vc != null)
          {
            Version matchingVer = vc.FindVersionFast(allVers);
            if (matchingVer != null)
            {
              PlugInName pluginName = new PlugInName(id, matchingVer);
              PlugInInformation info = _componentMgr.PlugInCache.GetPlugInInformation(pluginName);
              string titleStr = info.Title;
              Color color = Color.Black;

              // if plugin is an extension, mark as blue
              // 
              if (_componentMgr.ActiveProfile.IsExtension(id))
              {
                titleStr += " (ext)";
                color = Color.Blue;
              }
              
              string infoVersion = GetInfoVersion(id, info);
              ListViewItem item = new ListViewItem(new string[]
                                                   {
                                                     titleStr, 
                                                     infoVersion.Length != 0 ? matchingVer.ToString() + " [" + infoVersion + ']' : matchingVer.ToString() 
                                                   });

              item.ForeColor = color;

              // The designer sets ascending sorting on the list, so rows appear ordered by title
              // whatever order the cache returns ids in.
              _listView.Items.Add(item);
            }
          }
        }
      }
      finally
      {
        _listView.EndUpdate();
        Cursor = Cursors.Default;
      }
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Writes the report only if the save dialog returns OK. The stream from OpenFile is wrapped in
    /// a StreamWriter, and the finally block closes it and restores the cursor.
    /// </summary>
    private void OnExportClick(object sender, EventArgs e)
    {
      if (_exportFileDialog.ShowDialog(this) == DialogResult.OK)
      {
        TextWriter writer = null;

        try
        {
          Cursor = Cursors.WaitCursor;
          writer = new StreamWriter(_exportFileDialog.OpenFile());
          writer.WriteLine("==============================");
          writer.WriteLine(" DETAILED VERSION INFORMATION ");
          // The date uses the current culture's short date format.
          writer.WriteLine(" Created at {0}", DateTime.Now.ToShortDateString());
          writer.WriteLine("==============================");
          writer.WriteLine();
          writer.WriteLine(TabbedOutput("Startup profile:", _componentMgr.ActiveProfileName));
          writer.WriteLine(TabbedOutput("OS version:", Environment.OSVersion.ToString()));
          writer.WriteLine(TabbedOutput(".NET version:", Environment.Version.ToString()));
          writer.WriteLine();
          writer.WriteLine();
          writer.WriteLine("Components:");
          writer.WriteLine("-----------");
          writer.WriteLine();

          foreach (Guid id in _componentMgr.PlugInCache.GetPlugInsFast())
          {
            // An exception for one plug-in is caught here so the remaining components are still
            // written. Unlike the list, the report puts the informational version in parentheses
            // rather than brackets.
            try
            {
              IEnumerable<Version> allVers = _componentMgr.PlugInCache.GetPlugInVersionsFast(id);
              VersionConstraint vc = _componentMgr.ActiveProfile.GetVersionConstraint(id);
              if (allVers != null && vc != null)
              {
                Version matchingVer = vc.FindVersionFast(allVers);
                if (matchingVer != null)
                {
                  PlugInName pluginName = new PlugInName(id, matchingVer);
                  PlugInInformation info = _componentMgr.PlugInCache.GetPlugInInformation(pluginName);
                  string infoVersion = GetInfoVersion(id, info);
                  string titleStr = info.Title;

                  if (_componentMgr.ActiveProfile.IsExtension(id))
                  {
                    titleStr += " (ext)";
                  }

                  writer.WriteLine(TabbedOutput(titleStr, infoVersion.Length != 0 ? matchingVer.ToString() + " (" + infoVersion + ')' : matchingVer.ToString()));
                }
              }
            }
            catch (Exception) { }
          }
        }
        finally
        {
          if (writer != null) { writer.Close(); }
          Cursor = Cursors.Default;
        }
      }
    }

    /// <summary>
    /// Passes an empty third part, so no parenthesised suffix is appended.
    /// </summary>
    private static string TabbedOutput(string st1, string st2)
    {
      return TabbedOutput(st1, st2, String.Empty);
    }

    /// <summary>
    /// Pads the first text plus a space with dots up to 80 characters, then appends a space, the
    /// second text and, if non-empty, the third in parentheses. Example: "OS version:" has 11
    /// characters; with the space that is 12, 68 dots bring it to 80, and the value starts at
    /// column 82. A first text of 80 characters or more gets no dots.
    /// </summary>
    private static string TabbedOutput(string st1, string st2, string st3)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(st1);
      sb.Append(' ');
      while (sb.Length < 80)
      {
        sb.Append('.');
      }
      sb.Append(' ');
      sb.Append(st2);
      if (st3.Length > 0)
      {
        sb.Append(" (").Append(st3).Append(')');
      }
      return sb.ToString();
    }

    #endregion
    #region Designer generated code

    /// <summary>
    /// The shared ComponentManager instance, used by both the load and export paths.
    /// </summary>
    private readonly ComponentManager _componentMgr = ComponentManager.Singleton;
    private SaveFileDialog _exportFileDialog;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailedAboutDialog));
      this._programmingSystemGroupBox = new System.Windows.Forms.GroupBox();
      this._listView = new System.Windows.Forms.ListView();
      this._componentHeader = new System.Windows.Forms.ColumnHeader();
      this._versionHeader = new System.Windows.Forms.ColumnHeader();
      this._profileLabel = new System.Windows.Forms.Label();
      this._pictureBox1 = new System.Windows.Forms.PictureBox();
      this._operatingSystemGroupBox = new System.Windows.Forms.GroupBox();
      this._netVersionLabel2 = new System.Windows.Forms.Label();
      this._osVersionLabel2 = new System.Windows.Forms.Label();
      this._netVersionLabel1 = new System.Windows.Forms.Label();
      this._osVersionLabel1 = new System.Windows.Forms.Label();
      this._pictureBox2 = new System.Windows.Forms.PictureBox();
      this._exportButton = new System.Windows.Forms.Button();
      this._closeButton = new System.Windows.Forms.Button();
      this._exportFileDialog = new System.Windows.Forms.SaveFileDialog();
      this._programmingSystemGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).BeginInit();
      this._operatingSystemGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox2)).BeginInit();
      this.SuspendLayout();
      // 
      // _programmingSystemGroupBox
      // 
      resources.ApplyResources(this._programmingSystemGroupBox, "_programmingSystemGroupBox");
      this._programmingSystemGroupBox.Controls.Add(this._listView);
      this._programmingSystemGroupBox.Controls.Add(this._profileLabel);
      this._programmingSystemGroupBox.Controls.Add(this._pictureBox1);
      this._programmingSystemGroupBox.Name = "_programmingSystemGroupBox";
      this._programmingSystemGroupBox.TabStop = false;
      // 
      // _listView
      // 
      resources.ApplyResources(this._listView, "_listView");
      this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._componentHeader,
            this._versionHeader});
      this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this._listView.Name = "_listView";
      this._listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this._listView.UseCompatibleStateImageBehavior = false;
      this._listView.View = System.Windows.Forms.View.Details;
      // 
      // _componentHeader
      // 
      resources.ApplyResources(this._componentHeader, "_componentHeader");
      // 
      // _versionHeader
      // 
      resources.ApplyResources(this._versionHeader, "_versionHeader");
      // 
      // _profileLabel
      // 
      resources.ApplyResources(this._profileLabel, "_profileLabel");
      this._profileLabel.Name = "_profileLabel";
      // 
      // _pictureBox1
      // 
      resources.ApplyResources(this._pictureBox1, "_pictureBox1");
      this._pictureBox1.Name = "_pictureBox1";
      this._pictureBox1.TabStop = false;
      // 
      // _operatingSystemGroupBox
      // 
      resources.ApplyResources(this._operatingSystemGroupBox, "_operatingSystemGroupBox");
      this._operatingSystemGroupBox.Controls.Add(this._netVersionLabel2);
      this._operatingSystemGroupBox.Controls.Add(this._osVersionLabel2);
      this._operatingSystemGroupBox.Controls.Add(this._netVersionLabel1);
      this._operatingSystemGroupBox.Controls.Add(this._osVersionLabel1);
      this._operatingSystemGroupBox.Controls.Add(this._pictureBox2);
      this._operatingSystemGroupBox.Name = "_operatingSystemGroupBox";
      this._operatingSystemGroupBox.TabStop = false;
      // 
      // _netVersionLabel2
      // 
      resources.ApplyResources(this._netVersionLabel2, "_netVersionLabel2");
      this._netVersionLabel2.Name = "_netVersionLabel2";
      // 
      // _osVersionLabel2
      // 
      resources.ApplyResources(this._osVersionLabel2, "_osVersionLabel2");
      this._osVersionLabel2.Name = "_osVersionLabel2";
      // 
      // _netVersionLabel1
      // 
      resources.ApplyResources(this._netVersionLabel1, "_netVersionLabel1");
      this._netVersionLabel1.Name = "_netVersionLabel1";
      // 
      // _osVersionLabel1
      // 
      resources.ApplyResources(this._osVersionLabel1, "_osVersionLabel1");
      this._osVersionLabel1.Name = "_osVersionLabel1";
      // 
      // _pictureBox2
      // 
      resources.ApplyResources(this._pictureBox2, "_pictureBox2");
      this._pictureBox2.Name = "_pictureBox2";
      this._pictureBox2.TabStop = false;
      // 
      // _exportButton
      // 
      resources.ApplyResources(this._exportButton, "_exportButton");
      this._exportButton.Name = "_exportButton";
      this._exportButton.Click += new System.EventHandler(this.OnExportClick);
      // 
      // _closeButton
      // 
      resources.ApplyResources(this._closeButton, "_closeButton");
      this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._closeButton.Name = "_closeButton";
      this._closeButton.Click += new System.EventHandler(this.OnCloseClick);
      // 
      // _exportFileDialog
      // 
      this._exportFileDialog.DefaultExt = "txt";
      this._exportFileDialog.FileName = "VersionInfo";
      resources.ApplyResources(this._exportFileDialog, "_exportFileDialog");
      // 
      // DetailedAboutDialog
      // 
      this.AcceptButton = this._closeButton;
      resources.ApplyResources(this, "$this");
      this.CancelButton = this._closeButton;
      this.Controls.Add(this._closeButton);
      this.Controls.Add(this._exportButton);
      this.Controls.Add(this._operatingSystemGroupBox);
      this.Controls.Add(this._programmingSystemGroupBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DetailedAboutDialog";
      this.ShowInTaskbar = false;
      this._programmingSystemGroupBox.ResumeLayout(false);
      this._programmingSystemGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).EndInit();
      this._operatingSystemGroupBox.ResumeLayout(false);
      this._operatingSystemGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox2)).EndInit();
      this.ResumeLayout(false);

    }

    private System.Windows.Forms.Label _profileLabel;
    private System.Windows.Forms.GroupBox _programmingSystemGroupBox;
    private System.Windows.Forms.ListView _listView;
    private System.Windows.Forms.ColumnHeader _componentHeader;
    private System.Windows.Forms.ColumnHeader _versionHeader;
    private System.Windows.Forms.GroupBox _operatingSystemGroupBox;
    private System.Windows.Forms.PictureBox _pictureBox1;
    private System.Windows.Forms.PictureBox _pictureBox2;
    private System.Windows.Forms.Label _osVersionLabel1;
    private System.Windows.Forms.Label _netVersionLabel1;
    private System.Windows.Forms.Label _osVersionLabel2;
    private System.Windows.Forms.Label _netVersionLabel2;
    private System.Windows.Forms.Button _exportButton;
    private System.Windows.Forms.Button _closeButton;
    private readonly System.ComponentModel.IContainer components = null;

    #endregion
  }
}
