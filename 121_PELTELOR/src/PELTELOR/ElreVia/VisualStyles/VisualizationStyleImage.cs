using System;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Represents a style entry denoting an image file;
	/// Use this class to provide a user defined image for
	/// image style entry of a custom style.
	/// See <example>
	///		<code><![CDATA[
	///			IVisualizationStyleImage iimage =
	///				new VisualizationStyleImage(@"C:\Images\MyImage.bmp", @"MyImage.bmp");
	///		]]></code>
	/// </example>
	/// </summary>
	[DebuggerDisplay("StyleImage: {_stAbsolutePath}")]
	public class VisualizationStyleImage : IVisualizationStyleImage
	{
		/// <summary>
		/// Initializes a new instance of the VisualizationsytleImage class
		/// </summary>
		/// <param name="stAbsolutePath">
		/// The path to the image file. Supported image formats: BMP, PNG and GIF.
		/// </param>
		/// <param name="stRelativePath">
		/// The path to the image file as given in the style definition.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// If stAbsolutePath is null</exception>
		public VisualizationStyleImage(string stAbsolutePath, string stRelativePath)
		{
			// Only the absolute path is required. The relative path may be null and is kept as it
			// appeared in the style definition.
			if (stAbsolutePath == null)
				throw new ArgumentNullException("stAbsolutePath");
			_stAbsolutePath = stAbsolutePath;
			_stRelativePath = stRelativePath;
		}

		#region IVisualizationStyleImage implementation

		/// <summary>
		/// The image file path. Might be null or a stale path for images not loaded from
		/// a file or Image pool.
		/// </summary>
		public string ImageFilePath
		{
			get { return _stAbsolutePath; }
		}

		/// <summary>
		/// Creates the image
		/// </summary>
		/// <returns>The new image</returns>
		/// <exception cref="ArgumentException">
		/// If the file type is not a supported image type
		/// </exception>
		/// <exception cref="OutOfMemoryException">
		/// If the image file is not a valid image file
		/// </exception>
		/// <exception cref="ExternalException">
		/// A generic error occurred while creating the image
		/// </exception>
		public Image CreateImage()
		{
			// Reads from disk on every call, so each call returns a new Image the caller must
			// dispose. A file changed after parsing affects only later calls.
			return Utilities.LoadImageFromFile(_stAbsolutePath);
		}

		#endregion

		/// <summary>
		/// Null when the caller supplied none.
		/// </summary>
		internal string RelativePath { get { return _stRelativePath; } }

		private string _stAbsolutePath;
		private string _stRelativePath;

	}
}
