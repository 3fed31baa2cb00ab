// Part of the stand-in for the platform: the access to the instance of a called function block.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICallInstanceExpression : IExpression
    {
        /// <summary>Where the code generator keeps the instance's address between the accesses.</summary>
        IIntermediateValueLocation IntermediateValueLocation { get; }
        /// <summary>Whether the access writes (input assignment) rather than reads.</summary>
        bool WriteAccess { get; }
    }

    public interface IIntermediateValueLocation
    {
        /// <summary>The code generator's location of the value (a register), null until it is set.</summary>
        object ValueLocation { get; set; }
    }
}
