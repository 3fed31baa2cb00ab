// Part of the stand-in for the platform: a plug-in that edits the list of editor view factories offered
// for an object type (the print engine of part 102 asks each one before it picks a printable view).
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface ICustomizedEditorViewFactorySelector
    {
        void EditEditorViewFactoryList(LList<Guid> editorViewFactories, Type objectType, Type[] embeddedObjectTypes);
    }
}
