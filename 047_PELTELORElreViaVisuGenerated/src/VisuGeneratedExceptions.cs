namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using System.Resources;
	using System.Text;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// Base class for all generated code exceptions
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public abstract class VisuGeneratedException : ApplicationException
	{
		/*================================================*/
		protected string FormatMessage(params object[] args)
		/*================================================*/
		{
			// A new manager is built on every call. It uses the same base name as Strings but not
			// Strings' cached instance, so Strings.Culture has no effect here and the current UI
			// culture picks the language.
			ResourceManager resourceManager = new ResourceManager(typeof(Strings));
			// The key is the runtime type name, so each subclass that calls this needs its own
			// resource entry. MissingNamedParameterException inherits Message from
			// ParameterException, yet its text is "Missing mandatory named parameter: {0}", not
			// "Parameter problem: {0}".
			string stKeyedMessage = resourceManager.GetString(GetType().Name);
			// Arguments fill the placeholders by position. The resource text decides how many of
			// them appear.
			return string.Format(stKeyedMessage, args);
		}
	}

	/// <summary>
	/// Exception thrown when there is a problem with a (named) parameter.
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public class ParameterException : VisuGeneratedException
	{
		private string _stParameter;

		/*================================================*/
		public ParameterException(string stParameter)
		/*================================================*/
		{
			// The name is required because Message inserts it as {0}.
			if (stParameter == null)
			{
				throw new ArgumentNullException("stParameter");
			}
			_stParameter = stParameter;
		}

		/*================================================*/
		public string ParameterName
		/*================================================*/
		{
			get {return _stParameter;}
		}

		/*================================================*/
		public override string Message
		/*================================================*/
		{
			// Built on every access, so it follows the UI culture at the moment it is read.
			get {return FormatMessage(_stParameter);}
		}
	}

	/// <summary>
	/// Exception thrown when a mandatory named parameter is missing
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public class MissingNamedParameterException : ParameterException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/*================================================*/
		public MissingNamedParameterException(string stParameter) : base(stParameter) {}
	}

	/*================================================*/
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	/*================================================*/
	public class NamedParameterNullException : ParameterException
	/*================================================*/
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/*================================================*/
		public NamedParameterNullException(string stParameter) : base(stParameter) {}
	}

	/// <summary>
	/// Exception thrown when an invalid method for a generated operation is called.
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public class InvalidGeneratedOperationCalledException : VisuGeneratedException
	{
		private string _stMethod;

		/*================================================*/
		public InvalidGeneratedOperationCalledException(string stMethod)
		/*================================================*/
		{
			// The method name is required because Message inserts it as {0}.
			if (stMethod == null)
			{
				throw new ArgumentNullException("stMethod");
			}
			_stMethod = stMethod;
		}

		/*================================================*/
		public string Method
		/*================================================*/
		{
			get {return _stMethod;}
		}

		/*================================================*/
		public override string Message
		/*================================================*/
		{
			get {return FormatMessage(_stMethod);}	
		}
	}

	/// <summary>
	/// Exception thrown when input/action handling fails in code generated for an integrated visualization
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public class IntegratedVisuInputActionException : VisuGeneratedException
	{
		private string _stErrMsg;

		/*================================================*/
		public IntegratedVisuInputActionException(string stErrMsg)
		/*================================================*/
		{
			// Stored as given, null included. No resource lookup is made for this type.
			_stErrMsg = stErrMsg;
		}

		/*================================================*/
		public string ErrorMessage
		/*================================================*/
		{
			get {return _stErrMsg;}
		}
	}

	/// <summary>
	/// Exception thrown when code generated for a compiled visualization fails to be loaded and instantiated.
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public class GeneratedAssemblyLoadingFailedException : VisuGeneratedException
	{
		private string _stReason;
		private Exception _exReason;
		private string _stPath;

		/// <summary>
		/// Constructor with string information about the reason for the error.
		/// </summary>
		/// <param name="stPath">Path of the assembly that failed to load</param>
		/// <param name="stReason">Message describing the reason why the assembly failed to load</param>
		/*================================================*/
		public GeneratedAssemblyLoadingFailedException(string stPath, string stReason) : this(stPath)
		/*================================================*/
		{
			if (stReason == null)
			{
				throw new ArgumentNullException("stReason");
			}
			_stReason = stReason;
		}

		/// <summary>
		/// Constructor with an exception as detailed reason.
		/// </summary>
		/// <param name="stPath">Path of the assembly that failed to load</param>
		/// <param name="exReason">Exception describing the reason why the assembly failed to load</param>
		/*================================================*/
		public GeneratedAssemblyLoadingFailedException(string stPath, Exception exReason) : this(stPath)
		/*================================================*/
		{
			if (exReason == null)
			{
				throw new ArgumentNullException("exReason");
			}
			_exReason = exReason;
		}

		/*================================================*/
		private GeneratedAssemblyLoadingFailedException(string stPath)
		/*================================================*/
		{
			// This runs before either public constructor body, so a null path is reported ahead of
			// a null reason.
			if (stPath == null)
			{
				throw new ArgumentNullException("stPath");
			}
			_stPath = stPath;
		}

		/// <summary>
		/// Access to the reason for the error - either message or exception.message
		/// </summary>
		/*================================================*/
		public string Reason
		/*================================================*/
		{
			get
			{
				// Each public constructor sets exactly one of the two reason fields, so when the
				// string is null the exception is present.
				if (_stReason != null)
				{
					return _stReason;
				}
				else
				{
					return _exReason.Message;
				}
			}
		}

		/// <summary>
		/// Access to an exception describing the reason for the error (if available)
		/// </summary>
		/*================================================*/
		public Exception ReasonException
		/*================================================*/
		{
			// Null when the instance was built with a string reason.
			get {return _exReason;}
		}

		/// <summary>
		/// Access to the Path of the assembly that failed to load
		/// </summary>
		/*================================================*/
		public string AssemblyPath
		/*================================================*/
		{
			get {return _stPath;}
		}

		/*================================================*/
		public override string Message
		/*================================================*/
		{
			// With path "Visu.dll" and reason "file not found" the text reads: Loading generated
			// assembly 'Visu.dll' caused an error: file not found.
			get {return FormatMessage(_stPath, Reason);}
		}
	}
}
