// Part of the stand-in for the platform: the body of a POU in one language and the factories of the
// languages (part 144 STObject gives the ST one), which the wizards offer.
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ImplementationObject
{
    public interface IImplementationObject : IEmbeddedObject, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelSnippetProvider
    {
    }

    public interface IImplementationObjectFactory
    {
        string Name { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        /// <summary>A new, empty body in the factory's language.</summary>
        IImplementationObject Create();
    }

    public interface IImplementationObjectFactory2 : IImplementationObjectFactory
    {
        /// <summary>Whether the language may be offered now.</summary>
        bool IsAvailable { get; }
    }

    /// <summary>A language whose bodies keep a state between calls (not for functions).</summary>
    public interface IRequiresState
    {
    }
}
