// Part of the stand-in for the platform: an element of a POU's parse tree (statement or expression).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExprement
    {
        /// <summary>Reports an error at the element.</summary>
        void AddError(string stError);
        /// <summary>Makes the element a breakpoint position at nOffset of the code.</summary>
        IBreakpoint SetBreakpoint(int nOffset, byte bySize);
        /// <summary>What a code generator keeps on the element.</summary>
        ICodeGeneratorAttributes CGAttributes { get; set; }

        /// <summary>Where the element stands in its object's text; null where it has no place there.</summary>
        ISourcePosition Position { get; }

        /// <summary>Hands the element to the visitor's visit method for its kind.</summary>
        void AcceptVisitor(IExprVisitor visitor);
    }

    /// <summary>The attributes that a code generator keeps on a parse tree element.</summary>
    public interface ICodeGeneratorAttributes
    {
    }
}
