using System;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// A profile (or extension) that the repository location does not hold. The text is the resource string
	/// keyed by the class name, filled with the profile name.
	/// </summary>
	public class ProfileNotAvailableException : VisualElementRepositoryExceptionBase
	{
		public ProfileNotAvailableException(string stProfile, IRepositorySource src) : base(stProfile)
		{
			_src = src;
		}

		public IRepositorySource RepositorySource
		{
			get { return _src; }
		}

		private IRepositorySource _src;
	}

	/// <summary>
	/// A profile or extension name that cannot be used as a folder name (empty, invalid characters, reserved).
	/// </summary>
	public class InvalidProfileNameException : VisualElementRepositoryExceptionBase
	{
		public InvalidProfileNameException(string stProfileName, bool bExtension, int nType) : base(stProfileName)
		{
			_bExtension = bExtension;
			_nType = nType;
		}

		public bool Extension
		{
			get { return _bExtension; }
		}

		public int Type
		{
			get { return _nType; }
		}

		private bool _bExtension;
		private int _nType;
	}

	/// <summary>
	/// An element that is to be installed into an extension while the linked profile already has an element of
	/// that type.
	/// </summary>
	public class ExtensionElementInProfileException : VisualElementRepositoryExceptionBase
	{
		public ExtensionElementInProfileException(string stProfile, string stElementName, string stExtension, IRepositorySource src)
			: base(stElementName)
		{
			_stProfile = stProfile;
			_stExtension = stExtension;
			_src = src;
		}

		public string Profile
		{
			get { return _stProfile; }
		}

		public string Extension
		{
			get { return _stExtension; }
		}

		public IRepositorySource RepositorySource
		{
			get { return _src; }
		}

		private string _stProfile;
		private string _stExtension;
		private IRepositorySource _src;
	}
}
