/*
 * References a library directly by file path and loads it through the library loader using only
 * that path. Its namespace defaults to a valid identifier made from the file name without
 * extension, Name equals Path, and Equals and GetHashCode use the path compared ordinally ignoring
 * case.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.IO;

namespace PELTELOR.ElreVia.LibManObject
{
	[TypeGuid("{FF910511-81E3-46ee-95DB-83E79AADB1D0}"), StorageVersion("3.3.0.0")]
	public class UnmanagedLibManItem : AbstractLibManItem, IUnmanagedLibManItem
	{
		#region Construction
		public UnmanagedLibManItem()
		{
		}

		public UnmanagedLibManItem (long nId, string stPath)
			: base(nId)
		{
			// A path is required because Path, Name, hashing and ToString all read it.
			if (stPath == null)
				throw new ArgumentNullException("stPath");
			_stPath = stPath;
			_stNamespace = Common.MakeValidIdentifier(System.IO.Path.GetFileNameWithoutExtension(stPath));
		}
		
		#endregion
		#region Storage
		[DefaultSerialization ("Path"), DefaultDuplication (DuplicationMethod.Reference), StorageVersion("3.3.0.0")]
		private string _stPath;
		#endregion

		#region Properties

		public override string Path
		{
			get	{ return _stPath; }
		}

		public override string Name
		{
			get	{ return Path; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Unlike the converted item, no converter GUID is passed, so the loader gets only the file
		/// path.
		/// </summary>
		public override Exception TryLoad(ILibraryResolutionContext ctx)
		{
			return Common.LibraryLoader.TryLoadLibrary(Path);           
		}

		#endregion

		#region Overriden Object members
		/// <summary>
		/// Only another UnmanagedLibManItem can be equal; a converted item with the same path is
		/// not.
		/// </summary>
		public override bool Equals(object obj)
		{
			UnmanagedLibManItem item = obj as UnmanagedLibManItem;
			if (item == null)
				return false;
			return string.Compare(Path, item.Path, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(_stPath);
		}

		public override string ToString()
		{
			return System.IO.Path.GetFileNameWithoutExtension(_stPath);
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Copies base state and path directly, so the namespace is not derived again from the path
		/// and no Changed event fires.
		/// </summary>
		public override object Clone(ILibraryResolutionContext ctx)
		{
			UnmanagedLibManItem clone = new UnmanagedLibManItem();
			clone.CloneFromBase (this, ctx);
			clone._stPath = _stPath;

			return clone;
		}

		#endregion
	}
}
