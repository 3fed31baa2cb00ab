/*
 * Compares the text of two objects line by line and lets the user take lines from the right into
 * the left. Initialize stores the two objects, the ignore flags, the labels and the text provider.
 * UpdateContents reads both texts, runs the diff engine and fills both read-only panes with one
 * line per diff row, so row i is line i in each pane. One accept flag per row is set or cleared at
 * the caret, for its block or its single row, or for all rows at once. Finish(true) writes the
 * merged lines into the left object and clears the flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// Tells what differs in a shown line of a text diff and whether the line is taken over.
	/// </summary>
	internal delegate void TextDiffCallbackHandler(int nLine, out DiffState diffState, out AcceptState acceptState);

	/// <summary>
	/// The embedded diff viewer of one text document of an object {CFE9061F-18DB-4df0-AE74-B876E42E3108}: the
	/// editors' diff viewer factories give it the provider of the text it compares.
	/// </summary>
	public interface IIECEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		/// <summary>
		/// The handles and GUIDs name the left and right objects; the provider chooses which of
		/// their text documents is compared.
		/// </summary>
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, ITextDocumentProvider textDocumentProvider);
	}

	/// <summary>
	/// Shows the left and the right text side by side, line against line; a line missing on one side is
	/// blank there. Lines that differ are marked; accepted ones are taken over into the left object on
	/// Finish(true).
	/// </summary>
	[TypeGuid("{CFE9061F-18DB-4df0-AE74-B876E42E3108}")]
	public class IECEmbeddedDiffViewer : UserControl, IIECEmbeddedDiffViewer, IEmbeddedDiffViewer2
	{
		/// <summary>
		/// Both are component GUIDs resolved through the component manager: the engine is created
		/// anew on each UpdateContents, and the comparer once for each LineComparer.
		/// </summary>
		private static readonly Guid GUID_DIFFENGINE = new Guid("{7C7CB79F-1A93-490b-A445-0323F024BFD1}");
		private static readonly Guid GUID_IECTEXTCOMPARER = new Guid("{0DE75C6C-57AC-4718-806D-B36009CA45DE}");

		private class LineComparer : IDiffComparer
		{
			private readonly IIECTextComparer _comparer = (IIECTextComparer)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTCOMPARER);

			public bool Equals(object leftElement, object rightElement, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
			{
				// Equality comes from the IEC text comparer, so the whitespace and comments flags
				// decide whether two lines count as equal; the properties flag isn't passed on.
				return _comparer.CheckEquality((string)leftElement, (string)rightElement, bIgnoreWhitespace, bIgnoreComments);
			}

			public int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
			{
				// Every line hashes to 0, so no two lines are told apart by their hash.
				return 0;
			}
		}

		private int _nLeftProjectHandle;
		private Guid _leftObjectGuid;
		private int _nRightProjectHandle;
		private Guid _rightObjectGuid;
		private bool _bIgnoreWhitespace;
		private bool _bIgnoreComments;
		private string _stLeftLabel;
		private string _stRightLabel;
		private ITextDocumentProvider _textDocumentProvider;
		/// <summary>
		/// _rows and _accepted keep the same length: the constructor starts both empty, and
		/// UpdateContents and Finish size _accepted to the row count.
		/// </summary>
		private IDiffItem[] _rows = new IDiffItem[0];
		private bool[] _accepted = new bool[0];
		/// <summary>
		/// The line break used for the write-back. UpdateContents takes it from the left text, so a
		/// CRLF text stays CRLF.
		/// </summary>
		private string _stNewLine = "\n";
		private SplitContainer _splitContainer;
		private SynEdControl _leftControl;
		private SynEdControl _rightControl;

		public IECEmbeddedDiffViewer()
		{
			_splitContainer = new SplitContainer();
			_splitContainer.Dock = DockStyle.Fill;
			_splitContainer.Orientation = Orientation.Vertical;
			_leftControl = new SynEdControl();
			_rightControl = new SynEdControl();
			foreach (SynEdControl control in new SynEdControl[] { _leftControl, _rightControl })
			{
				control.Dock = DockStyle.Fill;
				control.Buffer.ReadOnly = true;
				// Each pane asks GetLineState for the diff state and accept state of a line it
				// draws; because row i is line i in both panes, one callback serves both.
				control.TextArea.AddExtension(-1, new DiffTextAreaExtension(control, GetLineState));
			}
			_splitContainer.Panel1.Controls.Add(_leftControl);
			_splitContainer.Panel2.Controls.Add(_rightControl);
			Controls.Add(_splitContainer);
			Size = new Size(640, 480);
		}

		public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, ITextDocumentProvider textDocumentProvider)
		{
			if (textDocumentProvider == null)
				throw new ArgumentNullException("textDocumentProvider");
			_nLeftProjectHandle = nLeftProjectHandle;
			_leftObjectGuid = leftObjectGuid;
			_nRightProjectHandle = nRightProjectHandle;
			_rightObjectGuid = rightObjectGuid;
			_bIgnoreWhitespace = bIgnoreWhitespace;
			_bIgnoreComments = bIgnoreComments;
			_stLeftLabel = stLeftLabel;
			_stRightLabel = stRightLabel;
			_textDocumentProvider = textDocumentProvider;
		}

		private string ReadText(int nProjectHandle, Guid objectGuid)
		{
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
			// A null text counts as empty, and an empty text splits into one empty line.
			return _textDocumentProvider.GetTextDocument(mo.Object).Text ?? string.Empty;
		}

		private static string[] SplitLines(string stText)
		{
			// CRLF is listed before LF, so "a\r\nb" gives "a" and "b" with no stray CR. A bare CR
			// stays in its line, and a trailing break yields a last empty line.
			return stText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
		}

		private void GetLineState(int nLine, out DiffState diffState, out AcceptState acceptState)
		{
			// Lines outside the rows are drawn with no diff state and no accept mark.
			bool bRow = nLine >= 0 && nLine < _rows.Length;
			diffState = bRow ? _rows[nLine].DiffState : DiffState.None;
			acceptState = bRow && _accepted[nLine] ? AcceptState.Accepted : AcceptState.NotNeeded;
		}

		private int CurrentRow
		{
			// The caret line of the right pane if it has focus, otherwise of the left; both panes
			// show the same rows, so either one maps to a row index.
			get { return (_rightControl.ContainsFocus ? _rightControl : _leftControl).CaretLine; }
		}

		private void GoToRow(int nRow)
		{
			// Both carets move, so the panes stay on the same row.
			_leftControl.CaretPosition = _leftControl.Buffer.GetLineStartOffset(nRow);
			_rightControl.CaretPosition = _rightControl.Buffer.GetLineStartOffset(nRow);
		}

		private bool IsDiff(int nRow)
		{
			// Out of range counts as no difference, which lets the scans below stop at either end
			// without extra bounds checks.
			return nRow >= 0 && nRow < _rows.Length && _rows[nRow].DiffState != DiffState.Nothing;
		}

		/// <summary>The first row of the next (nStep 1) or previous (nStep -1) block of differing rows, or -1.</summary>
		private int FindBlock(int nStep)
		{
			// Steps out of the block holding the caret, skips equal rows, and on a backward search
			// climbs to the first row of the block it finds. Example: rows 3 to 5 differ; from
			// caret 1 with step 1 it returns 3; from caret 8 with step -1 it reaches 5 and climbs
			// to 3.
			int nRow = CurrentRow;
			while (IsDiff(nRow))
				nRow += nStep;
			while (nRow >= 0 && nRow < _rows.Length && !IsDiff(nRow))
				nRow += nStep;
			// The scan ran off one end without meeting a differing row.
			if (!IsDiff(nRow))
				return -1;
			while (nStep < 0 && IsDiff(nRow - 1))
				nRow--;
			return nRow;
		}

		private void SetAccepted(int nFrom, int nTo, AcceptState state)
		{
			// Rows without a difference are never marked, so IsDirty and the write-back only see
			// real differences. Neutral and Rejected clear a mark; any other state sets it.
			for (int i = nFrom; i <= nTo; i++)
			{
				if (IsDiff(i))
					_accepted[i] = state != AcceptState.Neutral && state != AcceptState.Rejected;
			}
			// Both panes are repainted so the marks drawn through GetLineState follow the change.
			_leftControl.Invalidate(true);
			_rightControl.Invalidate(true);
		}

		private int CountRows(DiffState state)
		{
			int nCount = 0;
			foreach (IDiffItem row in _rows)
			{
				if (row.DiffState == state)
					nCount++;
			}
			return nCount;
		}

		#region IEmbeddedDiffViewer Members

		public void UpdateContents(bool bOpposeChanges)
		{
			string stLeft = ReadText(_nLeftProjectHandle, _leftObjectGuid);
			string stRight = ReadText(_nRightProjectHandle, _rightObjectGuid);
			// The panes are always joined with LF; this keeps the left text's own line break for
			// Finish.
			_stNewLine = stLeft.Contains("\r\n") ? "\r\n" : "\n";
			IDiffEngine engine = (IDiffEngine)ComponentManager.Singleton.CreateInstance(GUID_DIFFENGINE);
			_rows = engine.Compare(SplitLines(stLeft), SplitLines(stRight), new LineComparer(), _bIgnoreWhitespace, _bIgnoreComments, false, bOpposeChanges);
			// A new row array replaces the old one, so every earlier accept mark is dropped.
			_accepted = new bool[_rows.Length];
			StringBuilder sbLeft = new StringBuilder();
			StringBuilder sbRight = new StringBuilder();
			for (int i = 0; i < _rows.Length; i++)
			{
				// Joining with LF keeps row i on line i. A null item on a missing side appends
				// nothing, which leaves a blank line there.
				if (i > 0)
				{
					sbLeft.Append('\n');
					sbRight.Append('\n');
				}
				sbLeft.Append((string)_rows[i].LeftItem);
				sbRight.Append((string)_rows[i].RightItem);
			}
			// The buffers stay read-only for the user; the flag is lifted only while the text is
			// set.
			_leftControl.Buffer.ReadOnly = false;
			_rightControl.Buffer.ReadOnly = false;
			_leftControl.Text = sbLeft.ToString();
			_rightControl.Text = sbRight.ToString();
			_leftControl.Buffer.ReadOnly = true;
			_rightControl.Buffer.ReadOnly = true;
		}

		/// <summary>With bCommit, the left object's text becomes the left lines with the accepted rows taken from the right.</summary>
		public void Finish(bool bCommit)
		{
			// Nothing is written without a commit or without at least one accepted row.
			if (!bCommit || !IsDirty())
				return;
			List<string> liLines = new List<string>();
			for (int i = 0; i < _rows.Length; i++)
			{
				// An accepted row takes the right line, any other row the left line; a null side
				// is dropped. Example: rows (a,a), (b,null) accepted and (null,c) not accepted
				// give just "a".
				object line = _accepted[i] ? _rows[i].RightItem : _rows[i].LeftItem;
				if (line != null)
					liLines.Add((string)line);
			}
			// Only the left object is fetched for modification, its text replaced and stored; the
			// right object isn't changed.
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_nLeftProjectHandle, _leftObjectGuid);
			_textDocumentProvider.GetTextDocument(mo.Object).Text = string.Join(_stNewLine, liLines.ToArray());
			SystemInstances.ObjectMgr.SetObject(mo, true, null);
			// The marks are cleared, but the panes keep showing the old comparison until
			// UpdateContents runs again.
			_accepted = new bool[_rows.Length];
		}

		public Control EmbeddedControl
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get { return new Control[] { _leftControl, _rightControl }; }
		}

		public bool CanNextDiff
		{
			get { return FindBlock(1) >= 0; }
		}

		public void NextDiff()
		{
			int nRow = FindBlock(1);
			if (nRow >= 0)
				GoToRow(nRow);
		}

		public bool CanPreviousDiff
		{
			get { return FindBlock(-1) >= 0; }
		}

		public void PreviousDiff()
		{
			int nRow = FindBlock(-1);
			if (nRow >= 0)
				GoToRow(nRow);
		}

		public bool CanAcceptBlock
		{
			// Both accept commands need the caret on a differing row, and each toggles between
			// accepted and neutral.
			get { return IsDiff(CurrentRow); }
		}

		public void AcceptBlock()
		{
			// The caret row's own mark decides whether its whole block is set or cleared.
			SetBlockAcceptState(_accepted[CurrentRow] ? AcceptState.Neutral : AcceptState.Accepted);
		}

		public bool CanAcceptSingle
		{
			get { return IsDiff(CurrentRow); }
		}

		public void AcceptSingle()
		{
			SetSingleAcceptState(_accepted[CurrentRow] ? AcceptState.Neutral : AcceptState.Accepted);
		}

		public bool CanAcceptProperties
		{
			// Properties aren't part of a text comparison, so there is nothing to accept.
			get { return false; }
		}

		public void AcceptProperties()
		{
		}

		public bool CanOpposeChanges
		{
			get { return true; }
		}

		public string LeftLabel
		{
			get { return _stLeftLabel; }
		}

		public string RightLabel
		{
			get { return _stRightLabel; }
		}

		public bool CanHandleIgnoreWhitespace
		{
			get { return true; }
		}

		public bool CanHandleIgnoreComments
		{
			get { return true; }
		}

		public bool CanHandleIgnoreProperties
		{
			get { return false; }
		}

		public int AdditionsCount
		{
			get { return CountRows(DiffState.Addition); }
		}

		public int DeletionsCount
		{
			get { return CountRows(DiffState.Deletion); }
		}

		public int ChangesCount
		{
			get { return CountRows(DiffState.Change); }
		}

		public bool IsDirty()
		{
			// Dirty means that at least one row is marked as accepted.
			return Array.IndexOf(_accepted, true) >= 0;
		}

		#endregion

		#region IEmbeddedDiffViewer2 Members

		public void SetAllAcceptStates(AcceptState acceptState)
		{
			// With no rows the range is 0 to -1, and nothing is marked.
			SetAccepted(0, _rows.Length - 1, acceptState);
		}

		public AcceptState? CurrentAcceptState
		{
			get
			{
				int nRow = CurrentRow;
				if (!IsDiff(nRow))
					return null;
				// Only Accepted or Neutral comes back here, never Rejected.
				return _accepted[nRow] ? AcceptState.Accepted : AcceptState.Neutral;
			}
		}

		public DiffState? CurrentDiffState
		{
			get
			{
				int nRow = CurrentRow;
				if (nRow < 0 || nRow >= _rows.Length)
					return null;
				return _rows[nRow].DiffState;
			}
		}

		public bool IsEverythingAccepted()
		{
			for (int i = 0; i < _rows.Length; i++)
			{
				// Rows without a difference don't count, so a comparison with no differences
				// reports everything as accepted.
				if (IsDiff(i) && !_accepted[i])
					return false;
			}
			return true;
		}

		public void SetBlockAcceptState(AcceptState state)
		{
			// The range grows from the caret row over the adjacent differing rows above and below;
			// SetAccepted then skips any row in it that doesn't differ.
			int nFrom = CurrentRow;
			int nTo = nFrom;
			while (IsDiff(nFrom - 1))
				nFrom--;
			while (IsDiff(nTo + 1))
				nTo++;
			SetAccepted(nFrom, nTo, state);
		}

		public void SetSingleAcceptState(AcceptState state)
		{
			int nRow = CurrentRow;
			SetAccepted(nRow, nRow, state);
		}

		public DiffDisplayMode CurrentDisplayMode
		{
			// Only the two-column text view exists, so SetDisplayMode has nothing to switch.
			get { return DiffDisplayMode.Text | DiffDisplayMode.DoubleColumn; }
		}

		public DiffDisplayMode SupportedDisplayModes
		{
			get { return DiffDisplayMode.Text | DiffDisplayMode.DoubleColumn; }
		}

		public void SetDisplayMode(DiffDisplayMode mode)
		{
		}

		/// <summary>
		/// Counts the accepted rows of the given kind; the result is never null.
		/// </summary>
		public int? GetAcceptionCount(DiffState state)
		{
			int nCount = 0;
			for (int i = 0; i < _rows.Length; i++)
			{
				if (_accepted[i] && _rows[i].DiffState == state)
					nCount++;
			}
			return nCount;
		}

		#endregion
	}
}
