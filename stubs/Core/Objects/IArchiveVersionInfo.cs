// Part of the stand-in for the platform: answers which version of an object an archive writes.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IArchiveVersionInfo
    {
        Profile Profile { get; }

        /// <summary>The version to write the object for, or null.</summary>
        Version GetTargetVersion(object obj);

        /// <summary>The installed version of the object's plug-in, or null.</summary>
        Version GetCurrentVersion(object obj);
    }
}
