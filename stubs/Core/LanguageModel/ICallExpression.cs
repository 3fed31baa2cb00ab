// Part of the stand-in for the platform: a call of a POU, with its parameter assignments.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICallExpression : IExpression
    {
        /// <summary>The expression that names the called POU.</summary>
        IExpression Callee { get; }
        /// <summary>The assignments of the inputs, before the call.</summary>
        IAssignmentExpression[] InputAssigns { get; }
        /// <summary>The assignments of the outputs, after the call.</summary>
        IAssignmentExpression[] OutputAssigns { get; }
    }

    public interface ICallExpression2 : ICallExpression
    {
        /// <summary>Makes the call a breakpoint position of its own.</summary>
        IBreakpoint SetCallBreakpoint(int nOffset, byte bySize);
    }
}
