// Part of the stand-in for the platform: the access to a component, a.b (also a namespace path).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompoAccessExpression : IExpression
    {
        /// <summary>What is accessed: a.b of a.b.c.</summary>
        IExpression Left { get; }

        /// <summary>The component: c of a.b.c.</summary>
        IExpression Right { get; }
    }
}
