// Part of the stand-in for the platform: compares embedded objects of one kind (declarations, bodies)
// for the project compare (PELTELOR.ElreVia.ProjectCompare).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
    public interface IEmbeddedObjectComparer
    {
        bool AcceptsObjectType(Type embeddedObjectType);

        bool CheckEquality(IEmbeddedObject leftEmbeddedObject, IEmbeddedObject rightEmbeddedObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
    }

    /// <summary>Compares two IEC texts.</summary>
    public interface IIECTextComparer
    {
        bool CheckEquality(string stLeft, string stRight, bool bIgnoreWhitespace, bool bIgnoreComments);
    }
}
