/*
 * Groups the string identifiers of element info items, reached through
 * ILibraryIdentifiers.ElementInfoIdentifiers. Every member is a get-only string, so callers can
 * only read names through it.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Represents identifiers that should be accessible in the element info.
    /// </summary>
    public interface ILibraryElementInfoIdentifiers
    {
        String MaxSubElemCount { get; }
        String SetFramePath { get; }
        String DataServerConfiguration { get; }
        String VisuVisibility { get; }
        String AssignInitValues { get; }
        String ResultServiceUnknown { get; }
        String ResultOk { get; }
        String NestedEditElement { get; }
        String SetDialogFlags { get; }
        String SetDialogInterfaceValues { get; }
    }
}
