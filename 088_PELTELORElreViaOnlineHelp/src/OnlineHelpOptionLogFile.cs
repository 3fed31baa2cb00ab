using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineHelp
{
	/// <summary>
	/// Describes the "onlinehelplogfile" command-line option. Common.StartOnlineHelp reads the
	/// option under this name and passes a non-empty value to the help viewer as --logfile.
	/// </summary>
	[TypeGuid("A6295473-8692-4820-A0B1-E85654F0E3EA")]
	internal class OnlineHelpOptionLogFile : ICommandLineOptionDescription
	{
		#region ICommandLineOptionDescription Members

		/// <summary>
		/// Determines if this option can only be specified once
		/// </summary>
		public bool Unique
		{
			get { return true; }
		}

		/// <summary>
		/// The command name.
		/// </summary>
		public string CmdName
		{
			// This name must stay equal to the string passed to GetOption and GetOptionValue in
			// Common.StartOnlineHelp, or the log file is never forwarded.
			get { return "onlinehelplogfile"; }
		}

		/// <summary>
		/// The command description.
		/// </summary>
		public string CmdDescription
		{
			get { return Properties.Resources.OnlineHelpOptionLogFile_Description; }
		}

		/// <summary>
		/// Determines if the command option is mandatory.
		/// </summary>
		public bool Mandatory
		{
			get { return false; }
		}

		/// <summary>
		/// The alias name of another command. 
		/// If empty, this command will be processed by a writeable command line.
		/// </summary>
		public string AliasFor
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The default opion if not option value is specified.
		/// If the DefaultValue is empty, then a command line option must be specified explicitly.
		/// </summary>
		public string DefaultValue
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// This function is called, if the command is specified on the command line.
		/// </summary>
		/// <param name="value">The provided value</param>
		public void Check(string value)
		{
		}

		#endregion
	}
}
