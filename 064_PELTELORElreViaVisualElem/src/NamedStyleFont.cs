/*
 * Extends FontDescription with a canonical style-entry name and an optional localized name. It can
 * be built from a visualization style font entry, a named font template, or explicit values.
 * Identifier returns the canonical name, and LocalizedName falls back to it when no localized name
 * is set. FallbackValue returns the instance itself rather than a separate font value.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Implements the PELTELOR.ElreVia.VisualElem.INamedStyleFont interface.
	/// </summary>
	[DebuggerDisplay("NamedStyleFontBase {_stCanonicalName}, {_stFontName}, {_iFontSize}")]
	[Core.Objects.StorageVersion("3.4.4.0")]
	[TypeGuid("{9E842EB2-1463-4af2-B605-4FBB17044F94}")]
	public class NamedStyleFont : FontDescription, INamedStyleFont
	{
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("CanonicalName")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected string _stCanonicalName;

		/// <summary>
		/// Unlike _stCanonicalName, this field carries no serialization attributes. When it is
		/// null, LocalizedName returns the canonical name instead.
		/// </summary>
		private string _stLocalizedName;

		public NamedStyleFont()
		{
		}

		/// <summary>
		/// Uses black as the font color.
		/// </summary>
		public NamedStyleFont(IVisualizationStyleEntry fontEntry)
			: this(fontEntry, System.Drawing.Color.Black)
		{
		}

		public NamedStyleFont(IVisualizationStyleEntry fontEntry, object color)
		{
			if (fontEntry == null)
			{
				throw new ArgumentNullException("fontEntry");
			}
			// The type check guards the cast below: only a FontEntry's Value is treated as an
			// IVisualizationStyleFont.
			if (fontEntry.Type != VisualizationStyleEntryType.FontEntry)
			{
				throw new ArgumentException("Unexpected type of style entry", "fontEntry");
			}

			IVisualizationStyleFont vfontStyle = (IVisualizationStyleFont)fontEntry.Value;
			Initialize(vfontStyle.Name, vfontStyle.Size, vfontStyle.Style, color);

			// Set after Initialize, so a null font name throws before any name field is assigned.
			_stCanonicalName = fontEntry.Key;
			_stLocalizedName = fontEntry.LocalizedKey;
		}

		public NamedStyleFont(INamedFontDescription template, object color)
		{
			if (template == null)
				throw new ArgumentNullException("template");

			Initialize(template.Name, template.Size, template.Style, color);
			_stCanonicalName = template.Identifier;
			_stLocalizedName = template.LocalizedName;
		}

		public NamedStyleFont(string stStyleEntryName, string stFontName, int iFontSize,
			System.Drawing.FontStyle fontStyle, object color)
		{
			if (stStyleEntryName == null)
			{
				throw new ArgumentNullException("stStyleEntryName");
			}
			Initialize(stFontName, iFontSize, fontStyle, color);
			_stCanonicalName = stStyleEntryName;
			// Explicit construction has no separate localized name, so the entry name serves as
			// both.
			_stLocalizedName = stStyleEntryName;
		}

		#region INamedStyleFont Members

		public string CanonicalName
		{
			get { return _stCanonicalName; }
		}

		/// <summary>
		/// The font instance itself
		/// </summary>
		public object FallbackValue
		{
			get { return this; }
		}

		/// <summary>
		/// The font color of this instance
		/// </summary>
		public object FontColor
		{
			// Returns either a Color or a NamedStyleColor, as decided by FontDescription.Color.
			get { return Color; }
		}

		#endregion

		#region INamedStyleObject Members

		public string Identifier
		{
			get { return CanonicalName; }
		}

		public string LocalizedName
		{
			get
			{
				if (_stLocalizedName == null)
				{
					return _stCanonicalName;
				}
				return _stLocalizedName;
			}
		}

		#endregion
	}
}
