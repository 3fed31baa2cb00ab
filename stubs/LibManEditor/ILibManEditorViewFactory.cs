// Part of the stand-in for the platform: a factory of the inner views of the library manager editor
// (part 083) that show an item of a library (parameters, inputs/outputs, documentation, graphics).
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
    public interface ILibManEditorViewFactory
    {
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool AcceptsObject(ILibManItem item, int nProjectHandle, Guid objectGuid);
        Control CreateView(ILibManItem item, int nProjectHandle, Guid objectGuid);
    }

    public interface ILibManEditorViewFactory2 : ILibManEditorViewFactory
    {
        Control CreateView(ILibManItem item, int nProjectHandle, Guid objectGuid, ILibManEditor owner);
    }

    public interface ILibManEditorViewFactory3 : ILibManEditorViewFactory2
    {
        Control CreateView(ILibManItem item, int nProjectHandle, Guid objectGuid, ILibManEditor owner, bool bTopLevelItem);
    }

    /// <summary>An inner view that runs standard commands (copy, find, ...) itself.</summary>
    public interface ILibManEditorViewHasExtendedFunctions
    {
        bool CanExecuteStandardCommand(Guid commandGuid);
        void ExecuteStandardCommand(Guid commandGuid);
    }
}
