using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Controls.Controls;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Wraps <see cref="IFontDescription.Color"/> objects.
	/// </summary>
	public class FontDescriptionNamedColorPropertyWrapper : IPropertyViewObjectWrapper2
	{
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="al">List of color objects being any of <see cref="int"/>,
		/// <see cref="INamedStyleColor"/>.
		/// The <see cref="ArrayList"/> is not allowed to be <see langword="null"/>.</param>
		public FontDescriptionNamedColorPropertyWrapper(ArrayList al, IVisualizationStyle style) 
		{
			if (al == null)
				throw new ArgumentNullException("al");

			if (style == null)
				throw new ArgumentNullException("style");

			// The font template comes from a single font entry. Any other list shape starts from
			// the default font.
			if (al.Count == 1 && al[0] is IFontDescription)
			{
				_fontTemplate = (IFontDescription)al[0];
			}
			else
			{
				_fontTemplate = FontDescription.DefaultFont;
			}

			// The style must be set before ArrayListObject, because named colors are resolved
			// against it during conversion.
			_style = style;
			ArrayListObject = al;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Provides a mechanism for transporting the current font to the
		/// <see cref="NamedFontPropertyWrapper"/>.
		/// This method has to be called once the font has been changed.
		/// </summary>
		/// <param name="fontWrapper">Font wrapper to perform the notification.<see langword="null"/> is not allowed.</param>
		public void NotifyFontChanged(NamedFontPropertyWrapper fontWrapper)
		{
			if (fontWrapper == null)
				throw new ArgumentNullException("fontWrapper");

			// Later color conversions build their font description on this font.
			_fontTemplate = fontWrapper.FontAsStored;
		}

		/// <summary>
		/// The color as it is expected to be sent back to the wrapper, which can be either of
		/// <see cref="INamedStyleColor"/> or <see cref="System.Drawing.Color"/>.
		/// </summary>
		public object ColorAsStored
		{
			get
			{
				if (_namedColor != null)
				{
					// A new NamedStyleColor holding the color and canonical name, the form
					// NamedFontPropertyWrapper keeps as its template color.
					return new NamedStyleColor(NamedColorHelper.GetColor(_namedColor), NamedColorHelper.GetCanonicalName(_namedColor));
				}
				else
				{
					return _explictColor;
				}
			}
		}

		#endregion

		#region IPropertyViewObjectWrapper2 Members

		/// <summary>
		/// <see cref="System.Drawing.Color"/> or <see cref="INamedColor"/>.
		/// </summary>
		/// <param name="value">Object to be checked. Allowed to be <see langword="null"/>.</param>
		public bool IsAllowedValueObject(object value)
		{
			return value is Color || NamedColorHelper.IsNamedColor(value);
		}

		#endregion

		#region IPropertyViewObjectWrapper Members

		/// <summary>
		/// <see cref="ArrayList"/> is not allowed to be <see langword="null"/>.
		/// </summary>
		public ArrayList ArrayListObject
		{
			set
			{
				_objectList = value;
				AssignStandardObject(ConvertToStandardObject(value));
			}
			get
			{
				return _objectList;
			}
		}

		private void AssignStandardObject(object value)
		{
			// A Color goes to the explicit field. Anything else must be a named color array, or
			// the cast throws.
			if (value is Color)
			{
				_explictColor = (Color)value;
				_namedColor = null;
			}
			else
			{
				_namedColor = (object[])value;
				_explictColor = null;
			}			
		}

		public object StandardObject
		{
			set
			{
				AssignStandardObject(value);
				_objectList = ConvertToArrayObject(value);
			}
			get
			{
				if (_namedColor != null)
				{
					return _namedColor;
				}
				else
					return _explictColor;
			}
		}

		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// Any list other than a single font description yields black.
			if (arrayObject.Count == 1 && (arrayObject[0] is IFontDescription))
			{
				IFontDescription fontDesc = (IFontDescription)arrayObject[0];
				INamedStyleColor wrappedColor = fontDesc.Color  as  INamedStyleColor;
				if (wrappedColor != null)
				{
					// Named colors are resolved against the style, so the current style value and
					// its localized name are shown.
					return NamedColorPropertyWrapper.GetNamedColor(wrappedColor, _style);
				}
				else
				{
					// Unboxing cast; it throws if the font color is neither a named color nor a
					// Color.
					return (Color)fontDesc.Color;
				}
			}
			else
				return Color.Black;
		}

		/// <summary>
		/// Converts the supplied <see cref="System.Drawing.Color"/> or <see cref="INamedColor"/>
		/// object into an <see cref="ArrayList"/> object.
		/// </summary>
		/// <param name="standardObject"><see cref="System.Drawing.Color"/> or <see cref="INamedColor"/>.
		/// <see langword="null"/> is not allowed.</param>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			if (standardObject == null)
				throw new ArgumentNullException("standardObject");

			ArrayList result = new ArrayList();
			if (standardObject is Color)
			{
				// The list stores a whole font description built from the template, not a bare
				// color.
				standardObject = CreateFontDescFromTemplate((Color)standardObject);
			}
			else
			{
				Debug.Assert(NamedColorHelper.IsNamedColor(standardObject), "NamedColorHelper.IsNamedColor(standardObject)");
				object[] o = (object[])standardObject;
				standardObject = CreateFontDescFromTemplate(new NamedStyleColor(NamedColorHelper.GetColor(o), NamedColorHelper.GetCanonicalName(o)));
				
			}
			result.Add(standardObject);
			return result;
		}

		/// <summary>
		/// Converts the supplied <paramref name="newColor"/> into a fully qualified
		/// <see cref="IFontDescription"/> object.
		/// </summary>
		/// <param name="newColor">New color. Either <see cref="INamedStyleColor"/> or <see cref="Color"/>.
		/// Must not be <see langword="null"/>.</param>
		/// <returns>Fully qualified <see cref="IFontDescription"/> object.</returns>
		private IFontDescription CreateFontDescFromTemplate(object newColor)
		{
			// A named template font keeps its name, and only the color changes.
			if (_fontTemplate is INamedFontDescription)
			{
				return new NamedStyleFont((INamedFontDescription)_fontTemplate, newColor);
			}
			else
			{
				return new FontDescription(_fontTemplate, newColor);
			}
		}

		#endregion

		#region Fields

		private ArrayList _objectList;
		private object[] _namedColor;
		private Color? _explictColor;
		private IFontDescription _fontTemplate;
		private IVisualizationStyle _style;

		#endregion
	}
}
