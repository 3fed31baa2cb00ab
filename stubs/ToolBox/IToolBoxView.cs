// Part of the stand-in for the platform: the tool box view as the editors see it (IToolBoxView; the view is part 089's ToolBoxView).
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
}
