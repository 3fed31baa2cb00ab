// Part of the stand-in for the platform: the main frame (the stand-in is
// PELTELOR.ElreVia.Core.Views.MainFrame).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    /// <summary>Decides whether a command (by its TypeGuid) is offered in a context menu.</summary>
    public delegate bool ContextMenuFilterCallback(Guid commandGuid);

    public interface IFrame
    {
        Form Form { get; }

        /// <summary>The message service of the frame's window (the engine's).</summary>
        PELTELOR.ElreVia.Core.IMessageService MessageService { get; }

        /// <summary>The view in front, or null.</summary>
        IView ActiveView { get; set; }

        /// <summary>Opens the view of the factory with the given TypeGuid (or returns the open one).</summary>
        IView OpenView(Guid factoryGuid, string stInstanceArgs);

        /// <summary>The view and editor view factories of the loaded parts.</summary>
        IViewFactoryManager ViewFactoryManager { get; }

        /// <summary>Opens an editor view of the object, made by the editor view factory with the given TypeGuid.</summary>
        IEditorView OpenEditorView(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, Guid factoryGuid, string stInstanceArgs);

        /// <summary>The open views of the factory with the given TypeGuid.</summary>
        IView[] GetViews(Guid factoryGuid);

        /// <summary>All open views.</summary>
        IView[] GetViews();

        /// <summary>Shows the view's caption again (it has changed).</summary>
        void UpdateCaption(IView view);

        /// <summary>Shows the context menu of the standard commands at a point of a control.</summary>
        void DisplayContextMenu(Guid contextGuid, Guid[] commandGuids, ContextMenuFilterCallback filter, Control control, Point pt);

        /// <summary>Closes the view (or editor view), unless a handler of ViewClosing cancels.</summary>
        void CloseView(IView view);

        /// <summary>A view (or editor view) has been opened.</summary>
        event ViewEventHandler ViewOpened;

        /// <summary>A view (or editor view) has been closed.</summary>
        event ViewEventHandler ViewClosed;

        /// <summary>The editor view whose page is in front, or null; setting it brings its page to the front.</summary>
        IEditorView EditorViewInFront { get; set; }

        /// <summary>The icon of the object's type from the loaded object and editor view factories: with bBaseTypes
        /// false only a factory of exactly that type, with true also one of a base type; null if none has one.</summary>
        Icon GetIconForObject(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, bool bBaseTypes);

        /// <summary>All open editor views.</summary>
        IEditorView[] GetEditorViews();

        /// <summary>The open editor views of the object (an empty array where there is none).</summary>
        IEditorView[] GetEditorViews(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos);

        /// <summary>The open editor views of the object of the project.</summary>
        IEditorView[] GetEditorViews(int nProjectHandle, Guid objectGuid);
    }

    public interface IFrame2 : IFrame
    {
        /// <summary>A composed image of the object (from complex-icon providers), or null.</summary>
        Image GetComplexIconForObject(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, bool bBaseTypes);
    }

    public interface IFrame3 : IFrame2
    {
    }

    public interface IFrame4 : IFrame3
    {
        /// <summary>A view is about to close; a handler may cancel.</summary>
        event ViewCancelEventHandler ViewClosing;
    }

    public interface IFrame5 : IFrame4
    {
        /// <summary>What the frame knows about an open view (its factory), or null.</summary>
        IViewInfo GetViewInfo(IView view);
    }

    public interface IFrame6 : IFrame5
    {
    }

    public interface IFrame7 : IFrame6
    {
        /// <summary>The frame's stored configuration of menus, toolbars, shortcuts and start views.</summary>
        IFrameConfiguration Configuration { get; }
    }

    public interface IFrame8 : IFrame7
    {
        /// <summary>Another view (or none) has come to the front.</summary>
        event EventHandler ActiveViewChanged;
    }

    public interface IFrame9 : IFrame8
    {
        /// <summary>Opens the view as OpenView(factoryGuid, stInstanceArgs); with bActivate it is brought to the front.</summary>
        IView OpenView(Guid factoryGuid, string stInstanceArgs, bool bActivate);

        /// <summary>Draws the user's eye to the view (its page title is marked until it is shown).</summary>
        void FlashView(IView view);

        /// <summary>Whether the open view is shown (Hidden: not in the frame).</summary>
        ViewVisibility GetVisibility(IView view);

        IPerspectiveManager PerspectiveMgr { get; }
    }

    public enum ViewVisibility
    {
        Visible,
        Hidden
    }

    public interface IFrame10 : IFrame9
    {
    }

    /// <summary>A frame whose views may float in windows of their own.</summary>
    public interface IFrame11 : IFrame10
    {
        /// <summary>The bounds of the view's floating window (bScreen: in screen coordinates); empty where it doesn't float.</summary>
        Rectangle GetFloatingRectangle(IView view, bool bScreen);

        void SetFloatingRectangle(IView view, Rectangle rectangle, bool bScreen);
    }
}
