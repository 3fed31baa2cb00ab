using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Implements the PELTELOR.ElreVia.VisualElem.INamedStyleColor interface.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("NamedStyleColor {_stCanonicalName}: {_color}")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{FA491DB2-51FF-4bc1-9CD0-CE8C94FF6216}")]
	[Core.Objects.StorageVersion("3.4.4.0")]
	public class NamedStyleColor : GenericObject2, INamedStyleColor
	{
		/// <summary>
		/// Persisted only through SerializeColor as a 32-bit ARGB value.
		/// </summary>
		private System.Drawing.Color _color;

		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("CanonicalName")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		private string _stCanonicalName;

		/// <summary>
		/// Loading restores the ARGB bits only. Color.Red is stored as -65536 and comes back
		/// unnamed, so it no longer equals Color.Red.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Color")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		private int SerializeColor
		{
			get { return _color.ToArgb(); }
			set { _color = System.Drawing.Color.FromArgb(value); }
		}

		/// <summary>
		/// default ctor, e.o. manager
		/// </summary>
		public NamedStyleColor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the NamedStyleColor class.
		/// </summary>
		/// <param name="c">original color</param>
		/// <param name="stCanonicalName">canonical name</param>
		public NamedStyleColor(System.Drawing.Color c, string stCanonicalName)
		{
			// The default constructor leaves the name null for loading; otherwise the name is
			// required.
			if (stCanonicalName == null)
				throw new ArgumentNullException("stCanonicalName");

			_color = c;
			_stCanonicalName = stCanonicalName;
		}

		/// <summary>
		/// The color represented by this instance.
		/// </summary>
		public System.Drawing.Color OriginalColor { get { return _color; } }

		/// <summary>
		/// The uint representation of this color, throug ARGB
		/// </summary>
		public object FallbackValue
		{
			// The same ARGB bits read as uint, e.g. -65536 becomes 4294901760.
			get { return (uint)_color.ToArgb(); }
		}

		/// <summary>
		/// The canonical name, through which this instance was referenced, probably a MRU_ or BTN_ or NRM_ name.
		/// </summary>
		public string CanonicalName
		{
			get { return _stCanonicalName; }
		}
	}
}
