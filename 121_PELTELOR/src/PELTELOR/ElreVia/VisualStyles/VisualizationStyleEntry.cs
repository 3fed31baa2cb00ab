using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Represents a visualization style entry; Style entries specify substitutions
	/// for default property values of visualization style elements.
	///	See <example>
	///		<code>
	///			VisualizationStyleEntry entry = 
	///					new VisualizationStyleEntry("ButtonStyle.ButtonBack", null,
	///						VisualizationStyleEntryType.Color, Color.Blue, new string[0]);
	///		</code>
	/// </example>
	/// </summary>
	[DebuggerDisplay("StyleEntry {_stKey}: {_value}")]
	public class VisualizationStyleEntry : IVisualizationStyleEntry
	{
		/// <summary>
		/// Initializes a new instance of the VisualizationStyleEntry class;
		/// </summary>
		/// <param name="stKey">The style key; Must not be null</param>
		/// <param name="type">The style entry type</param>
		/// <param name="value">The value of the style entry; Must not be null and
		/// must be of the type specified by the 'type' parameter</param>
		/// <param name="stLocalizedKey">
		/// The localized style key; Can be null, which means, that key is used.
		/// </param>
		/// <param name="attributes">A collection of string attributes for this style entry; may be empty but not null;</param>
		/// <exception cref="ArgumentNullException">
		/// If key or value is null</exception>
		/// <exception cref="VisualStylesException">If value is of the wrong type; see type parameter for type information</exception>
		public VisualizationStyleEntry(string stKey, string stLocalizedKey,
			VisualizationStyleEntryType type, object value, IEnumerable<string> attributes)
		{
			// All three arguments are checked before the type check, so a null value gives
			// ArgumentNullException rather than a type mismatch.
			if (stKey == null)
				throw new ArgumentNullException("stKey");
			if (value == null)
				throw new ArgumentNullException("value");
			if (attributes == null)
				throw new ArgumentNullException("attributes");
			CheckValueType(type, value);
			_stKey = stKey;
			// Both a null and an empty localized key fall back to the key.
			if (string.IsNullOrEmpty(stLocalizedKey))
				_stLocalizedKey = _stKey;
			else
				_stLocalizedKey = stLocalizedKey;
			_type = type;
			_value = value;
			// Attributes are kept only as dictionary keys. Duplicates, including ones that differ
			// only in case, collapse into one. A null item in the sequence makes the dictionary
			// throw ArgumentNullException.
			foreach (string stAttribute in attributes)
				_dictAttributes[stAttribute] = null;
		}

		#region IVisualizationStyleEntry Members

		/// <summary>
		/// Gets the style entry key
		/// </summary>
		public string Key
		{
			get { return _stKey; }
		}

		/// <summary>
		/// Gets the localized key for the current UI culture. If
		/// the key is not localized, this property returns the same
		/// value as Key;
		/// </summary>
		public string LocalizedKey
		{
			get
			{
				return _stLocalizedKey;
			}
		}

		/// <summary>
		/// Gets the entry value type
		/// </summary>
		public VisualizationStyleEntryType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Gets the entry value
		/// </summary>
		public object Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Returns a value indicating, if the class implementing this interface
		/// supports the given attribute
		/// </summary>
		/// <param name="stAttribute"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">If attribute is null</exception>
		public bool HasAttribute(string stAttribute)
		{
			// The lookup ignores case, so "Bold" matches an attribute stored as "bold".
			if (stAttribute == null)
				throw new ArgumentNullException("stAttribute");
			return _dictAttributes.ContainsKey(stAttribute);
		}

		#endregion

		/// <summary>
		/// The boxed type must match exactly: for UInt32 an int 5 is rejected and only 5u passes.
		/// Entry types not listed here are always rejected.
		/// </summary>
		private static void CheckValueType(VisualizationStyleEntryType type, object value)
		{
			bool bValid;
			switch (type)
			{
				case VisualizationStyleEntryType.Color:
					bValid = value is Color;
					break;
				case VisualizationStyleEntryType.UInt32:
					bValid = value is uint;
					break;
				case VisualizationStyleEntryType.Int32:
					bValid = value is int;
					break;
				case VisualizationStyleEntryType.Font:
					bValid = value is IVisualizationStyleFont;
					break;
				case VisualizationStyleEntryType.Image:
					bValid = value is IVisualizationStyleImage;
					break;
				case VisualizationStyleEntryType.String:
					bValid = value is string;
					break;
				default:
					bValid = false;
					break;
			}
			if (!bValid)
				throw new VisualStylesException(
					string.Format("Unexpected type of styleentryvalue: Found <{0}>, expected <{1}>", value.GetType(), type));
		}
		private string _stKey;
		private string _stLocalizedKey;
		private VisualizationStyleEntryType _type;
		private object _value;
		/// <summary>
		/// OrdinalIgnoreCase makes attribute names case-insensitive. The stored values are always
		/// null.
		/// </summary>
		private Dictionary<string, object> _dictAttributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
	}
}
