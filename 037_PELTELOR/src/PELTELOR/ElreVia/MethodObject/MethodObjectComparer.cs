/*
 * Provides equality comparison and three-way merging for method objects. Both classes pass every
 * call unchanged to generic embedded-object components, which are created from ComponentManager by
 * guid in static initializers. The method-specific code here is limited to the object-type
 * filters.
 */
namespace PELTELOR.ElreVia.MethodObject
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.ProjectCompare;

	#region ObjectComparer

    [TypeGuid("{72742D6D-2C4E-4337-8BAC-77F18C77B1A8}")]
    public class MethodObjectComparer : IObjectComparer
	{
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
            // Accepts POU and interface method types and their subtypes; a null type returns
            // false, and embeddedObjectTypes is not consulted.
            return (objectType != null) && ((typeof(IPOUMethodObject).IsAssignableFrom(objectType)) || (typeof(IInterfaceMethodObject).IsAssignableFrom(objectType)));
        }

        private static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
        /// <summary>
        /// Created once, when the class is initialized; if creation throws, the type cannot be
        /// initialized.
        /// </summary>
        private static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);
        
        public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // The three ignore flags are forwarded as given.
            return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
        }
    }

    [TypeGuid("{72be1a00-f95a-44d0-a24e-9b5c1ef8e963}")]
    public class MethodObject3WayMerger : ProjectCompare.IObject3WayMerger
    {
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Unlike the comparer, this filters on the AbstractMethodObject base class and also
            // requires the generic merger to accept the embedded types.
            return (objectType != null) && typeof(AbstractMethodObject).IsAssignableFrom(objectType) && GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
        }

        private static readonly Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");
        private static readonly IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER = (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);

        public MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes)
        {
            // objectType is not forwarded; only the embedded types determine the flags.
            return GENERICEMBEDDEDOBJECTMERGER.GetSupportedMergeFlags(embeddedObjectTypes);
        }

        public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject)
        {
            MergeResult result = GENERICEMBEDDEDOBJECTMERGER.Merge(flags,
                                                                   destinationObject,
                                                                   baseObject,
                                                                   incomingObject);

            return result;
        }


        /// <summary>
        /// This overload forwards the extra olderObject as well.
        /// </summary>
        public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject)
        {
            MergeResult result = GENERICEMBEDDEDOBJECTMERGER.Merge(flags,
                                                                   destinationObject,
                                                                   baseObject,
                                                                   incomingObject,
                                                                   olderObject);

            return result;
        }


    }
    
	#endregion
} // namespace PELTELOR.ElreVia.MethodObject
