using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.IO;
using System.IO.Compression;
using PELTELOR.ElreVia.VisualStyles.Resources;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Parses visualization style description files
	/// </summary>
	public class StylesParser
	{
		/// <summary>
		/// Initializes a new instance of the StylesParser class
		/// </summary>
		/// <param name="stream">The stream of the style xml</param>
		/// <param name="stLocation">Location of the styel xml used as a reference for images</param>
		/// <exception cref="ArgumentNullException">
		/// If stream or stLocation is null
		/// </exception>
		/// <exception cref="ArgumentException">
		/// If the stream is not readable
		/// </exception>
		public StylesParser(Stream stream, string stLocation)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanRead)
				throw new ArgumentException("Readable Stream required", "stream");
			if (stLocation == null)
				throw new ArgumentNullException("stLocation");
			// Directory against which relative image paths are resolved.
			_stLocation = stLocation;
			// The parser reads the stream but never closes it. The owner disposes it, as the
			// static Parse methods do with their using blocks.
			_str = stream;
		}

		/// <summary>
		/// Parses a visualization style description file and returns a visualization style
		/// instance containing the information from the file. If a parse error
		/// occurs an exception is thrown. This parser does not support the complete
		/// available infomration from the file, it is stripped down to fit the need of
		/// runtime visualization style repository.
		/// </summary>
		/// <param name="stPath">The file to parse</param>
		/// <returns>The visualization style instance</returns>
		/// <exception cref="ArgumentNullException">If stPath is null</exception>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <exception cref="ArgumentException">
		///		If stPath contains illegal chars
		/// </exception>
		/// <exception cref="IOException">
		///		If an IO error occurs reading the file
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///		If the file does not exist</exception>
		/// <remarks>The format of the file is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public static IVisualizationStyle ParseFile(string stPath)
		{
			if (stPath == null)
				throw new ArgumentNullException("stPath");

			using (FileStream fileStyle = File.OpenRead(stPath))
			{
				StylesParser parser = new StylesParser(fileStyle, Path.GetDirectoryName(stPath));
				return parser.ParseStyle();
			}
		}

		/// <summary>
		/// Parses a visualization style description file and returns an identifier;
		/// This is mainly used to implement a fast check, if the file within the source code
		/// control was modified (newer version).
		/// Requires identification inforamtion in the style file to succeed.
		/// This parser does not support the complete
		/// available infomration from the file, it is stripped down to fit the need of
		/// runtime visualization style repository.
		/// </summary>
		/// <param name="stPath">The file to parse</param>
		/// <returns>The identification of the visualization style</returns>
		/// <exception cref="ArgumentNullException">If stPath is null</exception>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <exception cref="ArgumentException">
		///		If stPath contains illegal chars
		/// </exception>
		/// <exception cref="IOException">
		///		If an IO error occurs reading the file
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///		If the file does not exist</exception>
		/// <remarks>The format of the file is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public static IVisualizationStyleIdentification ParseFileIdentOnly(string stPath)
		{
			if (stPath == null)
				throw new ArgumentNullException("stPath");

			using (FileStream fileStyle = File.OpenRead(stPath))
			{
				StylesParser parser = new StylesParser(fileStyle, Path.GetDirectoryName(stPath));
				return parser.ParseIdentOnly();
			}
		}

		/// <summary>
		/// Parses a visualization style description file and returns a data model
		/// for the vide editor;
		/// Requires identification inforamtion in the style file to succeed.
		/// </summary>
		/// <param name="stPath">The file to parse</param>
		/// <returns>The data model</returns>
		/// <exception cref="ArgumentNullException">If stPath is null</exception>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <exception cref="ArgumentException">
		///		If stPath contains illegal chars
		/// </exception>
		/// <exception cref="IOException">
		///		If an IO error occurs reading the file
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///		If the file does not exist</exception>
		/// <remarks>The format of the file is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public static VisualStyles.Editor.StyleDataModel ParseFileToDataModel(string stPath)
		{
			if (stPath == null)
				throw new ArgumentNullException("stPath");

			using (FileStream fileStyle = File.OpenRead(stPath))
			{
				StylesParser parser = new StylesParser(fileStyle, Path.GetDirectoryName(stPath));
				return parser.ParseDataModel();
			}
		}


		/// <summary>
		/// Rewrites each Image element's text through Utilities.NormalizeImageFileName. The whole
		/// document is loaded into memory and returned as a new stream that the caller owns.
		/// </summary>
		internal static Stream ReplaceImagePaths(Stream strStyle)
		{
			ChunkedMemoryStream strResult = new ChunkedMemoryStream();
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the input are not
			// fetched.
			doc.XmlResolver = null;
			doc.Load(strStyle);
			string stImagePath;
			foreach (XmlElement elem in doc.GetElementsByTagName("Image"))
			{
				stImagePath = elem.GetAttribute("name");
				elem.InnerText = Utilities.NormalizeImageFileName(stImagePath, elem.InnerText);
			}
			doc.Save(strResult);
			return strResult;
		}
		
		/// <summary>
		/// Parse the style definition from the input stream. If a parse error
		/// occurs an exception is thrown. This parser does not support the complete
		/// available infomration from the stream, it is stripped down to fit the need of
		/// runtime visualization style repository.
		/// </summary>
		/// <returns>The visualization style instance</returns>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <remarks>The format of the input stream is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public IVisualizationStyle ParseStyle()
		{
			RepositoryStyleParseSink sink = new RepositoryStyleParseSink();
			ParseHelp(sink);
			return sink.StyleResult;
		}

		/// <summary>
		/// Parse the identifier information from the input stream; If a parse error
		/// occurs an exception is thrown. This parser does not support the complete
		/// available infomration from the stream, it is stripped down to fit the need of
		/// runtime visualization style repository.
		/// </summary>
		/// <returns>The visualization style identifier</returns>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <remarks>The format of the input stream is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public IVisualizationStyleIdentification ParseIdentOnly()
		{
			IdentOnlyStyleParseSink sink = new IdentOnlyStyleParseSink();
			ParseHelp(sink);
			return sink.Ident;
		}

		/// <summary>
		/// Parse the visualization style from the input stream; If a parse error
		/// occurs an exception is thrown.
		/// </summary>
		/// <returns>The visualization style data model</returns>
		/// <exception cref="VisualStylesInvalidStyleDefinitionRepositoryException">
		///		If a parse error occurs
		/// </exception>
		/// <remarks>The format of the input stream is expected to follow the
		/// Visualization Style Reference Version 3.5 document.</remarks>
		public VisualStyles.Editor.StyleDataModel ParseDataModel()
		{
			StyleDataModelParseSink sink = new StyleDataModelParseSink();
			ParseHelp(sink);
			return sink.Result;
		}

		/// <summary>
		/// The sink's flags decide what is read: comments, the declared encoding and the style
		/// sections reach only sinks that ask for them.
		/// </summary>
		private void ParseHelp(IStyleParseSink sink)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// With comments ignored, Comment nodes never appear, so sinks that throw from
				// SetComment are never called.
				settings.IgnoreComments = !sink.IncludeComments;
				// Whitespace between elements is dropped, so the text node follows a start tag
				// directly.
				settings.IgnoreWhitespace = true;
				_reader = XmlReader.Create(_str, settings);
				while (_reader.Read())
				{
					// The declaration precedes the root element, so the encoding can reach the
					// sink before any identity exists.
					if (_reader.NodeType == XmlNodeType.XmlDeclaration && sink.IncludeEncoding)
					{
						try
						{
							// An unknown encoding name makes Encoding.GetEncoding throw
							// ArgumentException. It is swallowed and no encoding is reported.
							string stEncoding = _reader.GetAttribute("encoding");
							if (stEncoding != null)
								sink.SetEncoding(Encoding.GetEncoding(stEncoding));
						}
						catch (ArgumentException)
						{
						}
					}
					else if (_reader.NodeType == XmlNodeType.Element)
					{
						// The first element must be the root; anything else fails at once.
						if (_reader.Name != "VisualizationStyle")
							throw CreateException();
						ParseRootElement(sink);
						// Returning here skips the final throw, which is reached only when the
						// input holds no element at all.
						return;
					}
				}
			}
			finally
			{
				// CloseInput keeps its default of false, so closing the reader leaves _str open.
				if (_reader != null)
					_reader.Close();
				_reader = null;
			}
			throw new VisualStylesInvalidStyleDefinitionRepositoryException(Strings.InvalidStylesDefinition);
		}

		private Exception CreateException()
		{
			return CreateException(Strings.InvalidStylesDefinition);
		}

		private Exception CreateException(string stMsg)
		{
			// The cast picks the (string, Exception) overload; a bare null would be ambiguous with
			// the params overload.
			return CreateException(stMsg, (Exception)null);
		}

		private Exception CreateException(string stPattern, params object[] args)
		{
			return CreateException(stPattern, (Exception)null, args);
		}

		private Exception CreateException(string stMsg, Exception ex)
		{
			// Position info is added only while a reader is active; _reader is null once ParseHelp
			// has finished.
			IXmlLineInfo lineInfo = _reader as IXmlLineInfo;
			if (lineInfo != null && lineInfo.HasLineInfo())
				stMsg += " " + string.Format(Strings.PositionInfo, lineInfo.LineNumber, lineInfo.LinePosition);
			if (ex != null)
				return new VisualStylesInvalidStyleDefinitionRepositoryException(stMsg, ex);
			else
				return new VisualStylesInvalidStyleDefinitionRepositoryException(stMsg);
		}

		private Exception CreateException(string stPattern, Exception ex, params object[] args)
		{
			string st = string.Format(stPattern, args);
			return CreateException(st, ex);
		}

		private void ParseRootElement(IStyleParseSink sink)
		{
			// General must come before StyleDefinition. Empty elements are skipped, so an empty
			// General counts as missing.
			bool bSeenGeneral = false;
			IVisualizationStyleIdentification ident = null;
			LocalizationTable localization = null;
			while (_reader.Read())
			{
				if (_reader.NodeType != XmlNodeType.Element || _reader.IsEmptyElement)
					continue;
				if (_reader.Name == "General")
				{
					ParseGeneral(out ident, out localization);
					sink.SetIdentAndLocalization(ident, localization);
					// For the ident-only sink, parsing stops right after General, and the rest of
					// the file is neither read nor validated.
					if (!sink.IncludeStyleContent)
						return;
					bSeenGeneral = true;
				}
				else if (_reader.Name == "StyleDefinition")
				{
					if (!bSeenGeneral)
						throw CreateException();
					ParseStyles(sink);
				}
			}
			// Reached when the root closes without a non-empty General.
			if (ident == null)
				throw new VisualStylesInvalidStyleDefinitionRepositoryException(Strings.InvalidStylesDefinition);
		}

		private void ParseStyles(IStyleParseSink sink)
		{
			// Each section loop consumes its own end tag, so the first end tag seen here is the
			// one that closes StyleDefinition. A non-empty child that is not recognised ends this
			// loop at its own end tag.
			while (_reader.Read() && _reader.NodeType != XmlNodeType.EndElement)
			{
				if (_reader.NodeType != XmlNodeType.Element || _reader.IsEmptyElement)
					continue;
				if (_reader.Name == "Fonts")
				{
					ParseFonts(sink);
				}
				else if (_reader.Name == "Colors")
				{
					ParseColors(sink);
				}
				else if (_reader.Name == "Images")
				{
					ParseImages(sink);
				}
				else if (_reader.Name == "AdditionalStyles")
				{
					ParseElementStyles(sink);
				}
			}
		}

		private void ParseElementStyles(IStyleParseSink sink)
		{
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("AdditionalStyles"))
					return;
				if (CheckForComment(sink))
					continue;
				if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "Value")
				{
					// Name, type and attributes are read while the reader is still on the Value
					// element; reading the value moves it on.
					string stKey = _reader.GetAttribute("name");
					string stType = _reader.GetAttribute("type");
					IEnumerable<string> attributes = ReadStyleEntryAttributes();
					// Only UInt32, Int32 and String are accepted here. A missing name is caught
					// only after the value is read, in AddStyleEntry.
					VisualizationStyleEntryType type = EvaluateTypeString(stType);
					AddStyleEntry(sink, stKey, type, EvaluateTypedValue(type,
						sink.IntegralValuesAsStrings), attributes);
				}
			}
		}

		private IEnumerable<string> ReadStyleEntryAttributes()
		{
			string stAttributes = _reader.GetAttribute("attributes");
			if (string.IsNullOrEmpty(stAttributes))
				return new string[0];
			// Example: "a, b,,c" gives a, b and c. A whitespace-only item, as in "a, ,b", survives
			// the split and becomes an empty string after trimming.
			string[] list = stAttributes.Split(new char[] { ',' },
				StringSplitOptions.RemoveEmptyEntries);
			return Array.ConvertAll<string, string>(list, delegate (string stIn)
			{
				return stIn.Trim();
			});
		}

		private bool HaveToBreakReadLoop(string stEndElem)
		{
			return _reader.NodeType == XmlNodeType.EndElement &&
					_reader.Name == stEndElem;
		}

		private object EvaluateTypedValue(VisualizationStyleEntryType type, bool bIntegralAsString)
		{
			// Numbers are parsed even when kept as text, so an invalid number fails for every
			// sink; the data model keeps the original text.
			string st = ReadCurrentElementString();
			switch (type)
			{
				case VisualizationStyleEntryType.UInt32:
					{
						uint ui = CheckedParseUint(st);
						if (bIntegralAsString)
							return st;
						return ui;
					}
				case VisualizationStyleEntryType.Int32:
					{
						int i = CheckedParseDInt(st);
						if (bIntegralAsString)
							return st;
						return i;
					}
				case VisualizationStyleEntryType.String:
					return st;
			}
			throw CreateException();
		}

		private VisualizationStyleEntryType EvaluateTypeString(string stType)
		{
			if (string.IsNullOrEmpty(stType))
				throw CreateException();
			bool bSuccess;
			VisualizationStyleEntryType type = Utilities.EvaluateTypeString(stType, out bSuccess);
			// Types that Utilities.EvaluateTypeString recognises are still rejected unless they
			// are listed below.
			switch (type)
			{
				case VisualizationStyleEntryType.UInt32:
				case VisualizationStyleEntryType.Int32:
				case VisualizationStyleEntryType.String:
					break;
				default:
					bSuccess = false;
					break;
			}
			if (!bSuccess)
				throw CreateException(Strings.InvalidStyleType, stType);
			return type;
		}

		private void ParseImages(IStyleParseSink sink)
		{
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("Images"))
					return;
				if (CheckForComment(sink))
					continue;
				if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "Image")
				{
					string stName = _reader.GetAttribute("name");
					if (string.IsNullOrEmpty(stName))
						throw CreateException();
					// Read before the path, because reading the path moves the reader off the
					// Image element.
					IEnumerable<string> attributes = ReadStyleEntryAttributes();
					string stPath = ReadCurrentElementString();
					if (string.IsNullOrEmpty(stPath))
						throw CreateException();
					string stFilePath = stPath;
					// A relative path is resolved against the constructor's directory. The entry
					// keeps both the resolved path and the original text.
					if (!Path.IsPathRooted(stPath))
						stFilePath = Path.Combine(_stLocation, stPath);
					if (!(File.Exists(stFilePath)))
						throw CreateException(string.Format(Strings.InvalidFileReference, stPath));
					// The image is loaded once to prove it is readable, then disposed. Any load
					// failure becomes a parse error that names the entry.
					CheckForValidImage(stFilePath, stName);
					VisualizationStyleImage img = new VisualizationStyleImage(stFilePath, stPath);
					AddStyleEntry(sink, stName, VisualizationStyleEntryType.Image, img, attributes);
				}
			}
		}

		private void CheckForValidImage(string stFilePath, string stName)
		{
			Image img = null;
			try
			{
				img = Utilities.LoadImageFromFile(stFilePath);
			}
			catch (Exception ex)
			{
				throw CreateException(Strings.InvalidStyleImage, ex, stName);
			}
			finally
			{
				if (img != null)
					img.Dispose();
			}
		}

		private void ParseColors(IStyleParseSink sink)
		{
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("Colors"))
					return;
				if (CheckForComment(sink))
					continue;
				if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "Color")
				{
					string stName = _reader.GetAttribute("name");
					IEnumerable<string> attributes = ReadStyleEntryAttributes();
					string stValue = ReadCurrentElementString();
					if (string.IsNullOrEmpty(stValue))
						throw CreateException();
					Color c = CheckedColorFromString(stValue);
					AddStyleEntry(sink, stName, VisualizationStyleEntryType.Color, c, attributes);
				}
			}
		}

		private void ParseFonts(IStyleParseSink sink)
		{
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("Fonts"))
					return;
				if (CheckForComment(sink))
					continue;
				// Empty Font elements are skipped without error.
				if (_reader.NodeType == XmlNodeType.Element && !_reader.IsEmptyElement &&
					_reader.Name == "Font")
				{
					// Read here because ParseFont moves the reader through the element's children.
					IEnumerable<string> attributes = ReadStyleEntryAttributes();
					string stKey;
					VisualizationStyleFont value = ParseFont(out stKey);
					AddStyleEntry(sink, stKey, VisualizationStyleEntryType.Font, value, attributes);
				}
			}
		}

		private bool CheckForComment(IStyleParseSink sink)
		{
			if (_reader.NodeType == XmlNodeType.Comment)
			{
				sink.SetComment(_reader.Value);
				return true;
			}
			return false;
		}

		private void AddStyleEntry(IStyleParseSink sink, string stName, VisualizationStyleEntryType type,
			object value, IEnumerable<string> attributes)
		{
			if (string.IsNullOrEmpty(stName))
				throw CreateException();
			sink.AddEntry(stName, type, value, attributes);
			// Clears the pending comment so it attaches only to the entry it precedes. The guard
			// is needed because the other sinks throw from SetComment.
			if (sink.IncludeComments)
				sink.SetComment(null);
		}


		private VisualizationStyleFont ParseFont(out string stName)
		{
			string stFont = null;
			FontStyle style = FontStyle.Regular;
			// -1 marks a missing FontSize, and zero passes this check. FontName and FontSize are
			// required; FontStyle defaults to Regular.
			int size = -1;
			stName = _reader.GetAttribute("name");
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("Font"))
					break;
				if (_reader.NodeType == XmlNodeType.Element)
				{
					if (_reader.Name == "FontName")
					{
						stFont = ReadCurrentElementString();
					}
					else if (_reader.Name == "FontSize")
					{
						string st = ReadCurrentElementString();
						if (!(int.TryParse(st, out size)))
							throw CreateException();
					}
					else if (_reader.Name == "FontStyle")
					{
						style = ParseFontStyle(ReadCurrentElementString());
					}
				}
			}
			if (stFont == null || size < 0)
				throw CreateException();
			return new VisualizationStyleFont(stFont, size, style);
		}

		private uint CheckedParseUint(string stValue)
		{
			uint dest;
			if (!(ValueParser.ParseUDint(stValue, out dest)))
				throw CreateException();
			return dest;
		}

		private int CheckedParseDInt(string stValue)
		{
			int dest;
			if (!(ValueParser.ParseDInt(stValue, out dest)))
				throw CreateException();
			return dest;
		}

		private Color CheckedColorFromString(string stValue)
		{
			uint ui = CheckedParseUint(stValue);
			return ColorFromUInt(ui);
		}

		private Color ColorFromUInt(uint ui)
		{
			// Alpha is always forced to 255, so every color is opaque whatever its top byte:
			// 0x00FF0000 becomes 0xFFFF0000, and 0x80123456 becomes 0xFF123456.
			ui |= 0xFF000000U;
			// FromArgb reads the int's bits as ARGB, so the negative value after the cast is
			// expected.
			return Color.FromArgb((int)ui);
		}

		private FontStyle ParseFontStyle(string st)
		{
			FontStyle style = FontStyle.Regular;
			// Example: "Bold, Underline" gives Bold | Underline. Matching ignores case and
			// surrounding spaces. Any other word fails, including the empty part left by a
			// trailing comma.
			string[] parts = st.Split(new char[] { ',' });
			foreach (string part in parts)
			{
				if (part.Trim().Equals("bold", StringComparison.OrdinalIgnoreCase))
					style |= FontStyle.Bold;
				else if (part.Trim().Equals("italic", StringComparison.OrdinalIgnoreCase))
					style |= FontStyle.Italic;
				else if (part.Trim().Equals("strikeout", StringComparison.OrdinalIgnoreCase))
					style |= FontStyle.Strikeout;
				else if (part.Trim().Equals("underline", StringComparison.OrdinalIgnoreCase))
					style |= FontStyle.Underline;
				else if (!(part.Trim().Equals("regular", StringComparison.OrdinalIgnoreCase)))
					throw CreateException();
			}
			return style;
		}

		private void ParseGeneral(out IVisualizationStyleIdentification ident, out LocalizationTable localization)
		{
			localization = new LocalizationTable();
			ident = null;
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("General"))
					break;
				// Strings should come before StyleInfo, because the localized name and company are
				// looked up in the table as it stands when StyleInfo is parsed.
				if (_reader.NodeType == XmlNodeType.Element && !_reader.IsEmptyElement)
				{
					if (_reader.Name == "Strings")
					{
						ParseLocalization(localization);
					}
					else if (_reader.Name == "StyleInfo")
					{
						ParseStyleInfo(out ident, localization);
					}
				}
			}
			if (ident == null)
				throw CreateException();
		}

		private void ParseStyleInfo(out IVisualizationStyleIdentification ident, LocalizationTable localization)
		{
			string stName = null;
			string stCompany = null;
			Version version = null;
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("StyleInfo"))
					break;
				if (_reader.NodeType == XmlNodeType.Element)
				{
					if (_reader.Name == "Name")
					{
						stName = ReadCurrentElementString();
					}
					else if (_reader.Name == "Company")
					{
						stCompany = ReadCurrentElementString();
					}
					else if (_reader.Name == "Version")
					{
						try
						{
							// Version needs at least major.minor, e.g. "3.5". Text such as "3" or
							// non-numeric text fails and is wrapped with the position.
							version = new Version(ReadCurrentElementString());
						}
						catch (Exception Exception)
						{
							throw CreateException(Strings.InvalidStylesDefinition, Exception);
						}
					}
				}
			}
			// Name, Company and Version are all required. A repeated element overwrites the
			// earlier value.
			if (stName == null || stCompany == null || version == null)
				throw CreateException();
			string stLocalizedName = localization.GetLocalizedTextForCurrentCulture(stName);
			string stLocalizedCompany = localization.GetLocalizedTextForCurrentCulture(stCompany);
			ident = new VisualizationStyleIdentification(stName, stCompany, version, stLocalizedName,
				stLocalizedCompany);
		}

		private void ParseLocalization(LocalizationTable localization)
		{
			LocalizationLanguage currLang = null;
			while (_reader.Read())
			{
				if (HaveToBreakReadLoop("Strings"))
					return;
				if (_reader.NodeType != XmlNodeType.Element || _reader.IsEmptyElement)
					continue;
				if (_reader.Name == "Language")
				{
					string stCultureShortcut = _reader.GetAttribute("lang");
					if (string.IsNullOrEmpty(stCultureShortcut))
						throw CreateException();
					currLang = localization.AddLanguage(stCultureShortcut);
				}
				else if (_reader.Name == "String")
				{
					// A String belongs to the most recent Language, and one that comes before any
					// Language fails. Empty Language elements are skipped and leave the current
					// language unchanged.
					if (currLang == null)
						throw CreateException();
					ParseLanguageText(currLang);
				}
			}
		}

		private void ParseLanguageText(LocalizationLanguage lang)
		{
			string stIdentifier = _reader.GetAttribute("identifier");
			// Only a missing identifier fails; an empty one is accepted.
			if (stIdentifier == null)
				throw CreateException();
			lang.AddText(stIdentifier, ReadCurrentElementString());
		}

		private string ReadCurrentElementString()
		{
			// Leaves the reader on the text node. The caller's next Read lands on the element's
			// end tag, which matches none of the section end names.
			_reader.Read();
			// An empty element fails here, as does one whose content starts with CDATA or, for
			// comment-keeping sinks, with a comment.
			if (_reader.NodeType != XmlNodeType.Text)
				throw CreateException();
			return _reader.Value;
		}

		private Stream _str;
		private string _stLocation;

		private XmlReader _reader;
	}
}
