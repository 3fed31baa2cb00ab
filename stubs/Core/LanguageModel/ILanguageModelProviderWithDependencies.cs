// Part of the stand-in for the platform: a language model provider whose change changes the
// language model of other objects.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILanguageModelProviderWithDependencies : ILanguageModelProvider
    {
        /// <summary>The objects whose language model must be given again when this one changes.</summary>
        Guid[] ObjectsToUpdate { get; }
    }
}
