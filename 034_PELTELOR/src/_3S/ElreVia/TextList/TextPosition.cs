using System;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Helper class. Represents one entry in the TextList.
	/// </summary>
	public class TextPosition
	{
		private long _lPositionId;
		private string _stText = string.Empty;

		/// <summary>
		/// Defines the mask for the row of the PositionId. (First 16 bit of Int32)
		/// </summary>
		public static long ROWMASK = 0xffff0000;

		/// <summary>
		/// Defines the mask for the column of the PositionId. (Last 16 bit of Int32)
		/// </summary>
		public static long COLUMNMASK = 0xffff;

		/// <summary>
		/// Constructor
		/// </summary>
		public TextPosition() : base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lPositionId">PositionId of this TextPosition.</param>
		public TextPosition(long lPositionId) : base()
		{
			_lPositionId = lPositionId;
		}

		/// <summary>
		/// Gets or Sets the Text that represents this Entry.
		/// </summary>
		public string Text  
		{
			get { return _stText; }
			set { _stText= value; }
		}

		/// <summary>
		/// Gets or Sets the PositionId of this TextPosition.
		/// </summary>
		public long PositionId
		{
			get { return _lPositionId; }
			set { _lPositionId= value; }
		}

		/// <summary>
		/// Gets or Sets the row part of the PositionId of this TextPosition.
		/// </summary>
		public int Row
		{
			// Row is held in bits 16 to 31 of PositionId and Column in bits 0 to 15. Example:
			// PositionId 0x00030005 gives Row 3 and Column 5.
			get { return (int)((_lPositionId & ROWMASK) >> 16); }
			set { _lPositionId = (_lPositionId & ~ROWMASK) | ((value & (ROWMASK >> 16)) << 16); }
		}

		/// <summary>
		/// Gets or Sets the column part of the PositionId of this TextPosition.
		/// </summary>
		public int Column
		{
			get { return (int)(_lPositionId & COLUMNMASK); }
			set { _lPositionId = (_lPositionId & ~COLUMNMASK) | (int)(value & COLUMNMASK); }
		}

	}
}
