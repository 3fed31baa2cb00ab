/*
 * Defines string keys that identify parsing errors, such as a missing start delimiter, an unknown
 * keyword, an invalid value or a number out of range.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{

	/// <summary>
	/// It is abstract and has only a protected constructor, so it cannot be created directly and
	/// only holds static readonly keys.
	/// </summary>
	internal abstract class ErrorIds
	{
		internal static readonly string NO_START_DELIM = "NoStartDelim";
		internal static readonly string DUPLICATE_DATAREF_N = "DuplicateDatarefN";
		internal static readonly string END_OF_BLOCK_SN = "EndOfBlockSN";
		internal static readonly string END_OF_FILE_N = "EndOfFileN";
		internal static readonly string END_OF_FILE_NS = "EndOfFileNS";
		internal static readonly string GSD_LANG_UNKNOWN_S = "GsdLangUnknownS";
		internal static readonly string INVALID_LINE_N = "InvalidLineN";
		internal static readonly string INVALID_DATAREF = "InvalidDataRef";
		internal static readonly string INVALID_VALUE_SS = "InvalidValueSS";
		internal static readonly string INTERNAL_ERROR_NS = "InternalErrorNS";
		internal static readonly string MISSING_KEYWORD_S = "MissingKeywordS";
		internal static readonly string NUMBER_EXPECTED_N = "NumberExpectedN";
		internal static readonly string NUMBER_OUTOFRANGE_N = "NumberOutOfRangeN";
		internal static readonly string UNKNOWN_KEYWORD_SN = "UnknownKeywordSN";

		protected ErrorIds()
		{
		}

	}

}
