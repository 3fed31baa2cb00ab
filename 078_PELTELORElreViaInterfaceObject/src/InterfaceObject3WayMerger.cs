/*
 * Lets project compare merge interface objects by passing each call on to a generic
 * embedded-object merger that is created once, when this type is first used. This type only adds
 * the check that the object type is an InterfaceObject; the supported flags and the merge itself
 * come entirely from the generic merger.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;
using System;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// <see cref="IObject3WayMerger"/> for an IInterfaceObject
	/// </summary>
	[TypeGuid("{12630ebd-4861-4320-8cf7-2473adebfc11}")]
	public class InterfaceObject3WayMerger : IObject3WayMerger
	{
		#region GenericEmbeddedObject3WayMerger
		private static readonly Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");
		/// <summary>
		/// One merger is shared by every instance. It is created from the GUID above through the
		/// component manager.
		/// </summary>
		private static readonly IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER = (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);
		#endregion


		/// <summary>
		/// True only when objectType is not null, is InterfaceObject or derives from it, and the
		/// generic merger accepts the embedded types.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return objectType != null
				&& typeof(InterfaceObject).IsAssignableFrom(objectType)
				&& GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
		}

		public MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes)
		{
			return GENERICEMBEDDEDOBJECTMERGER.GetSupportedMergeFlags(embeddedObjectTypes);;
		}

		public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject)
		{
			MergeResult result = GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject);

			return result;
		}

		/// <summary>
		/// Same as the four-argument overload, but olderObject is also passed through to the
		/// generic merger.
		/// </summary>
		public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject)
		{
			MergeResult result = GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject, olderObject); 

			return result;
		}
	}
}
