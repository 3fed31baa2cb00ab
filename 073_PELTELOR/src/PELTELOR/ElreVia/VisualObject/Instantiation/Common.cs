/*
 * Holds the relationship rules shared by visualization instance objects: a parent must be an
 * IApplicationObject, and no child type is accepted. It also holds the namespace GUID that
 * VisualInstanceObject returns from its Namespace property.
 */
using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.Instantiation
{
    internal abstract class Guids
    {
        protected Guids()
        {}

        public static readonly Guid NamespaceGuid = new Guid("{FA65F0A5-32AB-4682-B630-26E62F7F2FD2}");
    }

    internal abstract class Common
    {
        #region IObject

        /// <summary>
        /// Returns -1 when the parent is null or not an application object, 1 when any children are
        /// supplied, and 0 otherwise. The parent check runs first, so a null parent with children
        /// still gives -1.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject == null || !(parentObject  is IApplicationObject))
                return -1;
            if (childObjects != null && childObjects.Length > 0)
                return 1;
            return 0;
        }

        /// <summary>
        /// Rejects every child type, whatever the argument.
        /// </summary>
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }

        public static bool AcceptsParentObject(IObject parentObject)
        {
            if (parentObject != null && parentObject is IApplicationObject)
                return true;
            return false;
        }
        #endregion
    }
}
