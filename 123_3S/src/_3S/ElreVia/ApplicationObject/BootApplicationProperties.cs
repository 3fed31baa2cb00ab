/*
 * Property page that shows and edits the three boot application flags of an online application
 * object, plus the factory that offers this page for any object type implementing
 * IOnlineApplicationObject5. Reload copies the stored settings into the check boxes and disables
 * the ones the target does not support. Each check box change is written at once to the object
 * obtained for modification through the hosting editor. Initialize must be called with the host
 * editor before Reload or any change handler, because all object access goes through that editor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
	public class BootProjectProperties : System.Windows.Forms.UserControl,
		IPropertiesEditorView, IEditor
	{
		private IEditor _editor;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox _checkReminder;
		private CheckBox _checkOnOnlineChange;
		private CheckBox _checkOnDownload;
		/// <summary>
		/// True while the check boxes are being set from code, so that the CheckedChanged handlers
		/// do not write those values back into the object.
		/// </summary>
		private bool _bReloadActive=false;

		public BootProjectProperties()
		{
			InitializeComponent();
		}

		#region IPropertiesEditorView

		public void Initialize(IEditor editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			_editor = editor;
		}

		#endregion

		#region IEditor

		public Control Control
		{
			get { return this; }
		}

		public int ProjectHandle
		{
			get{return _editor.ProjectHandle;}
		}

		public Guid ObjectGuid
		{
			get{return _editor.ObjectGuid;}
		}


		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
		}

		public void Reload()
		{
			// The flag is raised before the check boxes are touched, because setting Checked fires
			// CheckedChanged.
			_bReloadActive = true;
			IMetaObject mo = GetObjectToRead();
			IOnlineApplicationObject5 app = mo.Object as IOnlineApplicationObject5;
			IBootApplicationSettings boot = null;
			if (app != null)
				boot = app.BootApplicationSettings;
			// When the object has no stored settings, a default instance is shown with all three
			// flags false.
			if (boot == null)
				boot = new BootApplicationSettings();

			_checkOnDownload.Checked = boot.CreateBootApplicationOnDownload;
			_checkOnOnlineChange.Checked = boot.CreateBootApplicationOnOnlineChange;
			_checkReminder.Checked = boot.RemindBootApplicationOnProjectClose;

			// All three boxes are disabled when the object lacks the online interface or when the
			// target does not support a boot application on download.
			if (app == null || !app.TargetSupportsBootApplicationOnDownload)
			{
				_checkOnDownload.Enabled = false;
				_checkOnOnlineChange.Enabled = false;
				_checkReminder.Enabled = false;
			}
			// Online change support is checked only for objects that also implement
			// IOnlineApplicationObject7; other objects keep the box as it was loaded.
			if ((app as IOnlineApplicationObject7) != null)
				if (!(app as IOnlineApplicationObject7).TargetSupportsBootApplicationOnOnlineChange)
				{
					_checkOnOnlineChange.Checked = false;
					_checkOnOnlineChange.Enabled = false;
				}

			_bReloadActive = false;
		}

		public void Save(bool bCommit)
		{
		}

		public IMetaObject GetObjectToRead()
		{
			return _editor.GetObjectToRead();
		}

		public IMetaObject GetObjectToModify()
		{
			return _editor.GetObjectToModify();
		}
		#endregion

		private IOnlineApplicationObject5 GetAppObjectToModify()
		{
			return _editor.GetObjectToModify().Object as IOnlineApplicationObject5;
		}

		/// <summary>
		/// bOld holds the box's new state, so if writing to the object throws, !bOld restores the
		/// state from before the click. The flag set around that reset keeps this handler from
		/// running again. The other two handlers follow the same pattern.
		/// </summary>
		private void _checkOnDownload_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				bool bOld = false;
				try
				{
					bOld = _checkOnDownload.Checked;
					GetAppObjectToModify().BootApplicationSettings.CreateBootApplicationOnDownload = _checkOnDownload.Checked;
				}
				catch
				{
					_bReloadActive = true;
					_checkOnDownload.Checked = !bOld;
					_bReloadActive = false;
				} 
			}
		}

		private void _checkOnOnlineChange_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				bool bOld = false;
				try
				{
					bOld = _checkOnOnlineChange.Checked;
					GetAppObjectToModify().BootApplicationSettings.CreateBootApplicationOnOnlineChange = _checkOnOnlineChange.Checked;
				}
				catch
				{
					_bReloadActive = true;
					_checkOnOnlineChange.Checked = !bOld;
					_bReloadActive = false;
				} 
			}
		}

		private void _checkReminder_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				bool bOld = false;
				try
				{
					bOld = _checkReminder.Checked;
					GetAppObjectToModify().BootApplicationSettings.RemindBootApplicationOnProjectClose = _checkReminder.Checked;
				}
				catch
				{
					_bReloadActive = true;
					_checkReminder.Checked = !bOld;
					_bReloadActive = false;
				} 
			}
		}

		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
		   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BootProjectProperties));
		   this._checkReminder = new System.Windows.Forms.CheckBox();
		   this._checkOnOnlineChange = new System.Windows.Forms.CheckBox();
		   this._checkOnDownload = new System.Windows.Forms.CheckBox();
		   this.SuspendLayout();
		   // 
		   // _checkReminder
		   // 
		   resources.ApplyResources(this._checkReminder, "_checkReminder");
		   this._checkReminder.Name = "_checkReminder";
		   this._checkReminder.UseVisualStyleBackColor = true;
		   this._checkReminder.CheckedChanged += new System.EventHandler(this._checkReminder_CheckedChanged);
		   // 
		   // _checkOnOnlineChange
		   // 
		   resources.ApplyResources(this._checkOnOnlineChange, "_checkOnOnlineChange");
		   this._checkOnOnlineChange.Name = "_checkOnOnlineChange";
		   this._checkOnOnlineChange.UseVisualStyleBackColor = true;
		   this._checkOnOnlineChange.CheckedChanged += new System.EventHandler(this._checkOnOnlineChange_CheckedChanged);
		   // 
		   // _checkOnDownload
		   // 
		   resources.ApplyResources(this._checkOnDownload, "_checkOnDownload");
		   this._checkOnDownload.Name = "_checkOnDownload";
		   this._checkOnDownload.UseVisualStyleBackColor = true;
		   this._checkOnDownload.CheckedChanged += new System.EventHandler(this._checkOnDownload_CheckedChanged);
		   // 
		   // BootProjectProperties
		   // 
		   resources.ApplyResources(this, "$this");
		   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		   this.Controls.Add(this._checkReminder);
		   this.Controls.Add(this._checkOnOnlineChange);
		   this.Controls.Add(this._checkOnDownload);
		   this.Name = "BootProjectProperties";
		   this.ResumeLayout(false);
		   this.PerformLayout();
		}
		#endregion
	}

	[TypeGuid("{C2B19761-48BA-4e42-B0D8-897B24E11255}")]
	public class BootProjectPropertiesFactory : IPropertiesEditorViewFactory
	{
		#region IPropertiesEditorViewFactory

		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			IPropertiesEditorView ret =
				new BootProjectProperties();
			return ret;
		}

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// A null object type is rejected, and the embedded types play no part in the decision.
			return	objectType != null &&
				typeof(IOnlineApplicationObject5).IsAssignableFrom(objectType);
		}

		#endregion

		#region IEditorViewFactory Members

		public Icon LargeIcon
		{
			get
			{
				// The large icon reuses the small application icon.
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings),
					"BootAppPropertiesDescription");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings),
					"BootAppPropertiesName");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(),
					"PELTELOR.ElreVia.ApplicationObject.Resources.ApplicationSmall.ico");
			}
		}

		#endregion
	}
}
