using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PropertyView;

using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Wraps <see cref="Color"/> objects.
	/// </summary>
	public class NamedColorPropertyWrapper : IPropertyViewObjectWrapper2
	{
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="al">List of objects being any of <see cref="int"/>, <see cref="INamedStyleColor"/>.
		/// The <see cref="ArrayList"/> is not allowed to be <see langword="null"/>.</param>
		/// <param name="style">Visualization style that is used to convert
		/// color names into their values. Not allowed to be <see langword="null"/>.</param>
		public NamedColorPropertyWrapper(ArrayList al, IVisualizationStyle style)
		{
			if (style == null)
				throw new ArgumentNullException("style");

			_style = style;
			// The style must be set before ArrayListObject, because named colors are resolved
			// against it during conversion.
			ArrayListObject = al;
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
				// The null check runs before the list is stored, so a rejected value leaves the
				// previous state intact.
				if (value == null)
					throw new ArgumentNullException("ArrayListObject");

				_objectList = value;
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
				_objectList = ConvertToArrayObject(value);
			}
			get
			{
				if (_namedColor != null)
				{
					return _namedColor;
				}
				else
				{
					return _color;
				}
			}
		}

		private void AssignStandardObject(object obj)
		{
			if (obj is System.Drawing.Color)
			{
				_color = (Color)obj;
				_namedColor = null;
			} 
			else
			{
				// Anything that is not a Color must be a named color array, or the cast throws.
				_namedColor = (object[])obj;
				_color = null;
			}
		}

		/// <summary>
		/// Converts the supplied <paramref name="arrayObject"/> into a <see cref="System.Drawing.Color"/> or a
		/// <see cref="INamedStyleColor"/> object.
		/// 
		/// <para>There are several cases where the <paramref name="arrayObject"/> may have been
		/// changed outside the wrapper leading to a new type. In this case the wrapper
		/// acts gracefully by updating its underlying state.</para>
		/// </summary>
		/// <returns>Either a <see cref="System.Drawing.Color"/> or <see cref="INamedStyleColor"/> object.</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			if (arrayObject == null)
				throw new ArgumentNullException("arrayObject");

			if (arrayObject.Count < 1)
				throw new ArgumentException("ArrayList with at least one entry expected", "arrayObject");

			object arrayValue = arrayObject[0];
			// Explicit colors are stored as uint ARGB. In an unchecked context the cast to int
			// keeps the bits. For example, 0xFF0000FF becomes -16776961, which is opaque blue.
			if (arrayValue is uint)
			{
				return Color.FromArgb((int)(uint)arrayValue);
			}
			else
			{
				// Any other first entry must be an INamedStyleColor, or the cast throws.
				System.Diagnostics.Debug.Assert(arrayValue is INamedStyleColor, "arrayObject[0] is INamedStyleColor");
				return GetNamedColor((INamedStyleColor)arrayValue, _style);
			}
		}

		/// <summary>
		/// Shared with FontDescriptionNamedColorPropertyWrapper. If the style has a Color entry
		/// under the canonical name, its current value and localized key are used. Otherwise the
		/// original color is used with the canonical name as both key and display name.
		/// </summary>
		public static object[] GetNamedColor(INamedStyleColor color, IVisualizationStyle style)
		{
			Debug.Assert(color != null, "color != null");
			Debug.Assert(style != null, "style != null");

			IVisualizationStyleEntry entry;
			if (style.TryGetEntry(color.CanonicalName, out entry) &&
				entry.Type == VisualizationStyleEntryType.Color)
			{
				return NamedColorHelper.CreateNamedColor((Color)entry.Value, entry.Key, entry.LocalizedKey);
			}
			else
				return NamedColorHelper.CreateNamedColor(color.OriginalColor, color.CanonicalName, color.CanonicalName);
		}

		/// <summary>
		/// Converts the supplied <paramref name="standardObject"/> into an <see cref="ArrayList"/> object.
		/// </summary>
		/// <param name="standardObject">Either a <see cref="System.Drawing.Color"/> or <see cref="INamedStyleColor"/> object.
		/// Not allowed to be <see langword="null"/>.</param>
		/// <returns>An <see cref="ArrayList"/> object containing the given <see cref="Color"/> or <see cref="INamedColor"/> object.</returns>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			if (standardObject == null)
				throw new ArgumentNullException("standardObject");

			ArrayList result = new ArrayList();

			if (standardObject is System.Drawing.Color)
			{
				//explicitly create ARGB value since ToArgb returns int instead of uint
				standardObject = (uint)((Color)standardObject).ToArgb();
			}
			else
			{
				Debug.Assert(NamedColorHelper.IsNamedColor(standardObject), "NamedColorHelper.IsNamedColor(standardObject)");
				//this is kind of hack but we only need to store the canonical name
				//all other information is unimportant. All other places should count for the localized stuff
				object[] o = (object[])standardObject;
				// Only the color and canonical name survive. The localized name is dropped when
				// storing.
				standardObject = new NamedStyleColor(NamedColorHelper.GetColor(o), NamedColorHelper.GetCanonicalName(o));
			}
			result.Add(standardObject);
			return result;
			
		}

		/// <summary>
		/// <see cref="System.Drawing.Color"/> or <see cref="INamedColor"/>.
		/// </summary>
		public bool IsAllowedValueObject(object value)
		{
				return NamedColorHelper.IsNamedColor(value) || value is System.Drawing.Color;
		}

		#endregion

		#region Fields
		private ArrayList _objectList;
		private object[]  _namedColor;
		private Color?    _color;
		private IVisualizationStyle _style;
		#endregion
	}
}
