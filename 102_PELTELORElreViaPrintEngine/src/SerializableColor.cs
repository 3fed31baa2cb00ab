/*
 * Makes a System.Drawing Color and a StringAlignment storable and copyable as GenericObject2
 * objects with attributed private fields. The color is kept as four int channels and rebuilt on
 * read. The alignment is kept as its enum name and parsed back, with Near when parsing fails.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{7A723DDA-3F9A-4ae7-8EE2-83807DC02BAE}")]
	[StorageVersion("3.3.0.0")]
	public class SerializableColor : GenericObject2
	{
		[DefaultSerialization("R")]
		[DefaultDuplication(DuplicationMethod.CopyValue)]
		[StorageVersion("3.3.0.0")]
		private int _r;

		[DefaultSerialization("G")]
		[DefaultDuplication(DuplicationMethod.CopyValue)]
		[StorageVersion("3.3.0.0")]
		private int _g;

		[DefaultSerialization("B")]
		[DefaultDuplication(DuplicationMethod.CopyValue)]
		[StorageVersion("3.3.0.0")]
		private int _b;

		[DefaultSerialization("A")]
		[DefaultDuplication(DuplicationMethod.CopyValue)]
		[StorageVersion("3.3.0.0")]
		private int _a;

		/// <summary>
		/// All channels start at zero, so Color gives fully transparent black unless the fields are
		/// later filled.
		/// </summary>
		public SerializableColor()
		{
		}

		public SerializableColor(Color color)
		{
			this._r = color.R;
			this._g = color.G;
			this._b = color.B;
			this._a = color.A;
		}

		public Color Color
		{
			get
			{
				// FromArgb throws if a stored channel is outside 0 to 255. The Color constructor
				// only stores byte values.
				return Color.FromArgb(this._a, this._r, this._g, this._b);
			}
		}
		
	}

	[TypeGuid("{13692531-2E2D-4ada-B262-2EA3EA44D2DC}")]
	[StorageVersion("3.3.0.0")]
	public class SerializableStringAlignment : GenericObject2
	{
		[DefaultSerialization("StringAlignment")]
		[DefaultDuplication(DuplicationMethod.CopyValue)]
		[StorageVersion("3.3.0.0")]
		private string _stStringAlignment;

		public SerializableStringAlignment()
		{
		}

		public SerializableStringAlignment(StringAlignment stringAlignment)
		{
			// Stores the name, for example "Center". An undefined enum value gives null here.
			_stStringAlignment = Enum.GetName(typeof(StringAlignment), stringAlignment);
		}

		public StringAlignment StringAlignment
		{
			get
			{
				try
				{
					// The parse ignores case, so "center" also reads as Center. Null or unknown
					// text throws and falls to Near.
					return (StringAlignment)Enum.Parse(typeof(StringAlignment), this._stStringAlignment, true);
				}
				catch
				{
					return StringAlignment.Near;
				}
			}
		}
	}

}
