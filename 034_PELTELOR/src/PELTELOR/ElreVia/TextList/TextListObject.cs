/*
 * Holds a table of texts keyed by ID, with a Default column and one column per language. It moves
 * that table between memory, delimited text files, an XML dump and generated IEC code. Rows live
 * in _textList and language names in _languages; BalanceTextListRow, UpdateTextList and
 * AfterDeserialize keep each row's language texts as long as _languages, and rows are linked back
 * to their list. Export escapes cell text with MaskIecString, and Import splits lines on the
 * header's delimiter and rejoins fields cut at masked separators before unmasking.
 * GetLanguageModel emits a function block with FB_Init, FB_Reinit and FB_Exit methods whose bodies
 * register or unregister the text list file, using method GUIDs kept across saves.
 */
namespace PELTELOR.ElreVia.TextList
{
	#region Using directives
	using System;
	using System.IO;
	using System.Xml;
	using System.Text;
	using System.Diagnostics;
	using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Messages;

    using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.PlcLogicObject;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.Controls;
	#endregion

	/// <summary>
	/// The TextListObject implementation.
	/// </summary>
    [StorageVersion("3.3.0.0")]
	[TypeGuid("{2BEF0454-1BD3-412a-AC2C-AF0F31DBC40F}")]
    public class TextListObject : 
        GenericObject2,
        ITextListObject2,
        ITextListObject,
        IFindReplace3,
        IFindReplace2,
        IFindReplace,
        ILanguageModelProvider2,
        ILanguageModelProvider,
        IProjectConverterListener
    {
		#region Private attributes
        /// <summary>
        /// Element and attribute names used only by Dump(XmlWriter): a text-list root, one text
        /// element per row with prefix and id attributes, and a default child; language children
        /// are named after the language itself.
        /// </summary>
        private static readonly string XML_TEXT_LIST = "text-list";
        private static readonly string XML_TEXT = "text";
        private static readonly string XML_PREFIX = "prefix";
        private static readonly string XML_ID = "id";
        private static readonly string XML_DEFAULT = "default";

        /// <summary>
        /// Fixed namespace GUID returned by both Namespace and NamespaceGuid, so every instance
        /// reports the same namespace.
        /// </summary>
        private static readonly Guid GUID_TEXTLISTNAMESPACE = 
            new Guid("{5DE92EEC-F47D-434a-887D-9CDCCEF14326}");

        /// <summary>
        /// Column numbering shared with ContainsText, GetSearchableTextBlocks, GetPositionText and
        /// Replace2: 0 is the ID, 1 is Default, and language i sits at column i + 2.
        /// </summary>
        internal const int COLUMNINDEX_ID = 0;
        internal const int COLUMNINDEX_DEFAULT = 1;

        /// <summary>
        /// Rows of the table, each cast to TextListRow or ITextListRow when read; AddEmptyRow
        /// appends an extra row when none has both an empty ID and an empty Default.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("TextList")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected ArrayList _textList;

        /// <summary>
        /// Language names in column order; position i here matches LanguageTexts[i] of every row,
        /// which is why each change to this list is followed by a row update.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Languages")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected ArrayList _languages;

        /// <summary>
        /// Lets the serializer store _idGen as a string: reading calls StoreToString and writing
        /// restores the generator from that string, so the generator's state survives a save and
        /// load.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("UniqueIdGenerator")]
        [DefaultDuplication(DuplicationMethod.NoAction)]
        private string UniqueIdGeneratorString
        {
            get
            {
                return _idGen.StoreToString();
            }
            set
            {
                _idGen.RestoreFromString(value);
            }
        }
        /// <summary>
        /// Generator handed out through UniqueIdGenerator; it is persisted only through
        /// UniqueIdGeneratorString.
        /// </summary>
        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        /// <summary>
        /// Dump(TextWriter, ...) stores its separator here, and the parameterless Dump(TextWriter)
        /// reuses it, so that overload writes ';' until another separator has been used.
        /// </summary>
        protected char _cSeparator = ';';		// only valid when Import/Export is running
		// in order to transfer an additional parameter through all called functions
		#endregion

		#region Constructor
        /// <summary>
		/// Default constructor.
		/// </summary>
		public TextListObject()
        {
            // A new list starts with no languages and a single row.
            _languages = new ArrayList();
			_textList  = new ArrayList();
            _textList.Add(new TextListRow());

            // Each new instance gets its own GUIDs for the FB_Init, FB_Reinit and FB_Exit method
            // elements that GetLanguageModel writes; AfterDeserialize only replaces them when they
            // are empty, so a loaded list keeps its stored ones.
            _guidInit = System.Guid.NewGuid();
            _guidReInit = System.Guid.NewGuid();
            _guidExitX = System.Guid.NewGuid();
        }
		#endregion

        #region Internal Methods
        /// <summary>
        /// Enforces an update of all guids used for function block names. This is necessary when the text list is renamend.
        /// </summary>
        internal void UpdateGuids()
        {
            // All three are replaced together; GetLanguageModel uses them as the id attribute of
            // the three generated method elements.
            _guidInit = System.Guid.NewGuid();
            _guidReInit = System.Guid.NewGuid();
            _guidExitX = System.Guid.NewGuid();
        }
        #endregion

		#region Import/Export Methods
        /// <summary>
        /// Takes a text containing IEC escape sequences (e.g. $T for tab) as input and returns an unmasked string.
        /// </summary>
        /// <param name="stSource">Source string which might contain IEC escape sequences. Must not be null.</param>
        /// <param name="bWithSeparator">If <c>true</c> masked separator chars will be unmasked, too.</param>
        /// <param name="cSeparator">Separator character to use should bWithSeparator be <c>true</c>.</param>
        /// <returns>Returns the unmasked string.</returns>
        private static string UnmaskIECString(string stSource, bool bWithSeparator, char cSeparator)
        {
            // Walks the source once: an escape consumes '$' plus one code character, any other
            // character is copied. Example: "a$Tb$$" becomes "a", a tab, "b", "$".
            StringBuilder stbResult = new StringBuilder();
            int charIndex = 0;
            while (charIndex < stSource.Length)
            {
                if (stSource[charIndex] == '$')   // masking char found
                {
                    // A '$' at the very end has nothing after it, so the index stays on that '$';
                    // the switch then sees '$', appends one '$' and steps past it, so a trailing
                    // lone '$' survives as '$'.
                    if (charIndex + 1 < stSource.Length)    // does char to mask follow?
                    {
                        charIndex++;
                    }
                    // determine which char to "unmask"
                    char charToMask = stSource[charIndex];

                    // Codes are case-insensitive, and both L and N give a line feed. Here
                    // charIndex points at the code character, and each case increments it once
                    // more to move past it.
                    switch (charToMask)
                    {
                        case 'L':
                        case 'l':
                        case 'N':
                        case 'n':
                            charIndex++;
                            stbResult.Append('\n');
                            break;
                        case 'R':
                        case 'r':
                            charIndex++;
                            stbResult.Append('\r');
                            break;
                        case 'P':
                        case 'p':
                            charIndex++;
                            stbResult.Append('\f');
                            break;
                        case 'T':
                        case 't':
                            charIndex++;
                            stbResult.Append('\t');
                            break;
                        case '$':
                            charIndex++;
                            stbResult.Append('$');
                            break;
                        case '\'':
                            charIndex++;
                            stbResult.Append('\'');
                            break;
                        case '"':
                            charIndex++;
                            stbResult.Append('\"');
                            break;
                        default:    // not a known escape sequence
                            // Example with ';' as separator: "a$;b" gives "a;b" when
                            // bWithSeparator is true. With it false, or for an unknown code such
                            // as "$x", the '$' is kept and the code character is copied on the
                            // next pass, giving "$x".
                            if (bWithSeparator && stSource[charIndex] == cSeparator)
                            {
                                // remove masking + masked cSeparator (is not allowed in IEC char constants)
                                charIndex++;
                                stbResult.Append(cSeparator);
                            }
                            else
                            {
                                // keep the '$', the following char is processed as a normal char
                                stbResult.Append('$');
                            }
                            break;
                    }
                }
                else  //have a normal char, return as is
                {
                    stbResult.Append(stSource[charIndex]);
                    charIndex++;
                }
            }

            return stbResult.ToString();
        }

        /// <summary>
        /// Takes a text as input and masks it such that it could be used as an IEC string literal constant (e.g. '...')
        /// </summary>
        /// <param name="stSource">String to convert. Must not be null.</param>
        /// <param name="bWithSeparator">If <c>true</c> the separator (last param) will be masked, too. Allows for compatibility with CSV files.</param>
        /// <param name="cSeparator">Separator char to use (only used if bWithSeparator is <c>true</c></param>
        /// <returns>Masked copy of the input string.</returns>
        /// <remarks>Uses $$ for $, $' for ', $" for ", $N for \n, $P for \f, $R for \r and $T for \t. $; is used for bWithSeparator - combinations.</remarks>
        private static string MaskIecString(string stSource, bool bWithSeparator, char cSeparator)
        {
            // Inverse of UnmaskIECString for the codes it writes: each special character becomes
            // '$' plus an upper-case code, so unmasking with the same separator settings restores
            // it. Example: "it's 5$" becomes "it$'s 5$$".
            StringBuilder stbResult = new StringBuilder();
            foreach (char c in stSource)
            {
                switch (c)
                {
                    case '\t':
                        stbResult.Append("$T");
                        break;
                    case '\f':
                        stbResult.Append("$P");
                        break;
                    case '\n':
                        stbResult.Append("$N");
                        break;
                    case '\r':
                        stbResult.Append("$R");
                        break;
                    case '\'':
                        stbResult.Append("$\'");
                        break;
                    case '\"':
                        stbResult.Append("$\"");
                        break;
                    case '$':
                        stbResult.Append("$$");
                        break;
                    default:
                        // When the separator is itself a tab, the earlier '\t' case wins, so a tab
                        // in the text is written as $T rather than as a masked separator;
                        // UnmaskIECString turns $T back into a tab.
                        if (bWithSeparator && c == cSeparator)
                        {
                            stbResult.Append('$').Append(cSeparator);   // mask separator
                        }
                        else
                        {
                            if (c < 0x20 & c >= 0)
                            {
                                stbResult.AppendFormat("{0:X2}", c);
                            }
                            else
                            {
                                stbResult.Append(c);
                            }
                        }
                        break;
                }
            }

            return stbResult.ToString();
        }
        #endregion

        #region IGenericObject implementation
        public IMetaObject MetaObject
        {
            // Besides storing the reference, caches the project handle and object GUID that
            // RaiseTextListRowChanged puts into its event arguments; setting null keeps the
            // previously cached values.
            set
            {
                _metaObject = value;
                if (null != _metaObject)
                {
                    _iProjectHandle = _metaObject.ProjectHandle;
                    _gdObject = _metaObject.ObjectGuid;
                }
            }
            get { return _metaObject; }
        }
        #endregion

        #region ITextListObject implementation
        public void Dump(XmlWriter writer)
        {
            // Builds the whole tree in an XmlDocument and writes only its content to the writer at
            // the end, so nothing reaches the writer if building stops part way.
            XmlDocument document = new XmlDocument();

            XmlNode elemTextList = document.CreateElement(XML_TEXT_LIST);
            document.AppendChild(elemTextList);

            for (int i = 0; i < _textList.Count; i++)
            {
                ITextListRow tlRow = (ITextListRow)_textList[i];
                
                XmlNode elemText = document.CreateElement(XML_TEXT);
                elemTextList.AppendChild(elemText);

                XmlAttribute attrPrefix = document.CreateAttribute(XML_PREFIX);
                // Every text element carries the owning object's name as prefix next to its row
                // ID; this reads _metaObject, so the object must be attached to a meta object
                // first.
                attrPrefix.Value = _metaObject.Name;
                elemText.Attributes.Append(attrPrefix);

                XmlAttribute attrId = document.CreateAttribute(XML_ID);
                attrId.Value = tlRow.ID;
                elemText.Attributes.Append(attrId);

                XmlNode elemDefault = document.CreateElement(XML_DEFAULT);
                elemText.AppendChild(elemDefault);
                // Cell text is IEC-masked without separator masking and wrapped in CDATA; line
                // breaks and tabs become $N, $R and $T codes instead of raw characters.
                XmlNode textDefault = document.CreateCDataSection(MaskIecString(tlRow.Default, false, '\0'));

                elemDefault.AppendChild(textDefault);

                IList tlLanguageList = tlRow.LanguageTexts;

                // Stops at the shorter of the row's texts and the language list, so a short row
                // produces fewer language elements and surplus texts are not written. A language
                // named "en" gives an element <en>.
                for (int j = 0; j < tlRow.Count && j < _languages.Count; j++)
                {
                    XmlNode elemLanguage = 
                        document.CreateElement((string)_languages[j]);
                    elemText.AppendChild(elemLanguage);
                    textDefault = 
                        document.CreateCDataSection(
                            MaskIecString((string)tlLanguageList[j], false, '\0'));
                    elemLanguage.AppendChild(textDefault);
                }
            }
            
            document.WriteContentTo(writer);
        }

        public void Dump(TextWriter textwriter, IEnumerable<string> languagesToDump, 
            bool bGlobalExport, bool bGlobalExportOnlyDiff, char cSeparator)
        {
            // Keeps the separator for the parameterless Dump overload.
            _cSeparator = cSeparator;

            // Only a non-global export writes a header, e.g. "Id;Default;en;de" for separator ';'
            // and languages en and de, ended by CR LF.
            if (!bGlobalExport)
            {
                // write header
                textwriter.Write(string.Format("Id{0}Default", cSeparator));
                foreach (string language in languagesToDump)
                {
                    textwriter.Write(cSeparator);
                    textwriter.Write(language);
                }
                textwriter.Write("\r\n");
            }
            
            // Languages are resolved once per call instead of once per cell; names not present in
            // _languages map to -1 and give empty cells.
            Dictionary<string, int> dictLanguage2IndexMapping = 
                BuildLanguages2IndexTable(languagesToDump);
            
            // write texts
            foreach (TextListRow row in _textList)
            {
                // A normal export writes every row. A global export skips empty rows, and with
                // bGlobalExportOnlyDiff also skips rows whose Changed flag is not set.
                if (!bGlobalExport || !bGlobalExportOnlyDiff || row.Changed)
                {
                    // note: don't skip empty rows, import with empty ID will be skipped anyway!
                    if (!bGlobalExport || !row.IsEmpty)
                    {
                        string stId = row.ID;
                        // for GVL textlists, the ID is not exported anyway
                        if (bGlobalExport && this is IGlobalTextListObject)
                        {
                            stId = string.Empty;
                        }
                        if (bGlobalExport)
                        {   // add prefix for any format in case of global export
                            stId = _metaObject.Name + _cSeparator + stId;
                        }
                        // Format arguments are ordered id, default, separator, so the pattern
                        // writes id, separator, default. Texts are masked with separator masking
                        // so a separator inside a text cannot split the cell on import.
                        textwriter.Write(string.Format("{0}{2}{1}", stId, 
                            MaskIecString(row.Default, true, _cSeparator), _cSeparator));
                        foreach (string language in languagesToDump)
                        {
                            textwriter.Write(_cSeparator);
                            int nIdx;
                            bool bFound = dictLanguage2IndexMapping.TryGetValue(language, out nIdx);
                            Debug.Assert(bFound);

                            // nIdx == -1 suggests, that language cannot be found!
                            string stLangText = string.Empty;
                            // A requested language that the list lacks still gets its empty
                            // column, keeping every row aligned with the header.
                            if (nIdx >= 0)
                            {
                                stLangText = MaskIecString((string)row.LanguageTexts[nIdx], 
                                    true, _cSeparator);
                            }
                            textwriter.Write(stLangText);
                        }
                        textwriter.Write("\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Maps each requested language to its index in _languages, comparing case-insensitively,
        /// or to -1 when absent; a repeated request keeps the first mapping. Example: _languages
        /// {"en","de"} and request {"DE","fr"} give DE→1 and fr→-1.
        /// </summary>
        private Dictionary<string, int> BuildLanguages2IndexTable(IEnumerable<string> languages2Dump)
        {
            Debug.Assert(languages2Dump != null);
            // Build Language 2 Index mapping table (-1 for not used languages)
            // avoiding a lot of (linear) string comparisons by using a hash table for the mappings (O(1))
            Dictionary<string, int> dictLanguage2IndexMapping = 
                new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string language in languages2Dump)
            {
                if (!dictLanguage2IndexMapping.ContainsKey(language))
                {
                    bool bFound = false;
                    for (int iLng = 0; iLng < _languages.Count; ++iLng)
                    {
                        if (((string)_languages[iLng]).Equals(language, StringComparison.OrdinalIgnoreCase))
                        {
                            bFound = true;
                            dictLanguage2IndexMapping.Add(language, iLng);
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        dictLanguage2IndexMapping.Add(language, -1);
                    }
                }
            }
            return dictLanguage2IndexMapping;
        }

        /// <summary>
        /// Exports every language of this list in stored order, with a header, using the separator
        /// of the last Dump call (';' initially).
        /// </summary>
        public void Dump(TextWriter textwriter)
        {
            string[] asLangs = new string[_languages.Count];
            _languages.CopyTo(asLangs);
            this.Dump(textwriter, asLangs, false, false, _cSeparator);
        }

        /// <summary>
        /// Decides whether the split that ended this token was a masked separator by counting the
        /// '$' characters at its end: an odd count means the last '$' escaped the separator.
        /// Example: "a$" gives 1 and true, "a$$" gives 2, an escaped dollar, and false. nIndex is
        /// only read.
        /// </summary>
        private bool IsMaskedSeparator(string[] tokens, ref int nIndex)
        {
            string stToken = tokens[nIndex];
            int nPos = stToken.Length;
            int nCount = 0;
            while (nPos > 0 && stToken[nPos - 1] == '$')
            {
                nPos--;
                nCount++;
            }

            if ((nCount % 2) == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Retrieve next token. Unmasks IEC string literals.
        /// </summary>
        /// <param name="tokens">token array</param>
        /// <param name="nIndex">index to next token</param>
        /// <param name="bWithSeparator">If <c>true</c> the separator (last param) will be unmasked, too.</param>
        /// <param name="cSeparator">Separator char to use (only used if bWithSeparator is <c>true</c></param>
        /// <returns>next token from tokens[nIndex] (may be empty string) after incrementing nIndex</returns>
        public string GetNextToken(string[] tokens, ref int nIndex, bool bWithSeparator, char cSeparator)
        {
            // String.Split has already cut the line at every separator, masked ones included;
            // while the current piece ends in a masking '$', the next piece is appended back with
            // the separator between them. Example with ';': pieces "a$" and "b" join to "a$;b",
            // which unmasks to "a;b", and nIndex ends two places further on.
            string stToken = tokens[nIndex];
            if (bWithSeparator && stToken.Length > 0)
            {
                while (tokens.Length > nIndex && IsMaskedSeparator(tokens, ref nIndex))
                {
                    // A masked separator on the last piece has nothing to join, so the loop stops
                    // and the trailing '$' is kept as a literal '$' by UnmaskIECString.
                    if (tokens.Length <= (nIndex + 1))
                        break;
                    ++nIndex;
                    stToken += cSeparator;
                    stToken += tokens[nIndex];
                }
            }
            // nIndex now points past every piece consumed, ready for the caller's next call.
            ++nIndex;
            return UnmaskIECString(stToken, bWithSeparator, cSeparator);
        }

		public void Import(string stText, TextListFileType fileType)
		{
			// Other file types are ignored, and so is text that does not start with "Id" or "ID";
			// only past these checks are the current rows and languages cleared.
			if (fileType == TextListFileType.CSV || fileType == TextListFileType.TAB)
			{
                if (stText.StartsWith("Id") || stText.StartsWith("ID"))
                {
                    _textList.Clear();
                    _languages.Clear();

                    // assume stText has been read from either a CSV file or a tab delimited text file
                    string[] textLines = stText.Split(new char[] { '\r', '\n' });
                    // The delimiter is read from the header instead of being passed in: in
                    // "Id;Default..." or "Id\tDefault..." the character at index 2 follows "Id".
                    char[] seps = { stText[2] }; // third char is delim char

                    // go through lines
                    for (int index = 0; index < textLines.Length; index++)
                    {
                        // Lines were split on CR and LF separately, so a CR LF pair leaves an
                        // empty line between real lines; such a line yields one empty token and is
                        // dropped by the row check below.
                        string[] tokens = textLines[index].Split(seps);
                        // The first line is the header; its columns from index 2 on become the
                        // language list in file order.
                        if (index == 0)
                        {
                            // languages
                            if (tokens.Length > 2)
                            {
                                for (int langIndex = 2; langIndex < tokens.Length; langIndex++)
                                {
                                    _languages.Add(tokens[langIndex]);
                                }
                            }
                        }
                        else
                        {
                            // A row needs an ID and at least one more column; a line with an empty
                            // ID is skipped entirely.
                            if (tokens.Length > 1 && tokens[0].Length > 0)  // skip empty rows
                            {
                                ITextListRow importRow = new TextListRow();
                                // The ID is taken as written, without IEC unmasking; only the
                                // following columns go through UnMaskIfNecessary and GetNextToken.
                                importRow.ID = tokens[0];
                                int i = 1;
                                for (int masked = i; masked < tokens.Length; masked++)
                                {
                                    tokens[masked] = ExcelUtilities.UnMaskIfNecessary(tokens[masked]);
                                }
                                // i starts at column 1 and is advanced by GetNextToken, which may
                                // consume several pieces for one cell when a masked separator was
                                // split.
                                importRow.Default = GetNextToken(tokens, ref i, true, seps[0]);
                                ArrayList language = new ArrayList();
                                while (i < tokens.Length)
                                {
                                    language.Add(GetNextToken(tokens, ref i, true, seps[0]));
                                }
                                // Rows with fewer cells than header languages are padded with
                                // empty texts; rows with more keep the extra texts at this point.
                                while (language.Count < _languages.Count)
                                {
                                    language.Add("");		// fill up with empty languages
                                }
                                importRow.LanguageTexts = language;
                                _textList.Add(importRow);
                            }
                        }
                    }
                    // Global lists get no trailing empty row; AddEmptyRow makes the same check
                    // itself.
                    if ( !(this is GlobalTextListObject) )
                    {
                        AddEmptyRow();		// make sure, that there is at least one empty line
                    }
                }
			}
		}
		#endregion

		#region IHasNamespace Members

        public Guid Namespace
        {
            get { return TextListObject.NamespaceGuid; }
        }

        public static Guid NamespaceGuid
        {
            get { return TextListObject.GUID_TEXTLISTNAMESPACE; }
        }

		#endregion

		#region IAttributeProvider Members

        /// <summary>
        /// Reads the GUID from the TypeGuid attribute on this class by reflection;
        /// typeof(TextListObject) is fixed, so a derived class reports the same value.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                return ((TypeGuidAttribute)
                    (typeof(TextListObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;
            }
        }

		#endregion

        #region ISearchable Members

        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            ArrayList positionList = new ArrayList();
            // Rows whose text count differs from the language count are left out entirely; for the
            // rest, every non-empty cell becomes one entry with its row and column (0 ID, 1
            // Default, 2 and up languages).
            for (int row = 0; row < _textList.Count; ++row)
            {
                TextListRow textRow = (TextListRow)_textList[row];
                if (textRow.Count == _languages.Count)
                {
                    TextPosition pos;
                    // normal text
                    pos = new TextPosition();
                    pos.Text = textRow.ID;
                    pos.Row = row;
                    pos.Column = 0;
                    if (pos.Text.Length > 0) positionList.Add(pos);

                    pos = new TextPosition();
                    pos.Text = textRow.Default;
                    pos.Row = row;
                    pos.Column = 1;
                    if (pos.Text.Length > 0) positionList.Add(pos);

                    ArrayList langs = textRow.LanguageTexts;
                    for (int column = 0; column < langs.Count; ++column)
                    {
                        pos = new TextPosition();
                        pos.Text = (string)langs[column];
                        pos.Row = row;
                        pos.Column = column + 2;
                        if (pos.Text.Length > 0) positionList.Add(pos);
                    }
                }
            }
            // Each block carries the cell text; the cell's position id goes into index 1 of
            // PositionIds while index 0 and both offsets stay zero.
            SearchableTextBlock[] blocks = new SearchableTextBlock[positionList.Count];
            for (int i = 0; i < positionList.Count; i++)
            {
                TextPosition pos = (TextPosition)positionList[i];
                blocks[i] = new SearchableTextBlock();
                blocks[i].Text = pos.Text;
                long[] positionIds = new long[2];
                positionIds[1] = pos.PositionId;
                blocks[i].PositionIds = positionIds;
                blocks[i].PositionOffsets = new int[2];
            }
            return blocks;
        }

        /// <summary>
        /// Forwards to Replace2 and drops any message it returns.
        /// </summary>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            Replace2(nPosition, nLength, stReplacement);
        }

        #endregion

        #region ITextListObject Members

        public int Count
		{
			get { return _textList.Count; }
		}

		public ITextListRow GetTextListRowAt(int nRow)
		{
            if (nRow < _textList.Count)
            {
                return (ITextListRow)_textList[nRow];
            }
            throw new ArgumentOutOfRangeException("nRow");
        }

		/// <summary>
		/// Finds the first row whose ID matches exactly (ordinal, case-sensitive), then the
		/// language whose name matches case-insensitively; an unknown language falls back to
		/// Default and an unknown ID gives an empty string.
		/// </summary>
		public string GetTextFromID(string stID, string stLanguage)
		{
            int nIndex = 0;
			if (ContainsText(stID, 0, out nIndex))
            {
                ITextListRow row = (ITextListRow)_textList[nIndex];
                for (int i = 0; i < _languages.Count; ++i)
                {
                    if (String.Compare((string)_languages[i], stLanguage, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return (string)row.LanguageTexts[i];
                    }
                }
                return row.Default;
            }
            return String.Empty;
		}

		/// <summary>
		/// Same lookup as GetTextFromID, but the row is found by an exact match on its Default
		/// text.
		/// </summary>
		public string GetTextFromDefault(string stDefault, string stLanguage)
		{
            int nIndex = 0;
			if (ContainsText(stDefault, 1, out nIndex))
            {
                ITextListRow row = (ITextListRow)_textList[nIndex];
                for (int i = 0; i < _languages.Count; ++i)
                {
                    if (String.Compare((string)_languages[i], stLanguage, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return (string)row.LanguageTexts[i];
                    }
                }
                return row.Default;
            }
            return String.Empty;
		}

        /// <summary>
        /// A row counts as empty when both ID and Default are null or empty; language texts are not
        /// looked at.
        /// </summary>
        private bool HasEmptyRow()
        {
            for (int i = 0; i < _textList.Count; i++)
            {
                TextListRow row = (TextListRow)_textList[i];
                if (String.IsNullOrEmpty(row.ID) && String.IsNullOrEmpty(row.Default))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends at most one empty row and never for global lists; the new row gets one empty
        /// text per language so it is balanced from the start, and is linked back to this list.
        /// </summary>
        public void AddEmptyRow()
        {
            if (this is GlobalTextListObject || HasEmptyRow())
            {
                return;
            }

            TextListRow newRow = new TextListRow();
            for (int i = 0; i < _languages.Count; i++)
            {
                newRow.LanguageTexts.Add("");		// fill up with empty languages
            }
            _textList.Add(newRow);
            StoreTextListObjectReference(newRow);
        }

        /// <summary>
        /// Removes without adding an empty row back, so the list can end up without one until
        /// AddEmptyRow or AfterDeserialize runs.
        /// </summary>
        public void RemoveRow(int nRow)
        {
            if (nRow < _textList.Count)
            {
                _textList.RemoveAt(nRow);
                return;
            }
            throw new ArgumentOutOfRangeException("nRow");
        }

        /// <summary>
        /// Leaves the language list as it is and adds no empty row.
        /// </summary>
        public void Clear()
        {
            _textList.Clear();
        }

        /// <summary>
        /// nRow may equal Count, which appends. The row is padded or trimmed to the language count
        /// before insertion.
        /// </summary>
        public void InsertRow(ITextListRow row, int nRow)
        {
            if (nRow <= _textList.Count)
            {
                BalanceTextListRow(row);
                _textList.Insert(nRow, row);
                StoreTextListObjectReference(row);
                return;
            }
            throw new ArgumentOutOfRangeException("nRow");
        }

        public void AddRow(ITextListRow row)
        {
            BalanceTextListRow(row);
            _textList.Add(row);
            StoreTextListObjectReference(row);
        }

        /// <summary>
        /// Pads with empty strings or drops texts from the end until the row has exactly one text
        /// per language, then links the row to this list.
        /// </summary>
        private void BalanceTextListRow(ITextListRow row)
        {
            if (row.Count != _languages.Count)
            {
                IList tlLanguageList = row.LanguageTexts;

                // balance text list and language list, do not assert, user might import a broken file!
                if (row.Count < _languages.Count)
                {
                    while (row.Count < _languages.Count)
                        tlLanguageList.Add(String.Empty);
                }
                else
                {
                    while (row.Count > _languages.Count)
                        tlLanguageList.RemoveAt(row.Count - 1);
                }
            }
            StoreTextListObjectReference(row);
        }

        /// <summary>
        /// Returns the smallest non-negative number whose decimal text is not yet an ID: IDs "0",
        /// "1" and "3" give "2". Each candidate costs a full scan of the rows.
        /// </summary>
        public string GetUniqueIDString()
        {
            int nID = 0;
            int nPos;

            while (ContainsText(nID.ToString(), 0, out nPos))
                nID++;

            return nID.ToString();
        }

        public bool ContainsText(string stText, int nColumnIndex, out int nPos)
        {
            return ContainsText(stText, nColumnIndex, out nPos, 0);
        }

        public bool ContainsText(string stText, int nColumnIndex, out int nPos, int nStartIndex)
        {
            return ContainsText(stText, nColumnIndex, out nPos, nStartIndex, false);
        }

        /// <summary>
        /// Returns the first row at or after nStartIndex whose cell in the given column equals
        /// stText, with nPos set to that row, or false with nPos -1. Comparisons are ordinal and
        /// case-sensitive.
        /// </summary>
        public bool ContainsText(string stText, int nColumnIndex, out int nPos, int nStartIndex, bool bIgnoreSpaces)
        {
            bool bTemp = false;
            nPos = -1;

            for (int nIdx = nStartIndex; nIdx < _textList.Count; ++nIdx)
            {
                TextListRow row = (TextListRow)_textList[nIdx];
                if (nColumnIndex == 0)
                {   // search in ID column
                    if (row.ID.Equals(stText))
                    {
                        bTemp = true;
                        nPos = nIdx;
                        break;
                    }
                }
                else if (nColumnIndex == 1)
                {   // search in default column
                    // Only the Default column honours bIgnoreSpaces: both sides are trimmed and
                    // runs of spaces collapsed, so "  a   b " matches "a b". Tabs are left as they
                    // are.
                    if (bIgnoreSpaces)
                    {
                        string stTemp = row.Default.Trim();
                        string stText2 = stText.Trim();

                        while (stTemp.Contains("  "))
                        {
                            stTemp = stTemp.Replace("  ", " ");
                        }
                        while (stText2.Contains("  "))
                        {
                            stText2 = stText2.Replace("  ", " ");
                        }
                        if (stTemp.Equals(stText2))
                        {
                            bTemp = true;
                            nPos = nIdx;
                            break;
                        }
                    }
                    else
                    {
                        if (row.Default.Equals(stText))
                        {
                            bTemp = true;
                            nPos = nIdx;
                            break;
                        }
                    }
                }
                else
                {   // search in language columns
                    // Rows with too few language texts simply do not match.
                    int nLanguageColumnIndex = nColumnIndex - 2;
                    if (row.Count > nLanguageColumnIndex &&
                        ((string)(row.LanguageTexts[nLanguageColumnIndex])).Equals(stText))
                    {
                        bTemp = true;
                        nPos = nIdx;
                        break;
                    }
                }
            }

            return bTemp;
        }

        public void AddLanguage(string stLanguage)
        {
            // Rejects a name already present (exact, case-sensitive match) and the titles of the
            // ID and Default columns, both the fixed spellings and the Strings forms, compared
            // case-insensitively; an accepted name is appended and every row gets an empty text at
            // the end.
            if (!_languages.Contains(stLanguage) &&
                String.Compare(stLanguage, "Default", StringComparison.OrdinalIgnoreCase) != 0 &&
                String.Compare(stLanguage, "Id", StringComparison.OrdinalIgnoreCase) != 0 &&
                String.Compare(stLanguage, Strings.ID, StringComparison.OrdinalIgnoreCase) != 0 &&
                String.Compare(stLanguage, Strings.Default, StringComparison.OrdinalIgnoreCase) != 0
                )
            {
                int nPos = _languages.Count;
                _languages.Add(stLanguage);
                UpdateTextList(nPos);
            }
        }
    
        public void InsertLanguage(string stLanguage, int nColumn)
        {
            // Unlike AddLanguage, reserved column titles are not rejected here; nColumn is passed
            // on as the position where rows get their new empty text.
            if (!_languages.Contains(stLanguage))
            {
                if (_languages.Count >= nColumn)
                {
                    _languages.Insert(nColumn, stLanguage);
                }
                UpdateTextList(nColumn);
            }
        }

        /// <summary>
        /// Removes the first occurrence and drops that column's text from the rows.
        /// </summary>
        public void RemoveLanguage(string stLanguage)
        {
            if (_languages.Contains(stLanguage))
            {
                int nPos = _languages.IndexOf(stLanguage);
                _languages.RemoveAt(nPos);
                UpdateTextList(nPos);
            }
        }
        
        /// <summary>
        /// Hands out the live list; changing it directly, or replacing it through the setter, does
        /// not update the rows.
        /// </summary>
        public ArrayList Languages
        {
            get { return _languages; }
            set { _languages = value; }
        }

        /// <summary>
        /// Brings rows back in step after one language was added, inserted or removed at nPos: a
        /// row one text short gets an empty text appended (nPos at or past its end) or inserted at
        /// nPos, and a row one text long loses the text at nPos. Example: languages {en,de} with fr
        /// inserted at 1 turn {"Hi","Hallo"} into {"Hi","","Hallo"}.
        /// </summary>
        private void UpdateTextList(int nPos)
        {
            for (int i = 0; i < _textList.Count; ++i)
            {
                TextListRow row = (TextListRow)_textList[i];
                ArrayList langText = row.LanguageTexts;

                if (row.Count == _languages.Count)
                {
                    return;
                }
                else if (langText.Count <= (_languages.Count - 1) && nPos >= langText.Count)
                {
                    langText.Add("");
                }
                else if (langText.Count <= (_languages.Count - 1) && nPos < langText.Count)
                {
                    langText.Insert(nPos, "");
                }
                else if (langText.Count == (_languages.Count + 1))
                {
                    langText.RemoveAt(nPos);
                }
                else
                {
                    // A row off by more than one cannot be repaired from a single position, so the
                    // update stops with this exception.
                    throw new InvalidOperationException("The language list is unbalanced!");
                }
            }
        }
        #endregion

        #region IGenericObject Members

        /// <summary>
        /// Fixed size, independent of the content.
        /// </summary>
        public Size Size
        {
            get { return new Size(1280, 1024); }
        }

        public override void AfterDeserialize()
        {
            // After loading, ensures an empty row, pads or trims each row's texts at the end to
            // the language count, links every row to this list, and gives any method GUID that was
            // not stored a fresh value.
            base.AfterDeserialize();
            this.AddEmptyRow();

            for (int i = 0; i < _textList.Count; i++)
            {
                ITextListRow row = (ITextListRow)_textList[i];
                if (row.LanguageTexts.Count != _languages.Count)
                {
                    if (row.LanguageTexts.Count < _languages.Count)
                    {
                        while (row.LanguageTexts.Count < _languages.Count)
                        {
                            row.LanguageTexts.Add(string.Empty);
                        }
                    }
                    else
                    {
                        while (row.LanguageTexts.Count > _languages.Count)
                        {
                            row.LanguageTexts.RemoveAt(row.LanguageTexts.Count - 1);
                        }
                    }
                }
                StoreTextListObjectReference(row);
            }
            // Only empty GUIDs are replaced, so stored method identities stay the same across
            // loads.
            if (_guidInit == System.Guid.Empty)
            {
                _guidInit = System.Guid.NewGuid();
            }
            if (_guidReInit == System.Guid.Empty)
            {
                _guidReInit = System.Guid.NewGuid();
            }
            if (_guidExitX == System.Guid.Empty)
            {
                _guidExitX = System.Guid.NewGuid();
            }
        }

        #endregion

        #region IConvertible implementation

        #region IProjectConverterListener Members

        public void NotifyConverted(IProjectConverter converter, int nProjectHandle)
        {
            // After project conversion, every occurrence of the placeholder ##NEW#LINE## in IDs,
            // defaults and language texts becomes CR LF.
            for (int i = 0; i < _textList.Count; i++)
            {
                ITextListRow row = (ITextListRow)_textList[i];
                row.ID = row.ID.Replace("##NEW#LINE##", "\r\n");
                row.Default = row.Default.Replace("##NEW#LINE##", "\r\n");
                for (int j = 0; j < row.LanguageTexts.Count; j++)
                {
                    row.LanguageTexts[j] = ((string)row.LanguageTexts[j]).Replace("##NEW#LINE##", "\r\n");
                }
            }
        }
        #endregion

        #endregion

        #region IObject Members

        public bool CanRename
        {
            get { return true; }
        }

        public void HandleRenamed()
        { }

        #endregion

        #region INotifyInternalMetaModification Members

        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return null; }
        }

        #endregion

        #region IPositionProvider Members

        public string GetPositionText(long nPosition)
        {
            long lRow;
            short sMetaPos;
            // The position is split into a row-and-column part, which TextPosition turns into Row
            // and Column, and an offset inside the cell that is not used here.
            PositionHelper.SplitPosition(nPosition, out lRow, out sMetaPos);

            TextPosition pos = new TextPosition(lRow);

            if (pos.Row < 0 || pos.Row >= _textList.Count)
            {
                return String.Empty;
            }

            // Result is the column title and row, e.g. "Id:3", "Default:3" or "en:3" for language
            // en; an out-of-range row gives an empty string.
            string stLanguage = "Id";
            if (pos.Column == 1)
            {
                stLanguage = "Default";
            }
            if (pos.Column > 1)
            {
                stLanguage = (string)_languages[pos.Column - 2];
            }
            return string.Format("{0}:{1}", stLanguage, pos.Row);
        }

        #endregion

        #region IPositionView Members

        public string GetContentString(ref long nPosition, ref int Length, bool bWord)
        {
            long lRow;
            short sMetaPos;
            PositionHelper.SplitPosition(nPosition, out lRow, out sMetaPos);

            TextPosition pos = new TextPosition(lRow);

            if (pos.Row < 0 || pos.Row >= _textList.Count)
            {
                return String.Empty;
            }

            TextListRow row = (TextListRow)_textList[pos.Row];

            // Returns the whole text of the addressed cell; Length and bWord are neither used nor
            // changed.
            string stText = row.ID;
            if (pos.Column == 1)
            {
                stText = row.Default;
            }
            if (pos.Column > 1)
            {
                stText = (string)row.LanguageTexts[pos.Column - 2];
            }
            return stText;
        }

        #endregion

        #region IRelationsProvider Members

        /// <summary>
        /// Relationship checks are delegated to the shared Relationships rules; CheckRelationships
        /// also passes this object's runtime type.
        /// </summary>
        public bool AcceptsChildObject(System.Type childObjectType)
        {
            return Relationships.AcceptsChildObject(childObjectType);
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return Relationships.AcceptsParentObject(parentObject);
        }

        /// <summary>
        /// State whether or not a list of child objects are allowed to house in this object.
        /// </summary>
        /// <param name="parentObject">Parent object</param>
        /// <param name="childObjects">List of child objects</param>
        /// <returns>Number of valid objects (positive), value 0 means no restriction at all.</returns>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Relationships.CheckRelationships(parentObject, childObjects, GetType());
        }

        #endregion

        #region INameProvider Members

        public bool CheckName(string stName)
        {
            return CheckIdentifier(stName);
        }

        public static bool CheckIdentifier(string stText)
        {
            // Scans the name with the language model's scanner and accepts it when Match for a
            // Letter token returns a positive value; CheckName uses the same test.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
            Debug.Assert(scanner != null);
            IToken token;
            return scanner.Match(TokenType.Letter, true, out token) > 0;
        }
        #endregion

        #region IIdentificationGenerator Members

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }

        #endregion

        #region ILanguageModelClient Members

        public bool NeedsContextForLanguageModelProvision
        {
            get { return true; }
        }

        #endregion

        #region IFindReplace3 Members

        public IMessage Replace2(long nPosition, int nLength, string stReplacement)
        {
            long lRow;
            short sMetaPos;
            // sMetaPos is the start offset of the match inside the addressed cell text.
            PositionHelper.SplitPosition(nPosition, out lRow, out sMetaPos);

            TextPosition pos = new TextPosition(lRow);

            if (pos.Row < 0 || pos.Row >= _textList.Count)
            {
                // An out-of-range row is reported as an error message rather than thrown; success
                // returns null.
                return new TextListMessage(Strings.InvalidReplacePosition, _metaObject.ProjectHandle, _metaObject.ObjectGuid, nPosition, Severity.Error);
            }

            TextListRow row = (TextListRow)_textList[pos.Row];

            string stText;
            switch (pos.Column)
            {
                case 0:
                    stText = row.ID;
                    break;
                case 1:
                    stText = row.Default;
                    break;
                default:
                    stText = (string)row.LanguageTexts[pos.Column - 2];
                    break;
            }
            // Removes nLength characters at sMetaPos and inserts the replacement there. Example:
            // "Hello" with offset 1, length 3 and "ipp" becomes "Ho", then "Hippo".
            stText = stText.Remove(sMetaPos, nLength);
            stText = stText.Insert(sMetaPos, stReplacement);
            // The edited text goes back into the same cell it was read from.
            switch (pos.Column)
            {
                case 0:
                    row.ID = stText;
                    break;
                case 1:
                    row.Default = stText;
                    break;
                default:
                    row.LanguageTexts[pos.Column - 2] = stText;
                    break;
            }
            return null;
        }

        /// <summary>
        /// Ignores the range and returns blocks for the whole list.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            return GetSearchableTextBlocks();
        }

        #endregion

        #region generating ST code
        #region InitCode
        /// <summary>
        /// Property GUID used in GetLanguageModel to read whether the list is to be downloaded for
        /// visualization.
        /// </summary>
        private static readonly Guid GUID_TEXTLISTPROPERTY = new Guid("{9DB18249-9FCF-4264-A9DE-410A659A36B3}");
        /// <summary>
        /// Names used in generated code: the folder for relative text list paths, the runtime
        /// functions called with the file path, and the function block variable that holds that
        /// path.
        /// </summary>
        protected const string DEFAULT_VISU_DIR = "visu";
        protected const string DYNTEXT_REGISTER_FUNCTION = "DynamicTextRegisterFile";
        protected const string DYNTEXT_UNREGISTER_FUNCTION = "DynamicTextUnRegisterFile";
        protected const string TEXTLISTFILE_VAR = "m_TextListFile";

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GuidInit")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Guid _guidInit = Guid.Empty;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GuidReInit")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Guid _guidReInit = Guid.Empty;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GuidExitX")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Guid _guidExitX = Guid.Empty;

        private void CreateMethod(XmlWriter writer, Guid gdMethod, Guid gdPou, string stName, string stInterface, string stBody)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("id", XmlConvert.ToString(gdMethod));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", MessageGuidPragma + stInterface);
            writer.WriteElementString("body", MessageGuidPragma + stBody);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the pou element for the list itself, identified by the object GUID and named
        /// after the object.
        /// </summary>
        private void CreateFunctionBlock(XmlWriter writer, Guid gdfb, string stName, string stInterface, string stBody)
        {
            writer.WriteStartElement("pou");
            writer.WriteAttributeString("id", XmlConvert.ToString(gdfb));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", MessageGuidPragma + stInterface);
            writer.WriteElementString("body", MessageGuidPragma + stBody);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Create a pragma to set the message-guid, this is important so that generated code may be connected
        /// to this object again after project-conversion.
        /// </summary>
        /// <remarks>this is a string to display an implicit message where this implicit object is declared or implemented</remarks>
        private string MessageGuidPragma
        {
            get
            {
                // Falls back to Guid.Empty when the object has no meta object.
                Guid gdObject = Guid.Empty;
                if (null != _metaObject)
                {
                    gdObject = _metaObject.ObjectGuid;
                }
                return GetMessageGuidPragma(gdObject);
            }
        }

        /// <summary>
        /// Create a pragma to set the message-guid, this is important so that generated code may be connected
        /// to this object again after project-conversion.
        /// </summary>
        /// <remarks>this is a string to display an implicit message where this implicit object is declared or implemented</remarks>
        private static string GetMessageGuidPragma(Guid gdObject)
        {
            // Doubled braces are literal braces in String.Format, giving {messageguid '<guid>'}
            // followed by a line feed.
            return String.Format("{{messageguid '{0}'}}\n", gdObject);
        }

        private string CreateBody(bool bRegister)
        {
            StringWriter result = new StringWriter();
            if (Utilities.CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 3, 0, 20))
            {
                string stTextListPath;
                string stTextListPathRelativ;
                DetermineTextListPaths(out stTextListPath, out stTextListPathRelativ);

                result.WriteLine("{implicit on}");
                result.WriteLine(
                    "{{IF defined(variable:Visu__VisualManager__GVL__0.g_bTransferFilesToPlc)}}\r\n" +
                    "\t{0} := '{1}';\r\n" +
                    "{{ELSE}}\r\n" +
                    "\t{0} := '{2}';\r\n" +
                    "{{END_IF}}\r\n",
                    TEXTLISTFILE_VAR, stTextListPathRelativ, stTextListPath);
                result.WriteLine("{implicit off}");
            }

            // FB_Init and FB_Reinit pass true to register the file, FB_Exit passes false to
            // unregister it; both calls take the path variable.
            if (bRegister)
            {
                result.WriteLine("{0}({1});", DYNTEXT_REGISTER_FUNCTION, TEXTLISTFILE_VAR);
            }
            else
            {
                result.WriteLine("{0}({1});", DYNTEXT_UNREGISTER_FUNCTION, TEXTLISTFILE_VAR);
            }
            return result.ToString();
        }

        #region PlcWinNT PathGenerator Methods
        /// <summary>
        /// Determine both TextList paths
        /// stTextListPath: the global path (e.g. c:\\some\\path\\to\\textlist.txt)
        /// stTextListPathRelativ: the relativ path (e.g. visu/textlist.txt)
        /// </summary>
        private void DetermineTextListPaths(out string stTextListPath, out string stTextListPathRelativ)
        {
            // Both paths come from "<name>.txt": the absolute one from
            // Utilities.GetGlobalTextListFilePath, the relative one from its file name under the
            // visu folder with forward slashes, e.g. "visu/Alarms.txt". They end up inside quoted
            // IEC strings in CreateBody.
            stTextListPath = string.Format("{0}.txt", _metaObject.Name);
            stTextListPath = Utilities.GetGlobalTextListFilePath(stTextListPath, true);
            stTextListPathRelativ = System.IO.Path.Combine(DEFAULT_VISU_DIR, System.IO.Path.GetFileName(stTextListPath)).Replace('\\', '/');
            // With this compiler flag set, '$' and apostrophes in both paths are escaped so they
            // cannot end the quoted IEC string early.
            if (CompilerVersions.V33_1_40_ACTIVE)
            {
                stTextListPathRelativ = MaskIecEscapeCharacters(stTextListPathRelativ);
                stTextListPath = MaskIecEscapeCharacters(stTextListPath);
            }
        }
        /// <summary>
        /// mask single apostrophes with $ and dollar sign with two dollar signs
        /// </summary>
        /// <remarks>this is necessary to use the path-string in an IEC_String</remarks>
        private string MaskIecEscapeCharacters(string st)
        {
            if (string.IsNullOrEmpty(st))
                return st;
            // Dollars are doubled before apostrophes are escaped; the other order would also
            // double the '$' just added for each apostrophe. Example: "it's$" becomes "it$'s$$".
            return st.Replace("$", "$$").Replace("'", "$'");
        }
        #endregion
        #endregion
        #region IImplicitTextSource implementation
        public string ObjectInterface
        {
            get
            {
                StringWriter stw = new StringWriter();

                // The file name is the object name plus .txt; with the TextListFilesWithoutPath
                // option the relative visu path is used, otherwise the full path.
                string stTextListPath = string.Format("{0}.txt", _metaObject.Name);
                if (!OptionHelper.TextListFilesWithoutPath)
                {
                    stTextListPath = Utilities.GetGlobalTextListFilePath(stTextListPath, true);
                }
                else
                {   // use path in current directory
                    stTextListPath = System.IO.Path.Combine(DEFAULT_VISU_DIR, System.IO.Path.GetFileName(stTextListPath)).Replace('\\', '/');
                }

                if (Utilities.CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 3, 0, 20))
                {   // use simple VarAccess variable to hold the TextListFile path (see Bug #5627)
                    if (Utilities.CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 3, 2, 0))
                    {   // hide the variable for the ANSI-C CodeGenerators #15773
                        stw.WriteLine("{attribute 'hide'}\r\n");
                    }
                    stw.WriteLine(
                        "FUNCTION_BLOCK {0}\r\nVAR\r\n\t{1}: STRING(255);\r\nEND_VAR\r\n",
                        _metaObject.Name, TEXTLISTFILE_VAR);
                }
                else
                {   // initialize TextListFile with a constant path (old way, Bug #4177)
                    // Older compilers get the path as initializer, with the string length set to
                    // the path length plus one: "visu/Alarms.txt" has 15 characters and gives
                    // STRING(16).
                    stw.WriteLine(
                        "FUNCTION_BLOCK {0}\r\nVAR\r\n\t{1}: STRING({2}) := '{3}';\r\nEND_VAR\r\n",
                        _metaObject.Name, TEXTLISTFILE_VAR, stTextListPath.Length + 1, stTextListPath);
                }
                return stw.ToString();
            }
        }

        public string ObjectBody
        {
            get
            {
                // The function block body does nothing; its work is done in the generated methods.
                return ";";
            }
        }

        public string InitInterface
        {
            get
            {
                // FB_Init returns BOOL and takes bInitRetains and bInCopyCode; FB_Reinit below has
                // no inputs and FB_Exit takes only bInCopyCode.
                return String.Format(
                    "METHOD {0}: BOOL\r\nVAR_INPUT\r\n\tbInitRetains,bInCopyCode: BOOL;\r\nEND_VAR\r\n",
                    "FB_Init");
            }
        }

        public string InitBody
        {
            get
            {
                return CreateBody(true);
            }
        }

        public string ReInitInterface
        {
            get
            {
                return String.Format("METHOD {0}: BOOL\r\n",
                    "FB_Reinit");
            }
        }

        public string ReInitBody
        {
            get
            {
                return CreateBody(true);
            }
        }
        public string ExitInterface
        {
            get
            {
                return String.Format(
                    "METHOD {0} : BOOL\r\nVAR_INPUT\r\n\tbInCopyCode: BOOL;\r\nEND_VAR\r\n",
                    "FB_Exit");
            }
        }

        public string ExitBody
        {
            get
            {
                return CreateBody(false);
            }
        }
        #endregion
        #region ILanguageModelProvider Members

        public string GetLanguageModel()
        {
            // The meta object supplies the name, GUID, parent and project needed for the model.
            if (null == _metaObject)
            {
                throw new InvalidOperationException("This object does not belong to a meta object.");
            }

            Guid gdApp = Guid.Empty;
            Guid gdPlcLogic = Guid.Empty;
            Guid gdObject = _metaObject.ObjectGuid;
            //Bug #14979: intruduce a compiler option to download global text lists only if the global text list object is tagged accordingly
            ITextListObjectProperty tlProperty = _metaObject.GetProperty(GUID_TEXTLISTPROPERTY) as ITextListObjectProperty;
            // With compiler GE_V34_3_10, a list whose text list property turns download for
            // visualization off contributes no code; when the property is absent the code is
            // generated.
            if (CompilerVersions.GE_V34_3_10 && tlProperty != null && !tlProperty.DownloadForVisu)
            {   // there is the new property set and text lists should not be downloaded for visu
                return string.Empty;
            }
            // The parent decides the scope attribute: application-id for an application parent,
            // plclogic-id for a PLC logic parent, none otherwise.
            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                Debug.Assert(obj != null);
                if (obj.Object is IApplicationObject)
                {
                    gdApp = obj.ObjectGuid;
                }
                else if (obj.Object is IPlcLogicObject)
                {
                    gdPlcLogic = obj.ObjectGuid;
                }
            }

            StringWriter result = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(result);
            writer.WriteStartElement("language-model");
            if (gdApp != Guid.Empty)
                writer.WriteAttributeString("application-id", gdApp.ToString());
            if (gdPlcLogic != Guid.Empty)
                writer.WriteAttributeString("plclogic-id", gdPlcLogic.ToString());
            
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            // Lists inside a library project also carry the library id.
            if (project.Library)
            {
                writer.WriteAttributeString("library-id", project.Id);
            }

            // One function block plus its three methods; each method refers back to the block
            // through the object GUID as pou-id.
            CreateFunctionBlock(writer, gdObject, _metaObject.Name, ObjectInterface, ObjectBody);
            CreateMethod(writer, _guidInit, gdObject, "FB_Init", InitInterface, InitBody);
            CreateMethod(writer, _guidReInit, gdObject, "FB_Reinit", ReInitInterface, ReInitBody);
            CreateMethod(writer, _guidExitX, gdObject, "FB_Exit", ExitInterface, ExitBody);
            writer.WriteEndElement();
            writer.Close();
            return result.ToString();
        }

        #endregion
        #endregion

        #region IMetaObjectProvider Members

        /// <summary>
        /// Set through MetaObject; Dump, Replace2 errors, path building and GetLanguageModel read
        /// its name or GUID, so it has to be assigned before they run.
        /// </summary>
        protected IMetaObject _metaObject;

        #endregion

        #region notification of text-changes
        ITextListObjectChangeNotifier _textListObjectChangeNotifier;
        /// <summary>
        /// Resolved from the component manager on first use and cached for later calls.
        /// </summary>
        ITextListObjectChangeNotifier TextListObjectChangeNotifier
        {
            get
            {
                if (null == _textListObjectChangeNotifier)
                {
                    _textListObjectChangeNotifier = (ITextListObjectChangeNotifier)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ITextListObjectChangeNotifier).FullName);

                }
                return _textListObjectChangeNotifier;
            }
        }

        /// <summary>
        /// Copies of the meta object's project handle and GUID taken in the MetaObject setter, used
        /// for change events.
        /// </summary>
        int _iProjectHandle = 0;
        Guid _gdObject;

        /// <summary>
        /// Builds the event arguments from the cached handle and GUID, passing null as the third
        /// argument, and hands them, with this list as sender, to the shared notifier.
        /// </summary>
        internal void RaiseTextListRowChanged(int iColumnIndex, string stColumnTitle, string stOldValue, string stNewValue)
        {
            ITextListObjectChangeNotifier notifier = this.TextListObjectChangeNotifier;
            TextListRowChangedEventArgs changeArgs =
                new TextListRowChangedEventArgs(_iProjectHandle, _gdObject, null, iColumnIndex, stColumnTitle, stOldValue, stNewValue);
            notifier.RaiseTextListRowChanged(this, changeArgs);
        }

        #endregion


        #region collaboration: TextListRow may notify TextListObject
        /// <summary>
        /// Only rows implementing ITextListRow2 receive the back reference to this list; other rows
        /// are kept without one.
        /// </summary>
        private void StoreTextListObjectReference(ITextListRow row)
        {
            ITextListRow2 row2 = row as ITextListRow2;
            if (null != row2)
            {
                row2.OwningTextList = this;
            }
        }
        #endregion
    }
}
