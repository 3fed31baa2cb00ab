// Part of the stand-in for the platform: an object that gives the language model manager a part of the
// language model (an XML description of the application, its device and the code it adds).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILanguageModelProvider : PELTELOR.ElreVia.Core.Objects.IObject
    {
        /// <summary>The object's language model as XML; an empty string where it adds none.</summary>
        string GetLanguageModel();
    }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>A provider whose language model needs the object's context (its project) to be made.</summary>
    public interface ILanguageModelProvider2 : ILanguageModelProvider
    {
        bool NeedsContextForLanguageModelProvision { get; }
    }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>A provider that also hands out the code tables of its language model.</summary>
    public interface ILanguageModelProvider3 : ILanguageModelProvider2
    {
        string GetLanguageModel2(out System.Collections.Generic.List<System.Collections.Generic.List<string>> codeTables);
    }
}
