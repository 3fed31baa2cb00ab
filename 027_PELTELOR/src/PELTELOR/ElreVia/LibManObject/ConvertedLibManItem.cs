/*
 * References a library by file path together with the GUID of a project converter, and loads it by
 * passing both to the library loader. Its namespace defaults to a valid identifier made from the
 * file name, Name and Path are the same string, and identity in Equals and GetHashCode is the path
 * compared ordinally ignoring case.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.IO;

namespace PELTELOR.ElreVia.LibManObject
{
	[TypeGuid("{2C77E159-3DAD-4af4-9F01-4BE543ACB298}"), StorageVersion("3.3.0.0")]
	public class ConvertedLibManItem : AbstractLibManItem, IConvertedLibManItem
	{
		#region Construction
		public ConvertedLibManItem()
		{
		}

		public ConvertedLibManItem (long nId, string stPath, Guid projectConverterFactoryGuid)
			: base(nId)
		{
			// A path is required because Path, Name, hashing and ToString all read it.
			if (stPath == null)
				throw new ArgumentNullException("stPath");
			_stPath = stPath;
			_projectConverterFactoryGuid = projectConverterFactoryGuid;
			// The extension and folders are stripped before the identifier is made, so for a path
			// ending in Util.lib it is built from Util.
			_stNamespace = Common.MakeValidIdentifier(System.IO.Path.GetFileNameWithoutExtension(stPath));
		}
		
		#endregion
		#region Storage
		[DefaultSerialization ("Path"), StorageVersion ("3.3.0.0"), DefaultDuplication (DuplicationMethod.Reference)]
		private string _stPath;
		[DefaultSerialization ("Converter"), StorageVersion ("3.3.0.0"), DefaultDuplication (DuplicationMethod.Reference)]
		private Guid _projectConverterFactoryGuid;
		#endregion

		#region Properties

		public Guid ProjectConverterFactoryGuid
		{
			get { return _projectConverterFactoryGuid; }
		}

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

		public override Exception TryLoad(ILibraryResolutionContext ctx)
		{
			return Common.LibraryLoader.TryLoadLibrary(Path, ProjectConverterFactoryGuid);
		}

		#endregion

		#region Overriden Object members
		/// <summary>
		/// An item of another subclass never equals this one even with the same path, because the
		/// as-cast gives null.
		/// </summary>
		public override bool Equals(object obj)
		{
			ConvertedLibManItem item = obj as ConvertedLibManItem;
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
		/// Built with the parameterless constructor so no namespace is derived from the path; base
		/// state, path and converter GUID are then copied as they are.
		/// </summary>
		public override object Clone(ILibraryResolutionContext ctx)
		{
			ConvertedLibManItem clone = new ConvertedLibManItem();
			clone.CloneFromBase (this, ctx);
			clone._stPath = _stPath;
			clone._projectConverterFactoryGuid = _projectConverterFactoryGuid;

			return clone;
		}

		#endregion
	}
}
