using System;
using System.Drawing;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	/// <summary>
	/// Mutable class controlling attributes of a style entry
	///  Class invariant: Type matches type of value
	/// </summary>
	public class StyleDataEntry
	{
		// Internal id
		private long _lId;
		
		// Name
		private string _stName;

		// Type
		private VisualizationStyleEntryType _type;

		// Value matching type
		private object _value;

		// Optional comment
		private string _stOptComment;

		// Optionally comma separated style attributes
		private string _stAttributes;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="stName">Name of the style entry, e.g. "EditColor"</param>
		/// <param name="type">Type of the style entry, e.g. "Color"</param>
		/// <param name="value">Value of the style entry, type and value must match</param>
		/// <param name="stComment">Optional comment, set to null if no comment</param>
		public StyleDataEntry(string stName, VisualizationStyleEntryType type, object value, string stComment, string stAttributes, long lId)
		{
			if (stName == null)
			{
				throw new ArgumentNullException("stName");
			}

			_stName = stName;
			_type = type;

			// _type is assigned first because CheckValue switches on it.
			CheckValue(value);
			_value = value;

			// The setters turn null into empty, so Comment and Attributes never return null.
			Comment = stComment;
			Attributes = stAttributes;
			_lId = lId;
		}

		/// <summary>
		/// Internal style id
		/// </summary>
		public long Id
		{
			get { return _lId; }
			internal set { _lId = value; }
		}

		/// <summary>
		/// Name of the style entry
		/// </summary>
		public string Name
		{
			get { return _stName; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Name");
				}

				// Only this setter validates the name; the constructor accepts any non-null name.
				Utilities.ValidateStyleNameOrThrow(value, _type);
				_stName = value;
			}
		}

		/// <summary>
		/// Type of the style entry, type of the value must match this type
		/// </summary>
		public VisualizationStyleEntryType Type
		{
			get { return _type; }
			set
			{
				// Prevent changing special types
				if ((_type == VisualizationStyleEntryType.Color && value != VisualizationStyleEntryType.Color) ||
					(_type == VisualizationStyleEntryType.Font && value != VisualizationStyleEntryType.Font) ||
					(_type == VisualizationStyleEntryType.Picture && value != VisualizationStyleEntryType.Picture))
				{
					throw new VisualStylesModificationException(Strings.NoChangeOfSpecialType);
				}

				VisualizationStyleEntryType oldType = _type;
				_type = value;
				try
				{
					CheckValue(_value);
				}
				catch
				{
					_type = oldType;
					throw;
				}
			}
		}

		/// <summary>
		/// Optional comment of this style entry, may be null if no comment is wanted 
		/// </summary>
		public string Comment
		{
			get { return _stOptComment; }
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}
				_stOptComment = value;
			}
		}

		/// <summary>
		/// Value of the style entry
		/// </summary>
		public object Value
		{
			get { return _value; }
			set
			{
				CheckValue(value);
				_value = value;
			}
		}

		/// <summary>
		/// Optional style attributes, comma separated, without whitespaces, may be null to represent no attributes
		/// </summary>
		public string Attributes
		{
			get { return _stAttributes; }
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				_stAttributes = value;
			}
		}

		/// <summary>
		/// Check if value matches with type
		/// </summary>
		/// <param name="value"></param>
		private void CheckValue(object value)
		{
			// Null is never allowed, not even for String; use an empty string.
			if (value == null)
			{
				throw new ArgumentNullException("Value");
			}

			switch (_type)
			{
				case VisualizationStyleEntryType.Color:
					if (!(value is Color))
					{
						throw new VisualStylesInvalidValueException(value.GetType().Name, @"Color");
					}
					break;

				case VisualizationStyleEntryType.Font:
					if (!(value is IVisualizationStyleFont))
					{
						throw new VisualStylesInvalidValueException(value.GetType().Name, @"Font");
					}
					break;

				case VisualizationStyleEntryType.Picture:
					if (!(value is IVisualizationStyleImage))
					{
						throw new VisualStylesInvalidValueException(value.GetType().Name, @"Image");
					}
					break;

				default:
					// DInt, UDint, String and any other type not listed above all hold strings.
					if (!(value is string))
					{
						throw new VisualStylesInvalidValueException(value.GetType().Name, @"string");
					}
					break;
			}
		}
	}
}
