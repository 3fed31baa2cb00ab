/*
 * Decides where a unit conversion object may sit: it may have no parent or an application object
 * as parent, and any child type is allowed.
 */
using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    internal abstract class Relationships
    {
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return true;
        }

        public static bool AcceptsParentObject(IObject parentObject)
        {
            if (parentObject == null)
                return true;
            else
            {
                if (parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns 0 only when a parent is given, objectType implements IUnitConversionObject and
        /// the parent implements IApplicationObject; every other combination, including a null
        /// parent, gives -1.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects, Type objectType)
        {
            if (parentObject != null && ReflectionHelper.CheckImplementsInterface(objectType, typeof(IUnitConversionObject).FullName))
            {
                if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
                    return -1;
                return 0;
			}
			return -1;
		}
    }
}
