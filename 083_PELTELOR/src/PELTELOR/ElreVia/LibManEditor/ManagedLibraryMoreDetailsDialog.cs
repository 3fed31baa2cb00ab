/*
 * Shows file details and project properties for one managed library in a dialog. Initialize must
 * run before the form loads, because OnLoad reads both stored fields. OnLoad resolves the
 * library's file path through the repository when it implements IManagedLibraryRepository2, and
 * otherwise through the shared library manager. It then fills the read-only text boxes from a
 * FileInfo and binds a PropertiesModel built over the library's project info.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
  public partial class ManagedLibraryMoreDetailsDialog : Form
  {
    private IManagedLibraryRepository _repository;
    private IManagedLibrary _managedLibrary;

    public ManagedLibraryMoreDetailsDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Call before the dialog is shown; OnLoad dereferences _managedLibrary without a null check.
    /// </summary>
    internal void Initialize(IManagedLibraryRepository repository, IManagedLibrary managedLibrary)
    {
      this._repository = repository;
      this._managedLibrary = managedLibrary;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // file information

      string stFilePath;
      if (_repository is IManagedLibraryRepository2)
        stFilePath = ((IManagedLibraryRepository2) _repository).GetFilePath(_managedLibrary);
      else
        stFilePath = Common.ManagedLibraryMgr.GetFilePath(_managedLibrary);
      
      // A null path shows the not-applicable text in all five file fields.
      if (stFilePath != null) 
      {
        FileInfo fi = new FileInfo(stFilePath);

        this._sizeTextBox.Text = GetFileSizeText(fi.Length);
        this._createdTextBox.Text = fi.CreationTime.ToString("F");
        this._changedTextBox.Text = fi.LastWriteTime.ToString("F");
        this._lastAccessTextBox.Text = fi.LastAccessTime.ToString("F");
        
        // Flags are appended in the fixed order R, H, A, S, so a read-only archived file shows
        // "RA". The capacity of 4 fits all four letters. A file with none of these flags gets an
        // empty box.
        LStringBuilder stb = new LStringBuilder(4);
        if ((fi.Attributes & FileAttributes.ReadOnly) != 0)
          stb.Append('R');
        if ((fi.Attributes & FileAttributes.Hidden) != 0)
          stb.Append('H');
        if ((fi.Attributes & FileAttributes.Archive) != 0) 
          stb.Append('A');
        if ((fi.Attributes & FileAttributes.System) != 0)
          stb.Append('S');
        this._attributesTextBox.Text = stb.ToString();
      }
      else 
      {
        this._sizeTextBox.Text = Strings.NotApplicable;
        this._createdTextBox.Text = Strings.NotApplicable;
        this._changedTextBox.Text = Strings.NotApplicable;
        this._lastAccessTextBox.Text = Strings.NotApplicable;
        this._attributesTextBox.Text = Strings.NotApplicable;
      }

      // properties

      this._propertiesTreeTableView.Model = new PropertiesModel(_managedLibrary.ProjectInfo);
    }
    
    /// <summary>
    /// Picks the first unit whose next threshold the size stays below and scales by that unit. The
    /// byte count is passed along as a second format argument. For example, 1023 uses the byte
    /// pattern, and 1536 gives 1.5 with 1536 under the KB pattern.
    /// </summary>
    private static string GetFileSizeText(long fileSize)
    {
      if (fileSize < 1024)
        return string.Format(Strings.B_Pattern, fileSize);
      else if (fileSize < 1024*1024)
        return string.Format(Strings.KB_Pattern, fileSize/1024f, fileSize);
      else if (fileSize < 1024*1024*1024)
        return string.Format(Strings.MB_Pattern, fileSize/(1024f*1024f), fileSize);
      else
        return string.Format(Strings.GB_Pattern, fileSize/(1024f*1024f*1024f), fileSize);
    }
  }
}
