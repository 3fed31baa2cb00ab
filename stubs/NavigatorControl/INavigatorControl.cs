// Part of the stand-in for the platform: the navigator control interfaces (the tree of a project's
// structured view; implemented by NavigatorControl of part 090, created by TypeGuid
// {37311807-6228-42fd-8258-23B4C2669F54}).
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.NavigatorControl
{
    /// <summary>Whether the object of the stub is shown in the navigator.</summary>
    public delegate bool NavigatorControlFilterCallback(INavigatorControl control, IMetaObjectStub mos, object data);

    /// <summary>Lets the navigator's owner change how an object's node is drawn.</summary>
    public delegate void NavigatorRenderingCallback(INavigatorControl control, IMetaObjectStub mos, object data, ref string stText, ref Color foreColor, ref Color backColor, ref FontStyle fontStyle, ref Icon[] decoratingIcons);

    /// <summary>Runs when an action button drawn on a node is clicked.</summary>
    public delegate void NavigatorActionButtonExecuteCallback(INavigatorControl control, IMetaObjectStub mos, Rectangle buttonBounds, object data);

    public interface INavigatorControl : IView
    {
        bool SortByType { get; set; }
        bool SortAscending { get; set; }
        bool MultiSelect { get; set; }
        bool ReadOnly { get; set; }
        bool EnablePerformAction { get; set; }
        Guid PersistenceGuid { get; set; }
        Guid StructuredViewGuid { get; }
        ISVNode[] SelectedSVNodes { get; set; }
        ISVNode[] AllSVNodes { get; }
        int ProjectHandle { get; }
        NavigatorControlFilterCallback Callback { get; }
        object CallbackData { get; }
        NavigatorRenderingCallback RenderingCallback { get; }
        object RenderingCallbackData { get; }
        bool ShowTools { get; set; }
        int TopLevelObjectCount { get; }
        bool Focus();

        void SetAppearance(Icon smallIcon, Icon largeIcon, string stCaption, DockingPosition defaultDockingPosition, DockingPosition possibleDockingPositions, NavigatorRenderingCallback renderingCallback, object renderingCallbackData);
        void SetContent(int nProjectHandle, Guid structuredViewGuid, NavigatorControlFilterCallback callback, object callbackData);
        void Refill();
        void CollapseAll();
        void ExpandAll();
        void Collapse(Guid objectGuid);
        void Expand(Guid objectGuid);
        bool Expanded(Guid objectGuid);
        void UpdateNodes(Guid[] objectGuids);

        event EventHandler SelectionChanged;
        event EventHandler PerformAction;
        event EventHandler PopupContextMenu;
        event EventHandler FocusEnter;
        event EventHandler FocusLeave;
    }

    public interface INavigatorControl2 : INavigatorControl
    {
        bool CheckableNodes { get; set; }
        ISVNode[] CheckedSVNodes { get; set; }
        event EventHandler CheckChanged;
    }

    public interface INavigatorControl3 : INavigatorControl2
    {
        bool ShowMenuSortOrder { get; set; }
        bool ShowMenuSortType { get; set; }
    }

    public interface INavigatorControl4 : INavigatorControl3
    {
        IProjectModelProvider ProjectModelProvider { get; set; }
    }

    public interface INavigatorControl5 : INavigatorControl4
    {
    }

    public interface INavigatorControl6 : INavigatorControl5
    {
        /// <summary>Whether the control's selection becomes the primary project's selection.</summary>
        bool UpdateGlobalSelection { get; set; }
    }

    /// <summary>What a navigator node shows (the value of its cell).</summary>
    public interface INavigatorControlObjectNodeData
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Image Icon { get; }
        Icon[] DecoratingIcons { get; }
        string OrgName { get; }
        string Text { get; }
        Color ForeColor { get; }
        Color BackColor { get; }
        FontStyle FontStyle { get; }
        bool Checkable { get; }
        bool Checked { get; }
        Icon[] ActionButtonIcons { get; }
        NavigatorActionButtonExecuteCallback[] ActionButtonExecuteCallbacks { get; }
    }

    [Flags]
    public enum NavigatorControlObjectNodeState
    {
        Normal = 0x0,
        Focused = 0x1,
        Selected = 0x2,
        Hovered = 0x4
    }

    /// <summary>Draws navigator nodes in place of or in addition to the default drawing.</summary>
    public interface INavigatorControlObjectNodeRenderer
    {
        int GetPreferredWidth(Graphics g, INavigatorControlObjectNodeData data, int nDefaultWidth, object renderingCallbackData);
        Rectangle GetEditableArea(Graphics g, Rectangle rectCell, NavigatorControlObjectNodeState state, INavigatorControlObjectNodeData data, Rectangle rectDefault, object renderingCallbackData);
        /// <returns>True where the default drawing is skipped.</returns>
        bool DrawCell(Graphics g, Rectangle rectCell, NavigatorControlObjectNodeState state, INavigatorControlObjectNodeData data, object renderingCallbackData);
    }

    /// <summary>The data of a drag and drop between navigators.</summary>
    public interface INavigatorDragData
    {
        int SourceProcessHandle { get; set; }
        int SourceProjectHandle { get; set; }
        Guid SourceStructuredViewGuid { get; set; }
        Guid[] ObjectGuids { get; set; }
    }
}
