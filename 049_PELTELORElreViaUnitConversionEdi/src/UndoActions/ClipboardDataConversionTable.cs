/*
 * Holds the array of conversions placed on the clipboard. For storage it is exposed as an object
 * array through ConversionsToStore: the getter copies the typed array into a new object array, and
 * the setter copies the stored objects back into a typed array.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// The conversions copied to the clipboard (format "ConversionValues"), stored as the archive
	/// stores objects.
	/// </summary>
	[StorageVersion("3.5.4.0")]
	[TypeGuid("{693C8828-0A69-4127-9915-95C3D669DBB4}")]
	internal class ClipboardDataConversionTable : GenericObject2
	{
		/// <summary>
		/// Stays null after the parameterless constructor until the stored value is set through
		/// ConversionsToStore.
		/// </summary>
		private IUnitConversionBase[] _conversions;

		[DefaultSerialization("Conversions")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.4.0")]
		private object[] ConversionsToStore
		{
			get
			{
				object[] result = new object[this._conversions.Length];
				Array.Copy(this._conversions, result, this._conversions.Length);
				return result;
			}
			set
			{
				// Array.Copy throws InvalidCastException if any stored element is not an
				// IUnitConversionBase.
				this._conversions = new IUnitConversionBase[value.Length];
				Array.Copy(value, this._conversions, value.Length);
			}
		}

		public ClipboardDataConversionTable()
		{
		}

		public ClipboardDataConversionTable(IUnitConversionBase[] conversions)
		{
			if (conversions == null)
				throw new ArgumentNullException("conversions");
			// The caller's array is kept as given, not copied.
			this._conversions = conversions;
		}

		public IUnitConversionBase[] Conversions
		{
			get { return this._conversions; }
		}
	}
}
