using System;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// A tokenizer (scanner) for gsd files.
	/// </summary>
	internal class GsdScanner
	{
		/// <summary>
		/// _stLine is null once the reader is exhausted. _nLineOffset equal to _stLine.Length means
		/// the line is used up. _nLineCount counts every line read, including skipped blank ones,
		/// so it gives the 1-based line number.
		/// </summary>
		private string _stLine;
		private int _nLineOffset;
		private int _nLineCount;
		private TextReader _reader;
		private static readonly char[] visibleStringDelimiters = { '\"', '\\' };
		/// <summary>
		/// Characters ReadString accepts besides name characters and space. ';' is in the list, so
		/// inside ReadString it counts as text and does not start a comment. Tab, quotes and
		/// backslash are not in the list, so they end the string.
		/// </summary>
		char[] _otherChars = { '+', '*', '/', '<', '>', '(', ')', '[', ']', '{', '}', '!', '$', '%', '&', '?', '´', '^', '|', '=', '#', ';', ',', ':', '`' };
		
		/// <summary>
		/// Constructor of the scanner. Before scanning data the scanner position is set to the
		/// start of the text.
		/// Creates a new object of type GsdScanner.
		/// </summary>
		/// <param name="reader">Handle to a text reader</param>
		internal GsdScanner(TextReader reader)
		{
			// set reader
			_reader = reader;
			// reset line counter
			_nLineCount = 0;
			// Throws GsdException when no start delimiter is found. Otherwise the scanner stands
			// at the first line after the delimiter.
			SkipToStartDelim();
		}

		/// <summary>
		/// Returns the next token in the input. If <b>bSkipWhitespace</b> is
		/// true then this function will skip leading whitespace characters.
		/// <p>
		/// All alphanumeric characters, including the underscore, are accumulated into a keyword
		/// string and returned as the next token. Other special characters are not accumulated
		/// into strings; instead <b>NextToken()</b> returns single Symbol-tokens.</p>
		/// </summary>
		/// <param name="bSkipWhitespace">Flag for skipping leading whitespace</param>
		/// <returns>The next token; a GsdEndOfFileException is thrown when the end of source was reached</returns>
		internal GsdToken NextToken(bool bSkipWhitespace)
		{
			return NextToken(bSkipWhitespace, false);
		}

		/// <summary>
		/// Returns the next token in the input.
		/// <p>
		/// All alphanumeric characters, including the underscore, are accumulated into a keyword
		/// string and returned as the next token. Single special characters, excluding the dash,
		/// are returned as tokens.</p>
		/// </summary>
		/// <param name="bSkipWhitespace">flag for skipping leading whitespace</param>
		/// <param name="bDashAsSymbol">flag defining if dash is treated as symbol</param>
		/// <returns>The next token; a GsdEndOfFileException is thrown when the end of source was reached</returns>
		internal GsdToken NextToken(bool bSkipWhitespace, bool bDashAsSymbol)
		{
			// 'move' cursor to next text block (skip whitespace)
			if (bSkipWhitespace)
			{
				SkipWhitespace();
			}
			if (_stLine == null)
			{
				throw new GsdEndOfFileException();
			}

			// get actual text (in actual line) delimited by offset
			if (_nLineOffset == _stLine.Length)
			{
				// Each line end is reported once, and the scanner is already on the next line when
				// EndOfLine is returned.
				GotoNextLine();
				return GsdToken.EndOfLine;
			}

			// what kind of tokens we need
			char c = _stLine[_nLineOffset];
			if (IsAtWhitespace()) return GetWhitespaceToken();
			if (c == ';')
			{
				GotoNextLine();
				return GsdToken.EndOfLine;
			}
			if (IsNameChar(c, bDashAsSymbol)) return GetKeywordToken(bDashAsSymbol);

			_nLineOffset++;

			// return token
			return new GsdToken(c.ToString(), GsdTokenType.Symbol);  // token which only contains the found character
		}

		/// <summary>
		/// Positions the scanner at the next token that is not a whitespace.
		/// <p>
		/// Returns the next non-whitespace token in the input.</p>
		/// <p>
		/// Whitespace is defined as spaces, tabs and comments. Each line in the
		/// text is handled separately, therefore multiline comments are not
		/// allowed and throw an exception. Trailing comments are allowed.
		/// Empty lines are skipped.</p>
		/// </summary>
		internal void SkipWhitespace()
		{
			while (_stLine != null && _nLineOffset != _stLine.Length)
			{
				switch (_stLine[_nLineOffset])
				{
					case ' ':
					case '\t':
						_nLineOffset++;
						break;

					case ';':
                        _nLineOffset = _stLine.Length;  // ignore comment and go to end of line
						return;
					// A backslash may be followed only by whitespace or a comment, and the next
					// line then continues this one. Anything else after it throws an invalid line
					// error.
					case '\\':
						_nLineOffset++;
						SkipWhitespace();
						if (_nLineOffset != _stLine.Length)
                            throw CreateErrorInvalidLine(CurrentLine);
                        // skip rest of line, everithing is ok or empty line
						GotoNextLine();
						break;
					default:
						return;
				}
			}
		}

		internal void SkipLine()
		{
			GotoNextLine();
		}

		/// <summary>
		/// Reads a single symbol (one character) from the input.
		/// <p>
		/// Raises an error if the symbol returned was not
		/// the one we expected.</p>
		/// </summary>
		/// <param name="bSkipWhitespace">Flag indicating whether leading whitespace should be skipped or not</param>
		/// <param name="stSymbol">Expected symbol</param>
		internal void ReadSymbol(bool bSkipWhitespace, string stSymbol)
		{
			bool dashAsSymbol = false;
			// A dash is part of a keyword unless requested as a symbol.
			if (stSymbol.Equals("-"))
				dashAsSymbol = true;
			GsdToken token = NextToken(bSkipWhitespace, dashAsSymbol);
			if ((token.TokenType != GsdTokenType.Symbol) || (!token.String.Equals(stSymbol)))
			{
				throw CreateErrorSymbol(token, stSymbol);
			}
		}

		/// <summary>
		/// Reads a string from the input up to the next occurrence of "'"
		/// (single quote) or newline, whichever comes first. The ending quote
		/// is not part of the returned string and is also not consumed by
		/// the reader.
		/// <p>
		/// <b>The first single quote must have been consumed by the caller.</b></p>
		/// <p>
		/// Returns the string.</p>
		/// </summary>
		internal string ReadString()
		{
			// Needs a current line. The text ends at the first character IsStringCharOrSpace
			// rejects, and that character is left unread; an empty result throws.
			int nFirstOffset = _nLineOffset;

			while (_nLineOffset < _stLine.Length)
			{
				if (!IsStringCharOrSpace(_stLine[_nLineOffset]))
				{
					break;
				}
				_nLineOffset++;
			}

			if (nFirstOffset == _nLineOffset)
			{
				throw CreateErrorInvalidLine(CurrentLine);
			}
			return _stLine.Substring(nFirstOffset, _nLineOffset - nFirstOffset);
		}

		/// <summary>
		/// Reads a visible string from the input up to the next occurrence of
		/// a closing double quote, eventually skipping a preceeding closing quote
		/// The closing double quote is not consumed by the scanner.
		/// <p>
		/// The first double quote must have been consumed by the caller.</p>
		/// <p>
		/// Returns the string.</p>
		/// </summary>
		/// <param name="bSkipWhitespace">Flag indicating whether leading whitespace should be skipped or not</param>
		/// <returns>Parsed string</returns>
		internal string ReadVisibleString(bool bSkipWhitespace)
		{
			char c; string st = null;
			// Errors report this line, where the string began, even when the string spans several
			// lines.
			int nFirstLine = CurrentLine;

			// The opening quote is read here, so the caller must not consume it. The closing quote
			// is consumed before returning.
			ReadSymbol(bSkipWhitespace, "\"");
			int nFirstOffset = _nLineOffset;

			// is only needed in case of multi line string
			string stOld = null;

			while (_stLine != null && _nLineOffset < _stLine.Length)
			{
				int offset = _stLine.IndexOfAny(visibleStringDelimiters, _nLineOffset, _stLine.Length - _nLineOffset);
				if (offset >= 0)
				{
					_nLineOffset = offset;
					switch (_stLine[_nLineOffset])
					{
						case '"':
							st = _stLine.Substring(nFirstOffset, _nLineOffset - nFirstOffset);
							_nLineOffset++;
							return stOld == null ? st : stOld + st; 

						case '\\':
							// A backslash inside a line does not escape anything, so a quote right
							// after it still ends the string. At line end, the text so far is kept
							// and reading continues from column 0 of the next line, with no
							// separator added.
							_nLineOffset++;
							if (_nLineOffset == _stLine.Length)
							{
								st = _stLine.Substring(nFirstOffset, _nLineOffset - nFirstOffset);
								stOld = stOld == null ? st : stOld + st;
								GotoNextLine();
								nFirstOffset = 0;
							}
							break;
					}
				}
				else
					throw CreateErrorVisibleString(nFirstLine);
			}
			throw CreateErrorVisibleString(nFirstLine);
		}

		/// <summary>
		/// Reads an octet string from the input.
		/// <p>
		/// Returns a byte array containing the octets.</p>
		/// </summary>
		internal byte[] ReadOctetString()
		{
			System.Collections.Generic.List<byte> octets = new System.Collections.Generic.List<byte>();
			long nValue;

			// Example: "0x01,2 3" gives {1, 2, 3}. Commas or whitespace separate values, hex is
			// accepted, and each value must be 0 to 255. Any other character ends the list and is
			// left unread.
			while (_nLineOffset < _stLine.Length)
			{
				nValue = ReadNumber(true);
				if (nValue < 0 || nValue > 255)
				{
					throw CreateErrorNumericRange(nValue, 0, 255);
				}
				octets.Add((byte)nValue);
				SkipWhitespace();

				/*
				 * Unless there are no more whitespaces or digits
				 * on the line, we require a comma to separate the
				 * octets.
				 */
				if (_nLineOffset < _stLine.Length && !IsDecChar(_stLine[_nLineOffset]))
				{
					if (_stLine[_nLineOffset] != ',')
                        break;
					_nLineOffset++;
				}
			}
			return octets.ToArray();
		}

		/// <summary>
		/// Reads an optional sequence of inline comments from the input and
		/// returns when it comes across any other characters
		/// before the end of line.
		/// <p>
		/// Returns no value.</p>
		/// </summary>
		internal void ReadEndOfLine(bool bSkipWhitespace)
		{
			// Spaces, tabs and a trailing comment are skipped, then the next line is loaded. Any
			// other character ends the method with the scanner still on that character.
			while (_nLineOffset != _stLine.Length)
			{
				switch (_stLine[_nLineOffset])
				{
					case ' ':
					case '\t':
						_nLineOffset++;
						break;
					case ';':
						_nLineOffset = _stLine.Length;
						break;
					case '\\':
						// possible line break if line-end follows
						if (_stLine.TrimEnd().Length == _nLineOffset + 1)
							// if so, continue with next line
							GotoNextLine();
						else
							return;
				    break;
					default:
						return;
				}
			}
			// line was empty          
			GotoNextLine();
		}


		/// <summary>
		/// Reads an optionally signed decimal number from the input.
		/// <p>
		/// Returns the number.</p>
		/// </summary>
		internal long ReadNumber(bool bSkipWhitespace)
		{
			long lValue;
			bool bMinus = false;
			// With the dash as a symbol, a leading minus is split off. The digits must follow it
			// directly, because NextToken(false, true) would otherwise return a whitespace token,
			// which is rejected. Example: "-0x10" gives -16.
			GsdToken token = NextToken(bSkipWhitespace, true);

			if (token.TokenType == GsdTokenType.Symbol)
			{
				if (!token.String.Equals("-"))
				{
					throw CreateErrorSymbol(token, "-");
				}
				bMinus = true;
				token = NextToken(false, true);
			}
			if (token.TokenType != GsdTokenType.Keyword)
			{
				throw CreateErrorToken(token, GsdTokenType.Keyword);
			}
			if (!ParseNumber(token.String, out lValue))
			{
				throw CreateErrorNoNumber(token);
			}
			if (bMinus)
			{
				return -lValue;
			}
			else
			{
				return lValue;
			}
		}

		/// <summary>
		/// Reads a boolean value from input.
		/// <p>
		/// Throws an exception if the value is not 0 or 1.</p>
		/// <p>
		/// Returns TRUE for 1 and FALSE for 0.</p>
		/// </summary>
		internal bool ReadBoolean(bool bSkipWhitespace)
		{
			long lValue = ReadNumber(bSkipWhitespace);

			switch (lValue)
			{
				case 0: return false;
				case 1: return true;
				default:
					{
						throw this.CreateErrorNumericRange(lValue, 0, 1);
					}
			}
		}

		/// <summary>
		/// Parses a number from text.
		/// <p>
		/// The text may be prefixed by an optional minus sign.</p>
		/// <p>
		/// The returned long "lValue" can be decimal or hexadecimal. Returns
		/// FALSE if the number could not be converted.</p>
		/// </summary>
		/// <param name="st">String value to parse</param>
		/// <param name="lValue">parsed value</param>
		/// <returns>true if a number could be parsed, false otherwise</returns>
		internal bool ParseNumber(string st, out long lValue)
		{
			bool bHex = false;
			bool bMinus = false;
			int nOffset = 0;

			// create init value
			lValue = long.MinValue;

			if (st.Length == 0)
			{
				return false;
			}

			// read sign
			if (st[nOffset] == '-')
			{
				bMinus = true;
				nOffset++;
				if (nOffset == st.Length)
				{
					return false;
				}
			}

			// check for hex
			if (nOffset + 1 < st.Length && st[nOffset] == '0' && st[nOffset + 1] == 'x')
			{
				bHex = true;
				nOffset += 2;
				if (nOffset == st.Length)
				{
					return false;
				}
			}

			// check for invalid chars
			if (bHex)
			{
				for (int i = nOffset; i < st.Length; i++)
				{
					if (!IsHexChar(st[i]))
					{
						return false;
					}
				}
			}
			else
			{
				for (int i = nOffset; i < st.Length; i++)
				{
					if (!IsDecChar(st[i]))
					{
						return false;
					}
				}
			}
			if (nOffset == st.Length)
			{
				return false;
			}

			// convert the value
			if (bHex)
			{
				// Convert.ToInt64 throws OverflowException for values that do not fit, and this
				// method does not catch it. With base 16, sixteen digits are read as two's
				// complement, so "0xFFFFFFFFFFFFFFFF" gives -1.
				lValue = Convert.ToInt64(st.Substring(nOffset), 16);
			}
			else
			{
				lValue = Convert.ToInt64(st.Substring(nOffset), 10);
			}

			// check sign
			if (bMinus)
			{
				lValue *= -1;
			}

			return true;
		}

		protected GsdToken GetKeywordToken(bool bDashAsSymbol)
		{
			char c;
			int nFirstOffset = _nLineOffset;

			while (_nLineOffset < _stLine.Length)
			{
				c = _stLine[_nLineOffset];
				if (!IsNameChar(c, bDashAsSymbol))
				{
					break;
				}
				_nLineOffset++;
			}

			// create value
			int nLength = _nLineOffset - nFirstOffset;
			string stValue = _stLine.Substring(nFirstOffset, nLength);
			
			// return token
			return new GsdToken(stValue, GsdTokenType.Keyword);
		}

		protected GsdToken GetWhitespaceToken()
		{

			SkipWhitespace();

			// return token
			return GsdToken.Whitespace;
		}

		/// <summary>
		/// Skips lines up to the #start-delimiter in a GSD-File
		/// </summary>
		protected void SkipToStartDelim()
		{
			GsdToken scanToken;
			// "#Profibus_DP"
			string stStart = smartDeviceDescDelimiter;

			GotoNextLine();
			while (_stLine != null)
			{
				// The match ignores leading blanks and case. The line only counts if nothing but
				// whitespace or a comment follows the delimiter; a name character right after it
				// makes the search go on.
				if (_stLine.TrimStart().StartsWith(stStart, StringComparison.CurrentCultureIgnoreCase))
				{
					_nLineOffset = _stLine.Length - _stLine.TrimStart().Length + stStart.Length;
					scanToken = this.NextToken(true, false);
					if (scanToken.TokenType == GsdTokenType.EndOfLine)
					{
						break;
					}
				}
				this.GotoNextLine();
			}
			if (_stLine == null)
			{
				throw new GsdException(GsdErrorID.NO_START_DELIM);
			}
		}

		protected bool IsAtWhitespace()
		{
			char c = _stLine[_nLineOffset];
			
			switch (c)
			{
				case ' ':
				case '\t':
					return true;
				case '\\':
					// test for line-end
					return _stLine.TrimEnd().Length == _nLineOffset + 1;
				default:
					return false;
			}
		}

		protected bool IsNameChar(char c, bool bDashAsSymbol)
		{
			if ((c >= 'a' && c <= 'z') ||
				(c >= 'A' && c <= 'Z') ||
				(c >= '0' && c <= '9') ||
				c == '.' || c == '_' || (c == '-' && !bDashAsSymbol)
				)
			{
				return true;
			}
			return false;
		}

		protected bool IsStringCharOrSpace(char c)
		{
			if (IsNameChar(c, false))
			{
				return true;
			}
			// also accept spaces, which are
			// treated as whitespace by the scanner
			if (c == ' ')
			{
				return true;
			}
			// also accept some special characters 
			if (Array.IndexOf<char>(_otherChars, c) >= 0)
			{
				return true;
			}
			return false;
		}

		protected bool IsWhitespaceChar(char c)
		{
			if (c == ' ' || c == '\t')
			{
				return true;
			}
			return false;
		}

		protected bool IsDecChar(char c)
		{
			if (c >= '0' && c <= '9')
			// 0x30 (48) = '0' and 0x39 (57) = '9'
			{
				return true;
			}
			return false;
		}

		protected bool IsHexChar(char c)
		{
			if (IsDecChar(c))
			{
				return true;
			}
			if ((c >= 'A' && c <= 'F'))
			// 'A' = 0x41 (65) and 'F' = 0x46 (70)
			{
				return true;
			}
			if ((c >= 'a' && c <= 'f'))
			// 'a' = 0x61 (97) and 'f' = 0x66 (102)
			{
				return true;
			}
			return false;
		}

		protected void GotoNextLine()
		{
			// read lines, skipping lines that contain only whitespace
			do
			{
				// Lines made only of whitespace are skipped, but an empty line is returned and
				// yields an EndOfLine token.
				_stLine = _reader.ReadLine();
				if (_stLine != null)
				{
					_nLineCount++;
				}
			} while (!String.IsNullOrEmpty(_stLine) && Char.IsWhiteSpace(_stLine[0]) && _stLine.Trim().Length == 0);
			_nLineOffset = 0;
		}

		#region create exceptions

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorInvalidLine(int currentLine)
		{
			string text = String.Format("Invalid Line: '{0}'", GetTextFragment(LineContent, 80));
			return new GsdException(text) { LineNr = currentLine };
		}

		private string GetTextFragment(string txt, int length)
		{
			if (txt.Length > length)
			{
				return txt.Substring(0, length) + "  ...";
			}
			return txt;
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorNoNumber(GsdToken token)
		{
			string text = String.Format("Invalid number '{0}'", token.String);
			return new GsdException(text) { LineNr = CurrentLine };
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorToken(GsdToken token, GsdTokenType expectedTokenType)
		{
			string text = String.Format("Unexpected Token '{0}'", token.String);
			return new GsdException(text) { LineNr = CurrentLine };
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdNumericRangeException CreateErrorNumericRange(long lValue, long min, long max)
		{
			return new GsdNumericRangeException("Value out of range: " + lValue) { LineNr = CurrentLine };
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorSymbol(GsdToken token, string expectedSymbol)
		{
			string text = String.Format("Unexpected Symbol '{0}'",token.String);
			return new GsdException(text) { LineNr = CurrentLine, ErrorID = GsdErrorID.INVALID_LINE_N };
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorVisibleString(int nFirstLine)
		{
			return new GsdException("Invalid visible string.") { LineNr = nFirstLine };
		}

		/// <summary>
		/// Creates a properly initialized GsdException.
		/// </summary>
		internal GsdException CreateErrorUnknownKeyword(string stKeyword)
		{
			return new GsdException("Unknown Keyword: \"" + stKeyword + "\"") { LineNr = CurrentLine };
		}

		internal GsdException CreateErrorNoLineStart()
		{
			return new GsdException("Not at start of line") { LineNr = CurrentLine };
		}

		#endregion

		/// <summary>This delimiter indicates gsd files with "smart" device description</summary>
		private const string smartDeviceDescDelimiter = "#Profibus_DP";

		#region Properties

		// read only attributes

		internal bool StartOfLine { get { return (_nLineOffset == 0 || _stLine == null); } }
		internal bool EndOfLine { get { return _nLineOffset == _stLine.Length; } }
		internal bool EndOfFile { get { return _stLine == null; } }
		internal int CurrentLine
		{
			get { return _nLineCount; }
		}
		internal string LineContent
		{
			get { return _stLine; }
		}
		#endregion


	}
}
