/*
 * Describes the command-line arguments the program accepts: two options, profile and culture, and
 * one switch, noUI. Each is unique and optional, has no alias, and takes its help text from the
 * resources.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Main
{
	#region ElreViaOptionProfile
	internal class ElreViaOptionProfile : ICommandLineOptionDescription
	{
		#region ICommandLineDescription Members

		public bool Unique
		{
			get { return true; }
		}

		public string CmdName
		{
			get { return "profile"; }
		}

		public string CmdDescription
		{
			get { return Properties.Resources.ElreViaOptionProfile_Description; }
		}

		public bool Mandatory
		{
			get { return false; }
		}

		public string AliasFor
		{
			get { return String.Empty; }
		}

		public string DefaultValue
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// The empty body accepts every value for this option.
		/// </summary>
		public void Check(string value)
		{
		}

		#endregion

	}
	#endregion

	#region ElreViaOptionCulture
	class ElreViaOptionCulture : ICommandLineOptionDescription
	{
		#region ICommandLineDescription Members

		public bool Unique
		{
			get { return true; }
		}

		public string CmdName
		{
			get { return "culture"; }
		}

		public string CmdDescription
		{
			get { return Properties.Resources.ElreViaOptionCulture_Description; }
		}

		public bool Mandatory
		{
			get { return false; }
		}

		public string AliasFor
		{
			get { return String.Empty; }
		}

		public string DefaultValue
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// As with profile, every culture value is accepted.
		/// </summary>
		public void Check(string value)
		{
		}

		#endregion

	}

	#endregion

	#region ElreViaSwitchNoUI
	/// <summary>
	/// Unlike the two options, this switch implements ICommandLineSwitchDescription and defines
	/// neither DefaultValue nor Check.
	/// </summary>
	class ElreViaSwitchNoUI : ICommandLineSwitchDescription
	{
		#region ICommandLineDescription Members

		public bool Unique
		{
			get { return true; }
		}

		public string CmdName
		{
			get { return "noUI"; }
		}

		public string CmdDescription
		{
			get { return Properties.Resources.ElreViaSwitchNoUI_Description; }
		}

		public bool Mandatory
		{
			get { return false; }
		}

		public string AliasFor
		{
			get { return String.Empty; }
		}
		#endregion
	}
	#endregion
}
