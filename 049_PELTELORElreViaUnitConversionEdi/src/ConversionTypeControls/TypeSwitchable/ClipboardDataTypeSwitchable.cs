using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
	/// <summary>
	/// holds an array of ISwitchableTypeEntry to be used for the clipboard
	/// </summary>
	[StorageVersion("3.5.4.0")]
	[TypeGuid("{33222F98-2399-45C0-8E4C-A8C51A1CC36B}")]
	internal class ClipboardDataTypeSwitchable : GenericObject2
	{
		/// <summary>
		/// Serialization key under which the entries are stored.
		/// </summary>
		public const string KeyWord = "SwitchableEntries";

		private ISwitchableTypeEntry[] _entries;

		/// <summary>
		/// Exposes the entries as object[] for storage. The setter copies them back into a typed
		/// array, and Array.Copy throws InvalidCastException for an element that is not an
		/// ISwitchableTypeEntry. The getter needs entries set by the constructor or the setter.
		/// </summary>
		[DefaultSerialization(KeyWord)]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.4.0")]
		private object[] SwitchableEntriesToStore
		{
			get
			{
				// yes i know this looks ugly, must hack around the framework :-(
				object[] result = new object[this._entries.Length];
				Array.Copy(this._entries, result, this._entries.Length);

				return result;
			}
			set
			{
				this._entries = new ISwitchableTypeEntry[value.Length];
				Array.Copy(value, this._entries, value.Length);
			}
		}

		/// <summary>
		/// Leaves the entries null until the setter fills them.
		/// </summary>
		public ClipboardDataTypeSwitchable()
		{

		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="entries">array of ISwitchableTypeEntry</param>
		public ClipboardDataTypeSwitchable(ISwitchableTypeEntry[] entries)
		{
			if (entries == null) throw new ArgumentNullException("entries");
			// The caller's array is kept, not copied, and Entries returns that same array.
			this._entries = entries;
		}


		/// <summary>
		/// returns the ISwitchableTypeEntry[]
		/// </summary>
		public ISwitchableTypeEntry[] Entries
		{
			get { return this._entries; }
		}
	}
}
