/*
 * Lets viewers built from several embedded diff viewers treat old and new viewer interfaces alike,
 * and combine their display modes and counts. A viewer without the second interface is wrapped.
 * The wrapper forwards navigation and accepting to that viewer and adds an all-or-nothing accept:
 * when Finish commits, the caller's transfer callback overwrites the left object with the right
 * one. The combining methods fold the modes and counts of all the given viewers.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Helps the viewers made of several embedded diff viewers (POU, transition) to treat them as one.
	/// </summary>
	[TypeGuid("{4495E454-1760-490D-8F5D-0322A0DD3BBF}")]
	public class MultiEmbeddedDiffViewerHelper : IMultiEmbeddedDiffViewerHelper
	{
		/// <summary>
		/// A viewer of the first version as a second-version one: accepting everything takes the whole embedded
		/// object over from the right by the transfer callback on Finish(true); anything less is the viewer's own.
		/// </summary>
		private class EmbeddedDiffViewer2Wrapper : IEmbeddedDiffViewer2
		{
			/// <summary>
			/// The left object is the one rewritten on a full accept; the right object is only
			/// read.
			/// </summary>
			private readonly IEmbeddedDiffViewer _viewer;
			private readonly int _nLeftProjectHandle;
			private readonly Guid _leftObjectGuid;
			private readonly int _nRightProjectHandle;
			private readonly Guid _rightObjectGuid;
			private readonly TransferEmbeddedObjectDelegate _transfer;
			private bool _bAllAccepted;

			public EmbeddedDiffViewer2Wrapper(IEmbeddedDiffViewer viewer, int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, TransferEmbeddedObjectDelegate transfer)
			{
				_viewer = viewer;
				_nLeftProjectHandle = nLeftProjectHandle;
				_leftObjectGuid = leftObjectGuid;
				_nRightProjectHandle = nRightProjectHandle;
				_rightObjectGuid = rightObjectGuid;
				_transfer = transfer;
			}

			public void UpdateContents(bool bOpposeChanges) { _viewer.UpdateContents(bOpposeChanges); }

			public void Finish(bool bCommit)
			{
				// Without a full accept, or when cancelling, the viewer commits or discards its
				// own edits as asked.
				if (!bCommit || !_bAllAccepted)
				{
					_viewer.Finish(bCommit);
					return;
				}
				// The viewer's own edits are discarded because the whole object is about to be
				// overwritten. The left object is then opened for modification, filled from the
				// right by the callback, and stored back.
				_viewer.Finish(false);
				IMetaObject right = SystemInstances.ObjectMgr.GetObjectToRead(_nRightProjectHandle, _rightObjectGuid);
				IMetaObject left = SystemInstances.ObjectMgr.GetObjectToModify(_nLeftProjectHandle, _leftObjectGuid);
				_transfer(right.Object, left.Object);
				SystemInstances.ObjectMgr.SetObject(left, true, null);
				// Cleared so a later Finish transfers again only after a new full accept.
				_bAllAccepted = false;
			}

			public Control EmbeddedControl { get { return _viewer.EmbeddedControl; } }
			public Control[] Panes { get { return _viewer.Panes; } }
			public bool CanNextDiff { get { return _viewer.CanNextDiff; } }
			public void NextDiff() { _viewer.NextDiff(); }
			public bool CanPreviousDiff { get { return _viewer.CanPreviousDiff; } }
			public void PreviousDiff() { _viewer.PreviousDiff(); }
			public bool CanAcceptBlock { get { return _viewer.CanAcceptBlock; } }
			public void AcceptBlock() { _viewer.AcceptBlock(); }
			public bool CanAcceptSingle { get { return _viewer.CanAcceptSingle; } }
			public void AcceptSingle() { _viewer.AcceptSingle(); }
			public bool CanAcceptProperties { get { return _viewer.CanAcceptProperties; } }
			public void AcceptProperties() { _viewer.AcceptProperties(); }
			public bool CanOpposeChanges { get { return _viewer.CanOpposeChanges; } }
			public string LeftLabel { get { return _viewer.LeftLabel; } }
			public string RightLabel { get { return _viewer.RightLabel; } }
			public bool CanHandleIgnoreWhitespace { get { return _viewer.CanHandleIgnoreWhitespace; } }
			public bool CanHandleIgnoreComments { get { return _viewer.CanHandleIgnoreComments; } }
			public bool CanHandleIgnoreProperties { get { return _viewer.CanHandleIgnoreProperties; } }
			public int AdditionsCount { get { return _viewer.AdditionsCount; } }
			public int DeletionsCount { get { return _viewer.DeletionsCount; } }
			public int ChangesCount { get { return _viewer.ChangesCount; } }
			/// <summary>
			/// A pending full accept counts as an unsaved change even when the viewer itself has
			/// none.
			/// </summary>
			public bool IsDirty() { return _bAllAccepted || _viewer.IsDirty(); }

			/// <summary>
			/// Only the exact value Accepted arms the full accept; any other value, including a
			/// combination of bits, disarms it.
			/// </summary>
			public void SetAllAcceptStates(AcceptState acceptState) { _bAllAccepted = acceptState == AcceptState.Accepted; }
			/// <summary>
			/// The wrapped viewer exposes no per-diff accept states, so these are unknown and the
			/// block and single setters do nothing.
			/// </summary>
			public AcceptState? CurrentAcceptState { get { return null; } }
			public DiffState? CurrentDiffState { get { return null; } }
			/// <summary>
			/// Also true when the viewer shows no additions, deletions or changes at all.
			/// </summary>
			public bool IsEverythingAccepted() { return _bAllAccepted || _viewer.AdditionsCount + _viewer.DeletionsCount + _viewer.ChangesCount == 0; }
			public void SetBlockAcceptState(AcceptState state) { }
			public void SetSingleAcceptState(AcceptState state) { }
			/// <summary>
			/// Fixed to text in two columns, which is also the only supported mode, so
			/// SetDisplayMode has nothing to change.
			/// </summary>
			public DiffDisplayMode CurrentDisplayMode { get { return DiffDisplayMode.Text | DiffDisplayMode.DoubleColumn; } }
			public DiffDisplayMode SupportedDisplayModes { get { return CurrentDisplayMode; } }
			public void SetDisplayMode(DiffDisplayMode mode) { }
			public int? GetAcceptionCount(DiffState state) { return null; }
		}

		public IEmbeddedDiffViewer2 WrapEmbeddedToVersion2IfNeeded(IEmbeddedDiffViewer viewer, int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, TransferEmbeddedObjectDelegate transfer)
		{
			// A viewer that already implements the second interface is returned unchanged; only
			// the others are wrapped.
			return viewer as IEmbeddedDiffViewer2 ?? new EmbeddedDiffViewer2Wrapper(viewer, nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, transfer);
		}

		/// <summary>The modes all viewers are in.</summary>
		public DiffDisplayMode GetCombinedCurrentDisplayMode(params IEmbeddedDiffViewer2[] viewers)
		{
			// Starts from All and ANDs, so a mode survives only if every viewer is in it; with no
			// viewers the result is All.
			DiffDisplayMode mode = DiffDisplayMode.All;
			foreach (IEmbeddedDiffViewer2 viewer in viewers)
				mode &= viewer.CurrentDisplayMode;
			return mode;
		}

		/// <summary>The modes some viewer supports.</summary>
		public DiffDisplayMode GetCombinedSupportedDisplayModes(params IEmbeddedDiffViewer2[] viewers)
		{
			// Starts from no mode and ORs; with no viewers the result is no mode.
			DiffDisplayMode mode = 0;
			foreach (IEmbeddedDiffViewer2 viewer in viewers)
				mode |= viewer.SupportedDisplayModes;
			return mode;
		}

		/// <summary>Each viewer that supports the mode is set to it.</summary>
		public void SetDisplayModes(DiffDisplayMode mode, params IEmbeddedDiffViewer2[] viewers)
		{
			foreach (IEmbeddedDiffViewer2 viewer in viewers)
			{
				// A viewer is switched only if it supports every bit of the requested mode, so
				// afterwards the viewers may be in different modes.
				if ((viewer.SupportedDisplayModes & mode) == mode)
					viewer.SetDisplayMode(mode);
			}
		}

		/// <summary>The sum of the viewers' counts; unknown if a viewer doesn't know its count.</summary>
		public int? GetAcceptionCount(DiffState state, params IEmbeddedDiffViewer2[] viewers)
		{
			// With no viewers the sum is 0. Counts 2 and 3 give 5, but 2 and unknown give null; a
			// wrapped viewer always reports unknown.
			int nCount = 0;
			foreach (IEmbeddedDiffViewer2 viewer in viewers)
			{
				int? nViewerCount = viewer.GetAcceptionCount(state);
				if (!nViewerCount.HasValue)
					return null;
				nCount += nViewerCount.Value;
			}
			return nCount;
		}
	}
}
