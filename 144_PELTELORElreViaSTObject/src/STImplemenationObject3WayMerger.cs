/*
 * Merges the structured text of implementation objects by reading each object's TextDocument text,
 * passing the strings to a shared text merger component, and writing the merged result back into
 * the destination object. Both Merge overloads follow the same read, merge and write-back path;
 * the second also passes the text of an older version. Only types implementing
 * ISTImplementationObject are accepted, and the casts in Merge rely on that.
 */
using System;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.STObject
{
	[TypeGuid("{8d0cb7f5-2971-40eb-af2f-695e97a83a39}")]
	public class STImplemenationObject3WayMerger : IEmbeddedObject3WayMerger
	{
		private static readonly Guid GUID_IECTEXTMERGER = new Guid("{076dd918-c68e-42d0-be2e-cc0ed628583c}");
		/// <summary>
		/// Created once when the class is first used and shared by every merger instance; the
		/// supported flags and all merge work come from it.
		/// </summary>
		private static readonly IString3WayMerger IECTEXTMERGER = (IString3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTMERGER);

		#region IEmbeddedObject3WayMerger Members

		public bool AcceptsObjectType(Type embeddedObjectType)
		{
			return embeddedObjectType != null && typeof(ISTImplementationObject).IsAssignableFrom(embeddedObjectType);
		}

		public MergeFlags GetSupportedMergeFlags(Type embeddedObjectType)
		{
			return IECTEXTMERGER.SupportedMergeFlags;
		}

		public MergeResult Merge(MergeFlags flags, IEmbeddedObject destinationObject, IEmbeddedObject baseObject, IEmbeddedObject incomingObject)
		{
			string stDestination = ((ISTImplementationObject)destinationObject).TextDocument.Text;

			string stBase = ((ISTImplementationObject)baseObject).TextDocument.Text;
			string stIncom = ((ISTImplementationObject)incomingObject).TextDocument.Text;

			MergeResult eResult = IECTEXTMERGER.Merge(flags, ref stDestination, stBase, stIncom);
			// The merged text is written back only when the merge did not abort, so an aborted
			// merge leaves the destination document unchanged.
			if (eResult != MergeResult.Abort)
			{
				((ISTImplementationObject)destinationObject).TextDocument.Text = stDestination;
			}
			return eResult;
		}

		public MergeResult Merge(MergeFlags flags, IEmbeddedObject destinationObject, IEmbeddedObject baseObject, IEmbeddedObject incomingObject, IEmbeddedObject olderObject)
		{
			string stDestination = ((ISTImplementationObject)destinationObject).TextDocument.Text;

			string stBase = ((ISTImplementationObject)baseObject).TextDocument.Text;
			string stIncom = ((ISTImplementationObject)incomingObject).TextDocument.Text;
			string stOlder = ((ISTImplementationObject)olderObject).TextDocument.Text;

			MergeResult eResult = IECTEXTMERGER.Merge(flags, ref stDestination, stBase, stIncom, stOlder);
			if (eResult != MergeResult.Abort)
			{
				((ISTImplementationObject)destinationObject).TextDocument.Text = stDestination;
			}
			return eResult;
		}
		#endregion
	}
}
