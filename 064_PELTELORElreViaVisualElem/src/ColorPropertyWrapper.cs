using System;
using System.Collections;
using PELTELOR.ElreVia.PropertyView;
using System.Drawing;

using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Class wrapping the propertyview <see cref="Color"/> object.
	/// Because the property editor always treats the <see cref="Color.A"/> value as -1, even
	/// in case of hexadecimal notation being used we need to circumvent this problem.
	/// The <see cref="ColorPropertyWrapper"/> consequently transforms ARGB encoded
	/// numbers into <see cref="uint"/> - making sure the alpha value is always honored.
	/// </summary>
	public class ColorPropertyWrapper : IPropertyViewObjectWrapper
	{
		#region Constructors

		public ColorPropertyWrapper(ArrayList objectList)
		{
			_objectList = objectList;
			// The list must have at least one entry, or indexing throws.
			_color = (Color)ConvertToStandardObject(_objectList);
		}

		#endregion
		#region IPropertyViewObjectWrapper Members

		public System.Collections.ArrayList ArrayListObject
		{
			set
			{
				_objectList = value;
				_color = (Color)ConvertToStandardObject(_objectList);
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
				// _color must be assigned before ConvertToArrayObject, because that method reads
				// the field, not its argument.
				_color = (Color)value;
				_objectList = ConvertToArrayObject(_color);
			}
			get
			{
				return _color;
			}
		}

		/// <summary>
		/// Converts the supplied <see cref="ArrayList"/> into a <see cref="System.Drawing.Color"/>.
		/// </summary>
		/// <param name="arrayObject">Array list representing the color.</param>
		/// <returns><see cref="System.Drawing.Color"/>.</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// A null first entry gives 0, which is transparent black. An empty string gives
			// UInt32.MaxValue, which is opaque white.
			object o = arrayObject[0];
			uint val = 0;
			if(o != null)
			{
				if(o is string && String.IsNullOrEmpty((string)o))
				{
				  	val = UInt32.MaxValue;
				}
				else if (o is INamedStyleColor)
				{
					// A named color is shown by its fallback value.
					val = (uint)((INamedStyleColor)o).FallbackValue;	  
				}
				else
				{
				  	// Unboxing requires a boxed uint. A boxed int or any other type throws
				  	// InvalidCastException.
				  	val = (uint)o;
				}		
			}
            // The unchecked cast keeps the alpha bits. For example, 0x80FF0000 gives red with
            // alpha 128.
            return System.Drawing.Color.FromArgb((int)val);
		}

		/// <summary>
		/// Converts the supplied <see cref="System.Drawing.Color"/> into a <see cref="ArrayList"/>
		/// </summary>
		/// <param name="standardObject">Color that shall be converted into an <see cref="ArrayList"/></param>
		/// <returns><see cref="ArrayList"/> containing a hexadecimal color representation.</returns>
		public System.Collections.ArrayList ConvertToArrayObject(object standardObject)
		{
			ArrayList array = new ArrayList();
			int argb = _color.ToArgb();
			// Stored as uint so the alpha byte is kept, matching what ConvertToStandardObject
			// reads back.
			array.Add((uint)argb);
			return array;
		}

		#endregion
		#region Fields
		private ArrayList _objectList;
		private Color _color; 
		#endregion
	}
}
