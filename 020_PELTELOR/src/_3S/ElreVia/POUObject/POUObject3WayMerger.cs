/*
 * Merges POU objects three ways by passing every call to a generic embedded-object merger, which
 * is created once from the component manager. AcceptsObjectType adds its own check that the object
 * type derives from POUObject. The supported flags and both Merge overloads come straight from the
 * generic merger.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.POUObject
{
    [TypeGuid("{9ef8e786-0fee-43f9-b97f-13698b6a2702}")]
    public class POUObject3WayMerger : IObject3WayMerger
    {
        #region Fields

        private static readonly Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");
        /// <summary>
        /// The static initializer runs once, so all instances of this merger share one generic
        /// merger; the cast throws InvalidCastException if the component created for that GUID does
        /// not implement IGenericEmbeddedObject3WayMerger.
        /// </summary>
        private static readonly IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER = (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);
        #endregion
        #region IObject3WayMerger Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // A null type is rejected before IsAssignableFrom is called, and the embedded types
            // are judged only by the generic merger.
            return (objectType != null) && typeof(POUObject).IsAssignableFrom(objectType) && GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
        }

        public MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes)
        {
            return GENERICEMBEDDEDOBJECTMERGER.GetSupportedMergeFlags(embeddedObjectTypes);
        }

        public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject)
        {
            return GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject);
        }

        /// <summary>
        /// This overload takes an extra older object and passes it on unchanged as well.
        /// </summary>
        public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject)
        {
            return GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject, olderObject);
        }
        #endregion

    }

}
