/*
 * Decides whether two embedded implementation objects match. It accepts only types assignable to
 * INWLImplementationObject, then compares null-ness, default view mode and network count. Each
 * pair of networks at the same index is then handed to an NWLItemsComparer. The whitespace,
 * comment and property flags pass through unchanged. The comparer is set up to include
 * dependencies, so box instances, IL operands and box inputs and outputs take part.
 */
using System;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Compares two NWLImplementation objects.
    /// </summary>
    [TypeGuid("{B8A30316-B2C9-4eef-93FA-47AC3992DA45}")]
    public class NWLImplementationObjectComparer : IEmbeddedObjectComparer
    {
        #region IEmbeddedObjectComparer Members
        /// <inheritdoc/>
        public bool AcceptsObjectType(Type embeddedObjectType)
        {
            return embeddedObjectType != null && typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectType);
        }

        /// <inheritdoc/>
        public bool CheckEquality(IEmbeddedObject leftEmbeddedObject, IEmbeddedObject rightEmbeddedObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // A direct cast: null stays null and is handled below, while an object of another type
            // throws here instead of returning false.
            INWLImplementationObject leftObject = (INWLImplementationObject)leftEmbeddedObject;
            INWLImplementationObject rightObject = (INWLImplementationObject)rightEmbeddedObject;

            // Are both null?
            if (leftObject == null &&
                rightObject == null)
            {
                return true;
            }

            // Is only one null?
            if (leftObject == null && rightObject != null ||
                leftObject != null && rightObject == null)
            {
                return false;
            }

            // Are display modes equal
            if(leftObject.DefaultViewMode != rightObject.DefaultViewMode)
            {
                return false;
            }

            // Compare network count
            INetwork[] leftNetworkArray = leftObject.NetworkList;
            INetwork[] rightNetworkArray = rightObject.NetworkList;
            if (leftNetworkArray.Length != rightNetworkArray.Length)
            {
                return false;
            }

            // Iterate over all networks and check them for equality.
            NWLItemsComparer comparer = new NWLItemsComparer();
            // Passing 0 sets no flag, so IgnoreDependencies is off and the comparer descends into
            // dependencies.
            comparer.Initialize(0);
            // Networks are matched by position, so the same networks in a different order count as
            // different.
            for (int i = 0; i < leftNetworkArray.Length; i++)
            {
                if (!comparer.Equals(leftNetworkArray[i],
                                    rightNetworkArray[i],
                                    bIgnoreWhitespace,
                                    bIgnoreComments,
                                    bIgnoreProperties))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
