/*
 * Keeps editable text as a gap buffer of characters (Content) and a per-line table (LineInfo) of
 * end offsets, ids and tags, and exposes both through TextDocument. Each edit in TextDocument
 * first normalizes or inspects the affected text and finds its starting line. It then updates
 * LineInfo and Content together, so line offsets stay in step with the characters. LineInfo does
 * not shift end offsets at once after an edit: it records one pending width that applies from a
 * gap line onward, and adds it on read. Public inserts need an IUniqueIdGenerator set through
 * SetUniqueIdGenerator, while serialization paths insert without ids, which SetUniqueIdGenerator
 * later fills in.
 */
namespace PELTELOR.ElreVia.TextDocument
{
	using System;
	using System.CodeDom;
	using System.CodeDom.Compiler;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using System.Diagnostics;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;

	/// <summary>
	/// Characters live only in _content and line structure only in _lineInfo. Every mutating member
	/// updates both, which keeps the last line's end offset at Length + 1.
	/// </summary>
	[TypeGuid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}")]
	[StorageVersion("3.3.0.0")]
	public class TextDocument : GenericObject2, ITextDocument
	{
		
		#region Methods

        /// <summary>
        /// Must be called before Insert, AppendEmptyLine or a non-empty Text assignment, because
        /// those generate line ids and LineInfo.Insert throws InvalidOperationException without a
        /// generator. It also gives ids to lines that have none and replaces duplicate ids.
        /// </summary>
        public void SetUniqueIdGenerator(IUniqueIdGenerator idGen)
        {
            _lineInfo.SetUniqueIdGenerator(idGen);
        }

		public void Insert(int nOffset, string stText)
		{
            this.InternalInsert(nOffset, stText, true);
		}

        /// <summary>
        /// Inserting '\n' at the end puts a new line with a fresh id at index nLast and pushes the
        /// old last line to nLast + 1, so its id and tag would land on the new empty line. The
        /// saved values are restored to nLast. Example: A(id 7), B(id 9) becomes A(7), B(9),
        /// empty(nLineId).
        /// </summary>
        public void AppendEmptyLine(long nLineId)
        {
            int nLast = this.LineCount - 1;
            long nOldId = _lineInfo.GetLineId(nLast);
            IArchivable oldTag = _lineInfo.GetLineTag(nLast);
            this.Insert(this.Length, "\n");
            _lineInfo.SetLineId(nLast, nOldId);
            _lineInfo.SetLineTag(nLast, oldTag);
            _lineInfo.SetLineTag(this.LineCount - 1, null);
            _lineInfo.SetLineId(this.LineCount - 1, nLineId);
        }

        private void InternalInsert(int nOffset, string stText, bool bGenerateLineIds)
        {
            if (stText == null)
                throw new ArgumentNullException("stText");
            // nOffset equal to Length is allowed and appends.
            if (nOffset < 0 || nOffset > _content.Length)
                throw new ArgumentOutOfRangeException("nOffset");

            // CRLF is replaced before a lone CR, so "a\r\nb" becomes "a\nb" rather than "a\n\nb".
            stText = stText.Replace("\r\n", "\n");
            stText = stText.Replace("\r", "\n");

            int nLength = stText.Length;
            // Empty text changes nothing, so this returns before the id generator check in
            // LineInfo.Insert.
            if (nLength == 0)
                return;

            // Collects the index of each '\n' relative to stText; LineInfo.Insert turns these into
            // absolute end offsets.
            _tempList.Clear();
            for (int i = 0; i < nLength; i++)
            {
                if (stText[i] == '\n')
                    _tempList.Add(i);
            }

            // The start line is found before LineInfo.Insert shifts any offsets.
            int nStartLine = _lineInfo.FindLineByOffset(nOffset);
            int nNumLines = _tempList.Count;
            _lineInfo.Insert(nStartLine, nOffset, nNumLines, nLength, _tempList, bGenerateLineIds);
            _content.Insert(nOffset, stText);
        }

		public int Length
		{
			get 
			{
				return _content.Length;
			}
		}

		/// <summary>
		/// Returns the line without its '\n' terminator.
		/// </summary>
		public string GetLineText( int nLine )
		{
			if (nLine < 0 || nLine >= _lineInfo.LineCount)
				throw new ArgumentOutOfRangeException("nLine");
			
			return GetText(GetLineStartOffset(nLine), GetLineLength(nLine) );
		}

		/// <summary>
		/// The end offset is one past the line's '\n', which is also the next line's start. For the
		/// last line it is Length + 1, as if a terminator followed the text.
		/// </summary>
		public int GetLineEndOffset(int nLine)
		{
			if (nLine < 0 || nLine >= _lineInfo.LineCount)
				throw new ArgumentOutOfRangeException("nLine");
			
			return _lineInfo.GetLineEndOffset(nLine);
		}


		public void Remove( int nOffset, int nLength )
		{
			if ( nOffset < 0 || nLength < 0 || nOffset + nLength > _content.Length )
				throw new ArgumentOutOfRangeException( "nOffset, nLength" );

			if ( nLength == 0 )
				return;
			
			// Found before offsets change, like in InternalInsert.
			int nStartLine = _lineInfo.FindLineByOffset( nOffset );

			// calculate number of '\n' in the section that is going to be removed
			string deletedString = _content.GetText( nOffset, nLength );
			int nNumLines = 0;
			for ( int i = 0; i < nLength; i++ )
			{
				if ( deletedString [ i ] == '\n' )
					nNumLines++;
			}

			// The removed text was read above, before _content loses it. LineInfo.Remove merges
			// the affected lines into one.
			_content.Remove( nOffset, nLength ); 
			_lineInfo.Remove( nStartLine, nOffset, nNumLines, nLength );
		}

		public int FindLineByOffset( int nOffset )
		{
			if ( nOffset < 0 || nOffset > Length )
				throw new ArgumentOutOfRangeException( "nOffset" );

			return _lineInfo.FindLineByOffset( nOffset );

		}

		public int GetLineStartOffset(int nLine)
		{
			if ( nLine < 0 || nLine >= _lineInfo.LineCount )
				throw new ArgumentOutOfRangeException( "nLine" );

            // Any line after the first starts at the previous line's end offset, just past its
            // '\n'.
            if ( nLine == 0 )
                return 0;
            else
                return _lineInfo.GetLineEndOffset( nLine - 1 ); 					
		}
		
		public string GetText( int nOffset, int nLength )
		{
			if ( nOffset < 0 || nLength < 0 || nOffset + nLength > _content.Length )
				throw new ArgumentOutOfRangeException( "nOffset, nLength" );

            return _content.GetText( nOffset, nLength );
		}

		public int GetLineLength( int nLine )
		{
			return GetLineEndOffset( nLine ) - GetLineStartOffset( nLine ) - 1;
		}

		#endregion Methods
		
		#region Properties

		public string Text
		{
			get	
			{
				return GetText( 0, Length );
			}
            set
            {
                // After removing everything, one line remains, carrying the id and tag of the old
                // last line. Insert then generates ids, so a non-empty value needs the id
                // generator.
                this.Remove(0, this.Length);
                this.Insert(0, value);
            }
		}

		public int LineCount
		{
			get
			{
				return _lineInfo.LineCount;
			}
		}

        public int FindLineById(long nLineId)
        {
            return _lineInfo.FindLineById(nLineId);
        }

        public IArchivable GetLineTag(int nLine)
        {
            if (nLine < 0 || nLine >= _lineInfo.LineCount)
                throw new ArgumentOutOfRangeException("nLine");
			
			return _lineInfo.GetLineTag( nLine );
        }

        public void SetLineTag(int nLine, IArchivable value)
        {
            if (nLine < 0 || nLine >= _lineInfo.LineCount)
                throw new ArgumentOutOfRangeException("nLine");

            _lineInfo.SetLineTag(nLine, value);
        }

        public long GetLineId(int nLine)
        {
            if (nLine < 0 || nLine >= _lineInfo.LineCount)
                throw new ArgumentOutOfRangeException("nLine");

            return _lineInfo.GetLineId(nLine);
        }
		#endregion

		#region Overrides
        [DefaultSerialization("TextLines")]
        [DefaultDuplication( DuplicationMethod.Clone )]
        [StorageVersion("3.3.0.0")]
        public TextLine[] TextLines
		{
			get 
			{ 
                // Builds one TextLine per line from its id, its tag and its text without a
                // terminator.
                int nLines = this.LineCount;
                TextLine[] lines = new TextLine[nLines];
                for( int i = 0; i < nLines; ++i)
                {
                    lines[i] = new TextLine();
                    lines[i]._nId = this.GetLineId(i);
                    lines[i]._tag = this.GetLineTag(i);
                    lines[i]._stText = this.GetLineText(i).Trim( '\r', '\n' );
                }
                return lines;
			}
            set
            {
                // Empties the document. Inserting an empty string returns early, so no id
                // generator is needed here.
                this.Text = string.Empty;
                if (value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        // Every entry but the last gets a '\n', so entry i lands on line i and its
                        // id and tag can be set by index. Example: {"a","b"} gives "a\nb" with two
                        // lines.
                        this.AppendLine( value[i]._stText, i == value.Length - 1 );
                        this.SetLineId(i, value[i]._nId);
                        this.SetLineTag(i, value[i]._tag);
                    }
                }
            }
		}
        public override void SetSerializableValue(string stValueName, object value)
        {
            SetSerializableValue(stValueName, value, null);
        }
        public override void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter)
        {
            // Loaded content is inserted without generating ids. Its lines keep ID_INVALID until
            // SetUniqueIdGenerator assigns ids.
            if (stValueName == "Content" && value is string)
            {
                this.InternalInsert(0, (string)value, false);
                return;
            }
            else if (stValueName == "LineInfo")
            {
                return;
            }
            base.SetSerializableValue(stValueName, value, reporter);
        }
		#endregion //Overrides

        #region Private
        
        LineInfo _lineInfo = new LineInfo();
        Content _content = new Content();
        /// <summary>
        /// Scratch list of newline positions, cleared and refilled by each InternalInsert.
        /// </summary>
        LList<int> _tempList = new LList<int>();

        /// <summary>
        /// The ends are trimmed and any inner CR or LF becomes '_', so each call adds exactly one
        /// line's text, followed by '\n' unless it is the last.
        /// </summary>
        void AppendLine(string stText, bool bLastLine)
        {
            stText = stText.Trim('\r', '\n');
            stText = stText.Replace('\r', '_');
            stText = stText.Replace('\n', '_');

            if (!bLastLine)
                stText = stText + '\n';

            InternalInsert(this.Length, stText, false);
        }

        void SetLineId(int nLine, long nId)
        {
            if (nLine < 0 || nLine >= _lineInfo.LineCount)
                throw new ArgumentOutOfRangeException("nLine");

            _lineInfo.SetLineId(nLine, nId);
        }
        #endregion

	}
	#region TextLine

	/// <summary>
	/// Serializable snapshot of one line, as built and read by TextDocument.TextLines.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{A5DE0B0B-1CB5-4913-AC21-9D70293EC00D}")]
	public class TextLine : GenericObject2
	{
        [DefaultSerialization("Id")]
        [DefaultDuplication( DuplicationMethod.Copy )]
		[StorageVersion("3.3.0.0")]
        public long _nId;

        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Tag")]
		[StorageVersion("3.3.0.0")]
        public IArchivable _tag;
		
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Text")]
		[DefaultDuplication( DuplicationMethod.Copy )]
		public string _stText;

	}
	#endregion
    #region Content

    /// <summary>
    /// Gap buffer. The logical text is _text[0.._nGapStart) followed by the _nLength - _nGapStart
    /// characters starting at _nGapEnd, and the slots between are free. Edits move the gap to the
    /// edit position, so each move copies only the characters between the old and new positions.
    /// </summary>
    class Content
    {
        /// <summary>
        /// The gap starts empty at 0, so the first Insert always grows the buffer.
        /// </summary>
        int _nGapStart;
        int _nGapEnd;
        int _nLength;
        char[] _text = new char[1024];

        public int Length
        {
            get { return _nLength; }
        }

        /// <summary>
        /// Three cases: the range lies wholly after the gap (skip the gap width), wholly before it,
        /// or across it (join two pieces). Callers check the bounds.
        /// </summary>
        public string GetText(int nStart, int nLength)
        {
            if (nStart >= _nGapStart)
            {
                return new string(_text, nStart + _nGapEnd - _nGapStart, nLength);
            }
            else if (nStart + nLength <= _nGapStart)
            {
                return new string(_text, nStart, nLength);
            }
            else
                return new string(_text, nStart, _nGapStart - nStart) +
                       new string(_text, _nGapEnd, nStart + nLength - _nGapStart);
        }

        public void Insert(int nStart, string stText)
        {
            int nLength = stText.Length;
            MoveGapStart(nStart);

            // When the gap is too small, the buffer grows and the tail moves so that 1024 spare
            // slots remain after the inserted text. Example: inserting "abc" into an empty buffer
            // grows it to 2054 chars, sets the gap end to 1027, copies "abc" to 0..3 and leaves
            // the gap at [3, 1027).
            if (_nGapEnd - _nGapStart < nLength)
            {
                EnsureCapacity(_nLength + nLength + 1024);
                MoveGapEnd(nStart + nLength + 1024);
            }

            stText.CopyTo(0, _text, nStart, nLength);

            _nGapStart += nLength;
            _nLength += nLength;
        }

        /// <summary>
        /// Uses the given array itself as the buffer, with the text in its first nLength slots and
        /// an empty gap at 0.
        /// </summary>
        public void SetContent(char[] text, int nLength)
        {
            _text = text;
            _nGapStart = 0;
            _nGapEnd = 0;
            _nLength = nLength;
        }

        /// <summary>
        /// After the gap moves to nStart, the removed characters are absorbed by widening the gap,
        /// and nothing is copied or cleared.
        /// </summary>
        public void Remove( int nStart, int nLength )
        {
            MoveGapStart( nStart );
            _nGapEnd += nLength;
            _nLength -= nLength;
        }

        /// <summary>
        /// Keeps the gap width. Moving right copies the characters after the gap to its old start;
        /// moving left copies the characters before the old start to just before the new gap end.
        /// </summary>
        void MoveGapStart( int nNewStart )
        {
            int nNewGapEnd = _nGapEnd + nNewStart - _nGapStart;
            if ( nNewStart > _nGapStart )
            {
                Array.Copy( _text, _nGapEnd, _text, _nGapStart, nNewStart - _nGapStart );
            }
            else if ( nNewStart < _nGapStart )
            {
                Array.Copy( _text, nNewStart, _text, nNewGapEnd, _nGapStart - nNewStart );
            }

            _nGapStart = nNewStart;
            _nGapEnd = nNewGapEnd;
        }

        void MoveGapEnd( int nNewEnd )
        {
            // Moves the whole tail (_nLength - _nGapStart chars) to start at nNewEnd; Array.Copy
            // handles the overlap. The buffer must already hold nNewEnd plus the tail.
            Array.Copy( _text, _nGapEnd, _text, nNewEnd, _nLength - _nGapStart );
            _nGapEnd = nNewEnd;
        }

        void EnsureCapacity( int nCapacity )
        {
            // From Insert, nNewEnd plus the tail equals nCapacity, so doubling nCapacity always
            // fits it. Copying stops at the physical end of the tail.
            if ( nCapacity >= _text.Length )
            {
                char[] newBuffer = new char[nCapacity*2];
                Array.Copy( _text, 0, newBuffer, 0, _nLength + _nGapEnd - _nGapStart );
                _text = newBuffer;
            }
        }
    }
    #endregion

    #region LineInfo
    
    /// <summary>
    /// Parallel arrays indexed by line, with spare capacity beyond _nLineCount. Offsets of lines
    /// from _nGapLine onward are stored without the pending shift _nGapWidth, which
    /// GetLineEndOffset adds on read. _nGapLine -1 means no shift is pending.
    /// </summary>
    [TypeGuid("{6900BA2A-1594-40c5-A85E-C67342274D01}")]
    [StorageVersion("3.3.0.0")]
    public class LineInfo : GenericObject2
    {
        static readonly long ID_INVALID = -1;
        /// <summary>
        /// One empty line: end offset 1 = Length 0 + 1, no id yet, no tag.
        /// </summary>
        int[] _endOffsets = new int[] { 1 };
        long[] _lineIds = new long[] { ID_INVALID };
        IArchivable[] _lineTags = new IArchivable[1];
        int _nLineCount = 1;
        int _nGapLine = -1;
        int _nGapWidth;
        IUniqueIdGenerator _idGen;
        /// <summary>
        /// Maps an id to a line index. FindLineById rebuilds it on demand, and any id change or gap
        /// move clears it.
        /// </summary>
        LDictionary<long, int> _cachedLineIds;

        public void SetUniqueIdGenerator(IUniqueIdGenerator idGen)
        {
            if (idGen == null)
                throw new ArgumentNullException("idGen");

            _idGen = idGen;

            this.AssureIdConsistency();
        }

        private void AssureIdConsistency()
        {
            Debug.Assert(_idGen != null);

            // The first pass gives each line with ID_INVALID a new id and passes existing ids to
            // _idGen.Use.
            long nLineId;
            for (int i = 0; i < LineCount; ++i )
            {
                nLineId = this.GetLineId( i );
                if (nLineId == ID_INVALID)
                    this.SetLineId(i, _idGen.GetNext(true));
                else
                    _idGen.Use(nLineId);
            }

            // The first line holding an id keeps it. Each later repeat gets new ids until one not
            // yet seen is found.
            LHashSet<long> lineIds = new LHashSet<long>();
            for (int i = 0; i < LineCount; ++i)
            {
                long id = GetLineId(i);
                if (lineIds.Contains(id))
                {
                    id = _idGen.GetNext(true);
                    while (lineIds.Contains(id))
                        id = _idGen.GetNext(true);
                    SetLineId(i, id);
                }
                lineIds.Add(id);
            }
            _cachedLineIds = null;
        }


        public int LineCount
        {
            get
            {
                return _nLineCount;
            }
        }

        public int FindLineByOffset(int nOffset)
        {
            // Binary search for the first line whose end offset is greater than nOffset. The
            // switch ends it when one or two candidates remain. For offsets up to Length the
            // result is a valid line, since the last end offset is Length + 1.
            int min = 0, max = _nLineCount - 1;
            int i;
            for (; ; )
            {
                switch (max - min)
                {
                    case 0:
                        if (GetLineEndOffset(min) <= nOffset)
                            return min + 1;
                        else
                            return min;
                    case 1:
                        if (GetLineEndOffset(min) <= nOffset)
                            if (GetLineEndOffset(max) <= nOffset)
                                return max + 1;
                            else
                                return max;
                        else
                            return min;
                }
                i = (min + max) / 2;
                int nEndOffset = GetLineEndOffset(i);
                if (nEndOffset == nOffset)
                    return i + 1;
                else if (nEndOffset < nOffset)
                    min = i + 1;
                else
                    max = i - 1;
            }
        }

        public int GetLineEndOffset(int nLine)
        {
            // Lines at or after the gap line also receive the pending shift.
            if (_nGapLine != -1 && nLine >= _nGapLine)
                return _endOffsets[nLine] + _nGapWidth;
            else
                return _endOffsets[nLine];
        }

        public long GetLineId(int nLine)
        {
            return _lineIds[nLine];
        }

        public IArchivable GetLineTag(int nLine)
        {
            return _lineTags[nLine];
        }

        public void SetLineTag(int nLine, IArchivable tag)
        {
            // The pending shift is written into the stored offsets up to this line and the gap
            // moves past it, which also clears the id cache.
            if (_nGapLine != -1 && nLine >= _nGapLine)
                MoveGap(nLine + 1, 0);
            _lineTags[nLine] = tag;
        }

        internal void SetLineId(int nLine, long nId)
        {
            if (_nGapLine != -1 && nLine >= _nGapLine)
                MoveGap(nLine + 1, 0);
            _lineIds[nLine] = nId;
            _cachedLineIds = null;
        }

        public int FindLineById(long nId)
        {
            // A cache hit returns at once. Otherwise the whole map is rebuilt by a linear scan,
            // and -1 is returned when no line has the id. With duplicate ids, both the map and the
            // scan keep the last matching line.
            if (_cachedLineIds != null && _cachedLineIds.ContainsKey(nId))
            {
                return _cachedLineIds[nId];
            }
            _cachedLineIds = new LDictionary<long, int>();
            int nLine = -1;
            for (int i = 0; i < _nLineCount; ++i)
            {
                _cachedLineIds[_lineIds[i]] = i;
                if (_lineIds[i] == nId)
                    nLine = i;
            }
            return nLine;
        }

        /// <summary>
        /// Splits the line at nStartLine. The nNumLines new entries take its index, each ending at
        /// an inserted '\n'. The original entry, with its id and tag, moves to nTail and holds the
        /// text after the last inserted '\n'. Example: "ab\ncd" into an empty document gives end
        /// offsets 3 and 1 + 5 = 6.
        /// </summary>
        public void Insert(int nStartLine, int nOffset, int nNumLines, int nLength, IList<int> endOffsets, bool bGenerateLineIds)
        {
            // Checked before anything changes, so a failing call leaves the table as it was.
            if (bGenerateLineIds && _idGen == null)
                throw new InvalidOperationException("Unique ID generator not available.");

            int nTail = nStartLine + nNumLines;

            // Writes the pending shift into stored offsets so the entries shifted below carry true
            // values.
            MoveGap(-1, 0);

            if (nNumLines > 0)
            {
                _nLineCount += nNumLines;

                // Each array grows to 2 × (count + 1) once its length no longer exceeds the line
                // count.
                if (_endOffsets.Length <= _nLineCount)
                {
                    int[] newEnds = new int[2*(_nLineCount+1)];
                    Array.Copy(_endOffsets, 0, newEnds, 0, _endOffsets.Length);
                    _endOffsets = newEnds;
                }

                if (_lineIds.Length <= _nLineCount)
                {
                    long[] newIds = new long[2 * (_nLineCount + 1)];
                    Array.Copy(_lineIds, 0, newIds, 0, _lineIds.Length);
                    _lineIds = newIds;
                }
                
                if (_lineTags.Length <= _nLineCount)
                {
                    IArchivable[] newTags = new IArchivable[2 * (_nLineCount + 1)];
                    Array.Copy(_lineTags, 0, newTags, 0, _lineTags.Length);
                    _lineTags = newTags;
                }

                // Array.Copy handles overlapping ranges within one array, so moving entries to
                // higher indexes keeps them intact.
                Array.Copy(_endOffsets, nStartLine, _endOffsets, nTail, _nLineCount - nTail);
                Array.Copy(_lineIds, nStartLine, _lineIds, nTail, _nLineCount - nTail);
                Array.Copy(_lineTags, nStartLine, _lineTags, nTail, _nLineCount - nTail);

                for (int i = 0; i < nNumLines; ++i)
                {
                    long nLineId = ID_INVALID;
                    if (bGenerateLineIds)
                    {
                        Debug.Assert(_idGen != null);
                        nLineId = _idGen.GetNext(true);
                    }
                    // The inserted-text positions plus nOffset are already absolute, so these ends
                    // need no pending shift.
                    _endOffsets[nStartLine+i] = nOffset + endOffsets[i] + 1;
                    _lineIds[nStartLine + i] = nLineId;
                    _lineTags[nStartLine + i] = null;
                }
            }
            else
            {
                // With no new line, only the start line may need an id, if it has none and ids are
                // being generated.
                long nLineId = this.GetLineId(nStartLine);
                if (nLineId == ID_INVALID)
                {
                    if (bGenerateLineIds)
                    {
                        Debug.Assert(_idGen != null);
                        _lineIds[nStartLine] = _idGen.GetNext(true);
                    }
                }
            }

            // Every line from nTail onward, including the moved original line, shifts by nLength.
            MoveGap(nTail, nLength);
        }

        public void Remove(int nStartLine, int nOffset, int nNumLines, int nLength )
        {
            // When '\n's are removed, the entry at nTail moves down to nStartLine, so the merged
            // line keeps the id and tag of the line that held the end of the removed range.
            int nTail = nStartLine + nNumLines;
            if ( nNumLines > 0 )
            {
                // separate tail
                MoveGap( -1, 0 );

                // erase lines
                _nLineCount -= nNumLines;
                Array.Copy( _endOffsets, nTail, _endOffsets, nStartLine, _nLineCount - nStartLine );
                Array.Copy( _lineIds, nTail, _lineIds, nStartLine, _nLineCount - nStartLine );
                Array.Copy( _lineTags, nTail, _lineTags, nStartLine, _nLineCount - nStartLine );
            }
            // Lines from nStartLine onward then shift back by nLength.
            MoveGap( nStartLine, -nLength );
        }

        /// <summary>
        /// Moves the start of the pending shift to nNewGapLine and adds nNewGapWidth for lines from
        /// there on. Stored offsets between the old and new gap lines are rewritten so that only
        /// lines at or after nNewGapLine change by nNewGapWidth. nNewGapLine -1 writes the whole
        /// pending shift into the stored offsets.
        /// </summary>
        void MoveGap( int nNewGapLine, int nNewGapWidth )
        {
            // make sure there is no conflict with cached line Ids
            _cachedLineIds = null;

            // first, adjust offsets
            if ( _nGapLine == -1 )
                _nGapWidth = nNewGapWidth;
            else if ( nNewGapLine == -1 )
            {
                for ( int i = _nGapLine; i < _nLineCount; i++ )
                    _endOffsets[i] = GetLineEndOffset( i );
                _nGapWidth = nNewGapWidth;
            }
            else if ( nNewGapLine < _nGapLine )
            {
                // Lines entering the gap region store their offset minus the old width. After the
                // width grows, they read back as stored plus nNewGapWidth only.
                for ( int i = nNewGapLine; i < _nGapLine; i++ )
                    _endOffsets[i] = GetLineEndOffset( i ) - _nGapWidth;
                _nGapWidth += nNewGapWidth;
            }
            else
            {
                // Lines leaving the gap region get the old width written in, since they no longer
                // receive it on read.
                for ( int i = _nGapLine; i < nNewGapLine; i++ )
                    _endOffsets[i] = GetLineEndOffset( i );
                _nGapWidth += nNewGapWidth;
            }

            // now move gap
            if ( nNewGapLine == _nLineCount )
                _nGapLine = -1;
            else
                _nGapLine = nNewGapLine;
        }

        public LineInfo() { }
    }
    #endregion
}
