using System;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Der UserId-Tag fuer den Benutzermanager.
	/// </summary>
	[TypeGuid("{47CD0D52-F43C-4BB2-96DF-1C4FA267BE97}")]
	[StorageVersion("3.5.2.0")]
	public class UserManagementTag : IUserManagementTag
	{
		/// <summary>
		/// Standardkonstruktor
		/// </summary>
		public UserManagementTag()
		{
		}
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="Owner">Die Guid des Besitzers.</param>
		public UserManagementTag(Guid Owner)
		{
			// The parameterless constructor leaves the owner as Guid.Empty, and only this overload
			// sets it.
			this._ownerGuid = Owner;
		}
		/// <summary>
		/// Guid des Besitzers.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersion("3.5.2.0")]
		[DefaultSerialization("OwnerGuid")]
		private Guid _ownerGuid = Guid.Empty;
		/// <summary>
		/// Guid des Besitzers.
		/// </summary>
		public Guid OwnerGuid { 
			get { return _ownerGuid; }
			set { _ownerGuid = value; } 
		}
	}
}
