// Part of the stand-in for the platform: compares one property of two versions of an object for the project
// compare (PELTELOR.ElreVia.ProjectCompare).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
    public interface IObjectPropertyComparer
    {
        bool AcceptsObjectProperty(Guid propertyGuid);

        bool CheckEquality(IObjectProperty leftProperty, IObjectProperty rightProperty, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
    }
}
