/*
 * Defines the exceptions that the visual element repository code raises. The first group derives
 * straight from Exception and overrides Message, so its text is built from localized Strings
 * patterns each time Message is read, using values stored by the constructor, rather than being
 * passed to the base constructor. VisuRuntimeStartupException looks up its pattern by its own
 * runtime type name through the engine's resource manager and inserts the inner exception's
 * message. Most of the rest derive from VisualElementRepositoryExceptionBase and pass it nothing,
 * a reason string or a causing exception.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Thrown when an entry of the type table is invalid.
	/// </summary>
	public class InvalidTypeTableEntryException : Exception
	{
		/// <summary>
		/// Both values are kept unformatted and nothing goes to the base constructor, so the
		/// overridden Message is the only place the text is built.
		/// </summary>
		public InvalidTypeTableEntryException(string stSign, string stEntry)
		{
			_stSign = stSign;
			_stEntry = stEntry;
		}

		public override string Message
		{
			// The sign fills placeholder {0} and the entry fills {1} of the localized pattern.
			get { return String.Format(Strings.InvalidTypeTableEntryException, _stSign, _stEntry); }
		}

		private string _stSign;
		private string _stEntry;
	}

	/// <summary>
	/// Thrown when an entry of the type table occurs more than once.
	/// </summary>
	public class DuplicateTypeTableEntryException : Exception
	{
		/// <summary>
		/// Same layout as InvalidTypeTableEntryException; only the resource pattern used by Message
		/// differs.
		/// </summary>
		public DuplicateTypeTableEntryException(string stSign, string stEntry)
		{
			_stSign = stSign;
			_stEntry = stEntry;
		}

		public override string Message
		{
			get { return String.Format(Strings.DuplicateTypeTableEntryException, _stSign, _stEntry); }
		}

		private string _stSign;
		private string _stEntry;
	}

	/// <summary>
	/// Thrown when the runtime DLL has an unsuitable version.
	/// </summary>
	public class InvalidRuntimeDllVersionException : Exception
	{
		/// <summary>
		/// bWrongInterface chooses which of two message patterns Message uses; iVersion is inserted
		/// into whichever one is chosen.
		/// </summary>
		public InvalidRuntimeDllVersionException(bool bWrongInterface, int iVersion)
		{
			_bWrongInterfaceVersion = bWrongInterface;
			_iVersionNeeded = iVersion;
		}

		public override string Message
		{
			get
			{
				// True selects the interface-version pattern and false selects the minor-version
				// pattern; both take the needed version as {0}.
				if (_bWrongInterfaceVersion)
					return String.Format(Strings.InvalidRuntimeDllInterfaceVersion_Pattern, _iVersionNeeded);
				return String.Format(Strings.TooLowRuntimeDllMinorVersion_Pattern, _iVersionNeeded);
			}
		}

		private bool _bWrongInterfaceVersion;
		private int _iVersionNeeded;
	}

	/// <summary>
	/// Thrown when the runtime DLL is not available.
	/// </summary>
	public class RuntimeDllNotAvailableException : Exception
	{
		/// <summary>
		/// Takes no data, so Message always returns the same localized text.
		/// </summary>
		public RuntimeDllNotAvailableException()
		{
		}

		public override string Message
		{
			get { return Strings.RuntimeDllNotAvailableException; }
		}
	}

	/// <summary>
	/// Thrown when the connection to the runtime times out.
	/// </summary>
	public class RuntimeConnectionTimeOutException : Exception
	{
		public RuntimeConnectionTimeOutException()
		{
		}

		public override string Message
		{
			get { return Strings.RuntimeConnectionTimeOutException; }
		}
	}

	/// <summary>
	/// Thrown when the visualization runtime cannot be started.
	/// </summary>
	public class VisuRuntimeStartupException : Exception
	{
		/// <summary>
		/// An empty base message is passed because Message is overridden. exBase becomes
		/// InnerException, which Message dereferences, so callers must pass a non-null exception;
		/// the assert only checks this in debug builds.
		/// </summary>
		public VisuRuntimeStartupException(Exception exBase) : base(String.Empty, exBase)
		{
			Debug.Assert(exBase != null);
		}

		public override string Message
		{
			get
			{
				// The resource key is GetType().Name, so a derived class would look up a pattern
				// under its own type name, not this one.
				string stPattern = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name);
				// The inner exception's message fills {0} of the looked-up pattern.
				return String.Format(stPattern, InnerException.Message);
			}
		}
	}

	public class NoPrimaryProjectException : VisualElementRepositoryExceptionBase
	{
		public NoPrimaryProjectException()
		{
		}
	}

	public class NoActiveProfileException : VisualElementRepositoryExceptionBase
	{
		public NoActiveProfileException()
		{
		}
	}

	public class ProfileNotLoadedException : VisualElementRepositoryExceptionBase
	{
		public ProfileNotLoadedException()
		{
		}
	}

	public class NoProfileAvailableException : VisualElementRepositoryExceptionBase
	{
		public NoProfileAvailableException()
		{
		}
	}

	/// <summary>
	/// Two constructors let callers either wrap the exception that caused the failure or give a
	/// reason as text.
	/// </summary>
	public class InvalidPluginVersionConstraintException : VisualElementRepositoryExceptionBase
	{
		public InvalidPluginVersionConstraintException(Exception exReason) : base(exReason)
		{
		}

		public InvalidPluginVersionConstraintException(string stReason) : base(stReason)
		{
		}
	}

	public class InvalidVisuUpdateAttributeException : VisualElementRepositoryExceptionBase
	{
		public InvalidVisuUpdateAttributeException(Exception exReason) : base(exReason)
		{
		}

		public InvalidVisuUpdateAttributeException(string stReason) : base(stReason)
		{
		}
	}

	public class InvalidVisuElementUpdateAttibuteException : VisualElementRepositoryExceptionBase
	{
		public InvalidVisuElementUpdateAttibuteException(Exception exReason) : base(exReason)
		{
		}

		public InvalidVisuElementUpdateAttibuteException(string stReason) : base(stReason)
		{
		}
	}

	public class AutomaticVisuUpdateFailedException : VisualElementRepositoryExceptionBase
	{
		public AutomaticVisuUpdateFailedException(Exception exReason) : base(exReason)
		{
		}

		public AutomaticVisuUpdateFailedException(string stReason) : base(stReason)
		{
		}
	}

	/// <summary>
	/// Derives from Exception rather than VisualElementRepositoryExceptionBase, so a handler that
	/// catches only that base type does not catch this one; its message goes straight to the
	/// Exception constructor.
	/// </summary>
	public class UpdaterInstanceNotCreatedException : Exception
	{
		public UpdaterInstanceNotCreatedException(string stMsg) : base(stMsg)
		{
		}
	}

	public class ProfileNameNotUniqueException : VisualElementRepositoryExceptionBase
	{
		public ProfileNameNotUniqueException(string stParam) : base(stParam)
		{
		}
	}

	public class LegacyProfileReadonlyException : VisualElementRepositoryExceptionBase
	{
		public LegacyProfileReadonlyException()
		{
		}
	}

	public class InvalidUpdateProviderGuid : VisualElementRepositoryExceptionBase
	{
		public InvalidUpdateProviderGuid(Exception exCausing) : base(exCausing)
		{
		}
	}

	public class ProfileNotFoundException : VisualElementRepositoryExceptionBase
	{
		public ProfileNotFoundException(string stParam) : base(stParam)
		{
		}
	}

	public class MainLibraryNotInstalledException : VisualElementRepositoryExceptionBase
	{
		public MainLibraryNotInstalledException(string stParam) : base(stParam)
		{
		}
	}

	public class MainLibraryNoPlaceholderReplacementsException : VisualElementRepositoryExceptionBase
	{
		public MainLibraryNoPlaceholderReplacementsException(string stParam) : base(stParam)
		{
		}
	}

	public class MainLibraryNotSetException : VisualElementRepositoryExceptionBase
	{
		public MainLibraryNotSetException(string stParam) : base(stParam)
		{
		}
	}

	public class MainLibraryNotDeterminedException : VisualElementRepositoryExceptionBase
	{
		public MainLibraryNotDeterminedException()
		{
		}
	}

	public class AmbigousMainLibrariesException : VisualElementRepositoryExceptionBase
	{
		/// <summary>
		/// The two library names are joined into one reason string, for example "LibA" and "LibB"
		/// give "LibA, LibB".
		/// </summary>
		public AmbigousMainLibrariesException(string stLib1, string stLib2) : base(String.Format("{0}, {1}", stLib1, stLib2))
		{
		}
	}

	public class ProfileNotValidDueToVersionConstraints : VisualElementRepositoryExceptionBase
	{
		/// <summary>
		/// The profile name is passed to the base as the reason string.
		/// </summary>
		public ProfileNotValidDueToVersionConstraints(string stProfileName) : base(stProfileName)
		{
		}
	}

	public class UpdateAnythingNecessaryException : VisualElementRepositoryExceptionBase
	{
		public UpdateAnythingNecessaryException(string stReason) : base(stReason)
		{
		}
	}

	public class ProfileOnlyWithNewerLibrariesException : VisualElementRepositoryExceptionBase
	{
		public ProfileOnlyWithNewerLibrariesException()
		{
		}
	}
}
