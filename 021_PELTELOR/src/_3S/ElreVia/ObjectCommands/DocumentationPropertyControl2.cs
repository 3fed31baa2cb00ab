using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.XPath;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia;

using PELTELOR.ElreVia.ObjectCommands;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Properties page holding a single text box for the DocumentationProperty of the edited
    /// object. Each TextChanged writes straight to the object, so Save has nothing to do.
    /// </summary>
    public class DocumentationPropertyControl : UserControl, IPropertiesEditorView
    {
        #region member variables

		private IEditor _editor;
		/// <summary>
		/// Set while Reload assigns the text box. The TextChanged that this assignment raises must
		/// not write back to the object.
		/// </summary>
		private bool _bDuringReload = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox _documentationTextBox;

        #endregion

        #region constructor

        public DocumentationPropertyControl()
        {
            InitializeComponent();
        }

        #endregion

		#region public members

		///<summary>Initializes this instance. This method participates in instance creation.</summary>
		public void Initialize(IEditor editor)
		{
			if (editor == null) { throw new System.ArgumentNullException("editor"); }
			_editor = editor;	// must be set first as reload uses _editor
		}

		#endregion



		#region IEditorView members

		public Control Control { get { return this; }}
		///<summary>Gets the project handle of the open instance.</summary>
		public int ProjectHandle { get { return _editor.ProjectHandle; } }
		///<summary>Gets the guid of the open instance.</summary>
		public System.Guid ObjectGuid { get { return _editor.ObjectGuid; } }

		///<summary>Sets the object to open. If the editor is already open, it should be reloaded.</summary>
		public void SetObject(int nProjectHandle, System.Guid objectGuid) {}

		public void Reload()
		{
			// Prevents re-entry when a TextChanged with no modifiable object calls Reload.
			if (_bDuringReload) return;

			try
			{
				_bDuringReload = true;

				IMetaObject mo = GetObjectToRead();
				System.Diagnostics.Debug.Assert(mo != null);
				DocumentationProperty documentationProperty = mo.GetProperty(DocumentationProperty.Guid) as DocumentationProperty;

				// A missing property or a null text both show an empty box.
				if (documentationProperty != null && documentationProperty.Documentation != null)
				{
					_documentationTextBox.Text = documentationProperty.Documentation;
				}
				else
				{
					_documentationTextBox.Text = String.Empty;
				}
			}
			finally
			{
				_bDuringReload = false;
			}
		}

		///<summary>If user or system changed the object, save it.</summary>
		public void Save(bool bCommit) {}
		
		///<summary>Returns the object that instance shows. Object should not be changed.</summary>
		public IMetaObject GetObjectToRead()
		{
			return _editor.GetObjectToRead();
		}

		///<summary>Returns the object to be changed with the instance.</summary>
		public IMetaObject GetObjectToModify() 
		{ 
			return _editor.GetObjectToModify();
		}

		#endregion

		#region notification handler

		private void OnDocumentationTextBoxTextChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload) return;

			IMetaObject mo = GetObjectToModify();
			if (mo != null)
			{
				try
				{
					DocumentationProperty documentationProperty = mo.GetProperty(DocumentationProperty.Guid) as DocumentationProperty;

					// The property is created on the first edit. Objects without a note get one
					// only once the user types.
					if (documentationProperty == null)
					{
						documentationProperty = new DocumentationProperty();
						mo.AddProperty(documentationProperty);
					}

					documentationProperty.Documentation = _documentationTextBox.Text;
				}
				catch (SilentOperationCancelledException)
				{
				}
				catch(System.Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
			else
			{
				// With no modifiable object, the typed text is discarded and the stored note is
				// shown again.
				Reload();
			}
		}


		#endregion

		#region designer code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentationPropertyControl));
			this._documentationTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _documentationTextBox
			// 
			this._documentationTextBox.AcceptsReturn = true;
			this._documentationTextBox.AcceptsTab = true;
			resources.ApplyResources(this._documentationTextBox, "_documentationTextBox");
			this._documentationTextBox.Name = "_documentationTextBox";
			this._documentationTextBox.TextChanged += new System.EventHandler(this.OnDocumentationTextBoxTextChanged);
			// 
			// DocumentationPropertyControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._documentationTextBox);
			this.Name = "DocumentationPropertyControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
    }

	[TypeGuidAttribute("{A6D81EA7-6DDC-425f-9D9C-23DD3C9AF904}")]
	public class DocumentationPropertyControlFactory : IPropertiesEditorViewFactory
	{
		#region IPropertiesEditorViewFactory members

		/// <summary>
		/// The stub is ignored. The caller has to Initialize the returned control before it uses
		/// ProjectHandle, ObjectGuid or Reload.
		/// </summary>
		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			return new DocumentationPropertyControl();
		}

		#endregion

		#region IEditorViewFactory Members

		public string Name { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DocumentationPropertyControlFactory_Name"); } }
		public string Description { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DocumentationPropertyControlFactory_Description"); } }
		public System.Drawing.Icon SmallIcon { get { return null; } }
		/// <summary>
		/// Mirrors SmallIcon, so it is null as well.
		/// </summary>
		public System.Drawing.Icon LargeIcon { get { return SmallIcon; } }

		/// <summary>
		/// Returns true, if DocumentationPropertyControl can be used as an editor for the specified object type and embedded object types.
		/// </summary>
		/// <param name="objectType">the tpe of the main object(IE: IMethod)</param>
		/// <param name="embeddedObjectTypes">the types of embedded editors, f.ex. { typeof(DeclarationEditor), typeof(ImplementationEditor) }</param>
		public bool AcceptsObjectType(System.Type objectType, System.Type[] embeddedObjectTypes)
		{
			// Embedded types are ignored. Only whether the main type implements IHasDocumentation
			// decides.
			return typeof(IHasDocumentation).IsAssignableFrom(objectType);
		}

		#endregion
	}
}
