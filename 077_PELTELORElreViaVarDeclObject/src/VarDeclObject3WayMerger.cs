/*
 * Merges the declaration text of ITextVarDeclObject embedded objects. Each object's
 * TextDocument.Text is read and handed to a shared IString3WayMerger component, created by GUID
 * through ComponentManager. The merged text is written back into the destination object unless the
 * merge reports Failure. AcceptsObjectType decides which types reach Merge, and the casts in Merge
 * rely on every passed object implementing ITextVarDeclObject.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.VarDeclObject
{
	[TypeGuid("{e53adf2c-e40c-4941-95ea-820adb481326}")]
	public class VarDeclObject3WayMerger : IEmbeddedObject3WayMerger
	{
		#region IEmbeddedObject3WayMerger Members

		public bool AcceptsObjectType(Type embeddedObjectType)
		{
			// A null type is rejected, and any type assignable to ITextVarDeclObject is accepted.
			return embeddedObjectType != null
				&& typeof(ITextVarDeclObject).IsAssignableFrom(embeddedObjectType);
		}

		private static readonly Guid GUID_IECTEXTMERGER
			= new Guid("{076dd918-c68e-42d0-be2e-cc0ed628583c}");

		/// <summary>
		/// Created once when the class is first initialized and shared by every instance, so all
		/// merges go through this one component.
		/// </summary>
		private static readonly IString3WayMerger IECTEXTMERGER =
			(IString3WayMerger)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTMERGER);

		public MergeFlags GetSupportedMergeFlags(Type embeddedObjectType)
		{
			// The flags come from the text merger whatever type is given.
			return IECTEXTMERGER.SupportedMergeFlags;
		}

		public MergeResult Merge(MergeFlags flags,
			IEmbeddedObject destinationObject,
			IEmbeddedObject baseObject,
			IEmbeddedObject incomingObject)
		{
			String stDestination = ((ITextVarDeclObject)destinationObject).TextDocument.Text;
			String stBase = ((ITextVarDeclObject)baseObject).TextDocument.Text;
			String stIncoming = ((ITextVarDeclObject)incomingObject).TextDocument.Text;
			MergeResult eResult = IECTEXTMERGER.Merge(
				flags, ref stDestination, stBase, stIncoming);
			// Any result other than Failure writes the merged text back, so the destination keeps
			// its original text only on Failure.
			if (eResult != MergeResult.Failure)
			{
				((ITextVarDeclObject)destinationObject).TextDocument.Text = stDestination;
			}
			return eResult;
		}

		public MergeResult Merge(MergeFlags flags,
			IEmbeddedObject destinationObject,
			IEmbeddedObject baseObject,
			IEmbeddedObject incomingObject,
			IEmbeddedObject olderObject)
		{
			String stDestination = ((ITextVarDeclObject)destinationObject).TextDocument.Text;
			String stBase = ((ITextVarDeclObject)baseObject).TextDocument.Text;
			String stIncoming = ((ITextVarDeclObject)incomingObject).TextDocument.Text;
			// The older object's text goes to the merger's five-argument overload, and how it is
			// used is up to that merger.
			String stOlder = ((ITextVarDeclObject)olderObject).TextDocument.Text;
			MergeResult eResult = IECTEXTMERGER.Merge(
				flags, ref stDestination, stBase, stIncoming, stOlder);
			if (eResult != MergeResult.Failure)
			{
				((ITextVarDeclObject)destinationObject).TextDocument.Text = stDestination;
			}
			return eResult;
		}

		#endregion
	}
}
