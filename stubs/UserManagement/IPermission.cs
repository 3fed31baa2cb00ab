// Part of the stand-in for the platform: one permission that a permission checker governs (an action
// on a target).
using System;

namespace PELTELOR.ElreVia.UserManagement
{
    public interface IPermission
    {
        Guid Id { get; }
        string ActionName { get; }
        string TargetName { get; }
        /// <summary>Whether the permissions dialog offers the permission.</summary>
        bool Editable { get; }
    }

    public interface IPermission2 : IPermission
    {
        /// <summary>The target's name without its path, as the permissions dialog shows it.</summary>
        string ShortTargetName { get; }
    }
}
