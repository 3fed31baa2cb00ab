/*
 * Provides a properties page that edits the file link attached to an object, plus the factory that
 * builds it for objects assignable to IGVLObject. Initialize must supply the inner editor first,
 * since every IEditor member and every object read or write goes through it. Reload copies the
 * stored link into the text box and radio buttons while _bDuringReload is set, so the change
 * handlers raised by those assignments do not write back. User edits reach the change handlers,
 * which create, update or remove the FileLink on the object to modify and reset its timestamp.
 * CheckInputs then shows a path warning in the error provider.
 */
namespace PELTELOR.ElreVia.GVLObject
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing;
  using System.IO;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Views;
  using PELTELOR.ElreVia.Core.Commands;


  public class FileLinkPropertiesControl : UserControl, IPropertiesEditorView, IEditor
  {
    public void Initialize (IEditor editor)
    {
      if (editor == null)
      {
        // Failing here keeps a null editor out of _editor, which every delegating member
        // dereferences.
        throw new ArgumentNullException ("editor");
      }
      _editor = editor;
    }

    public Control Control
    {
      get { return this; }
    }

    public FileLinkPropertiesControl ()
    {
      InitializeComponent ();
    }

    #region IEditor Members
    public IMetaObject GetObjectToRead ()
    {
      return _editor.GetObjectToRead ();
    }
    
    public IMetaObject GetObjectToModify ()
    {
      return _editor.GetObjectToModify ();
    }
    
    public Guid ObjectGuid
    {
      get { return _editor.ObjectGuid; }
    }
    
    public void Reload ()
    {
      try
      {
        // Set before any control is touched, because assigning Text or Checked raises the change
        // handlers; the finally clears it even on the early return below.
        _bDuringReload = true;

        IFileLink fileLink = GetFileLinkToRead ();
        // With no link the page shows an empty name and selects export, the same default a new
        // FileLink gets.
        if (fileLink == null)
        {
          _textBoxFileName.Text = String.Empty;
          _errorProvider.SetError (_textBoxFileName, "");
          _radioButtonExportBeforeCompile.Checked = true;
          return;
        }

        _textBoxFileName.Text = fileLink.FileName;
        // A linkage other than these two leaves both radio buttons as they were.
        if (fileLink.Linkage == LinkType.WriteBeforeCompile)
          _radioButtonExportBeforeCompile.Checked = true;
        else if (fileLink.Linkage == LinkType.ReadBeforeCompile)
          _radioButtonImportBeforeCompile.Checked = true;
        // Runs inside the reload so the warning matches the loaded name rather than the previous
        // object's.
        CheckInputs ();
      }
      finally
      {
        _bDuringReload = false;
      }
    }
    
    public void SetObject (int nProjectHandle, Guid objectGuid)
    {
    }
    
    public int ProjectHandle
    {
      get { return _editor.ProjectHandle; }
    }
    
    public void Save (bool bCommit)
    {
    }
    #endregion

    /// <summary>
    /// Yields null when there is no object or no property under FileLink.Guid; the cast is to the
    /// concrete FileLink, so a property of another type under that Guid also yields null.
    /// </summary>
    private IFileLink GetFileLinkToModify ()
    {
      IMetaObject metaObject = GetObjectToModify ();
      if (metaObject == null)
        return null;
      return (metaObject.GetProperty (FileLink.Guid) as FileLink);
    }

    private IFileLink GetFileLinkToRead ()
    {
      IMetaObject metaObject = GetObjectToRead ();
      if (metaObject == null)
        return null;
      return (metaObject.GetProperty (FileLink.Guid) as FileLink);
    }

    private string I18N (string st)
    {
      return SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), st);
    }

    private void CheckInputs ()
    {
      // A blank or whitespace-only name clears any warning instead of being checked.
      string fullPath = _textBoxFileName.Text.Trim ();
      if (!String.IsNullOrEmpty (fullPath))
      {
        try
        {
          IFileLink fileLink = GetFileLinkToRead ();
          // The linkage is taken from the object to read, not from the radio buttons.
          if (fileLink.Linkage == LinkType.WriteBeforeCompile)
          {
            //we have to check only the path
            string path = Path.GetDirectoryName (fullPath);
            if (!Directory.Exists (path))
            {
              _errorProvider.SetError (_textBoxFileName, I18N ("DirectoryNotExists"));
              _errorProvider.SetIconAlignment (_textBoxFileName, ErrorIconAlignment.MiddleLeft);
            }
            else
            {
              _errorProvider.SetError (_textBoxFileName, "");
            }
          }
          else if (fileLink.Linkage == LinkType.ReadBeforeCompile)
          {
            // For import the file itself must already exist.
            if (!File.Exists (fullPath))
            {
              _errorProvider.SetError (_textBoxFileName, I18N ("FileNotExists"));
              _errorProvider.SetIconAlignment (_textBoxFileName, ErrorIconAlignment.MiddleLeft);
            }
            else
            {
              _errorProvider.SetError (_textBoxFileName, "");
            }
          }
        }
        catch (Exception) //happens if path contains invalid characters and so on
        {
          // Any exception shows the missing-directory message, whichever linkage is set.
          _errorProvider.SetError (_textBoxFileName, I18N ("DirectoryNotExists"));
          _errorProvider.SetIconAlignment (_textBoxFileName, ErrorIconAlignment.MiddleLeft);
        }
      }
      else
      {
        _errorProvider.SetError (_textBoxFileName, "");
      }
    }

    #pragma warning disable 1801
    private void _textBoxFileName_TextChanged (object sender, EventArgs e)
    {
      // Ignores the text assignments Reload makes.
      if (_bDuringReload)
        return;

      IMetaObject metaObject = GetObjectToModify ();
      if (metaObject == null)
        return;

      string stFile = _textBoxFileName.Text.Trim ();
      IFileLink fileLink = metaObject.GetProperty (FileLink.Guid) as IFileLink;
      // Three cases: no link and a name creates a link, a link and an empty name removes it, a
      // link and a name updates it; no link and no name does nothing.
      if (fileLink == null)
      { //if no fileLink present, create a new one
        if (stFile != String.Empty)//and only if a a file name has been entered
        {
          fileLink = new FileLink ();
          fileLink.FileName = stFile;
          // The new link takes its linkage from the import button, so a choice made before any
          // name was typed still applies.
          if (_radioButtonImportBeforeCompile.Checked)
            fileLink.Linkage = LinkType.ReadBeforeCompile;
          else
            fileLink.Linkage = LinkType.WriteBeforeCompile;
          // FileLink implements IObjectProperty, so this cast does not yield null.
          metaObject.AddProperty (fileLink as IObjectProperty);
        }
      }
      else if (stFile == String.Empty)
      {
        metaObject.RemoveProperty (FileLink.Guid);
      }
      else
      {
        fileLink.FileName = stFile;
        // Resetting the timestamp to 0 ticks puts the link back to the state of a freshly created
        // one.
        fileLink.TimeStamp = DateTime.MinValue.Ticks;
      }
      // Validates after the object has been changed, so CheckInputs reads the new linkage and
      // name.
      CheckInputs ();
    }
    
    private void _buttonBrowse_Click (object sender, EventArgs e)
    {
      string stFilename = String.Empty;
      // Import uses an open dialog that accepts names of files that don't exist yet; export uses a
      // save dialog that asks before overwriting. Both need an existing folder.
      if (_radioButtonImportBeforeCompile.Checked)
      {
        OpenFileDialog ofd = new OpenFileDialog ();
        ofd.DefaultExt = FileLink.FileExtension;
        ofd.Filter = FileLink.Filter;
        ofd.Title = I18N ("SelectImportFile");
        ofd.FileName = _textBoxFileName.Text.Trim ();
        ofd.CheckFileExists = false;
        ofd.CheckPathExists = true;
        if (ofd.ShowDialog (SystemInstances.FrameForm) == DialogResult.OK)
          stFilename = ofd.FileName;
      }
      else if (_radioButtonExportBeforeCompile.Checked)
      {
        SaveFileDialog sfd = new SaveFileDialog ();
        sfd.DefaultExt = FileLink.FileExtension;
        sfd.Filter = FileLink.Filter;
        sfd.Title = I18N ("SelectExportFile");
        sfd.CreatePrompt = false;
        sfd.FileName = _textBoxFileName.Text.Trim ();
        sfd.CheckFileExists = false;
        sfd.CheckPathExists = true;
        sfd.OverwritePrompt = true;
        if (sfd.ShowDialog (SystemInstances.FrameForm) == DialogResult.OK)
          stFilename = sfd.FileName;
      }
      // A cancelled dialog leaves stFilename empty and the box untouched; otherwise setting Text
      // raises TextChanged, which stores the name in the link.
      if (stFilename != String.Empty)
      {
        _textBoxFileName.Text = stFilename;
      }
    }
    
    /// <summary>
    /// Switching buttons raises CheckedChanged on both radios, one unchecking and one checking;
    /// each handler derives the same linkage, so their order does not matter.
    /// </summary>
    private void _radioButtonImportBeforeCompile_CheckedChanged (object sender, EventArgs e)
    {
      if (_bDuringReload)
        return;

      IFileLink fileLink = GetFileLinkToModify ();
      // Without a link (empty name) nothing is stored; the choice is read again when a name is
      // typed.
      if (fileLink == null)
        return;

      if (_radioButtonImportBeforeCompile.Checked)
        fileLink.Linkage = LinkType.ReadBeforeCompile;
      else
        fileLink.Linkage = LinkType.WriteBeforeCompile;
      // Changing direction resets the timestamp just as a name change does.
      fileLink.TimeStamp = DateTime.MinValue.Ticks;
      CheckInputs ();
    }
    
    private void _radioButtonExportBeforeCompile_CheckedChanged (object sender, EventArgs e)
    {
      if (_bDuringReload)
        return;

      IFileLink fileLink = GetFileLinkToModify ();
      if (fileLink == null)
        return;

      if (_radioButtonExportBeforeCompile.Checked)
        fileLink.Linkage = LinkType.WriteBeforeCompile;
      else
        fileLink.Linkage = LinkType.ReadBeforeCompile;
      fileLink.TimeStamp = DateTime.MinValue.Ticks;
      CheckInputs ();
    }
    #pragma warning restore 1801

    protected override void Dispose (bool disposing)
    {
      // components holds the error provider, so disposing it here releases the provider with the
      // control.
      if (disposing && (components != null))
      {
        components.Dispose ();
      }
      base.Dispose (disposing);
    }

    #region Component Designer generated code
    private void InitializeComponent ()
    {
      this.components = new Container ();
      ComponentResourceManager resources = new ComponentResourceManager (typeof (FileLinkPropertiesControl));
      this._buttonBrowse = new Button ();
      this._labelFilename = new Label ();
      this._textBoxFileName = new TextBox ();
      this._radioButtonImportBeforeCompile = new RadioButton ();
      this._radioButtonExportBeforeCompile = new RadioButton ();
      // Registered in components so Dispose releases it.
      this._errorProvider = new ErrorProvider (this.components);
      ((ISupportInitialize) (this._errorProvider)).BeginInit ();
      this.SuspendLayout ();
      // 
      // _buttonBrowse
      // 
      resources.ApplyResources (this._buttonBrowse, "_buttonBrowse");
      this._buttonBrowse.Name = "_buttonBrowse";
      this._buttonBrowse.Click += new EventHandler (this._buttonBrowse_Click);
      // 
      // _labelFilename
      // 
      resources.ApplyResources (this._labelFilename, "_labelFilename");
      this._labelFilename.Name = "_labelFilename";
      // 
      // _textBoxFileName
      // 
      resources.ApplyResources (this._textBoxFileName, "_textBoxFileName");
      this._textBoxFileName.Name = "_textBoxFileName";
      this._textBoxFileName.TextChanged += new EventHandler (this._textBoxFileName_TextChanged);
      // 
      // _radioButtonImportBeforeCompile
      // 
      resources.ApplyResources (this._radioButtonImportBeforeCompile, "_radioButtonImportBeforeCompile");
      this._radioButtonImportBeforeCompile.Name = "_radioButtonImportBeforeCompile";
      this._radioButtonImportBeforeCompile.TabStop = true;
      this._radioButtonImportBeforeCompile.UseVisualStyleBackColor = true;
      this._radioButtonImportBeforeCompile.CheckedChanged += new EventHandler (this._radioButtonImportBeforeCompile_CheckedChanged);
      // 
      // _radioButtonExportBeforeCompile
      // 
      resources.ApplyResources (this._radioButtonExportBeforeCompile, "_radioButtonExportBeforeCompile");
      this._radioButtonExportBeforeCompile.Name = "_radioButtonExportBeforeCompile";
      this._radioButtonExportBeforeCompile.TabStop = true;
      this._radioButtonExportBeforeCompile.UseVisualStyleBackColor = true;
      this._radioButtonExportBeforeCompile.CheckedChanged += new EventHandler (this._radioButtonExportBeforeCompile_CheckedChanged);
      // 
      // _errorProvider
      // 
      this._errorProvider.ContainerControl = this;
      // 
      // FileLinkPropertiesControl
      // 
      resources.ApplyResources (this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add (this._radioButtonExportBeforeCompile);
      this.Controls.Add (this._radioButtonImportBeforeCompile);
      this.Controls.Add (this._buttonBrowse);
      this.Controls.Add (this._labelFilename);
      this.Controls.Add (this._textBoxFileName);
      this.Name = "FileLinkPropertiesControl";
      ((ISupportInitialize) (this._errorProvider)).EndInit ();
      this.ResumeLayout (false);
      this.PerformLayout ();
    }
    #endregion

    /// <summary>
    /// Assigned only by Initialize; null until then.
    /// </summary>
    private IEditor _editor;
    /// <summary>
    /// True only while Reload runs; the change handlers return immediately while it is set.
    /// </summary>
    private bool _bDuringReload;
    private IContainer components;
    private Button _buttonBrowse;
    private Label _labelFilename;
    private TextBox _textBoxFileName;
    private RadioButton _radioButtonImportBeforeCompile;
    private RadioButton _radioButtonExportBeforeCompile;
    private ErrorProvider _errorProvider;
  }
}

namespace PELTELOR.ElreVia.GVLObject
{
  #region Using directives
  using System;
  using System.Text;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Commands;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Views;
  using System.Drawing;
  #endregion

  [TypeGuid ("{27508151-7EC4-44a2-BA04-5D6014B49D3B}")]
  public class FileLinkControlFactory : IPropertiesEditorViewFactory, IEditorViewFactory
  {
    public IPropertiesEditorView Create (IMetaObjectStub mos)
    {
      // The object is looked up only so that a missing one returns null; the new control is
      // returned without an editor, so Initialize still has to be called on it.
      IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead (mos.ProjectHandle, mos.ObjectGuid);
      if (mo == null)
        return null;

      return new FileLinkPropertiesControl ();
    }

    public bool AcceptsObjectType (Type objectType, Type[] embeddedObjectTypes)
    {
      // A null type is rejected; any type implementing or deriving from IGVLObject is accepted,
      // whatever the embedded types.
      return (objectType != null && typeof (IGVLObject).IsAssignableFrom (objectType));
    }

    public Icon LargeIcon
    {
      // No separate large icon exists, so both sizes return the same resource.
      get { return SmallIcon; }
    }

    public Icon SmallIcon
    {
      get { return SystemInstances.Engine.ResourceManager.GetIcon (GetType (), "PELTELOR.ElreVia.GVLObject.Resources.GVLSmall.ico"); }
    }

    public string Description
    {
      get { return SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "FileLinkControlFactory_Description"); }
    }

    public string Name
    {
      get { return SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "FileLinkControlFactory_Name"); }
    }
  }
}
