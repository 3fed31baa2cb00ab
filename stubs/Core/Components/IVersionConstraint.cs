// Part of the stand-in for the platform: the interface of a plug-in's version constraint in a profile.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Components
{
    public interface IVersionConstraint
    {
        Version FindVersionFast(IEnumerable<Version> versions);
    }
}
