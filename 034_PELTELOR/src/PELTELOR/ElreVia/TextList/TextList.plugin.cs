using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.TextList {
	/// <summary>
	/// Summary description for TextListEditorFactory.
	/// </summary> 
	[TypeGuidAttribute("{1484AE96-1C6C-4e1e-BE20-1F4DD8B5CC68}")]
	public class TextListEditorFactory : IModelessEditorViewFactory, IEditorViewFactory {

		ResourceManager _resourceMgr = new ResourceManager(typeof(PELTELOR.ElreVia.TextList.Strings));
		#region TextListEditorFactory Members

		/// <summary>
		/// Creates an instance of EditorView to edit TextList objects.
		/// </summary>
		/// <returns>Returns the EditorView to edit TextList objects.</returns>
		public IEditorView Create() {
			return new TextListEditor();
		}

		/// <summary>
		/// Checks whether TextList can edit this object or not
		/// </summary>
		/// <param name="stObjectItf">Name of the objects interface.</param>
		/// <param name="stEmbeddedObjectItf">Name of the embedded objects interface.</param>
		/// <returns>Returns whether TextList can edit this objects or not</returns>
		public bool CanAcceptObject(string stObjectItf, string stEmbeddedObjectItf) {
			// This needs the exact interface name. AcceptsObjectType also accepts interfaces
			// derived from ITextListObject.
			return stObjectItf == typeof(ITextListObject).FullName;
		}

		/// <summary>
		/// Checks whether TextList can edit this objects type or not.
		/// </summary>
		/// <param name="objectItfType">Object interface type of an object.</param>
		/// <param name="embeddedObjectItfTypes">Embedded object interface type of an object.</param>
		/// <returns>Returns whether TextList can edit this objects type or not.</returns>
		public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes) {
			return typeof(ITextListObject).IsAssignableFrom(objectItfType);
		}
		#endregion

		#region IAbstractComponentFactory2 Members

		/// <summary>
		/// Gets the large icon of an ITextListObject
		/// </summary>
		public Icon LargeIcon {
			// The small icon is reused for the large one.
			get { return SmallIcon; }
		}

		/// <summary>
		/// Gets a short description of the factory.
		/// </summary>
		public string Description {
			get { return _resourceMgr.GetString("TextListFactory_Description"); }
		}

		/// <summary>
		/// Gets the name of the factory.
		/// </summary>
		public string Name {
			get { return _resourceMgr.GetString("TextListFactory_Name"); }
		}

		/// <summary>
		/// Gets the small icon of an ITextListObject
		/// </summary>
		public Icon SmallIcon {
			get { return PELTELOR.ElreVia.Utilities.ResourceHelper.LoadIcon(GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListSmall.ico"); }
		}

		/// <summary>
		/// Gets the type guid associated with TextList
		/// see IComponentFactory2
		/// </summary>
		public static Guid TypeGuid {
			// This throws if the TypeGuidAttribute is removed from this class.
			get { return ((TypeGuidAttribute)typeof(TextListEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for ArchivableArrayList.
	/// </summary>
	[TypeGuidAttribute("{857C6709-ECDC-478d-865D-35E3810A0E31}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class ArchivableArrayList : GenericObject2 {

		[DefaultSerializationAttribute("TextList")]
		[DefaultDuplicationAttribute(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
		[StorageVersion("3.3.0.0")]
        private ArrayList _textList;


		/// <summary>
		/// Public constructor of der ArchivableArrayList
		/// </summary>
		public ArchivableArrayList() : base() {
            _textList = new ArrayList();
		}

		/// <summary>
		/// Gets or sets a value that can be used to get or set the TextList of the enumeration.
        /// </summary>
        public ArrayList TextList {
            get { return _textList; }
            // This replaces the whole list, and Count, Add, Remove and the indexer then work on
            // the new list.
            set { _textList = value; }
        }

        /// <summary>
        /// Gets the value wich gives back the number of ArrayList entries.
        /// </summary>
        public int Count {
            get { return _textList.Count; }
        }

        /// <summary>
        /// Used to add a new entry to the ArrayList.
        /// </summary>
        public void Add(object obj) {
            _textList.Add(obj);
        }

		/// <summary>
		/// Used to remove an entry from the ArrayList.
		/// </summary>
		public void Remove(object obj) {
            // ArrayList.Remove drops only the first equal entry and does nothing if there is none.
            _textList.Remove(obj);
		}

		/// <summary>
		/// Implementation of the inner Index of the ArrayList.
		/// </summary>
		public object this [int nIndex] {
			get {
				return _textList[nIndex];
			}
			set {
                _textList[nIndex] = value;
			}
		}
	}

	/// <summary>
	/// Represents a row in a text list.
	/// </summary>
	internal class TextListNode : ITreeTableNode {
		public const int COLUMNINDEX_ID = 0;
		public const int COLUMNINDEX_DEFAULT = 1;

		private TextListModel _model;
		private string _stID;
		private string _stDefault;
		private ArrayList _languageTexts = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the <see cref="TextListNode"/> class.
		/// </summary>
		/// <param name="model">the model to which this are bonded</param>
		/// <param name="stID">the id of the text</param>
		/// <param name="stDefault">the default text</param>
		/// <param name="languageTexts">a text string for each language</param>
		public TextListNode(TextListModel model, string stID, string stDefault, ArrayList languageTexts) {
			if(model == null)
				throw new ArgumentNullException("model");
			if(stDefault == null)
				throw new ArgumentNullException("stDefault");
			if(languageTexts == null)
				throw new ArgumentNullException("languageTexts");
			_model = model;
			_stID = stID;
			_stDefault = stDefault;
			// Each element is cast to string, so a non-string entry throws InvalidCastException.
			foreach(string string_text in languageTexts) {
				_languageTexts.Add(string_text);
			}
		}

		/// <summary>
		/// The id of the text
		/// </summary>
		public string ID {
			get { return _stID; }
			set { _stID = value; }
		}

		/// <summary>
		/// Gets or sets the default text.
		/// </summary>
		/// <value>The default text.</value>
		public string Default {
			get { return _stDefault; }
			set { _stDefault = value; }
		}

		/// <summary>
		/// Gets or sets the language texts.
		/// </summary>
		/// <value>The language texts.</value>
		public ArrayList LanguageTexts {
			get { return _languageTexts; }
			set { _languageTexts = value; }
		}

		private TextListModel Model {
			get { return _model; }
		}

		#region ITreeTableNode Members
		/// <summary>
		/// Should be implemented by descendants to provide the line representing this node.
		/// </summary>
		public string Line {
			// The line shown for a row is its default text.
			get { return _stDefault; }
		}

		/// <summary>
		/// Should be implemented by descendants to indicate whether this node represents an empty row.
		/// </summary>
		public bool IsEmpty {
			get {
				// A row counts as empty only when both ID and default text are null or empty.
				// Language texts are not considered.
				return (string.IsNullOrEmpty(_stID) && string.IsNullOrEmpty(_stDefault));
			}
		}

		/// <summary>
		/// Should be implemented by descendants to indicate wether or not this node has children.
		/// </summary>
		public bool HasChildren {
			get { return false; }
		}
		
		public int ChildCount {
			get { return 0; }
		}

		/// <summary>
		/// Gets the data at the specified row index.
		/// </summary>
		/// <param name="nColumnIndex">Zero-based index of the column whose data to return.</param>
		/// <returns>the data at the specified column index</returns>
		public object GetValue(int nColumnIndex) {
			switch (nColumnIndex) {
				case COLUMNINDEX_ID:
					return _stID;
				case COLUMNINDEX_DEFAULT:
					return _stDefault;
				default :
					// Language columns follow the two fixed columns. For example, column 4 maps to
					// language text 2.
					int nLangIndex = nColumnIndex - 2;
					if (nLangIndex >= 0 && nLangIndex < _languageTexts.Count) {
						return _languageTexts[nLangIndex];
					} else {
						throw new ArgumentOutOfRangeException("nColumnIndex");
					}
			}
		}

		/// <summary>
		/// Sets the value of this node in the column specified by the column index to the given value.
		/// </summary>
		/// <param name="nColumnIndex">Zero-based index of the column to modify.</param>
		/// <param name="value">The value to set.</param>
		/// <exception cref="ArgumentNullException">Thrown if value is null.</exception>
		public void SetValue(int nColumnIndex, object value) {
			// Null is rejected before anything is changed, so no event is raised for it.
			if (value == null)
				throw new ArgumentNullException("value");
			// The snapshot is taken before any change so the event carries the previous values.
			// The constructor copies the language texts element by element, so the snapshot's list
			// is not altered by the assignment below.
			TextListNode oldNode = new TextListNode(_model, _stID, _stDefault, _languageTexts);
			switch (nColumnIndex) {
				case COLUMNINDEX_ID:
					// A value that is not a string throws InvalidCastException here, after the
					// snapshot has been taken but before the event is raised.
					_stID = (string) value;
					break;
				case COLUMNINDEX_DEFAULT:
					_stDefault = (string) value;
					break;
				default:
					int nLangIndex = nColumnIndex - 2;
					if (nLangIndex >= 0 && nLangIndex < _languageTexts.Count) {
						// Language texts are stored as given. Only the ID and default columns cast
						// the value to string.
						_languageTexts[nLangIndex] = value;
					} else {
						throw new ArgumentOutOfRangeException("nColumnIndex");
					}
					break;
			}
			RaiseValueChanged(oldNode);
		}

		/// <summary>
		/// Rows have no children, so no node is ever found here.
		/// </summary>
		public int GetIndex(ITreeTableNode node) { return -1; }

		public void SwapChildren(int nIndex1, int nIndex2) { }
		public ITreeTableNode GetChild(int nIndex) { return null; }

		/// <summary>
		/// Indicates whether cells represented by this node are editable.
		/// </summary>
		/// <param name="nColumnIndex">Zero-based index of the column in question.</param>
		/// <returns>
		/// True if the node's cell in the specified column is editable, otherwise false.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the column index is out of range.</exception>
		public bool IsEditable(int nColumnIndex) {
			switch (nColumnIndex) {
				case COLUMNINDEX_ID:
					// ID and default text follow the model's read-only flag, while language
					// columns are always editable. This lets translations of a global text list
					// still be changed.
					return !_model.ReadOnly;
				case COLUMNINDEX_DEFAULT:
					return !_model.ReadOnly;
				default :
					int nLangIndex = nColumnIndex - 2;
					if(nLangIndex >= 0 && nLangIndex < _languageTexts.Count) {
						return true;
					} else {
						throw new ArgumentOutOfRangeException("nColumnIndex");
					}
			}
		}

		public ITreeTableNode Parent {
			// Every row is a direct child of the model's sentinel, so Index is its position among
			// the root nodes.
			get { return Model.Sentinel; }
		}

		private int Index {
			get { return Model.Sentinel.GetIndex(this); }
		}

		private TreeTableModelEventArgs CreateEventArgs(ITreeTableNode oldNode) {
			return new TreeTableModelEventArgs(oldNode, Index, this);
		}

		private void RaiseValueChanged(ITreeTableNode oldNode) {
			Model.RaiseValueChanged(CreateEventArgs(oldNode));
		}
		#endregion
	}

	/// <summary>
	/// Summary description for TextListModel.
	/// </summary>
	internal class TextListModel : AbstractTreeTableModel {
		int _nUpdateCount = 0;
		bool _bReadOnly = false;
		bool _bLastSortedAscending = false;
		int _iLastSortedColumn = -1;
		Hashtable _rowToModelNode = new Hashtable();


		#region TextListModel members
		public TextListModel() {
			// ID and default text become columns 0 and 1, matching COLUMNINDEX_ID and
			// COLUMNINDEX_DEFAULT. Load relies on these two fixed columns coming before all
			// language columns.
			UnderlyingModel.AddColumn(Strings.ID, 
				System.Windows.Forms.HorizontalAlignment.Left, 
				LabelTreeTableViewRenderer.NormalString, 
				TextBoxTreeTableViewEditor.TextBox, 
				true);
			UnderlyingModel.AddColumn(Strings.Default, 
				System.Windows.Forms.HorizontalAlignment.Left, 
				MultilineTextTreeTableViewRenderer.MultilineString, 
				MultiLineTextBoxTreeTableViewEditor.TextBox, 
				true);
		}

		/// <summary>
		/// Sorts the by column.
		/// </summary>
		/// <param name="iColumnIndex">Index of the column.</param>
		public void SortByColumn(int iColumnIndex) {
			// A negative index is ignored and leaves the stored column and direction unchanged.
			if(iColumnIndex < 0)
				return;

			// Sorting the same column again toggles the direction. The very first sort uses
			// descending order, because the comparer reverses its result when ascending is false.
			// Moving to a different column always starts ascending.
			if(_iLastSortedColumn == iColumnIndex) {
				_bLastSortedAscending = !_bLastSortedAscending;
			} else if (_iLastSortedColumn == -1) {
				_bLastSortedAscending = false;
			} else {
				_bLastSortedAscending = true;
			}
			
			UnderlyingModel.Sort(UnderlyingModel.Sentinel, false, new TextListColumnComparer(iColumnIndex, _bLastSortedAscending));

			_iLastSortedColumn = iColumnIndex;
		}

        /// <summary>
        /// Gets or sets a value indicating whether read only.
        /// </summary>
        /// <value><c>true</c> if [read only]; otherwise, <c>false</c>.</value>
        public bool ReadOnly {
            get { return _bReadOnly; }
            set { _bReadOnly = value; }
        }

        /// <summary>
        /// This event occurs when a text value is changed.
        /// </summary>
        public event EventHandler TextValueChanged;
        #region ITextListModel Members

		/// <summary>
		/// Raises the value changed.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		public void RaiseValueChanged(TreeTableModelEventArgs e) {
			RaiseChanged(e);
			OnTextValueChanged(e);
		}

		/// <summary>
		/// Called when all values have changed.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		public void OnAllValuesChanged(System.EventArgs e) {
		}

		/// <summary>
		/// Begins the update.
		/// </summary>
		public void BeginUpdate() {
			++_nUpdateCount;
		}

		/// <summary>
		/// Ends the update.
		/// </summary>
		public void EndUpdate() {
			// This is clamped at zero so that an extra EndUpdate cannot push the count negative
			// and block the event for later updates.
			_nUpdateCount = Math.Max(0, _nUpdateCount - 1);
			if(_nUpdateCount == 0)
				OnAllValuesChanged(System.EventArgs.Empty);
		}

		/// <summary>
		/// Inserts a row with the given data at the given row index.
		/// </summary>
		/// <param name="index">Index to insert the given row.</param>
		/// <param name="stID">the id of the text</param>
		/// <param name="stDefault">the default text</param>
		/// <param name="languageTexts">a text string for each language</param>
		/// <returns>The inserted row.</returns>
		public TextListNode Insert(int index, string stID, string stDefault, ArrayList languageTexts) {
			TextListNode newNode = new TextListNode(this, stID, stDefault, languageTexts);
			UnderlyingModel.InsertRootNode(index, newNode);
			return newNode;
		}

		/// <summary>
		/// Removes the specified index.
		/// </summary>
		/// <param name="nIndex">Index of the node.</param>
		public void Remove(int nIndex) {
			UnderlyingModel.RemoveRootNode(nIndex);
		}

		/// <summary>
		/// Removes the specified node.
		/// </summary>
		/// <param name="node">The node to remove.</param>
		public void Remove(TextListNode node) {
			UnderlyingModel.RemoveRootNode(node);
		}

		/// <summary>
		/// Returns an empty string.
		/// </summary>
		/// <returns>An empty string.</returns>
		public string Save() {
			// Nothing is serialized here; the result is always an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Loads the specified ITextListObject into the ITreeTableModel
		/// </summary>
		/// <param name="textList">The textlist to load.</param>
		public void Load(ITextListObject textList) {
			try {
				// The begin/end pair is kept balanced through the finally block even if loading
				// throws. While the count is above zero, TextValueChanged is suppressed for every
				// inserted row.
				BeginUpdate();

				// Abort if null
				if(textList != null) {
					// Clear the nodes
					UnderlyingModel.ClearRootNodes();

					// Only global text lists make the ID and default columns read-only.
					if(textList is IGlobalTextListObject) {
						_bReadOnly = true;
					} else {
						_bReadOnly = false;
					}
					// Number of languages changed?
					if ( (textList.Languages.Count+2) != UnderlyingModel.ColumnCount) {
						// Remove all the language columns in this case, as they are always at the end.
						while (UnderlyingModel.ColumnCount > 2) {
							UnderlyingModel.RemoveColumn(2);
						}
						// Add new columns
						for(int i = 0; i < textList.Languages.Count; i++) {
							UnderlyingModel.AddColumn(
								textList.Languages[i] as string, 
								System.Windows.Forms.HorizontalAlignment.Left, 
								MultilineTextTreeTableViewRenderer.MultilineString, 
								MultiLineTextBoxTreeTableViewEditor.TextBox, 
								true);
						}
					}
					// Insert all rows
					_rowToModelNode.Clear();
					for(int i = 0; i < textList.Count; ++i) {
						ITextListRow row = textList.GetTextListRowAt(i);
						// Inserting at the current child count appends, so rows keep their source
						// order until the sort below.
						TextListNode newNode = Insert(Sentinel.ChildCount, row.ID, row.Default, row.LanguageTexts);
						// Keys are the row positions in the source list. A later sort reorders the
						// displayed nodes but not this mapping.
						_rowToModelNode[i] = newNode;
					}
					// The last sort is reapplied with its stored direction, without toggling it
					// the way SortByColumn does.
					if(_iLastSortedColumn != -1)
						UnderlyingModel.Sort(UnderlyingModel.Sentinel, false, new TextListColumnComparer(_iLastSortedColumn, _bLastSortedAscending));

				}

			} finally {
				EndUpdate();
			}
		}

		public ITreeTableNode GetNodeFromIndex(int nIndex) {
			// An index that was never loaded returns null, because Hashtable yields null for a
			// missing key.
			return (ITreeTableNode)_rowToModelNode[nIndex];
		}

		/// <summary>
		/// Raises the <see cref="E:TextValueChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void OnTextValueChanged(System.EventArgs e) {
			// While an update is in progress only this event is held back. RaiseChanged in
			// RaiseValueChanged is still raised for every change.
			if(_nUpdateCount == 0 && TextValueChanged != null)
				TextValueChanged(this, e);
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Comparer to sort the rows.
	/// </summary>
	internal class TextListColumnComparer : IComparer {
		private int _iColumn = -1;
		private bool _bAscending = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="TextListColumnComparer"/> class.
		/// </summary>
		/// <param name="iColumnIndex">Index of the column.</param>
		/// <param name="bAscending">if set to <c>true</c> [b ascending].</param>
		public TextListColumnComparer(int iColumnIndex, bool bAscending) {
			_iColumn = iColumnIndex;
			_bAscending = bAscending;
		}

		/// <summary>
		/// Determines whether [is string A number] [the specified st].
		/// </summary>
		/// <param name="st">The string.</param>
		/// <returns>
		/// 	<c>true</c> if [is string A number] [the specified st]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsStringANumber(string st) {
			// trivial cases
			if(string.IsNullOrEmpty(st)) {
				return false;
			}

			// This accepts digits and '-' in any position, so "1-2" passes here. double.Parse then
			// throws for it, and IsNumber catches that and treats the ID as non-numeric.
			for (int i = 0; i < st.Length; i++) {
				if(st[i] < '0' || st[i] > '9') {
					if(st[i] != '-') {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Determines whether [is number] [the specified TLN1].
		/// </summary>
		/// <param name="tln1">The TLN1.</param>
		/// <param name="tln2">The TLN2.</param>
		/// <param name="nResult">The n result.</param>
		/// <returns>
		/// 	<c>true</c> if [is number] [the specified TLN1]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsNumber(TextListNode tln1, TextListNode tln2, out int nResult) {
			bool bResult = false;
			double dblID1 = Double.MinValue;
			double dblID2 = Double.MinValue;

			try {
				if(IsStringANumber(tln1.ID)) {
					dblID1 = double.Parse(tln1.ID);
				}
			} catch {
				dblID1 = double.MinValue;
			}
			try {
				if(IsStringANumber(tln2.ID)) {
					dblID2 = double.Parse(tln2.ID);
				}
			} catch {
				dblID2 = double.MinValue;
			}

			// Both IDs must parse before the numeric order is used, and double.MinValue marks an
			// ID that did not. Numerically "10" sorts after "9", where plain string order would
			// put it first. If only one ID is numeric, Compare falls back to string order.
			if (dblID1 > double.MinValue && dblID2 > double.MinValue) {
				bResult = true;
				if (dblID1 > dblID2) {
					nResult = 1;
				}
				else if (dblID2 > dblID1) {
					nResult = -1;
				}
				else {
					nResult = 0;
				}
			} else {
				nResult = 0;
			}
			return bResult;
		}

		/// <summary>
		/// Determines whether [is empty node] [the specified TLN1].
		/// </summary>
		/// <param name="tln1">The TLN1.</param>
		/// <param name="tln2">The TLN2.</param>
		/// <param name="nResult">The n result.</param>
		/// <returns>
		/// 	<c>true</c> if [is empty node] [the specified TLN1]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsEmptyNode(TextListNode tln1, TextListNode tln2, out int nResult) {
			bool bResult = false;

			if (tln1.IsEmpty && !tln2.IsEmpty) {
				bResult = true;
				nResult = 1;
			} else if (!tln1.IsEmpty && tln2.IsEmpty) {
				bResult = true;
				nResult = -1;
			} else {
				nResult = 0;
			}

			return bResult;
		}
		/// <summary>
		/// Determines whether the specified objects are equal or determines the relative order
		/// of two objects of the same type.
		/// </summary>
		/// <param name="o1">The first object to compare.</param>
		/// <param name="o2">The second object to compare.</param>
		/// <returns>Indicates the relative sort order of the two objects.</returns>
		public int Compare(Object o1, Object o2) {
			TextListNode tln1 = (TextListNode)o1;
			TextListNode tln2 = (TextListNode)o2;
			int result = 0;

			// Empty rows are returned before the direction flip below. This keeps them after all
			// non-empty rows in both ascending and descending order.
			if (IsEmptyNode(tln1, tln2, out result)) {
				return result;
			}

			switch(_iColumn) {
				case TextListNode.COLUMNINDEX_ID:
					if(!IsNumber(tln1, tln2, out result))
						result = tln1.ID.CompareTo(tln2.ID);
					break;
				case TextListNode.COLUMNINDEX_DEFAULT:
					result = tln1.Default.CompareTo(tln2.Default);
					break;
				default:
					// If the column is beyond the first row's language texts, result stays 0 and
					// the rows compare as equal.
					if (tln1.LanguageTexts.Count > _iColumn-2) {
						result = tln1.LanguageTexts[_iColumn-2].ToString().CompareTo(tln2.LanguageTexts[_iColumn-2].ToString());
					}
					break;
			}

			// A zero result is returned unchanged so that equal rows keep comparing as equal in
			// both directions.
			if(result == 0)
				return result;

			// Descending order swaps the sign and also normalizes the result to -1 or 1.
			if(!_bAscending && result < 0)
				result = 1;
			else if (!_bAscending && result > 0)
				result = -1;

			return result;
		}
	}

	/// <summary>
	/// Summary description for TextListRow.
	/// </summary>
	[TypeGuidAttribute("{53DA1BE7-AD25-47c3-B0E8-E26286DAD2E0}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class TextListRow : GenericObject2, ITextListRow2, ITextListRow {

		private bool _bUsed;
		private bool _bChanged;
		private ITextListObject2 _owningTextList;
		[DefaultSerializationAttribute("TextID")]
		[DefaultDuplicationAttribute(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
		[StorageVersion("3.3.0.0")]
		private string _stID = string.Empty;
		[StorageVersion("3.3.0.0")]
		[DefaultDuplicationAttribute(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
		[DefaultSerializationAttribute("TextDefault")]
		private string _stDefault = string.Empty;
		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("LanguageTexts")]
		[DefaultDuplicationAttribute(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
		private ArrayList _stLanguageTexts = new ArrayList();

		#region ITextListRow implementation

		/// <summary>
		/// Gets a value indicating whether the row is empty or not.
		/// </summary>
		/// <value>True if the row is empty, otherwise false.</value>
		public bool IsEmpty {
			get {
				return (string.IsNullOrEmpty(_stID) && string.IsNullOrEmpty(_stDefault));
			}
		}

		/// <summary>
		/// Used to set or get the used status of the ITextListRow.
		/// </summary>
		/// <value>True if the used.</value>
		public bool Used {
			get { return _bUsed; }
			set { _bUsed = value; }
		}

		/// <summary>
		/// Used to set or get the changed status of the ITextListRow
		/// </summary>
		/// <value>True if the changed.</value>
		public bool Changed {
			get { return _bChanged; }
			set { _bChanged = value; }
		}

		/// <summary>
		/// Used to set or get the ID of the ITextListRow
		/// </summary>
		/// <value>The ID.</value>
		public string ID {
			get { return _stID; }
			set { 
				string oldID = _stID;
				_stID = value;
				// This is raised even when the new ID equals the old one. Column 0 matches the ID
				// column of the editor table.
				RaiseTextListRowChanged(0, string.Empty, oldID, value);
			}
		}

		/// <summary>
		/// Used to set or get the default text of the ITextListRow
		/// </summary>
		/// <value>The default.</value>
		public string Default {
			get { return _stDefault; }
			set { 
				string oldDefault = _stDefault;
				_stDefault = value; 
				// Column 1 matches the default-text column of the editor table.
				RaiseTextListRowChanged(1, string.Empty, oldDefault, value);
			}
		}

		/// <summary>
		/// Gets a value indicating the count of languages in an ITextListRow
		/// </summary>
		public int Count {
			get { return _stLanguageTexts.Count; }
		}

		/// <summary>
		/// Used to set or get the LanguageTexts of the ITextListRow.
		/// </summary>
		/// <value>The LanguageTexts.</value>
		public ArrayList LanguageTexts {
			get { return _stLanguageTexts; }
			// Replacing the language texts raises no change notification.
			set { _stLanguageTexts = value; }
		}	
		#endregion

		#region ITextListRow2 Members

		/// <summary>
		/// Sets the owning text list.
		/// </summary>
		/// <value>The owning text list.</value>
		public ITextListObject2 OwningTextList {
			set { _owningTextList = value; }
		}

		#endregion
	
		#region ICloneable Members

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>The cloned row.</returns>
		public override object Clone() {
			TextListRow clone = base.Clone() as TextListRow;
			// The owner is assigned explicitly, so the clone reports its changes to the same text
			// list as the original.
			clone._owningTextList = _owningTextList;
			return clone;
		}
		#endregion

		#region TextListRow members

		public TextListRow() {
		}

		/// <summary>
		/// Raises the <see cref="E:TextListRowChanged"/> event.
		/// </summary>
		/// <param name="iColumnIndex">Index of the i column.</param>
		/// <param name="stColumnTitle">The st column title.</param>
		/// <param name="stOldValue">The st old value.</param>
		/// <param name="stNewValue">The st new value.</param>
		private void RaiseTextListRowChanged(int iColumnIndex, string stColumnTitle, string stOldValue, string stNewValue) {
			// Changes are forwarded only when the owner is a TextListObject. With no owner set, or
			// any other ITextListObject2, the change is silent.
			TextListObject textListObject = _owningTextList as TextListObject;
			if (textListObject != null) {
				textListObject.RaiseTextListRowChanged(iColumnIndex, stColumnTitle, stOldValue, stNewValue);
			}
		}

		#endregion
	}
}
