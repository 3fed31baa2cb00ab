using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// The class OpenEditControlWithFlagsCommand represents the command that opens a editcontrol in the targetvisualisation for onlinechange, which is used with a password.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+OpenEditControlWithFlags"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{3B864E4B-8E62-409d-B6A1-FA415D8D7521}")]
	public class OpenEditControlWithFlagsCommand : OpenEditControlCommand
	{
		private bool _bPassword;
		
		#region constructors
		/// <summary>
		/// create new openeditcontrolcommand for comfortable EditBox with password also
		/// </summary>
		public OpenEditControlWithFlagsCommand()
		{
		}
		public OpenEditControlWithFlagsCommand(ReadHelper rh) : base(rh)
		{
			// This flags word follows everything the base constructor reads, so base(rh) must run
			// first. Only bit 0 is used, and it selects password masking.
			ushort usFlags = rh.ReadWord();

			this._bPassword = (usFlags & 1) == 1;
		}
		#endregion constructors

		protected override char PasswordChar 
		{
			get
			{
				// '\0' from the base means the TextBox shows the text unmasked.
				return this._bPassword ? '*' : base.PasswordChar;
			}
		}
	}
} // namespace
