using System.Diagnostics;
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Represents a style entry denoting a font with its properties;
	/// See <example>
	///		<code>
	///			IVisualizationStyleFont ifont = 
	///				new VisualizationStyleFont("MyFont", 30, FontStyle.Bold | FontStyle.Underline);
	///		</code>
	/// </example>
	/// </summary>
	[DebuggerDisplay("StyleFont: {_stName}, {_size}, ...")]
	public class VisualizationStyleFont : IVisualizationStyleFont
	{
		/// <summary>
		/// Initializes a new instance of the VisualizationStyleFont class
		/// </summary>
		/// <param name="stName">The font name</param>
		/// <param name="size">The font size</param>
		/// <param name="style">The font style</param>
		/// <exception cref="ArgumentNullException">If name is null</exception>
		/// <exception cref="ArgumentException">If name is empty</exception>
		public VisualizationStyleFont(string stName, int size, FontStyle style)
		{
			// Only the name is validated; size and style are stored unchecked.
			if (stName == null)
				throw new ArgumentNullException("stName");
			if (stName == string.Empty)
				throw new ArgumentException("stName");
			_stName = stName;
			_size = size;
			_style = style;
		}

		#region IVisualizationStyleFont Members

		/// <summary>
		/// The name of the font
		/// </summary>
		public string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// The size of the font
		/// </summary>
		public int Size
		{
			get { return _size; }
		}

		/// <summary>
		/// The style of the font
		/// </summary>
		public FontStyle Style
		{
			get { return _style; }
		}

		/// <summary>
		/// Creates a font object according to the properties of this instance
		/// </summary>
		/// <returns></returns>
		public Font CreateFont()
		{
			// The size is taken as pixels, not points. The Font constructor rejects a size that is
			// not above zero, so a bad size shows up here rather than at construction. Each call
			// returns a new Font that the caller must dispose.
			return new Font(_stName, _size, Style, GraphicsUnit.Pixel);
		}

		#endregion

		private string _stName;
		private int _size;
		private FontStyle _style;
	}
}
