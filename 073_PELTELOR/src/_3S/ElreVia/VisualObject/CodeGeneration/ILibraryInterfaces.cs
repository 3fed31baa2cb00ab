/*
 * Provides library interface type identifiers through ILibraryIdentifiers.Interfaces; the first
 * three pair with ILibraryInterfaceIds by name.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryInterfaces
    {
        String IVisualization { get; }
        String IVisualElement { get;  }
        String IVisualizationDialog { get; }
        String IDialogManager { get; }
        String IVisuTextTranslator { get; }
        String IComplexElementCall { get;  }
    }
}
