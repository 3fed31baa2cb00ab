// Part of the stand-in for the platform: the workspace object of a project (Project Settings), which
// keeps the project's copy of the user options as one saved block.
namespace PELTELOR.ElreVia.WorkspaceObject
{
    public interface IWorkspaceObject : PELTELOR.ElreVia.Core.Objects.IObject
    {
        /// <summary>The user options as the option storage saves them (null: none kept yet).</summary>
        byte[] OptionData { get; set; }
    }
}
