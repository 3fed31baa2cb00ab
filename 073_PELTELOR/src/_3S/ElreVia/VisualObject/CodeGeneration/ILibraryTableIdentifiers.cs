namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Reached through ILibraryIdentifiers.TableIdentifiers.
    /// </summary>
    public interface ILibraryTableIdentifiers
    {
        // table elems
        String VisuFbElemTable              { get;  }
        // identifiers that should be accessed/read-only
        String VisuStructElementCallParam   { get; }
    }
}
