/*
 * A Windows Forms user control that shows a read-only name text box with its label. The layout and
 * texts are applied from the control's resources. Validation through IValidateableControl always
 * passes.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;
using System.IO;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManObject
{
	[TypeGuid("{06586AFE-36BD-478a-8979-424796C9FF91}")]
	[StorageVersion("3.3.0.0")]
	public class LibraryObject : GenericObject2, ILibraryObject		
	{
		/// <summary>
		/// A sentinel meaning no project handle yet. LibraryHandle and LoadLibrary both test for
		/// it, and a failed load resets the handle to it.
		/// </summary>
		private static readonly int INVALIDLIBHANDLE = Int32.MinValue;
		/// <summary>
		/// Initializes an empty library object
		/// </summary>
		public LibraryObject()		{		}

		/// <summary>
		/// Initializes a library object
		/// </summary>
		public LibraryObject(string stPath)
		{
			_stLibraryPath = stPath;
			_guidProjectConverter = Guid.Empty;
			_libraryHandle = INVALIDLIBHANDLE;
		}

		#region IObject Member

		private IMetaObject _metaObject;
		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}
		
		/// <summary>
		/// Accepts any name.
		/// </summary>
		public bool CheckName(string stName)
		{
			return true;
		}

		public bool CanRename
		{
			get { return true; }
		}

		public string GetPositionText(long nPosition)
		{
			return null;
		}

		public string GetContentString(ref long nStartPosition, ref long nEndPosition)
		{
			return null;
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return null; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return null; }
		}

		/// <summary>
		/// This dereferences _metaObject, so MetaObject must be set before this or
		/// CheckRelationships is called.
		/// </summary>
		public bool AcceptsParentObject( IObject parentObject )
		{
			return Common.AcceptsParentObject( _metaObject.ProjectHandle, parentObject );
		}

		public bool AcceptsChildObject( Type childObjectType )
		{
			return Common.AcceptsChildObject( childObjectType );
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Common.CheckRelationships( _metaObject.ProjectHandle, parentObject, childObjects );
		}
		#endregion

		public static Guid TypeGuid 
		{
			// Reads the class's TypeGuid attribute through reflection on every call.
			get { return ((TypeGuidAttribute)typeof(LibraryObject).GetCustomAttributes(typeof(TypeGuidAttribute),false)[0]).Guid; }
		}

        public override void AfterDeserialize()
        {
        }  

		#region  ILibrary Member
		/// <summary>
		/// The path, namespace and converter guid carry serialization attributes. _libraryHandle
		/// does not, because it is resolved at run time through LoadLibrary.
		/// </summary>
		[DefaultDuplication( DuplicationMethod.Reference )]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LibraryPath")]
		private string	_stLibraryPath = string.Empty;
		[DefaultDuplication( DuplicationMethod.Reference )]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Namespace")]
		private string	_stNamespace = string.Empty;
		private int		_libraryHandle = INVALIDLIBHANDLE; 
		[DefaultDuplication( DuplicationMethod.Reference )]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ProjectConverterGuid")]
		private Guid	_guidProjectConverter = Guid.Empty;

		[DefaultDuplication( DuplicationMethod.Reference )]
		public int LibraryHandle
		{
			// Reading the handle can trigger a project load. If that load fails, the getter
			// returns Int32.MinValue.
			get	
			{ 
				if( _libraryHandle == INVALIDLIBHANDLE )
					LoadLibrary();
				
				return _libraryHandle; 
			}
			set { _libraryHandle = value; }
		}

		public string LibraryPath
		{
			get { return _stLibraryPath; }
			set { _stLibraryPath = value; }
		}

		public string LibraryNamespace
		{
			get { return _stNamespace; }
			set { _stNamespace = value; }
		}

		public ILibraryObject[] DependentLibraries
		{
			get { return new LibraryObject[0]; }
		}

		private Guid ProjectConverterGuid
		{
			get { return _guidProjectConverter; }
			set { _guidProjectConverter = value; }
		}

		public IProjectConverter ProjectConverter
		{
			// Each read creates a new converter instance from the stored guid through
			// ComponentManager, and returns null for Guid.Empty. The setter stores the guid from
			// the value's TypeGuid attribute.
			get { return _guidProjectConverter == Guid.Empty ? null : (IProjectConverter)ComponentManager.Singleton.CreateInstance(_guidProjectConverter); }
			set { _guidProjectConverter = TypeGuidAttribute.FromObject(value).Guid; }
		}
		#endregion
	
		#region Private Helper

		/// <summary>
		/// Keeps only ASCII letters, digits and underscores, folds runs of underscores into one,
		/// and drops digits until some character has been kept. For example, "3my__lib-2" becomes
		/// "my_lib2", while "_1a" stays "_1a" because the underscore is kept first.
		/// </summary>
		private string MakeValidNamespace(string stPath)
		{	//Namen bestehen nur aus Buchstaben, Zahlen oder Underscore '_' und fangen nicht mit einer Zahl an.
			string stNamespace = Path.GetFileNameWithoutExtension(stPath);
			stNamespace.TrimStart((char[])null);
			stNamespace.TrimEnd((char[])null);
			string stOut = string.Empty;
			bool bInUnderscore = false;
			for(int i = 0; i < stNamespace.Length; i++)
			{
				char c = stNamespace[i];
				if(c == '_')
				{
					if(!bInUnderscore)
					{
						bInUnderscore = true;
						stOut += c;
					}
				}
				else
				{
					bInUnderscore = false;
					if(((c>= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')))
						stOut += c;
					if(stOut != string.Empty && (c >= '0' && c <= '9'))
						stOut += c;
				}
			}
			return stOut;
		}

		#endregion
		/// <summary>
		/// Lookup order: the existing handle, then an already-open project at LibraryPath, then an
		/// import through the converter, then opening the project as a library. The first step that
		/// finds a project wins.
		/// </summary>
		public bool LoadLibrary()
		{
			// First check, if project is already loaded
			// Load project with the specified handle 
			IProject project = null;
			// Reusing a handle that is still valid avoids opening the same project twice.
			if(_libraryHandle != INVALIDLIBHANDLE)
				project = SystemInstances.Engine.Projects.GetProjectByHandle(_libraryHandle);

			if(project == null)
				// Load project with the specified path
				project = SystemInstances.Engine.Projects.GetProjectByPath(LibraryPath);

			if (project == null)
			{
				try
				{
					// The ProjectConverter getter creates a converter instance just to make this
					// test.
					if(ProjectConverter != null)
					{
						// Remember original library path, because ImportProject may modifiy this path!
						string stOriginalLibPath = LibraryPath; 
						// LibraryPath is used by the importer to determine the name of a possibly resulting project
						project = SystemInstances.Engine.Projects.ImportProject(LibraryPath, LibraryPath, this._guidProjectConverter, new Guid[0]);
						// Restore LibraryPath
						LibraryPath = stOriginalLibPath;
					}
					else
						project = SystemInstances.Engine.Projects.OpenProject(LibraryPath, 
							new Guid[] {ProjectAttributes.Library, ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.ReadOnly});
				}
				catch
				{
					// Any failure from the import or the open ends in false with the handle and
					// namespace reset, instead of an exception.
					_libraryHandle = INVALIDLIBHANDLE;
					_stNamespace = string.Empty;
					return false;
				}
			}
			_libraryHandle = project.Handle;
			// The namespace is rebuilt from the path on each successful load. A file name such as
			// "123.lib" gives an empty namespace, and then false is returned even though the
			// handle is already stored.
			_stNamespace = MakeValidNamespace(LibraryPath);
			if(_stNamespace == string.Empty)
				return false;
			return true;
		}
	}

	/// <summary>
	/// An ArrayList whose typed helpers take and return ILibraryObject. The untyped ArrayList
	/// members still accept any object.
	/// </summary>
	[TypeGuid("{072E50AF-DEB7-4f75-8459-531A685203C1}")]
	[StorageVersion("3.3.0.0")]
	public class LibraryList : ArrayList, ICloneable 
	{
		public int Add(ILibraryObject library)	{		return base.Add (library);	}
		
		public void Insert(int nIndex, ILibraryObject library)
		{
			base.Insert (nIndex, library);
		}

		public override void RemoveAt(int iIndex)
		{
			base.RemoveAt (iIndex);
		}

		public ILibraryObject Library(int nIndex)
		{
			return (ILibraryObject)base[nIndex];
		}

		public ILibraryObject[]	Libraries
		{
			// Returns a new array on each read, so changing that array leaves the list unchanged.
			get	{	ILibraryObject[] availableLibraries = new ILibraryObject[base.Count];	base.CopyTo(availableLibraries);	return availableLibraries;	}
		}

		/// <summary>
		/// Each entry is cast to GenericObject2 and cloned, so any entry of another type makes
		/// Clone throw InvalidCastException.
		/// </summary>
		public override object Clone()
		{
			LibraryList list = new LibraryList();
			for(int i = 0; i < this.Count; i++)
				list.Add(((GenericObject2)this[i]).Clone());
			return list;
		}

		/// <summary>
		/// Sets the same converter on every entry, which requires each entry to be an
		/// ILibraryObject.
		/// </summary>
		public IProjectConverter ProjectConverter{ set{ for(int i = 0; i < Count; i++) { ILibraryObject lib = this[i] as ILibraryObject; lib.ProjectConverter = value; } } }
	}
}
