/*
 * Defines the exceptions the HMI build raises. A base exception carries its reason as the message,
 * build errors add a source position, fatal errors get an internal-error prefix, and user
 * cancellation carries a silent flag.
 */
namespace PELTELOR.ElreVia.VisualObject.HMI
{
	public class HMIException : System.Exception
	{
		public HMIException(string stReason)
		{
			_stReason = stReason;
		}

		public override string Message { get { return _stReason; } }

		private string _stReason;
	}

	public class HMIBuildException : HMIException
	{
		/// <summary>
		/// The source position defaults to 0.
		/// </summary>
		public HMIBuildException(string stReason) 
			: this(stReason, 0)
		{
		}

		public HMIBuildException(string stReason, long lSourcePosition) 
			: base(stReason)
		{
			_lSourcePosition = lSourcePosition;
		}

		public long SourcePosition { get { return _lSourcePosition; } }

		private long _lSourcePosition;
	}

	public class HMIBuildFatalException : HMIException
	{
		public HMIBuildFatalException(string stReason)
			: base("Internal Error: " + stReason) 
		{
		}
	}

	public class HMICancelException : HMIException
	{
		public HMICancelException(bool bSilent)
			: base("") 
		{
			_bSilent = bSilent;
		}

		public bool Silent { get { return _bSilent; } }

		/// <summary>
		/// The fixed cancelled text replaces the empty reason given to the base.
		/// </summary>
		public override string Message { get { return HMIMessages.CancelledByUser; } }

		private bool _bSilent;
	}

	public class HMIBuildErrorsException : HMICancelException
	{
		/// <summary>
		/// Always silent.
		/// </summary>
		public HMIBuildErrorsException()
			: base(true)
		{}

	}
}
