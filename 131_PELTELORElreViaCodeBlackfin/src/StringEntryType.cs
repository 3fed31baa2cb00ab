namespace PELTELOR.ElreVia.CodeBlackfin
{
  /// <summary>
  /// The kind of text line that a <code>StringEntry</code> shows in the listing.
  /// </summary>
  internal enum StringEntryType
  {
    Comment,
    Error,
  }
}
