// Part of the stand-in for the platform: objects that carry a documentation text, and the object
// property that holds it (implemented by ObjectCommands' DocumentationProperty).
namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>Marks object types whose objects may carry a documentation property.</summary>
    public interface IHasDocumentation
    {
    }

    public interface IDocumentationProperty : IObjectProperty
    {
        string Documentation { get; set; }
    }
}
