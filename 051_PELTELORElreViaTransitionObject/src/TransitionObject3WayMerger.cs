/*
 * Lets the three-way merge framework handle transition objects by handing every call to a generic
 * embedded-object merger. Only the type check is its own. It accepts TransitionObject and its
 * subtypes, and only when the generic merger also accepts the embedded types.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TransitionObject
{
	[TypeGuid("{075F57EB-9E86-4A8C-BD62-D27CF6EC1AC0}")]
    public class TransitionObject3WayMerger : IObject3WayMerger
    {
        #region IObject3WayMerger Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // A null type is rejected before the assignability check.
            return (objectType != null) && typeof(TransitionObject).IsAssignableFrom(objectType) && GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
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
        /// Same as the four-argument merge, but the extra olderObject is passed through as well.
        /// </summary>
        public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject)
        {
            return GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject, olderObject);
        }

        #endregion

        #region internals

        readonly static Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");
        /// <summary>
        /// Created once, when the type is first used, from the fixed component GUID above; every
        /// merger instance shares it.
        /// </summary>
        readonly static IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER = (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);

        #endregion

    }
}
