/*
 * Compares POU objects for equality by handing the work to a generic embedded-object comparer,
 * which is created once from the component manager and shared by all instances.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.POUObject
{
    [TypeGuid("{9F0012A7-22EC-46db-9195-4510C127B700}")]
    public class POUObjectComparer : IObjectComparer
    {
        #region Fields

        private static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
        private static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);
        #endregion
        #region IObjectComparer Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // This checks against the IPOUObject interface rather than the POUObject class and
            // ignores embeddedObjectTypes entirely.
            return (objectType != null) && typeof(IPOUObject).IsAssignableFrom(objectType);
        }

        public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // The three ignore flags pass through unchanged, so the generic comparer decides how
            // whitespace, comments and properties are handled.
            return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject,bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
        }
        #endregion

    }

}
