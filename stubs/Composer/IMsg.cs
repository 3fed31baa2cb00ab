// Part of the stand-in for the platform: the messages of the application composer's declaration
// reader (parse and check errors of module declarations) and where in the declaration they are.
namespace PELTELOR.ElreVia.Composer
{
    public enum ELogSeverity
    {
        Error,
        Warning,
        Related,
        ERROR = Error,
        WARNING = Warning,
        RELATED = Related
    }

    /// <summary>A place in a module declaration's text.</summary>
    public interface ISourcePos
    {
        int Line { get; }
        int Column { get; }
        int Length { get; }
    }

    public interface IMsg
    {
        ELogSeverity Severity { get; }
        string Message { get; }
        ISourcePos Position { get; }
    }

    /// <summary>The source position of a line, column and length in the text being read.</summary>
    public delegate ISourcePos CreateSourcePos(int iLine, int iCol, int iLen);
}
