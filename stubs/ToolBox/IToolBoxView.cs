// Part of the stand-in for the platform: the tool box view as the editors and the frame see it (IToolBoxView, IToolBoxView2; the view is part 089's ToolBoxView).
using System;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ToolBox
{
    public interface IToolBoxView : IView
    {
        /// <summary>The item picked in the tool box; an editor sets it back to its pointer.</summary>
        IToolBoxItem SelectedItem { get; set; }

        /// <summary>The tool box reads the items of the editor again.</summary>
        void InvalidateItems(IHasToolBoxItems htbi);

        event EventHandler SelectedItemChanged;
    }

    public interface IToolBoxView2 : IToolBoxView
    {
        /// <summary>Whether the tool box has anything to show for the editor in front.</summary>
        bool IsVisible { get; }

        event EventHandler SelectedTabChanged;
    }
}
