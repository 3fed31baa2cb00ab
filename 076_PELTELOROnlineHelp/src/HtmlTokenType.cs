namespace PELTELOR.OnlineHelp
{
    /// <summary>
    /// The kinds of the pieces that HtmlLexer cuts a page into; Error is an unfinished construct.
    /// </summary>
    internal enum HtmlTokenType
    {
        Text,
        Tag,
        Comment,
        CDATA,
        ServerSideScript,
        Error
    }
}
