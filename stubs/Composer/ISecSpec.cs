// Part of the stand-in for the platform: what a composer extension declares about its sections of
// module declarations (the sections and definitions allowed, their value types, the checks), made
// through the spec and type factories that IComposerHelper hands out.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>What the checks of a declaration get: the list they add their messages to.</summary>
    public interface IAnalyzerArgs
    {
        IList<IMsg> Messages { get; }
    }

    /// <summary>Checks a module declaration (mdclFull: with what it imports).</summary>
    public delegate bool CheckDecl(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull);

    /// <summary>Checks one section of a module declaration.</summary>
    public delegate bool SectionChecker(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull, ISec sec, ISec secFull);

    /// <summary>A section or definition allowed in a declaration.</summary>
    public interface IEntrySpec
    {
        string Name { get; }
        bool IsMandatory { get; }
        IList<string> AllowedModifiers { get; }
    }

    public interface ISecSpec : IEntrySpec
    {
    }

    /// <summary>A definition and the type of its value.</summary>
    public interface IDefSpec : IEntrySpec
    {
        IDefType Type { get; }
    }

    /// <summary>A definition whose value names an entry elsewhere, which "go to definition" shows.</summary>
    public interface IGotoDefinition
    {
        ISourcePos GetDefinitionPos(IMTokenId idTok, IEntry2 ent, IMDecl declMd);
    }

    public interface IDefSpecFactory
    {
    }

    public interface IDefSpecFactory2 : IDefSpecFactory
    {
        ISecSpec CreateSecSpec(string stName, bool bMandatory, IList<string> allowedModifiers, bool bHasTarget, string stOnlineHelpUrl, IEnumerable<IEntrySpec> entries, SectionChecker check);
        IEntrySpec CreateDefSpec(string stName, bool bMandatory, IList<string> allowedModifiers, IDefType type, string stOnlineHelpUrl);
        /// <summary>A definition whose value is a variable of the module's function block.</summary>
        IEntrySpec CreateDefSpecFBVar(string stName, bool bMandatory, IList<string> allowedModifiers, string stOnlineHelpUrl);
    }

    public interface IDefTypeFactory
    {
        /// <summary>A flag: the definition counts by being there.</summary>
        IDefType GetDefTypeBoolFlag();
    }
}
