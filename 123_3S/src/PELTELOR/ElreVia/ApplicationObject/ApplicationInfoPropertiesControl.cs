/*
 * Shows and edits the author, version and description of an application object in three text
 * boxes, stored in an application-info property on that object. Reload reads each value from the
 * property, falls back to the project's info object, then to an empty string. Each keystroke
 * writes the box text back into the property, creating and attaching the property if it is
 * missing, and the reset button copies the project-info values into both property and boxes. The
 * shared _bDuringReload flag stops the TextChanged handlers from writing back while the code fills
 * the boxes itself. Initialize must run first, because the IEditor members delegate to the stored
 * editor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
	//------------------------------------------------------------------------------
	// class ApplicationInfoPropertiesControl
	//------------------------------------------------------------------------------
	public class ApplicationInfoPropertiesControl: System.Windows.Forms.UserControl, IPropertiesEditorView
	{
		public ApplicationInfoPropertiesControl() 
		{
			InitializeComponent();
		}

		
		#region IPropertiesEditorView Members

		/// <summary>
		/// Stores the host editor; ProjectHandle, ObjectGuid and both object getters forward to it,
		/// so calling them earlier dereferences a null field.
		/// </summary>
		public void Initialize(IEditor editor) {
			if (editor == null) {
				throw new ArgumentNullException("editor");
			}
			_editor = editor;
		}

		#endregion

		#region IEditor Members

		public Control Control {
			get { return this; }
		}

		public int ProjectHandle {
			get { return _editor.ProjectHandle; }
		}

		public Guid ObjectGuid {
			get { return _editor.ObjectGuid; }
		}

		/// <summary>
		/// Nothing to do here, because the project handle and object guid are read from the editor
		/// passed to Initialize.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid) {
			// Following is already done in the initialize function.
		}

		/// <summary>
		/// Fills the boxes from stored values; setting Text raises TextChanged, and the flag makes
		/// those handlers return instead of writing the same values back.
		/// </summary>
		public void Reload() {
			if (_bDuringReload) {
				return;			// prevent reload during setting the value (reload -> set value -> get value !)
			}
			try {
				_bDuringReload = true;
				
				// Reads through the object stub rather than the modifiable object, so a reload
				// never requests write access.
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, ObjectGuid);
				// The property is null when the object has none yet, and the Get methods then use
				// the project info object.
				IApplicationInfoObjectProperty property = metaObjectStub.GetProperty (GUID_APPLICATIONINFOPROPERTY) as IApplicationInfoObjectProperty;
				
				_authorTextBox.Text = GetAuthor(property);
				_versionTextBox.Text = GetVersion(property);
				_descriptionTextBox.Text = GetDescription(property);
			}
			finally {
				_bDuringReload = false;
			}
		}

		/// <summary>
		/// Empty because edits are already stored in the object by the TextChanged handlers.
		/// </summary>
		public void Save(bool bCommit) {
		}

		public IMetaObject GetObjectToRead() {
			return _editor.GetObjectToRead();
		}

		public IMetaObject GetObjectToModify() {
			return _editor.GetObjectToModify();
		}

		#endregion

		#region Utility methods

		/// <summary>
		/// Tries three sources in order: a string in the property, a string in the project info
		/// object, then the empty string. A value of another type counts as missing because of the
		/// as cast, and a null argument skips the first source.
		/// </summary>
		private string GetAuthor(IApplicationInfoObjectProperty property) {
			string strAuthor = null;
			
			if (property != null) {
				if (property.ContainsValue("Author")) {
					strAuthor = property.GetValue("Author") as string;
				}
			}

			if (strAuthor == null) {
				IProjectInfoObject projectInfoObject = GetProjectInfoObject();
				if (projectInfoObject != null) {
					if (projectInfoObject.ContainsValue("Author")) {
						strAuthor = projectInfoObject.GetValue("Author") as string;
					}
				}
			}
			
			if (strAuthor == null) {
				strAuthor = String.Empty;
			}
			return strAuthor;
		}

		/// <summary>
		/// The property holds the version as text, but the project info object holds an IVersion,
		/// which is converted with ToString.
		/// </summary>
		private string GetVersion(IApplicationInfoObjectProperty property) {
			string strVersion = null;
			
			if (property != null) {
				if (property.ContainsValue("Version")) {
					strVersion = property.GetValue("Version") as string;
				}
			}
			
			if (strVersion == null) {
				IProjectInfoObject projectInfoObject = GetProjectInfoObject();
				if (projectInfoObject != null) {
					if (projectInfoObject.ContainsValue("Version")) {
						IVersion version = projectInfoObject.GetValue("Version") as IVersion;
						
						if (version != null) {
							strVersion = version.ToString();
						}
					}
				}
			}
			
			if (strVersion == null) {
				strVersion = String.Empty;
			}
			

			return strVersion;
		}

		private string GetDescription(IApplicationInfoObjectProperty property) {
			string strDescription = null;
			
			if (property != null) {
				if (property.ContainsValue("Description")) {
					strDescription = property.GetValue("Description") as string;
				}
			}
			
			if (strDescription == null) {
				IProjectInfoObject projectInfoObject = GetProjectInfoObject();
				if (projectInfoObject != null) {
					if (projectInfoObject.ContainsValue("Description")) {
						strDescription = projectInfoObject.GetValue("Description") as string;
					}
				}
			}
			
			if (strDescription == null) {
				strDescription = String.Empty;
			}
			

			return strDescription;
		}

		
		/// <summary>
		/// Scans every object of the project once and opens the first whose type implements
		/// IProjectInfoObject for reading. The result is cached even when it is null, so later
		/// calls never scan again.
		/// </summary>
		private IProjectInfoObject GetProjectInfoObject() {
			if (_bSearchedForProjectInfoObject == false) {
				_bSearchedForProjectInfoObject = true;
				
				Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(ProjectHandle);
				
				foreach (Guid objectGuid in objectGuids) {
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, objectGuid);
					
					if (typeof(IProjectInfoObject).IsAssignableFrom(metaObjectStub.ObjectType) == true) {
						IObjectHandle objectHandle = SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, objectGuid);
						_projectInfoObject = objectHandle.Object as IProjectInfoObject;
						break;
					}
				}
			}
			return _projectInfoObject;
		}

		#endregion
		#region Event handlers


		/// <summary>
		/// On every change, stores the box text under "Author" in the modifiable object. If no
		/// modifiable object is returned, Reload puts the stored values back into the boxes. Errors
		/// are reported through the message service instead of propagating.
		/// </summary>
		private void _authorTextBox_TextChanged(object sender, System.EventArgs e) {
			if (_bDuringReload) {
				return;
			}
			try {
				IMetaObject metaObject = GetObjectToModify();
				if (metaObject != null) {
					IApplicationInfoObjectProperty property = metaObject.GetProperty (GUID_APPLICATIONINFOPROPERTY) as IApplicationInfoObjectProperty;
					if (property == null) {
						// Creates and attaches the property on the first edit, so objects without
						// one can still be edited.
						property = new ApplicationInfoObjectProperty();
						metaObject.AddProperty (property);
					}
					property.PutValue ("Author", _authorTextBox.Text);
				} else {
					Reload();
				}
			}
			catch (Exception error) {
				SystemInstances.Engine.MessageService.Error (error.Message);
			}
		}

		private void _versionTextBox_TextChanged(object sender, System.EventArgs e) {
			if (_bDuringReload) {
				return;
			}
			try {
				IMetaObject metaObject = GetObjectToModify();
				if (metaObject != null) {
					IApplicationInfoObjectProperty property = metaObject.GetProperty (GUID_APPLICATIONINFOPROPERTY) as IApplicationInfoObjectProperty;
					if (property == null) {
						property = new ApplicationInfoObjectProperty();
						metaObject.AddProperty (property);
					}
					property.PutValue ("Version", _versionTextBox.Text);
				} else {
					Reload();
				}
			}
			catch (Exception error) {
				SystemInstances.Engine.MessageService.Error (error.Message);
			}
		}

		private void _descriptionTextBox_TextChanged (object sender, System.EventArgs e) {
			if (_bDuringReload) {
				return;
			}
			try {
				IMetaObject metaObject = GetObjectToModify();
				if (metaObject != null) {
					IApplicationInfoObjectProperty property = metaObject.GetProperty (GUID_APPLICATIONINFOPROPERTY) as IApplicationInfoObjectProperty;
					if (property == null) {
						property = new ApplicationInfoObjectProperty();
						metaObject.AddProperty (property);
					}
					property.PutValue ("Description", _descriptionTextBox.Text);
				} else {
					Reload();
				}
			}
			catch (Exception error) {
				SystemInstances.Engine.MessageService.Error (error.Message);
			}
		}

		/// <summary>
		/// Overwrites all three values with the project info values and shows them. The flag is
		/// held for the whole method, so the Text assignments do not trigger three extra writes
		/// through the handlers.
		/// </summary>
		private void _resetButton_Click(object sender, System.EventArgs e) {
			try {
				_bDuringReload = true;
				
				IMetaObject metaObject = GetObjectToModify();
				if (metaObject != null) {
					IApplicationInfoObjectProperty property = metaObject.GetProperty (GUID_APPLICATIONINFOPROPERTY) as IApplicationInfoObjectProperty;
					if (property == null) {
						property = new ApplicationInfoObjectProperty();
						metaObject.AddProperty (property);
					}
					
					// Passing null skips the object's own property, so each value comes from the
					// project info object or is empty.
					string strAuthor = GetAuthor(null);
					string strVersion = GetVersion(null);
					string strDescription = GetDescription(null);
					
					property.PutValue ("Author", strAuthor);
					property.PutValue ("Version", strVersion);
					property.PutValue ("Description", strDescription);
					
					_authorTextBox.Text = strAuthor;
					_versionTextBox.Text = strVersion;
					_descriptionTextBox.Text = strDescription;
					
				} else {
					Reload();
				}
			}
			catch (Exception error) {
				SystemInstances.Engine.MessageService.Error (error.Message);
			}
			finally {
				_bDuringReload = false;
			}
		}


		#endregion
		#region InitializeComponent


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Labels, box texts and positions come from the resource file, and the three TextChanged
		/// handlers and the button Click handler are attached here.
		/// </summary>
		private void InitializeComponent() {
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label2;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationInfoPropertiesControl));
			this._authorTextBox = new System.Windows.Forms.TextBox();
			this._versionTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._descriptionTextBox = new System.Windows.Forms.TextBox();
			this._resetButton = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// _authorTextBox
			// 
			resources.ApplyResources(this._authorTextBox, "_authorTextBox");
			this._authorTextBox.Name = "_authorTextBox";
			this._authorTextBox.TextChanged += new System.EventHandler(this._authorTextBox_TextChanged);
			// 
			// _versionTextBox
			// 
			resources.ApplyResources(this._versionTextBox, "_versionTextBox");
			this._versionTextBox.Name = "_versionTextBox";
			this._versionTextBox.TextChanged += new System.EventHandler(this._versionTextBox_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _descriptionTextBox
			// 
			resources.ApplyResources(this._descriptionTextBox, "_descriptionTextBox");
			this._descriptionTextBox.Name = "_descriptionTextBox";
			this._descriptionTextBox.TextChanged += new System.EventHandler(this._descriptionTextBox_TextChanged);
			// 
			// _resetButton
			// 
			resources.ApplyResources(this._resetButton, "_resetButton");
			this._resetButton.Name = "_resetButton";
			this._resetButton.UseVisualStyleBackColor = true;
			this._resetButton.Click += new System.EventHandler(this._resetButton_Click);
			// 
			// ApplicationInfoPropertiesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._resetButton);
			this.Controls.Add(this._descriptionTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._versionTextBox);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(this._authorTextBox);
			this.Name = "ApplicationInfoPropertiesControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		
		#region private fields

		/// <summary>
		/// Key of the application-info property on a meta object, used both when reading through
		/// the stub and when editing.
		/// </summary>
		private static readonly Guid GUID_APPLICATIONINFOPROPERTY = new Guid("{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}");

		private IEditor _editor;
		
		/// <summary>
		/// Cached result of GetProjectInfoObject; the flag below tells "not searched yet" apart
		/// from "searched, none found".
		/// </summary>
		private IProjectInfoObject _projectInfoObject;
		private bool _bSearchedForProjectInfoObject;

        /// <summary>
        /// True while code sets box text itself; the TextChanged handlers then skip writing to the
        /// object.
        /// </summary>
        private bool _bDuringReload;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox _authorTextBox;
		private System.Windows.Forms.TextBox _versionTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox _descriptionTextBox;
		private System.Windows.Forms.Button _resetButton;

		#endregion
	}
}
