using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.GVLObject
{
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Implementation of IObject3WayMerger that should be used for:
	/// - GVLObject
	/// </summary>
	[TypeGuid("{df358940-f3f5-43ea-9467-cf362cad24dd}")]
	public class GVLObject3WayMerger : IObject3WayMerger
	{
		#region Data members
		/// <summary>
		/// Type Guid
		/// </summary>
		static readonly Guid GUID_GENERICEMBEDDEDOBJECTMERGER = new Guid("{b980a497-2e85-482c-9b19-adc34b1499fc}");
		/// <summary>
		/// Singleton instance
		/// </summary>
		static readonly IGenericEmbeddedObject3WayMerger GENERICEMBEDDEDOBJECTMERGER = (IGenericEmbeddedObject3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTMERGER);
		#endregion

		#region IObject3WayMerger Members

		/// <summary>
		/// IObject3WayMerger.AcceptsObjectType()
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			//object comparer can only work with object deriving from GVLObject
			bool bRes = objectType != null && typeof(GVLObject).IsAssignableFrom(objectType);
			//embedded textdoc must also be merged.
			bRes = bRes && GENERICEMBEDDEDOBJECTMERGER.AcceptsObjectType(embeddedObjectTypes);
			// Both parts are required: the type must derive from GVLObject, and the generic merger
			// must accept the embedded types. VarPersistentObject, which the comparer accepts, is
			// not accepted here.
			return bRes;
		}


		/// <summary>
		/// IObject3WayMerger.GetSupportedMergeFlags()
		/// </summary>
		public MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes) {
			//this depends on the embedded objects
			return GENERICEMBEDDEDOBJECTMERGER.GetSupportedMergeFlags(embeddedObjectTypes);
		}


		/// <summary>
		/// IObject3WayMerger.Merge()
		/// </summary>
		public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject) {
			//basic structural ingredients are the same for merge and compare ...
			if (!GVLObjectComparer.CheckBasicEquality(destinationObject, incomingObject)) {
				// Parameter flag, attribute setting and network variable properties are never
				// merged. Any difference between destination and incoming is a conflict before the
				// embedded text is touched. The base object plays no part in this check.
				return MergeResult.Conflict;
			}

			//Delegate the remaining work to the generic object merger, feeding him with the embedded object
			MergeResult res = GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject);
			// The embedded declaration text is merged by the generic merger from the same objects.
			return res;
		}

		/// <summary>
		/// IObject3WayMerger.Merge()
		/// </summary>
		public MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject) {
			//basic structural ingredients are the same for merge and compare ...
			if (!GVLObjectComparer.CheckBasicEquality(destinationObject, incomingObject)) {
				// Same rule as the overload without an older object.
				return MergeResult.Conflict;
			}

			//Delegate the remaining work to the generic object merger, feeding him with the embedded object
			MergeResult res = GENERICEMBEDDEDOBJECTMERGER.Merge(flags, destinationObject, baseObject, incomingObject, olderObject);
			return res;
		}
		#endregion
	}
}
