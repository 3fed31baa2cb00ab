/*
 * Shows the document settings' heading levels as a flat, read-only table. The settings alone hold
 * the data: each row keeps only its level index and reads the font from the settings on every
 * read. A font change therefore needs only a change event. Adding or removing a level changes the
 * settings first and then adds or drops the last row to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// The heading levels of the document settings as rows of the page setup's headings table: one
	/// row a level, in level order, showing the level and its font.
	/// </summary>
	internal class HeadingsTreeTableModel : TreeTableModel
	{
		private readonly DocumentSettings _documentSettings;

		public HeadingsTreeTableModel(DocumentSettings documentSettings)
		{
			if (documentSettings == null)
				throw new ArgumentNullException("documentSettings");
			_documentSettings = documentSettings;
			AddColumn("Level", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, null, false);
			AddColumn("Font", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, null, false);
			// Row i stands for level i, so a row's index among the roots is its level, which
			// EditLevel and RemoveLevel rely on.
			for (int nLevel = 0; nLevel < _documentSettings.HeadingCount; nLevel++)
				AddRootNode(new HeadingNode(this, nLevel));
		}

		/// <summary>
		/// At least one level must remain.
		/// </summary>
		public bool CanRemoveLevel
		{
			get { return _documentSettings.HeadingCount > 1; }
		}

		public void AddLevel()
		{
			_documentSettings.AddHeadingLevel();
			// HeadingCount now includes the new level, so with 3 levels before the call the new
			// row gets index 3.
			AddRootNode(new HeadingNode(this, _documentSettings.HeadingCount - 1));
		}

		public void RemoveLevel()
		{
			_documentSettings.RemoveHeadingLevel();
			// The level is removed first, so HeadingCount is the index of the former last row:
			// going from 3 levels to 2 removes row 2.
			RemoveRootNode(_documentSettings.HeadingCount);
		}

		public void EditLevel(int nLevel, Font font)
		{
			_documentSettings.SetHeadingFont(nLevel, font);
			// Reports the row at index nLevel as changed so the view redraws it with the new font.
			RaiseChanged(new TreeTableModelEventArgs(null, nLevel, Sentinel.GetChild(nLevel)));
		}

		private class HeadingNode : ITreeTableNode
		{
			private readonly HeadingsTreeTableModel _model;
			private readonly int _nLevel;

			public HeadingNode(HeadingsTreeTableModel model, int nLevel)
			{
				_model = model;
				_nLevel = nLevel;
			}

			public int ChildCount { get { return 0; } }
			public bool HasChildren { get { return false; } }
			public ITreeTableNode Parent { get { return null; } }
			public ITreeTableNode GetChild(int nIndex) { throw new ArgumentOutOfRangeException("nIndex"); }
			public int GetIndex(ITreeTableNode node) { return -1; }

			public object GetValue(int nColumnIndex)
			{
				// Levels are shown counted from 1, so level 0 shows as "1".
				if (nColumnIndex == 0)
					return (_nLevel + 1).ToString();
				return Common.GetFontString(_model._documentSettings.GetHeadingFont(_nLevel));
			}

			public bool IsEditable(int nColumnIndex) { return false; }
			public void SetValue(int nColumnIndex, object value) { throw new InvalidOperationException(); }
			public void SwapChildren(int nIndex1, int nIndex2) { throw new InvalidOperationException(); }
		}
	}
}
