/*
 * Wraps a managed library as a library-manager item with no stored identity, dependencies or
 * serialized state. Load asks the library loader, when it implements ILibraryLoader8, to load the
 * library temporarily from its file path. It keeps the returned id and file reference, so Name and
 * FileReference stay null until Load succeeds. Release unloads the library by that id and clears
 * the id, so Load can run again.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
  internal class SynthesizedLibManItem : ILibManItem
  {
		private IManagedLibrary _library;
	  private IManagedLibraryRepository _repository;
	  /// <summary>
	  /// Set by Load and cleared by Release; null means not loaded. This field also serves as Name.
	  /// </summary>
	  private string _stLibraryId;
	  /// <summary>
	  /// Filled through the out parameter of LoadTemporaryLibrary. Release leaves it unchanged.
	  /// </summary>
	  private IFileReference _fr;
		private static readonly Guid GUID_ENCRYPTEDBINARYARCHIVEREADER = new Guid("{2FF55CF0-B016-4686-BC31-3E2CF74CFE71}");
		private static readonly Guid GUID_NEWENCRYPTEDBINARYARCHIVEREADER = new Guid("{970A32A2-504F-4ace-ADF0-9B92985B7CF7}");

		internal SynthesizedLibManItem(IManagedLibrary library, IManagedLibraryRepository repository)
    {
      if (library == null)
        throw new ArgumentNullException("library");
			if (repository == null)
				throw new ArgumentNullException("repository");
			this._library = library;
	    _repository = repository;
    }

	  #region IGenericObject Members

    /// <summary>
    /// A fixed -1 for every instance.
    /// </summary>
    public long Id { get { return -1; } }
    
    #endregion

    #region IFileReferenceProvider Members
    
    public IFileReference FileReference
    {
      get { return _fr; }
    }
    
    #endregion
    
    #region NamedLibManager.ILibManItem Members
    
    public string Name 
    {
      get { return _stLibraryId; }
    }
   
    public string Namespace 
    {
      get { return string.Empty; }
      set { }
    }
    
    public bool SystemLibrary 
    {
      get { return false; }
    }
    
    public ILibManItem[] GetDependencies()
    {
      return new ILibManItem[0];
    }
    
    public void Load()
    {
      // A repeated call while loaded does nothing. If the loader does not implement
      // ILibraryLoader8, nothing loads and Name stays null.
      if (_stLibraryId != null) return;
      if (Common.LibraryLoader is ILibraryLoader8)
      {
	      string stPath;
	      // Resolves the path the same way the details dialog does: through the repository when it
	      // implements IManagedLibraryRepository2, otherwise through the shared manager.
	      if (_repository is IManagedLibraryRepository2)
		      stPath = ((IManagedLibraryRepository2) _repository).GetFilePath(this._library);
	      else
		      stPath = Common.ManagedLibraryMgr.GetFilePath(this._library);
        _stLibraryId = ((ILibraryLoader8)Common.LibraryLoader).LoadTemporaryLibrary(_library, stPath, out _fr);
      }
    }
    
    public void Release()
    {
			// Unloads only a library that Load actually loaded, and clears the id so a later Load
			// loads it again.
			if (_stLibraryId != null && Common.LibraryLoader is ILibraryLoader8) 
      {
        ((ILibraryLoader8)Common.LibraryLoader).UnloadTemporaryLibrary(_stLibraryId);
      	_stLibraryId = null;
      }
    }

    public event EventHandler Changed;
    public event EventHandler ContentChanged;
    
    protected virtual void OnChanged(EventArgs e)
    {
      if (Changed != null)
		    Changed(this, e);
    }

    protected virtual void OnContentChanged(EventArgs e)
    {
	    if (ContentChanged != null)
		    ContentChanged(this, e);
    }

    #endregion

    #region ISerializableObject

    public string[] SerializableValueNames { get { return new string[0]; } }

    public object GetSerializableValue(string stValueName)
    {
      return null;
    }

    public void SetSerializableValue(string stValueName, object value)
    {
    }

    public void BeforeSerialize() { }

    public void AfterDeserialize() { }

    #endregion

    #region ICloneable Members
    
    /// <summary>
    /// The clone shares the library and repository but starts unloaded, without an id or file
    /// reference.
    /// </summary>
    public object Clone()
    {
		  return new SynthesizedLibManItem(_library, _repository);
    }
    
    #endregion

    #region IComparable Members

    /// <summary>
    /// Reports every item as equal to any object.
    /// </summary>
    public int CompareTo(object obj)
    {
      return 0;
    }

    #endregion
  }
}
