/*
 * Hands three-way merges of DUTObject instances to a generic embedded-object merger, which is
 * created once from the component manager. Also adds an internal adapter that exposes a default
 * unique-id generator through IUniqueIdGenerator. The merger itself checks only that the object
 * type is a DUTObject. The shared generic merger decides whether the embedded types are accepted,
 * which merge flags are supported and how each merge runs.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DUTObject
{
	[TypeGuid("{fd078ed1-ea1d-45f3-8329-9201f9bd08e0}")]
	public class DUTObject3WayMerger : IObject3WayMerger
	{
		private static readonly Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");

		/// <summary>
		/// Created once by the static initializer and shared by every instance. If the component
		/// manager returns an object of another type, the cast throws when the class is first used.
		/// </summary>
		private static readonly IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER
			= (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);

		#region IObject3WayMerger Members

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// A null or non-DUTObject type returns false without asking the generic merger;
			// otherwise the embedded types decide.
			return (objectType != null) && typeof(DUTObject).IsAssignableFrom(objectType)
				&& GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
		}

		public MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes)
		{
			// objectType is not checked here; the flags depend only on the embedded types.
			return GENERICEMBEDDEDOBJECTMERGER.GetSupportedMergeFlags(embeddedObjectTypes);
		}

		public MergeResult Merge(PELTELOR.ElreVia.ProjectCompare.MergeFlags flags,
			PELTELOR.ElreVia.Core.Objects.IObject destinationObject,
			PELTELOR.ElreVia.Core.Objects.IObject baseObject,
			PELTELOR.ElreVia.Core.Objects.IObject incomingObject)
		{
			return GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject);
		}

		public MergeResult Merge(PELTELOR.ElreVia.ProjectCompare.MergeFlags flags,
			PELTELOR.ElreVia.Core.Objects.IObject destinationObject,
			PELTELOR.ElreVia.Core.Objects.IObject baseObject,
			PELTELOR.ElreVia.Core.Objects.IObject incomingObject,
			PELTELOR.ElreVia.Core.Objects.IObject olderObject)
		{
			// Same forwarding as the four-object overload, with the older object passed on
			// unchanged.
			return GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject, olderObject);
		}


		#endregion
	}

	/// <summary>
	/// Each IUniqueIdGenerator member is implemented explicitly and forwards to the member of the
	/// same name inherited from DefaultUniqueIdGenerator.
	/// </summary>
	internal class LocalUniqueIdGenerator : PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		#region IUniqueIdGenerator Members

		void IUniqueIdGenerator.Reset()
		{
			this.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool n)
		{
			return this.GetNext(n);
		}

		void IUniqueIdGenerator.Use(long n)
		{
			this.Use(n);
		}

		bool IUniqueIdGenerator.IsUsed(long n)
		{
			return this.IsUsed(n);
		}

		void IUniqueIdGenerator.RestoreFromString(string s)
		{
			this.RestoreFromString(s);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return this.StoreToString();
		}
		#endregion
	}

}
