/*
 * Defines the repository exception types, whose user-facing text comes from a resource table keyed
 * by the concrete class name. The abstract base stores either an inner exception or a string
 * parameter. Its Message property formats the looked-up text with the inner exception's message,
 * else with the parameter, else returns the text unchanged. Most subclasses only choose which base
 * constructor to chain to. CompileErrorException also carries a list of compiler messages.
 * VisualElementNotInstalledException derives from a different base and formats its text with the
 * element type.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Each subclass needs a resource entry named exactly like its class, because Message looks it
	/// up by the runtime type name; renaming a subclass changes which text is found.
	/// </summary>
	public abstract class VisualElementRepositoryExceptionBase : VisualElementRepositoryException
	{
		public VisualElementRepositoryExceptionBase (Exception reason)
		{
			_reason = reason;
		}

		public VisualElementRepositoryExceptionBase (string stParameter)
		{
			_stParameter = stParameter;
		}

		/// <summary>
		/// The cast selects the string overload out of the two single-argument constructors; with
		/// null passed, neither field is set and Message returns the raw resource text.
		/// </summary>
		public VisualElementRepositoryExceptionBase () : this ((string) null)
		{
		}

		// overridden
		public override string Message
		{
			get 
			{
				// GetType() returns the runtime type even when called through base, so for a
				// VisualElementRepositoryNotFoundException the key is
				// "VisualElementRepositoryNotFoundException".
				string message = SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), base.GetType ().Name);
				// An inner exception wins over the parameter, though each constructor here sets
				// only one of the two.
				if (_reason != null)
					return string.Format (message, _reason.Message);
				if (_stParameter != null)
					return string.Format (message, _stParameter);
				return message;
			}
		}

		private Exception _reason;
		private string _stParameter;
	}

	public class VisualElementRepositoryNameCollisionException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryNameCollisionException () : base()
		{
		}
	}

	public class VisualElementCannotDeleteSystemRepositoryException : VisualElementRepositoryExceptionBase
	{
		public VisualElementCannotDeleteSystemRepositoryException () : base()
		{
		}
	}

	public class VisualElementNoEditInternalRepository : VisualElementRepositoryExceptionBase
	{
		public VisualElementNoEditInternalRepository () : base()
		{
		}
	}

	public class VisualElementRepositoryElementNotFoundException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryElementNotFoundException () : base()
		{
		}
	}

	public class VisualElementRepositoryNoVisuElementException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryNoVisuElementException () : base()
		{
		}
	}

	public class VisualElementRepositoryNoTwoSameElementTypesException : VisualElementRepositoryExceptionBase
	{
		/// <summary>
		/// The type name becomes the {0} argument of the resource text.
		/// </summary>
		public VisualElementRepositoryNoTwoSameElementTypesException (string stType) : base (stType)
		{
		}
	}

	public class VisualElementRepositoryInvalidNameException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryInvalidNameException (string stParameter) : base (stParameter)
		{
		}
	}

	public class VisualElementRepositoryInvalidLocationException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryInvalidLocationException (string stParameter) : base (stParameter)
		{
		}
	}

	public class VisualElementRepositoryReadingException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryReadingException (string stParameter) : base (stParameter)
		{
		}

		/// <summary>
		/// Wraps an underlying failure; its message is inserted as {0} into this class's resource
		/// text.
		/// </summary>
		public VisualElementRepositoryReadingException (Exception ex) : base (ex)
		{
		}
	}

	public class VisualElementRepositoryNotFoundException : VisualElementRepositoryExceptionBase
	{
		public VisualElementRepositoryNotFoundException (string stParameter) : base (stParameter)
		{
		}
	}

	public class LibraryNotInstalledException : VisualElementRepositoryExceptionBase
	{
		public LibraryNotInstalledException (string stLibName) : base (stLibName)
		{
		}
	}

	public class LibrariesNotInstalledException : VisualElementRepositoryExceptionBase
	{
		public LibrariesNotInstalledException (string stLibName) : base (stLibName)
		{
		}
	}

	public class LibraryPlaceholdersNotResolvedException : VisualElementRepositoryExceptionBase
	{
		public LibraryPlaceholdersNotResolvedException (string stLibPlaceholders) : base (stLibPlaceholders)
		{
		}
	}

	public class CompileErrorException : VisualElementRepositoryExceptionBase
	{
		public CompileErrorException ()
		{
		}

		/// <summary>
		/// A null array leaves the empty default in place, so Messages never returns null.
		/// </summary>
		public CompileErrorException (string[] messages)
		{
			if (messages != null)
			{
				_messages = messages;
			}
		}

		public string[] Messages
		{
			get
			{
				return _messages;
			}
		}

		private string[] _messages = new string[0];
	}

	public class VisualElementNotInstalledException : VisualElementNotInstalledExceptionBase
	{
		public VisualElementNotInstalledException (string stType)
		{
			_stType = stType;
		}

		protected override string ExceptionMessage
		{
			get
			{
				// Uses the same lookup by runtime class name as the base above, filling {0} with
				// the element type.
				return string.Format (SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), base.GetType ().Name), ElementType);
			}
		}

		public override string ElementType
		{
			get
			{
				return _stType;
			}
		}

		private string _stType;
	}
}
