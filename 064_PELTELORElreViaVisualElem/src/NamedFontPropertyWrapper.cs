using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualStyles;

using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Wraps FontDescription objects.
	/// </summary>
	public class NamedFontPropertyWrapper : IPropertyViewObjectWrapper2
	{
		#region Constructors

		/// <summary>
		/// Pairs a font with a template color that is kept separately, because the property view
		/// edits font and color as two members. The list must hold at least one entry; conversion
		/// throws otherwise.
		/// </summary>
		public NamedFontPropertyWrapper(ArrayList al, IVisualizationStyle style)
		{
			if (style == null)
				throw new ArgumentNullException("style");

			// The style must be set before ArrayListObject, because converting a named font looks
			// it up in the style.
			_style = style;
			ArrayListObject = al;
			// After the list is assigned, exactly one of the two font fields is set. The template
			// color starts as that font's own color.
			if (_namedFont != null)
			{
				_templateColor = _namedFont.Color;
			}
			else
			{
				_templateColor = _explicitFont.Color;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Provides a mechanism for transporting the template color from a
		/// a <see cref="FontDescriptionNamedColorPropertyWrapper"/> to the
		/// <see cref="NamedFontPropertyWrapper"/>.
		/// This method has to be called once the color has been changed.
		/// </summary>
		/// <param name="fontWrapper">Color wrapper to perform the notification.<see langword="null"/> is not allowed.</param>
		public void NotifyFontColorChanged(FontDescriptionNamedColorPropertyWrapper fontWrapper)
		{
			if (fontWrapper == null)
				throw new ArgumentNullException("fontWrapper");

			// Only the template is updated here. The new color takes effect the next time a font
			// is converted into an array list.
			_templateColor = fontWrapper.ColorAsStored;
		}

		/// <summary>
		/// Either returns <see cref="INamedFontDescription"/> or <see cref="IFontDescription"/> wrapped
		/// by the current object.
		/// </summary>
		public IFontDescription FontAsStored
		{
			get
			{
				if (_namedFont != null)
					return _namedFont;
				return _explicitFont;
			}
		}

		#endregion

		#region IPropertyViewObjectWrapper2 Members

		/// <summary>
		/// <see cref="INamedFontDescription"/> or <see cref="IFontDescription"/>.
		/// </summary>
		public bool IsAllowedValueObject(object value)
		{
			return value is INamedFontDescription || value is IFontDescription;
		}

		#endregion

		#region IPropertyViewObjectWrapper Members

		public System.Collections.ArrayList ArrayListObject
		{
			set
			{
				_objectList = value;
				// Converting at once keeps the two font fields in step with the list.
				AssignStandardObject(ConvertToStandardObject(value));
			}
			get
			{
				return _objectList;
			}
		}

		public object StandardObject
		{
			set
			{
				AssignStandardObject(value);
				// The font is assigned before conversion. The conversion then uses the template
				// color, not the font's own color.
				_objectList = ConvertToArrayObject(value);
			}

			get
			{
				if (_namedFont != null)
					return _namedFont;

				return _explicitFont;
			}
		}

		/// <summary>
		/// Converts the content of the supplied <see cref="ArrayList"/> into either a
		/// <see cref="INamedFontDescription"/> or <see cref="IFontDescription"/> object.
		/// 
		/// <para>There are several cases where the <paramref name="arrayObject"/> may have been
		/// changed outside the wrapper leading to a new type. In this case the wrapper
		/// acts gracefully by updating its underlying state. This will imply that the returned
		/// <see cref="IFontDescription.Color"/> might get lost.</para>
		/// </summary>
		/// <returns>Either an <see cref="INamedFontDescription"/> or an <see cref="IFontDescription"/> object.</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			if (arrayObject == null)
				throw new ArgumentNullException("arrayObject");

			if (arrayObject.Count < 1)
				throw new ArgumentException("ArrayList with at least one entry expected", "arrayObject");

			// A list recognized as a font configuration takes precedence over the type checks on
			// its first entry.
			if (FontArrayListHelper.IsArrayListFontConfiguration(arrayObject))
			{
				return FontArrayListHelper.CreateFontDescription(arrayObject);
			}
			else if (arrayObject[0] is INamedFontDescription)
			{
				// here the font is quite well known, however instead of transporting
				// the named font as such we have to convert it into an IVisualizationStyleFont
				// object.
				INamedFontDescription namedFont = (INamedFontDescription)arrayObject[0];
				IVisualizationStyleEntry font;
				// A named font is resolved only when the style has an entry of type StyleFont
				// under its identifier. Otherwise the named font is returned unchanged.
				if (_style.TryGetEntry(namedFont.Identifier, out font) &&
					font.Type == VisualizationStyleEntryType.StyleFont)
				{
					IVisualizationStyleFont styleFont = (IVisualizationStyleFont)font.Value;
					// The named font's own color is kept.
					return new NamedStyleFont(font, namedFont.Color);
				}
				else
					return namedFont;
			}
			else if (arrayObject[0] is IFontDescription)
				return arrayObject[0];
			else
				return FontDescription.DefaultFont;
		}

		/// <summary>
		/// Converts the supplied <see cref="INamedFontDescription"/> or <see cref="IFontDescription"/>
		/// object into an <see cref="ArrayList"/> object.
		/// 
		/// <para>If <paramref name="standardObject"/> is neither of <see cref="INamedFontDescription"/>
		/// or <see cref="IFontDescription"/> the result is the default font.</para>
		/// </summary>
		/// <param name="standardObject"><see cref="INamedFontDescription"/> or <see cref="IFontDescription"/>.
		/// <see langword="null"/> is not allowed.</param>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			ArrayList result = new ArrayList();
			INamedFontDescription namedFont = standardObject as INamedFontDescription;
			if (namedFont != null)
			{
				// The named check comes first, so an object that is also an IFontDescription keeps
				// its name. In both branches the color is replaced by the template color.
				result.Add(new NamedStyleFont(namedFont, _templateColor));
			}
			else
			{
				IFontDescription font = standardObject as IFontDescription;
				if (font != null)
				{
					result.Add(new FontDescription(font, _templateColor));
				}
				else
				{
					// For other types the helper's default-font list is returned directly, without
					// the template color.
					return FontArrayListHelper.CreateArrayListFont(FontDescription.DefaultFont);
				}
			}
			return result;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Distributes the supplied <see cref="INamedFontDescription"/> or <see cref="IFontDescription"/>
		/// object to the <see cref="_namedFont"/> or <see cref="_explicitFont"/> field.
		/// </summary>
		private void AssignStandardObject(object stdobject)
		{
			// Anything that is not a named font goes to the explicit field. A non-null object of
			// another type throws InvalidCastException.
			if (stdobject is INamedFontDescription)
			{
				_namedFont = (INamedFontDescription)stdobject;
				_explicitFont = null;
			}
			else
			{
				System.Diagnostics.Debug.Assert(stdobject is IFontDescription, "stdobject is IFontDescription");
				_explicitFont = (IFontDescription)stdobject;
				_namedFont = null;
			}
		}

		#endregion

		#region Fields

		private IVisualizationStyle _style;
		private ArrayList _objectList;
		private IFontDescription _explicitFont;
		private INamedFontDescription _namedFont;

		/// <summary>
		/// Defines the color of the font in case the font configuration provided by
		/// the user does not contain a color. This is necessary because of the propertyview's
		/// data structure containing the font and color as two seperate members -
		/// while the <see cref="IFontDescription"/> needs to have the different pieces
		/// transfered as a single object.
		/// This field is updated by <see cref="FontDescriptionNamedColorPropertyWrapper"/>.
		/// </summary>
		private object _templateColor;

		#endregion
	}
}
