// Part of the stand-in for the platform: a position in the source of an object (a breakpoint's statement, an expression).

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ISourcePosition
    {
        /// <summary>The id of the line (of the object's text document).</summary>
        long Position { get; }

        /// <summary>The offset in the line.</summary>
        short PositionOffset { get; }

        short Length { get; }

        /// <summary>The line id and offset combined (see PositionHelper.CombinePosition).</summary>
        long PositionCombination { get; }

        /// <summary>The project of the object.</summary>
        int ProjectHandle { get; }

        System.Guid ObjectGuid { get; }
    }

    /// <summary>A source position with the object whose text it is in.</summary>
    public interface ISourcePosition2 : ISourcePosition
    {
        System.Guid ObjectGuid { get; }
    }
}
