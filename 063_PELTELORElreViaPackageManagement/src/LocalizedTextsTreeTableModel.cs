/*
 * Turns a dictionary of culture-to-text pairs into a flat, two-column grid model and keeps it
 * editable. Initialize loads one row per entry, AddCulture adds a row or returns the row that
 * already exists, and RemoveNodes drops chosen rows. Each row is a childless node, and only its
 * text column accepts edits. An edit calls RaiseChanged on the owning model. After loading or
 * adding, the rows are put in order by culture display name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Collections;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PackageManagement {
	internal class LocalizedTextsTreeTableModel : AbstractTreeTableModel {
		internal LocalizedTextsTreeTableModel() {
			// Column 0 shows the culture's display name and column 1 the text; these indexes must
			// stay in step with GetValue, IsEditable and SetValue on the node.
			UnderlyingModel.AddColumn(Properties.Resources.Language, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Properties.Resources.Text, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
		}

		/// <summary>
		/// Replaces every row, and a null dictionary leaves the model empty. The rows are sorted
		/// after loading, so the order in which the dictionary is enumerated does not matter.
		/// </summary>
		internal void Initialize(IDictionary<CultureInfo, string> localizedTexts) {
			UnderlyingModel.ClearRootNodes();
			if (localizedTexts != null) {
				foreach (KeyValuePair<CultureInfo, string> keyValuePair in localizedTexts) {
					LocalizedTextTreeTableNode node = new LocalizedTextTreeTableNode(this, keyValuePair.Key, keyValuePair.Value);
					UnderlyingModel.AddRootNode(node);
				}
			}
			UnderlyingModel.Sort(null, true, LocalizedTextTreeTableNodeComparer.Singleton);
		}

		/// <summary>
		/// Looks through the existing rows first, so each culture appears at most once. Adding
		/// French twice returns the first French row rather than a second one. A new row starts
		/// with empty text and is then re-sorted into place.
		/// </summary>
		internal ITreeTableNode AddCulture(CultureInfo cultureInfo) {
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++) {
				LocalizedTextTreeTableNode node = UnderlyingModel.Sentinel.GetChild(i) as LocalizedTextTreeTableNode;
				if (node != null && cultureInfo.Equals(node.CultureInfo))
					return node;
			}
			LocalizedTextTreeTableNode nodeToAdd = new LocalizedTextTreeTableNode(this, cultureInfo, string.Empty);
			UnderlyingModel.AddRootNode(nodeToAdd);
			UnderlyingModel.Sort(null, true, LocalizedTextTreeTableNodeComparer.Singleton);
			return nodeToAdd;
		}

		internal void RemoveNodes(IEnumerable<LocalizedTextTreeTableNode> nodes) {
			foreach (LocalizedTextTreeTableNode node in nodes) {
				UnderlyingModel.RemoveRootNode(node);
			}
		}
	}

	/// <summary>
	/// Orders nodes by their culture's DisplayName, ignoring case, so "german" and "German" compare
	/// as equal (0).
	/// </summary>
	class LocalizedTextTreeTableNodeComparer : IComparer {
		private LocalizedTextTreeTableNodeComparer() {
		}

		internal static readonly IComparer Singleton = new LocalizedTextTreeTableNodeComparer();

		#region IComparer Members

		public int Compare(object x, object y) {
			LocalizedTextTreeTableNode node1 = x as LocalizedTextTreeTableNode;
			LocalizedTextTreeTableNode node2 = y as LocalizedTextTreeTableNode;
			CultureInfo ci1 = node1.CultureInfo;
			CultureInfo ci2 = node2.CultureInfo;

			string dn1 = ci1.DisplayName;
			string dn2 = ci2.DisplayName;
			return string.Compare(dn1, dn2, true);
		}

		#endregion
	}

	/// <summary>
	/// A leaf row that holds one culture and its text; the constructor rejects a null model,
	/// culture or text.
	/// </summary>
	class LocalizedTextTreeTableNode : ITreeTableNode {
		LocalizedTextsTreeTableModel _model;
		private CultureInfo _cultureInfo;
		private string _text;

		internal LocalizedTextTreeTableNode(LocalizedTextsTreeTableModel model, CultureInfo cultureInfo, string text) {
			if (model == null)
				throw new ArgumentNullException("model");
			if (cultureInfo == null)
				throw new ArgumentNullException("cultureInfo");
			if (text == null)
				throw new ArgumentNullException("text");

			this._model = model;
			this._cultureInfo = cultureInfo;
			this._text = text;
		}

		internal CultureInfo CultureInfo {
			get { return _cultureInfo; }
		}

		internal string Text {
			get { return _text; }
		}

		public int ChildCount {
			get {
				return 0;
			}
		}

		/// <summary>
		/// A node has no children, so every child index is out of range.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex) {
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node) {
			return -1;
		}

		public object GetValue(int nColumnIndex) {
			switch (nColumnIndex) {
				case 0: return _cultureInfo.DisplayName;
				case 1: return _text;
				default: throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren {
			get { return false; }
		}

		public bool IsEditable(int nColumnIndex) {
			return nColumnIndex == 1;
		}

		public ITreeTableNode Parent {
			get { return null; }
		}

		/// <summary>
		/// Only column 1 can be written. A value that is null or not a string is stored as an empty
		/// string, and the model is then told that this node changed.
		/// </summary>
		public void SetValue(int nColumnIndex, object value) {
			if (nColumnIndex != 1)
				throw new InvalidOperationException("This cell is read-only.");
			_text = value as string ?? string.Empty;
			_model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
		}

		public void SwapChildren(int nIndex1, int nIndex2) {
			throw new ArgumentOutOfRangeException("nIndex1");
		}
	}
}
