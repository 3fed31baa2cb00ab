// Part of the stand-in for the platform: the entries of a module declaration as the application
// composer's declaration reader gives them with their syntax: sections and definitions in the order
// written, their names, targets, modifiers, value tokens and places in the text.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>A section or a definition of a module declaration.</summary>
    public interface IEntry
    {
        IEntrySyn EntrySyn { get; }
    }

    public interface IEntry2 : IEntry
    {
    }

    /// <summary>An entry as written.</summary>
    public interface IEntrySyn
    {
        ISourcePos Pos { get; }
        /// <summary>The modifiers written before the entry (UPDATE, HIDE, ...).</summary>
        IList<string> Modifiers { get; }
    }

    /// <summary>"SEC Name [: Target]" with its entries as written.</summary>
    public interface ISecSyn : IEntrySyn
    {
        string Name { get; }
        string Target { get; }
        IList<IEntrySyn> Entries { get; }
    }

    /// <summary>"Name := Value;" with the value's tokens.</summary>
    public interface IDefSyn : IEntrySyn
    {
        string Name { get; }
        IList<IMToken> ValTokens { get; }
    }
}
