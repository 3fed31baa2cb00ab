// Part of the stand-in for the platform: the interfaces of the style entries an element type refers to
// (IStyleEntriesVisualElementAttributesEvaluator, IReferencedStyleEntry(WithValue), IInitializationFromStyle;
// part 121 implements them, 064 and 073 use them; no part defines them), as far as 064 uses them.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IReferencedStyleEntry
    {
        string StyleEntryName { get; }
        VisualizationStyleEntryType Type { get; }
    }

    public interface IReferencedStyleEntryWithValue : IReferencedStyleEntry
    {
        object DefaultValue { get; }
        string DefaultValueAsString { get; }
    }

    public interface IInitializationFromStyle : IReferencedStyleEntryWithValue
    {
        string MemberPath { get; }
    }

    public interface IStyleEntriesVisualElementAttributesEvaluator
    {
        void Intialize(string stElementTypeName);
        IEnumerable<IInitializationFromStyle> GetStyleInitializations();
        /// <summary>Every style entry that the element type refers to.</summary>
        IEnumerable<IReferencedStyleEntry> AllRequiredStyleEntries();
    }
}
