using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Error ids of the GSD parser; the message of an id names its fault.
	/// </summary>
	internal enum GsdErrorID
	{
		NONE,
		NO_START_DELIM,
		INVALID_LINE_N,
		DUPLICATE_DATAREF_N,
		NUMBER_OUTOFRANGE_N
	}

	/// <summary>
	/// A fault found while reading a GSD file. LineNr is -1 where the line is unknown.
	/// </summary>
	internal class GsdException : Exception
	{
		internal GsdException(string stMessage)
			: base(stMessage)
		{
		}

		internal GsdException(GsdErrorID errorId)
			: this(errorId, -1)
		{
		}

		internal GsdException(GsdErrorID errorId, int nLine)
			: base(GetText(errorId))
		{
			ErrorID = errorId;
			LineNr = nLine;
		}

		internal int LineNr { get; set; } = -1;

		internal GsdErrorID ErrorID { get; set; }

		private static string GetText(GsdErrorID errorId)
		{
			switch (errorId)
			{
				case GsdErrorID.NO_START_DELIM: return "No start delimiter #Profibus_DP found.";
				case GsdErrorID.INVALID_LINE_N: return "Invalid line.";
				case GsdErrorID.DUPLICATE_DATAREF_N: return "Duplicate data reference.";
				case GsdErrorID.NUMBER_OUTOFRANGE_N: return "Number out of range.";
				default: return errorId.ToString();
			}
		}
	}

	/// <summary>
	/// The file ended before the parser was done (inside a block, or at the end of the source).
	/// </summary>
	internal class GsdEndOfFileException : GsdException
	{
		internal GsdEndOfFileException()
			: base("Unexpected end of file.")
		{
		}

		internal GsdEndOfFileException(string stMessage)
			: base(stMessage)
		{
		}
	}

	/// <summary>
	/// A number outside the range its keyword allows.
	/// </summary>
	internal class GsdNumericRangeException : GsdException
	{
		internal GsdNumericRangeException(string stMessage)
			: base(stMessage)
		{
			ErrorID = GsdErrorID.NUMBER_OUTOFRANGE_N;
		}
	}

	/// <summary>
	/// A block (e.g. ExtUserPrmData) ended before its content was complete.
	/// </summary>
	internal class GsdEndOfBlockException : GsdException
	{
		internal GsdEndOfBlockException(string stBlock, int nLine)
			: base(string.Format("Unexpected end of block \"{0}\".", stBlock))
		{
			LineNr = nLine;
		}
	}

	/// <summary>
	/// The kinds of tokens the GSD scanner returns.
	/// </summary>
	internal enum GsdTokenType
	{
		Keyword,
		Symbol,
		Whitespace,
		EndOfLine
	}

	/// <summary>
	/// The PROFIBUS baud rates in bit/s (0: none).
	/// </summary>
	internal enum BaudrateType
	{
		Invalid = 0,
		k009_6 = 9600,
		k019_2 = 19200,
		k031_25 = 31250,
		k045_45 = 45450,
		k093_75 = 93750,
		k187_5 = 187500,
		k500_0 = 500000,
		m01_5 = 1500000,
		m03_0 = 3000000,
		m06_0 = 6000000,
		m12_0 = 12000000
	}

	/// <summary>
	/// The baud rate codes of the master's bus parameter set.
	/// </summary>
	internal enum BaudrateData : byte
	{
		BAUD_9_6 = 0,
		BAUD_19_2 = 1,
		BAUD_93_75 = 2,
		BAUD_187_5 = 3,
		BAUD_500 = 4,
		BAUD_1500 = 6,
		BAUD_3000 = 7,
		BAUD_6000 = 8,
		BAUD_12000 = 9,
		BAUD_31_25 = 10,
		BAUD_45_45 = 11
	}
}
