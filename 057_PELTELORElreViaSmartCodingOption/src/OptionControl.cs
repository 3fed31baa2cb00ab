/*
 * Provides the smart coding page of the options dialog. OptionEditor describes the page under the
 * environment option root, takes its name, description and icon from resources, and creates an
 * OptionControl on demand. OptionControl holds six check boxes that OnLoad fills from
 * OptionsHelper. When the dialog is confirmed, OptionEditor.Save casts the control back and calls
 * its Save, which writes every box back through OptionsHelper. The cool IntelliSense box follows
 * the IntelliSense box, enabled only while that box is checked.
 */
using System;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.SmartCodingOptions
{
	[AssociatedOnlineHelpTopic("core.Frame.Preferences.Options.chm::/Options_SmartCoding.htm")]
	public class OptionControl : UserControl
	{
		private CheckBox _enableAutoDeclareCheckBox;
		private CheckBox _enableIntelliSenseCheckBox;
		private CheckBox _enableCoolIntelliSenseCheckBox;
		private CheckBox _enableAutoFormatCheckBox;
		private CheckBox _enableAutoCrossRefCheckBox;
		private CheckBox _enableIntellisenseWithNamespace;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public OptionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region IOptionControl Members

		/// <summary>
		/// Is called if the dialog is closed using the OK button.
		/// Stores all changes to the system and returns TRUE.
		/// </summary>
		public bool Save(ref string stMessage, ref Control failedControl)
		{
			// Each box's Checked state is written even if the box is disabled, so the cool
			// IntelliSense value is stored unchanged while IntelliSense is off. Nothing is
			// validated, so the result is always true and stMessage and failedControl are never
			// touched.
			OptionsHelper.EnableAutoDeclare = _enableAutoDeclareCheckBox.Checked;
			OptionsHelper.EnableIntelliSense = _enableIntelliSenseCheckBox.Checked;
			OptionsHelper.EnableCoolIntelliSense = _enableCoolIntelliSenseCheckBox.Checked;

			OptionsHelper.EnableIntelliSenseWithNamespace = _enableIntellisenseWithNamespace.Checked;
			OptionsHelper.EnableAutoFormat = _enableAutoFormatCheckBox.Checked;
			OptionsHelper.EnableAutoCrossRef = _enableAutoCrossRefCheckBox.Checked;

			return true;
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

			// These loads run after base.OnLoad. Assigning the IntelliSense box raises its
			// CheckedChanged handler when the value differs, and that handler sets the cool box's
			// Enabled state to match.
			_enableAutoDeclareCheckBox.Checked = OptionsHelper.EnableAutoDeclare;
			_enableIntelliSenseCheckBox.Checked = OptionsHelper.EnableIntelliSense;
			_enableCoolIntelliSenseCheckBox.Checked = OptionsHelper.EnableCoolIntelliSense;
			_enableIntellisenseWithNamespace.Checked = OptionsHelper.EnableIntelliSenseWithNamespace;
			_enableAutoFormatCheckBox.Checked = OptionsHelper.EnableAutoFormat;
			_enableAutoCrossRefCheckBox.Checked = OptionsHelper.EnableAutoCrossRef;
		}
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionControl));
            this._enableAutoDeclareCheckBox = new System.Windows.Forms.CheckBox();
            this._enableIntelliSenseCheckBox = new System.Windows.Forms.CheckBox();
            this._enableCoolIntelliSenseCheckBox = new System.Windows.Forms.CheckBox();
            this._enableAutoFormatCheckBox = new System.Windows.Forms.CheckBox();
            this._enableAutoCrossRefCheckBox = new System.Windows.Forms.CheckBox();
            this._enableIntellisenseWithNamespace = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _enableAutoDeclareCheckBox
            // 
            resources.ApplyResources(this._enableAutoDeclareCheckBox, "_enableAutoDeclareCheckBox");
            this._enableAutoDeclareCheckBox.Name = "_enableAutoDeclareCheckBox";
            // 
            // _enableIntelliSenseCheckBox
            // 
            resources.ApplyResources(this._enableIntelliSenseCheckBox, "_enableIntelliSenseCheckBox");
            this._enableIntelliSenseCheckBox.Name = "_enableIntelliSenseCheckBox";
            this._enableIntelliSenseCheckBox.CheckedChanged += new System.EventHandler(this.OnEnableIntelliSenseCheckBoxCheckedChanged);
            // 
            // _enableCoolIntelliSenseCheckBox
            // 
            resources.ApplyResources(this._enableCoolIntelliSenseCheckBox, "_enableCoolIntelliSenseCheckBox");
            this._enableCoolIntelliSenseCheckBox.Name = "_enableCoolIntelliSenseCheckBox";
            // 
            // _enableAutoFormatCheckBox
            // 
            resources.ApplyResources(this._enableAutoFormatCheckBox, "_enableAutoFormatCheckBox");
            this._enableAutoFormatCheckBox.Name = "_enableAutoFormatCheckBox";
            // 
            // _enableAutoCrossRefCheckBox
            // 
            resources.ApplyResources(this._enableAutoCrossRefCheckBox, "_enableAutoCrossRefCheckBox");
            this._enableAutoCrossRefCheckBox.Name = "_enableAutoCrossRefCheckBox";
            // 
            // _enableIntellisenseWithNamespace
            // 
            resources.ApplyResources(this._enableIntellisenseWithNamespace, "_enableIntellisenseWithNamespace");
            this._enableIntellisenseWithNamespace.Name = "_enableIntellisenseWithNamespace";
            // 
            // OptionControl
            // 
            this.Controls.Add(this._enableIntellisenseWithNamespace);
            this.Controls.Add(this._enableAutoCrossRefCheckBox);
            this.Controls.Add(this._enableAutoFormatCheckBox);
            this.Controls.Add(this._enableCoolIntelliSenseCheckBox);
            this.Controls.Add(this._enableIntelliSenseCheckBox);
            this.Controls.Add(this._enableAutoDeclareCheckBox);
            resources.ApplyResources(this, "$this");
            this.Name = "OptionControl";
            this.ResumeLayout(false);

		}
		#endregion

		private void OnEnableIntelliSenseCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			_enableCoolIntelliSenseCheckBox.Enabled = _enableIntelliSenseCheckBox.Checked;
		}
	}

	[TypeGuid("{98815861-1B10-4dc6-817D-FFB624A48A79}")]
	public class OptionEditor : IOptionEditor
	{

		#region IDialogEditor Members
		public OptionRoot OptionRoot
		{
			get
			{
				// This is the same root that OptionsHelper opens its sub-key under.
				return OptionRoot.Environment;
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				// Both icon sizes share the one small icon resource.
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				// Strings is an empty class that serves only as the type key for these resource
				// lookups.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Description");
			}
		}


		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Name");
			}
		}

		public Control CreateControl()
		{
			return new OptionControl();
		}

		#endregion

		#region IOptionEditor Members
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.SmartCodingOptions.Resources.SmartCodingSmall.ico");
			}
		}

		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			// The control must be the OptionControl made by CreateControl; a control of any other
			// type throws InvalidCastException here.
			return ((OptionControl)control).Save(ref stMessage, ref failedControl);
		}

		#endregion

	}

	internal class Strings
	{
	}
}
