/*
 * Exposes a style's localization data as a flat tree-table model with one row per localization
 * key: column 0 holds the key and each later column holds one language's text. Load rebuilds the
 * columns and rows from a StyleModel and keeps a trailing row with an empty key where a new key
 * can be typed. Edits made in the grid arrive through the node's SetValue, which stores nothing
 * and raises this model's events instead. Changes from the data side come back through AddNode,
 * RemoveNodeByKey, FillEmptyNode, AddLanguage and RemoveLanguage. A node's text array is indexed
 * by column index minus one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	internal class StyleControlLocalizationModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Copied from the style on each Load and read by every node's IsEditable through ReadOnly.
		/// </summary>
		bool _readonly;
		internal event EventHandler<StyleLanguageKeyModifiedEventArgs> KeyModified;
		internal event EventHandler<StyleLanguageLocalizationModifiedEventArgs> LocalizationModified;
		internal event EventHandler<StyleLanguageLocalizationAddedEventArgs> LocalizationAdded;
		internal event EventHandler BeginCompoundAction;
		internal event EventHandler EndCompoundAction;

		/// <summary>
		/// Used by SortModel; it orders rows by key and puts the empty-key row last.
		/// </summary>
		readonly IComparer ComparerLexicalByKey = new LexicalComparerByKey();

		internal StyleControlLocalizationModel()
		{
			// Column 0 is the key column and is never removed by Load, so LanguageCount is always
			// ColumnCount minus one.
			UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
		}

		internal void Load(StyleModel model)
		{
			_readonly = model.ReadOnly;

			// remove rows of a previously loaded style from the editor board
			for (int i = Sentinel.ChildCount - 1; i >= 0; i--)
			{
				// Walks backwards so that removing a row does not shift the rows still to be
				// visited.
				UnderlyingModel.RemoveRootNode(Sentinel.GetChild(i) as StyleControlLocalizationNode);
			}

			// remove language columns from the editor board
			for (int i = UnderlyingModel.ColumnCount - 1; i >= 1; i--)
			{
				// Stops at 1 so the key column survives while every language column goes.
				UnderlyingModel.RemoveColumn(i);
			}

			// add new language columns loaded from the style
			IEnumerable<LocalizationLanguage> languages = model.DataModel.Localization.GetAllLanguages();
			// Ends equal to the number of languages and becomes the text-array size of each new
			// row; all columns exist before any row is built.
			int langIndex = 0;
			foreach (LocalizationLanguage lang in languages)
			{
				InsertLanguageColumn(UnderlyingModel.ColumnCount, lang.Language);
				langIndex++;
			}

			// fill editor board with content from style
			Dictionary<string, StyleControlLocalizationNode> tempCache = new Dictionary<string, StyleControlLocalizationNode>();
			// Counts languages in the same order as the column loop above, so text index l lands
			// in column l + 1.
			int currentLanguageIndex = 0;
			StyleControlLocalizationNode node;
			foreach (LocalizationLanguage lang in languages)
			{
				foreach (KeyValuePair<string, string> kvp in lang.GetAllTexts())
				{
					// Merges one key's texts from several languages into one row; e.g. "Title"
					// found in language 0 creates the row, then "Title" in language 1 only fills
					// slot 1.
					if (tempCache.TryGetValue(kvp.Key, out node))
					{
						node.SetText(currentLanguageIndex, kvp.Value);
						// The row already exists, so the grid only needs a change notification for
						// it.
						RaiseChanged(node);
					}
					else
					{
						node = new StyleControlLocalizationNode(this, kvp.Key, langIndex);
						node.SetText(currentLanguageIndex, kvp.Value);
						tempCache.Add(kvp.Key, node);
						UnderlyingModel.AddRootNode(node);
					}
				}
				currentLanguageIndex++;
			}

			// create new empty node for adding new entries
			EnsureEmptyNode();
		}

		private void InsertLanguageColumn(int index, string name)
		{
			UnderlyingModel.InsertColumn(index, name, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
		}

		/// <summary>
		/// Make sure there's always an empty last item to be able to add new keys on the model.
		/// </summary>
		private void EnsureEmptyNode()
		{
			StyleControlLocalizationNode newNode;
			// Only the last root row is checked; if it already has an empty key, nothing is added.
			if (Sentinel.ChildCount > 0)
			{
				newNode = Sentinel.GetChild(Sentinel.ChildCount - 1) as StyleControlLocalizationNode;
				if (newNode != null && newNode.Key == string.Empty)
				{
					return;
				}
			}
			// Sized to the current language count so its texts line up with the columns.
			newNode = new StyleControlLocalizationNode(this, string.Empty, LanguageCount);
			UnderlyingModel.AddRootNode(newNode);
		}

		int LanguageCount
		{
			get
			{
				return UnderlyingModel.ColumnCount - 1;
			}
		}

		void RaiseChanged(ITreeTableNode node)
		{
			RaiseChanged(CreateEventArgs(node));
		}

		TreeTableModelEventArgs CreateEventArgs(ITreeTableNode node)
		{
			// Passes the row's position under the sentinel, which is where every row in this flat
			// model lives.
			return new TreeTableModelEventArgs(null, Sentinel.GetIndex(node), node);
		}

		#region Event binding

		#region Triggered by Guimodel, propagate to listeners

		/// <summary>
		/// Raised when text is typed into the empty-key row's key cell; the node's own text array
		/// is passed as is.
		/// </summary>
		internal void RaiseKeyInserted(string key, string[] languageTexts)
		{
			if (LocalizationAdded != null)
			{
				LocalizationAdded(this, new StyleLanguageLocalizationAddedEventArgs(key, languageTexts));
			}
		}

		internal void RaiseKeyChanged(StyleControlLocalizationNode node, string newValue)
		{
			if (KeyModified != null)
			{
				// The node still holds the old key here, so listeners receive both the old and the
				// new key.
				KeyModified(this, new StyleLanguageKeyModifiedEventArgs(node.Key, newValue));
			}
		}

		internal void RaiseLanguageTextChanged(StyleControlLocalizationNode node, int languageIndex, string newValue)
		{
			if (LocalizationModified != null)
			{
				LocalizationModified(this, new StyleLanguageLocalizationModifiedEventArgs(node.Key, newValue, languageIndex));
			}
		}

		#endregion

		#region Triggered by DataModel, propagate to UI

		internal void AddNode(StyleControlLocalizationNode node)
		{
			UnderlyingModel.AddRootNode(node);
		}

		/// <summary>
		/// Expects the empty-key row to exist and resets each of its language texts to an empty
		/// string.
		/// </summary>
		internal void ClearEmptyNode()
		{
			StyleControlLocalizationNode emptyNode = GetEmptyNode();
			for (int l = 0; l < LanguageCount; l++)
			{
				emptyNode.SetText(l, string.Empty);
			}
		}

		internal void RemoveNodeByKey(string key)
		{
			StyleControlLocalizationNode node = FindNodeByKey(key);
			UnderlyingModel.RemoveRootNode(node);
		}

		/// <summary>
		/// languageTexts needs at least LanguageCount entries, in column order.
		/// </summary>
		internal void FillEmptyNode(string[] languageTexts)
		{
			StyleControlLocalizationNode emptyNode = GetEmptyNode();
			for (int l = 0; l < LanguageCount; l++)
			{
				emptyNode.SetText(l, languageTexts[l]);
			}
		}

		/// <summary>
		/// Wrapped in CompoundAction so listeners can hold back updates until every row and the
		/// column have changed. For example, with columns "de" and "fr", adding "en" gives index 1;
		/// each row gets an empty text at slot 1, and the column goes in at position 2.
		/// </summary>
		internal int AddLanguage(string newLang)
		{
			int newLanguageIndex = -1;
			CompoundAction(delegate()
			{
				newLanguageIndex = GetLanguageIndex(newLang);

				for (int i = 0; i < Sentinel.ChildCount; i++)
				{
					StyleControlLocalizationNode child = Sentinel.GetChild(i) as StyleControlLocalizationNode;
					child.InsertLanguage(newLanguageIndex);
				}

				InsertLanguageColumn(newLanguageIndex + 1, newLang);
			});

			return newLanguageIndex;
		}

		internal void RemoveLanguage(string language)
		{
			CompoundAction(delegate()
			{
				// Computed while the column still exists, so the index is the language's current
				// sorted position.
				int langIndex = GetLanguageIndex(language);

				for (int i = 0; i < Sentinel.ChildCount; i++)
				{
					StyleControlLocalizationNode child = Sentinel.GetChild(i) as StyleControlLocalizationNode;
					child.RemoveLanguage(langIndex);
				}

				// Plus one skips the key column.
				UnderlyingModel.RemoveColumn(langIndex + 1);
			});
		}

		#endregion

		#endregion

		#region Helper Methods

		public bool ReadOnly
		{
			get { return _readonly; }
		}

		private StyleControlLocalizationNode GetEmptyNode()
		{
			return FindNodeByKey(string.Empty);
		}

		private int GetLanguageIndex(string language)
		{
			// Sorts the current language names with the default string comparer; a duplicate
			// column name would make Add throw.
			SortedList<string, object> tempList = new SortedList<string, object>();
			for (int i = 1; i < UnderlyingModel.ColumnCount; i++)
			{
				tempList.Add(GetColumnName(i), null);
			}
			
			if (!tempList.ContainsKey(language))
			{
				tempList.Add(language, null);
			}
			// The index is the language's position among the sorted names, whether or not it was
			// already a column.
			int sortedLangIndex = tempList.IndexOfKey(language);
			return sortedLangIndex;
		}

		/// <summary>
		/// Find a node by its localization key.
		/// </summary>
		/// <param name="key">The localization key to look for.</param>
		/// <returns>The Node searched for. Null if key was not found.</returns>
		internal StyleControlLocalizationNode FindNodeByKey(string key)
		{
			// Returns the first row whose key matches with ordinal string equality.
			return FindNodeByPredicate(delegate(StyleControlLocalizationNode node)
			{
				return node.Key == key;
			});
		}

		/// <summary>
		/// Find a node using a predicate.
		/// </summary>
		/// <param name="predicate"></param>
		/// <returns></returns>
		private StyleControlLocalizationNode FindNodeByPredicate(Predicate<StyleControlLocalizationNode> predicate)
		{
			for (int i = 0; i < Sentinel.ChildCount; i++)
			{
				StyleControlLocalizationNode child = Sentinel.GetChild(i) as StyleControlLocalizationNode;
				// Rows of any other node type are skipped.
				if (child != null)
				{
					if (predicate(child))
					{
						return child;
					}
				}
			}
			return null;
		}

		internal void RefreshNodeByKey(string key)
		{
			StyleControlLocalizationNode node = FindNodeByKey(key);
			// Sends a change notification so the grid redraws the row for this key.
			RaiseChanged(CreateEventArgs(node));
		}

		internal void SortModel()
		{
			UnderlyingModel.Sort(Sentinel, true, ComparerLexicalByKey);
		}

		/// <summary>
		/// Currently used to avoid excessive updates in the main treetableboard.
		/// </summary>
		/// <param name="callback"></param>
		private void CompoundAction(VoidDelegate callback)
		{
			// EndCompoundAction is raised in finally, so it still fires when the callback throws
			// and begin and end stay paired.
			try
			{
				if (this.BeginCompoundAction != null)
				{
					this.BeginCompoundAction(this, EventArgs.Empty);
				}
				callback();
			}
			finally
			{
				if (this.EndCompoundAction != null)
				{
					this.EndCompoundAction(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region IComparers
		class LexicalComparerByKey : IComparer
		{
			#region IComparer Members

			/// <summary>
			/// Nulls sort first, then non-empty keys in string CompareTo order, then the empty key.
			/// For example, "b" against "" gives -1, and "a" against "b" gives a negative value.
			/// </summary>
			public int Compare(object x, object y)
			{
				if (x == null && y != null)
				{
					return -1;
				}
				if (y == null && x != null)
				{
					return 1;
				}
				if (x == null && y == null)
				{
					return 0;
				}

				StyleControlLocalizationNode xStyle = x as StyleControlLocalizationNode;
				StyleControlLocalizationNode yStyle = y as StyleControlLocalizationNode;
				if (xStyle == null || yStyle == null)
				{
					// Only localization rows can be compared.
					throw new ArgumentException("Unexpected types for comparison");
				}

				if (xStyle.Key == string.Empty && yStyle.Key != string.Empty)
				{
					return 1; // to put the empty node at the bottom
				}
				if (yStyle.Key == string.Empty && xStyle.Key != string.Empty)
				{
					return -1; // to put the empty node at the bottom
				}

				return xStyle.Key.CompareTo(yStyle.Key);
			}

			#endregion

		}
		#endregion
	}

	/// <summary>
	/// One grid row without children: the key for column 0, then one text per language column.
	/// </summary>
	internal class StyleControlLocalizationNode : ITreeTableNode
	{
		private StyleControlLocalizationModel _model;
		private const int NAME_INDEX = 0;
		string[] _languageTexts;
		string _key;

		internal StyleControlLocalizationNode(StyleControlLocalizationModel model, string key, int languageCount) : this(model, key)
		{
			_languageTexts = new string[languageCount];
			for (int l = 0; l < languageCount; l++)
			{
				_languageTexts[l] = string.Empty;
			}
		}

		internal StyleControlLocalizationNode(StyleControlLocalizationModel model, string key, string[] languageTexts) : this(model, key)
		{
			// Cloned, so later changes to the caller's array do not reach this row.
			_languageTexts = (string[])languageTexts.Clone();
		}

		private StyleControlLocalizationNode(StyleControlLocalizationModel model, string key)
		{
			_model = model;
			_key = key;
		}

		internal string Key
		{
			get { return _key; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Key");
				}
				// The setter rejects empty keys, so an empty-key row can only be made through a
				// constructor.
				if (value == string.Empty)
				{
					throw new ArgumentException(Strings.EmptyLanguageKeyNotAllowed);
				}
				_key = value;
			}
		}

		/// <summary>
		/// Shifts every later text right by one; e.g. ["a","b"] with index 1 becomes ["a","","b"].
		/// </summary>
		internal void InsertLanguage(int newLangIndex)
		{
			string[] oldTexts = this._languageTexts;
			_languageTexts = new string[oldTexts.Length + 1];

			for (int i = 0; i < newLangIndex; i++)
			{
				_languageTexts[i] = oldTexts[i];
			}
			_languageTexts[newLangIndex] = string.Empty; // inserted position

			for (int i = newLangIndex + 1; i < _languageTexts.Length; i++)
			{
				_languageTexts[i] = oldTexts[i - 1];
			}
		}

		/// <summary>
		/// Shifts every later text left by one; e.g. ["a","","b"] with index 1 becomes ["a","b"].
		/// </summary>
		internal void RemoveLanguage(int index)
		{
			string[] oldTexts = this._languageTexts;
			_languageTexts = new string[_languageTexts.Length - 1];

			for (int i = 0; i < index; i++)
			{
				_languageTexts[i] = oldTexts[i];
			}

			for (int i = index; i < _languageTexts.Length; i++)
			{
				_languageTexts[i] = oldTexts[i + 1];
			}
		}

		internal void SetText(int languageIndex, string text)
		{
			_languageTexts[languageIndex] = text;
		}

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			// Valid columns are 0 to Length inclusive, because column 0 is the key and not part of
			// the array.
			if (nColumnIndex < 0 || nColumnIndex > _languageTexts.Length)
			{
				throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
			}
			if (nColumnIndex == NAME_INDEX)
			{
				return _key;
			}
			else
			{
				return _languageTexts[nColumnIndex - 1];
			}
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			// Only the upper bound is checked; every column follows the model's read-only flag.
			if (nColumnIndex > _languageTexts.Length)
			{
				throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
			}
			return !_model.ReadOnly;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			if (nColumnIndex < 0 || nColumnIndex > _languageTexts.Length)
			{
				throw new InvalidOperationException(string.Format("Access to column {0} not allowed", nColumnIndex));
			}
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (!(value is string))
			{
				throw new InvalidOperationException("Tried to assign a value of an unexpected type: " + value.GetType());
			}
			// Nothing is stored in the node here; the new value only goes out as an event from the
			// model.
			if (nColumnIndex == NAME_INDEX)
			{
				string newValue = (string)value;
				// Retyping the same key raises no event.
				if (newValue != _key)
				{
					// a key was changed
					if (_key == string.Empty)
					{
						// the empty node becomes an used one
						_model.RaiseKeyInserted(newValue, _languageTexts);
					}
					else
					{
						_model.RaiseKeyChanged(this, newValue);
					}
				}
			}
			else
			{
				// The model's language index is the column index minus the key column.
				_model.RaiseLanguageTextChanged(this, nColumnIndex - 1, (string)value);
			}
			
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// A row never has children, so swapping is refused.
			throw new InvalidOperationException("StyleControlLocalizationNode.SwapChildren must not be called because this node does not have children");
		}

		#endregion
	}
}
