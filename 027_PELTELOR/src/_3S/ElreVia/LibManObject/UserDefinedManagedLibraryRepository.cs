using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>Manages user-definde managed library repositories. Instances of this class do not need to be created explicitly.</summary>
	[TypeGuid("{B8D40B08-7D22-4669-AFD2-1D431A18AAFC}")]
	[StorageVersion("3.3.0.0")]
	public class UserDefinedManagedLibraryRepository: AbstractFileBasedManagedLibraryRepository
	{
		[DefaultSerialization("RootFolder")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		string _stRootFolder;

		[DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		string _stName;

		/// <summary>Initializes a new UserDefinedManagedLibraryRepository instance.</summary>

		public UserDefinedManagedLibraryRepository()
		{ }

		/// <summary>Initializes a new UserDefinedManagedLibraryRepository instance
		/// and initializes <see cref="RootFolder">RootFolder</see> and <see cref="Name">Name</see>.</summary>
		/// <param name="stRootFolder">The root folder of the new
		/// managed library repository.</param>
		/// <param name="stName">The name of the new managed library repository.</param>
		public UserDefinedManagedLibraryRepository(string stRootFolder, string stName)
		{
			// Both values are stored and returned unchanged by the getters, so null is rejected
			// here rather than later.
			if (stRootFolder == null)
				throw new ArgumentNullException("stRootFolder");
			if (stName == null)
				throw new ArgumentNullException("stName");

			_stRootFolder = stRootFolder;
			_stName = stName;
		}

		/// <summary>Gets or sets the path to the root folder of the managed library repository that
		/// is represented by this instance.</summary>
		public override string RootFolder
		{
			get
			{
				return _stRootFolder;
			}
			set
			{
				// Editable always returns true in this class, so this guard throws only if
				// Editable is overridden.
				if (!Editable)
					throw new InvalidOperationException("This repository is not editable.");
				if (value == null)
					throw new ArgumentNullException();

				_stRootFolder = value;
			}
		}

		/// <summary>A repository's name has to be unique within the Library Manager.</summary>
		public override string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				// Unlike RootFolder, renaming does not check Editable. Only null is rejected here;
				// this setter does not enforce uniqueness of the name.
				if (value == null)
					throw new ArgumentNullException();

				_stName = value;
			}
		}

		/// <summary>Always returns true.</summary>
		public override bool Editable
		{
			get
			{
				return true;
			}
		}
	}
}
