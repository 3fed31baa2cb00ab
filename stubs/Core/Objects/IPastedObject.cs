// Part of the stand-in for the platform: an object that a structured view pastes from a copied
// object stream, before and while it is added.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IPastedObject
    {
        Guid OldParentSVNodeGuid { get; }

        Guid ParentSVNodeGuid { get; set; }

        Guid OldObjectGuid { get; }

        Guid ObjectGuid { get; }

        int PastePosition { get; set; }

        IObject Object { get; set; }

        string Name { get; }

        IObjectProperty[] Properties { get; }

        /// <summary>True if the name differs (ignoring case) from the copied one.</summary>
        bool NameChanged { get; }

        Guid SrcParentSVNodeGuid { get; }

        int SrcChildIndex { get; }

        void RemoveProperty(Guid propertyGuid);
    }

    public interface IPastedObject2 : IPastedObject
    {
        void ChangeName(string stNameNew);
    }
}
