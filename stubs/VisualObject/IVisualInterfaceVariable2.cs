// Part of the stand-in for the platform: the interface IVisualInterfaceVariable2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualInterfaceVariable2 : IVisualInterfaceVariable
    {
        /// <summary>The attributes of the declaration, by name.</summary>
        System.Collections.Generic.Dictionary<string, string> Attributes { get; }

        /// <summary>Where the variable is declared (a visual source position).</summary>
        long SourcePosition { get; }

        /// <summary>The name as declared (the spelling of the declaration).</summary>
        string OrgName { get; }
    }
}
