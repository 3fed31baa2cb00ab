/*
 * Static rules for where a transition object may be placed, plus lookups of shared services. A
 * parent is accepted only when it implements IPOUObject, checked by the interface's full name, and
 * holds at least one embedded IImplementationObject. CheckRelationships turns that answer into 0
 * for allowed or -1 for refused, without looking at the child objects.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TransitionObject
{
    internal abstract class Common
    {
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return true;
        }

        /// <summary>
        /// A POU parent whose embedded-object array is null or empty returns false.
        /// </summary>
        public static bool AcceptsParentObject(IObject parentObject)
        {
            if ((parentObject != null) && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPOUObject).FullName))
            {
                IEmbeddedObject[] eo = parentObject.EmbeddedObjects;
                if (eo != null)
                {
                    foreach (IEmbeddedObject childObject in eo)
                    {
                        if (typeof(IImplementationObject).IsAssignableFrom(childObject.GetType()))
                            return true;
                    }
                }
            }
            return false;
        }

        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (!AcceptsParentObject(parentObject))
                return -1;

            // allowed
            return 0;
        }

        /// <summary>
        /// Fetched again from the instance factory on every access; nothing is cached.
        /// </summary>
        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.
                    GetSystemInstance(typeof(ICompilerVersionManager).FullName);
            }
        }

        /// <summary>
        /// Unlike ImplObjectFactoryEntry.TypeGuid, this throws when the attribute is missing
        /// instead of returning Guid.Empty.
        /// </summary>
        public static Guid TypeGuidFromPublicObject(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            object[] atts = obj.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false);
            if (atts.Length == 0)
                throw new ArgumentException("obj is no public type because there is no typeguid attribute", "obj");
            return ((TypeGuidAttribute)atts[0]).Guid;
        }
    }

}
