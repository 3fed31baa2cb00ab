/*
 * Gives interface ID identifiers through ILibraryIdentifiers.InterfaceIds; names mirror
 * ILibraryInterfaces members.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryInterfaceIds
    {
        String Visualization            { get; }
        String VisualElement            { get;  }
        String VisualizationDialog      { get;  }
    }
}
