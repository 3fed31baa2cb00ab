/*
 * Properties page for an SFC object's own SFCProperty. It has a flags tab and a build options tab,
 * each fed by a provider bound to this control, plus a check box that switches the object to the
 * default settings. Initialize must run first, since it stores the editor and creates both
 * providers. Reload then loads the property into the providers, creating the property when it is
 * absent, and the check box handler writes UseDefaults and enables or locks the tabs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.SFCObject;


namespace PELTELOR.ElreVia.SFCObject
{
	public class SFCPropertiesControl : UserControl, IPropertiesEditorView
	{
		// Private Members
		private IEditor                     _editor;
        private TabControl                  _tabControl;
		private TabPage						_buildOptionsPage;
		private TabPage 					_flagsPage;
		private FlagsControl				_flagsControl;
		private SFCPropertiesFlagsProvider		_flagsProvider;
		private SFCPropertyBuildOptionsProvider	_buildProvider;
		private CheckBox					_useDefaultsCheckBox;
		private BuildControl				_buildControl;
       
        public SFCPropertiesControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFCPropertiesControl));
            this._tabControl = new System.Windows.Forms.TabControl();
            this._flagsPage = new System.Windows.Forms.TabPage();
            this._flagsControl = new PELTELOR.ElreVia.SFCObject.FlagsControl();
            this._buildOptionsPage = new System.Windows.Forms.TabPage();
            this._buildControl = new PELTELOR.ElreVia.SFCObject.BuildControl();
            this._useDefaultsCheckBox = new System.Windows.Forms.CheckBox();
            this._tabControl.SuspendLayout();
            this._flagsPage.SuspendLayout();
            this._buildOptionsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._flagsPage);
            this._tabControl.Controls.Add(this._buildOptionsPage);
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            // 
            // _flagsPage
            // 
            this._flagsPage.Controls.Add(this._flagsControl);
            resources.ApplyResources(this._flagsPage, "_flagsPage");
            this._flagsPage.Name = "_flagsPage";
            // 
            // _flagsControl
            // 
            resources.ApplyResources(this._flagsControl, "_flagsControl");
            this._flagsControl.Name = "_flagsControl";
            this._flagsControl.Provider = null;
            this._flagsControl.ReadOnly = false;
            // 
            // _buildOptionsPage
            // 
            this._buildOptionsPage.Controls.Add(this._buildControl);
            resources.ApplyResources(this._buildOptionsPage, "_buildOptionsPage");
            this._buildOptionsPage.Name = "_buildOptionsPage";
            // 
            // _buildControl
            // 
            resources.ApplyResources(this._buildControl, "_buildControl");
            this._buildControl.Name = "_buildControl";
            this._buildControl.Provider = null;
            // 
            // _useDefaultsCheckBox
            // 
            resources.ApplyResources(this._useDefaultsCheckBox, "_useDefaultsCheckBox");
            this._useDefaultsCheckBox.Name = "_useDefaultsCheckBox";
            this._useDefaultsCheckBox.UseVisualStyleBackColor = true;
            // 
            // SFCPropertiesControl
            // 
            this.Controls.Add(this._useDefaultsCheckBox);
            this.Controls.Add(this._tabControl);
            this.Name = "SFCPropertiesControl";
            resources.ApplyResources(this, "$this");
            this._tabControl.ResumeLayout(false);
            this._flagsPage.ResumeLayout(false);
            this._buildOptionsPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#region IPropertiesEditorView Members

		public Control Control
		{
			get
            {
                return this;
            }
		}

		public void Initialize(IEditor editor)
		{
			
			if( null == editor )
				throw new ArgumentNullException( "editor" );

			_editor = editor;

			_buildProvider = new SFCPropertyBuildOptionsProvider( this, _buildControl );
			_buildControl.Provider = _buildProvider;
			
			_flagsProvider = new SFCPropertiesFlagsProvider( this, _flagsControl );
			_flagsControl.Provider = _flagsProvider;
			
			// Retrieve Method object to read
			IMetaObject mo = GetObjectToRead();
			Debug.Assert( null != mo );
			SFCProperty prop = mo.GetProperty(SFCProperty.Guid) as SFCProperty;
		
			if( null != prop )
			{
				_useDefaultsCheckBox.Checked = prop.UseDefaults;
			}

			// Subscribed only after the initial Checked assignment, so loading the stored value
			// does not run the handler. Running it would request a modifiable object and write
			// UseDefaults back.
			_useDefaultsCheckBox.CheckedChanged	+= new EventHandler( _useDefaultsCheckBox_CheckedChanged );

		}

		public IMetaObject GetObjectToRead()
		{
			return _editor.GetObjectToRead();
		}

		public Guid ObjectGuid
		{
			get 
			{
                return _editor.ObjectGuid; 
			}
		}

		public void Reload()
		{
			if( _useDefaultsCheckBox.Checked )
				SetReadOnly();
			
			IMetaObject mo = GetObjectToRead();

            Debug.Assert(null != mo);
			SFCProperty prop = mo.GetProperty(SFCProperty.Guid) as SFCProperty;
			
			if( null == prop )
			{
				// not exists, create new one and add to project
				prop = new SFCProperty();
				// Cleared first so that, if GetObjectToModify throws, the read object is not
				// mistaken for a modifiable one. The empty catch leaves mo null, and the page then
				// turns read-only.
				mo = null;
				try
				{
					mo = GetObjectToModify();
				}
				catch{}
				if( null != mo )
					mo.AddProperty( prop );
				else
					SetReadOnly();
			}

			// The providers get the new property even when it could not be added to an object.
			_flagsProvider.Reload( prop );
			_flagsControl.AdjustColumnWidths( true );
			_buildProvider.Reload( prop );
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// nothing to do
		}

		public int ProjectHandle
		{
			get
            {
                return _editor.ProjectHandle; 
			}
		}

		public void Save(bool bCommit)
		{
			if( bCommit )
			{
				// Check for errors in Build Control
				String stErrorMessage = null;
				Control failedControl = null;
				// Only a committing save is checked. An error reported by the build control
				// surfaces as an Exception carrying its message; the flags are not checked here.
				if( _buildControl.GetError( ref stErrorMessage, ref failedControl) )
					throw new Exception( stErrorMessage );
			}
		}

		#endregion



		public IMetaObject GetObjectToModify()
		{
			return _editor.GetObjectToModify();
		}

		#region Private Methods

		private void SetReadOnly()
		{
			_buildOptionsPage.Enabled	= false;
			_flagsPage.Enabled			= false;
			_flagsControl.ReadOnly		= true;
		}

		#endregion

		private void _useDefaultsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Each toggle writes UseDefaults straight to the modifiable object. Checked locks both
			// tabs the same way SetReadOnly does, unchecked unlocks them, and both providers are
			// then invalidated.
			IMetaObject mo = GetObjectToModify();
			if( null != mo )
			{
				SFCProperty prop = mo.GetProperty(SFCProperty.Guid) as SFCProperty;
				Debug.Assert( null != prop );
				prop.UseDefaults			= _useDefaultsCheckBox.Checked;

				if( _useDefaultsCheckBox.Checked )
				{
					_buildOptionsPage.Enabled	= false;
					_flagsPage.Enabled			= false;
					_flagsControl.ReadOnly		= true;
				}
				else
				{
					_buildOptionsPage.Enabled	= true;
					_flagsPage.Enabled			= true;
					_flagsControl.ReadOnly		= false;
				}
				
				_buildProvider.Invalidate();
				_flagsProvider.Invalidate();
			}

		}

	}
}
