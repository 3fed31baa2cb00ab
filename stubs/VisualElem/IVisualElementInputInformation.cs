// Part of the stand-in for the platform: the interface IVisualElementInputInformation of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElementInputInformation
    {
        string Name { get; }
        string TypeName { get; }
        string Description { get; }

        /// <summary>The tree of type nodes of the input's type.</summary>
        ITypeNodeTree GenericInputTree { get; }
        string InstallationLibrary { get; }
    }
}
