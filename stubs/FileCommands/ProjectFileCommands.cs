// Part of the stand-in for the platform: the platform's file commands Open Project {9D09E965-...} and Close
// Project {7B7D5056-...}, which parts run by their guid (059 after extracting an archive, 063 after an
// installation); in the window they do what the frame's File menu does (its own items offer them to the user).
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.FileCommands
{
    public abstract class ProjectFileCommand : IStandardCommand
    {
        public Guid Category { get { return TypeGuidAttribute.FromType(typeof(FileCommandCategory)).Guid; } }
        public abstract string Name { get; }
        public string Description { get { return Name; } }
        public string ToolTipText { get { return Name; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }
        public bool Enabled { get { return true; } }
        public abstract string[] BatchCommand { get; }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public abstract void ExecuteBatch(string[] arguments);

        public bool IsVisible(bool bContextMenu)
        {
            return false;
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>Closes the primary project as the frame's Close Project does; false where the user cancels.</summary>
        protected static bool ClosePrimaryProject()
        {
            MainFrame frame = SystemInstances.Engine.Frame as MainFrame;
            if (frame != null)
                return frame.CloseProject();
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
                SystemInstances.Engine.Projects.PrimaryProject.Close();
            return true;
        }
    }

    /// <summary>Opens the project file of the argument as the primary project, after closing the one open.</summary>
    [TypeGuid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}")]
    public class OpenProjectCommand : ProjectFileCommand
    {
        public override string Name { get { return "Open Project File"; } }
        public override string[] BatchCommand { get { return new[] { "file", "open" }; } }

        public override void ExecuteBatch(string[] arguments)
        {
            if (arguments == null || arguments.Length != 1)
                throw new BatchTooFewArgumentsException(BatchCommand, arguments == null ? 0 : arguments.Length, 1);
            if (ClosePrimaryProject())
                SystemInstances.Engine.Projects.OpenProject(arguments[0], ProjectAttributes.Primary);
        }
    }

    [TypeGuid("{7B7D5056-5CD3-4132-9E49-D64781BF4A7C}")]
    public class CloseProjectCommand : ProjectFileCommand
    {
        public override string Name { get { return "Close Primary Project"; } }
        public override string[] BatchCommand { get { return new[] { "file", "close" }; } }

        public override void ExecuteBatch(string[] arguments)
        {
            ClosePrimaryProject();
        }
    }
}
