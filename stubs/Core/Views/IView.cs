// Part of the stand-in for the platform: a view (a tool window such as a navigator or the message
// view) that the main frame shows.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IView
    {
        /// <summary>The control that the frame places in its window.</summary>
        Control Control { get; }

        Control[] Panes { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        string Caption { get; }

        string Description { get; }

        DockingPosition DefaultDockingPosition { get; }

        DockingPosition PossibleDockingPositions { get; }

        bool CanExecuteStandardCommand(Guid commandGuid);

        void ExecuteStandardCommand(Guid commandGuid);
    }

    public interface IView2 : IView
    {
        /// <summary>Whether the view starts collapsed where it is docked.</summary>
        bool CollapseByDefault { get; }
    }
}
