/*
 * A Windows Forms control that shows one text list of rows (ID, default text and one text per
 * language) in a tree-table grid, lets the user edit it, and runs it as an editor view. SetObject
 * records which object to show, and OnLoad loads that list into a TextListModel and binds the
 * model to the grid. Cell edits come back through the model's TextValueChanged event, are copied
 * into the stored row and are recorded as undoable actions. The cached meta object is switched
 * between a read copy and a modify copy, and Save hands it back to the object manager.
 * Tab-separated import and export work across every text list of the primary project, while
 * reentrancy flags keep loading, saving and importing from interfering.
 */
namespace PELTELOR.ElreVia.TextList
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Xml;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Common;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.OnlineHelp;

	[TypeGuid("{EC505011-CE9E-4a92-B3B2-393C6797DBD1}")]
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Textlist.htm")]
    public class TextListEditor : UserControl, IEditorView
    {
        #region Constructor, Destructor

		/// <summary>
		/// InitializeComponent must run first because it creates _treeTableView, which the handlers
		/// below attach to.
		/// </summary>
		public TextListEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Header clicks sort the model, a right-button release opens the context menu, width
			// changes are stored, and expand, collapse, resize and scroll all lead to
			// EnableTextListNodes.
			_treeTableView.ColumnClick += new ColumnClickEventHandler(OnColumnClicked);
			_treeTableView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseDown);
			_treeTableView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseUp);
			_treeTableView.AfterExpand += new TreeTableViewEventHandler(OnTreeTableViewAfterExpand);
			_treeTableView.AfterCollapse += new TreeTableViewEventHandler(OnTreeTableViewAfterCollapse);
			_treeTableView.SizeChanged +=new EventHandler(OnTreeTableViewSizeChanged);
			_treeTableView.Scroll +=new EventHandler(OnTreeTableViewScroll);
			_treeTableView.ColumnWidthChanged +=new EventHandler(OnColumnWidthChanged);
			
			// Each editor gets its own undo manager from the component manager. The as cast yields
			// null if the created component is not an IUndoManager. Every row, paste and language
			// change is recorded through it in PerformUndoActions.
			_undoMgr = ComponentManager.Singleton.CreateInstance(new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}")) as IUndoManager;
		}

		#endregion
		#region fields

		/// <summary>
		/// Column positions in a split line of an import file: text list name at 0, ID at 1,
		/// default text at 2, and languages from 3 on. Select, GetSelection and RemoveLanguage also
		/// compare COLUMNINDEX_ID with grid column numbers.
		/// </summary>
		public const int COLUMNINDEX_TEXTLISTNAME = 0;
		public const int COLUMNINDEX_ID = 1;
		public const int COLUMNINDEX_DEFAULT = 2;
		public const int COLUMNINDEX_LANGUAGES_START = 3;
		/// <summary>
		/// Column positions in a replacement file, which must have exactly three columns: old
		/// default text, new default text and command.
		/// </summary>
		public const int COLUMNINDEX_DEFAULT_OLD = 0;
		public const int COLUMNINDEX_DEFAULT_NEW = 1;
		public const int COLUMNINDEX_REPLACEMENT_COMMAND = 2;
		/// <summary>
		/// Commands are compared with a case-sensitive Equals. ImportReplacementFile acts only on
		/// REPLACE.
		/// </summary>
		public const string REPLACEMENT_COMMAND_REPLACE = "REPLACE";
		public const string REPLACEMENT_COMMAND_REPLACE_AND_REMOVE = "REPLACE_AND_REMOVE";

		/// <summary>
		/// The project handle and object GUID identify the edited object. Equals and GetHashCode
		/// use both of them.
		/// </summary>
		private int _nProjectHandle;
		private System.Guid _objectGuid;
		/// <summary>
		/// The grid's data model. LoadTextList refills it from CurrentTextList.
		/// </summary>
		private TextListModel _model = new TextListModel();
		/// <summary>
		/// The cached meta object, holding either a read copy or a modify copy. Null makes the next
		/// GetObjectToRead or CurrentTextList fetch it again.
		/// </summary>
		private IMetaObject _metaObject;

		/// <summary>
		/// Grid row of the focused node, saved by StoreSelection before a reload and used by
		/// RestoreSelection afterwards. -1 means nothing was focused.
		/// </summary>
		private int _nFocusedRow = -1;
		/// <summary>
		/// Set while EnableTextListNodes runs, so a nested call returns at once.
		/// </summary>
		private bool _bInEnableTextListNodes;
		/// <summary>
		/// Set while LoadTextList runs, so a nested load returns without doing anything.
		/// </summary>
		private bool _bInLoadSave;
		/// <summary>
		/// Set during ImportFromFile and AddLanguage, so any Save call made meanwhile returns
		/// without handing the object back.
		/// </summary>
		private bool _bIgnoreSave;
		/// <summary>
		/// Set while Save hands the object to the object manager. A Reload arriving in that time
		/// returns immediately.
		/// </summary>
		private bool _bDuringSave;

		private IUndoManager _undoMgr;

		/// <summary>
		/// The text list object last loaded into the model. LoadTextList compares it by reference
		/// to skip reloads of the same object.
		/// </summary>
		private ITextListObject _loadedObject;
		/// <summary>
		/// Selection length and offset kept by Select for the ID column of a global text list.
		/// GetSelection reports them instead of the grid's own edit position. A length of -1 means
		/// nothing is kept, and it is reset whenever _metaObject is fetched again.
		/// </summary>
		private int _lastSelectedLength = -1;
		private int _lastSelectedOffset = -1;

		/// <summary>
		/// True between a right-button press and the next button release on the grid.
		/// </summary>
		private bool _bRightMouseButtonDown;
		#endregion
		#region properties
		/// <summary>
		/// Forwards directly to the model, which holds the read-only state.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return _model.ReadOnly;
			}
			set
			{
				_model.ReadOnly = value;
			}
		}

		#endregion 

		#region overrides

		/// <summary>
		/// Disposes the designer container, if one exists, before the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region implements IEditorView

		#region IEditor Implementation

		// This method is defined in the IEditorView interface. 
		public IEditor Editor
		{
			get
			{	// return Textlisteditor class.
				return this;
			}
		}

		// This method is defined in the IEditor interface. 
		public void Mark(long nStartPosition, int nLength, object tag)
		{
			// Marking not supported
		}

		// This method is defined in the IEditor interface. 
		public void UnmarkAll(object tag)
		{
			// Unmarking not supported
		}

		// This method is defined in the IEditor interface. 
		public void Select(long nPosition, int nLength)
		{
			// The position packs a row/column ID and a short offset. The ID is turned into a
			// TextPosition, and rows outside the current list are ignored.
			long id;
			short offset;
			PositionHelper.SplitPosition(nPosition, out id, out offset);
			TextPosition textPos = new TextPosition(id);
			if(textPos.Row < 0 || textPos.Row >= this.CurrentTextList.Count)
			{
				return;
			}
			
			ITreeTableNode node = _model.GetNodeFromIndex(textPos.Row);

			// The selected nodes are copied into an array first, so the loop does not walk the
			// collection it changes by deselecting.
			TreeTableViewNode[] nodes = new TreeTableViewNode[_treeTableView.SelectedNodes.Count];
			_treeTableView.SelectedNodes.CopyTo(nodes, 0);

			// Deselect all selected nodes...
			foreach (TreeTableViewNode nd in nodes)
			{
				nd.Selected = false;
			}

			TreeTableViewNode YourTreeViewNode = _treeTableView.GetViewNode(node);

			// Clears any length kept from an earlier selection. It is set again only for the ID
			// column of a global text list.
			_lastSelectedLength = -1;
			// When the column exists and the length is positive, a character range inside the cell
			// is selected. Otherwise the whole row is selected and scrolled into view. For
			// example, nLength 0 always takes the row branch.
			if(_treeTableView.Columns.Count > textPos.Column && nLength > 0)
			{
				if(_loadedObject != null && _loadedObject is IGlobalTextListObject && textPos.Column == COLUMNINDEX_ID)
				{
					_lastSelectedLength = nLength;
					_lastSelectedOffset = offset;
				}
				// CombinePosition packs the offset and length into one long value, in the form the
				// grid expects.
				_treeTableView.SetEditPositionOffset(
					YourTreeViewNode, 
					textPos.Column,
					ControlPositionHelper.CombinePosition(offset, nLength),
					false);
			}
			else if (YourTreeViewNode != null)
			{
				// No position - just select the row and ensure that it is visible
				YourTreeViewNode.Selected = true;
				YourTreeViewNode.Focus(textPos.Column);
				YourTreeViewNode.EnsureVisible(textPos.Column);
			}
		}

		/// <summary>
		/// One entry per selected grid node, giving the node's Index in SelectedNodes order. The
		/// array is empty when nothing is selected.
		/// </summary>
		internal int[] SelectedRowIndices
		{
			get
			{
				List<int> rowIndices = new List<int>();
				foreach(TreeTableViewNode node in _treeTableView.SelectedNodes)
				{
					rowIndices.Add(node.Index);
				}
				return rowIndices.ToArray();
			}
		}
		// This method is defined in the IEditor interface. 
		public void GetSelection(out long nPosition, out int nLength)
		{
			// A position is reported only when exactly one node is selected. Otherwise the result
			// is -1 with length 0.
			if (_treeTableView.SelectedNodes.Count == 1)
			{
				int nColumn = 0;
				TreeTableViewNode focusedNode = _treeTableView.GetFocusedNode(out nColumn);
				TextPosition textPos = new TextPosition();
				textPos.Row = focusedNode.Index;
				textPos.Column = nColumn;

				// Text position
				long nEditPositionOffset = _treeTableView.GetEditPositionOffset(focusedNode, textPos.Column);
				int offset = 0;
				int length = 0;
				// The grid returns the offset and length packed together, and SplitPosition
				// separates them. For example, a value packing offset 5 and length 3 yields
				// nPosition from the row's PositionId with offset 5, and nLength 3.
				ControlPositionHelper.SplitPosition(nEditPositionOffset, out offset, out length);
				nLength = length;
				// For the ID column of a global text list, the range kept by Select replaces the
				// grid's own values.
				if(_loadedObject != null && _loadedObject is IGlobalTextListObject && textPos.Column == COLUMNINDEX_ID && _lastSelectedLength != -1)
				{
					nLength = _lastSelectedLength;
					offset = _lastSelectedOffset;
				}

				nPosition = PositionHelper.CombinePosition(textPos.PositionId, (short)offset);
			}
			else
			{
				nPosition = -1;
				nLength = 0;
			}
		}
		// This method is defined in the IEditor interface. 
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			// Returns 0 for every pair, so all positions compare as equal.
			return 0;
		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			// The list is loaded before the change handler is attached and before the model is
			// bound to the grid. Stored column widths are then applied, which takes effect only
			// once the handle exists.
			base.OnLoad (e);
			LoadTextList(false);

			_model.TextValueChanged += new EventHandler(this.OnTextValueChanged);
			_treeTableView.Model = _model;
			UpdateColumnWidths(true);
		}

		# region TextList Action

		/// <summary>
		/// Renames the row to id unless id already occurs in the ID column (column 0). In that case
		/// the row gets GetUniqueIDString, and the node and its first cell are set to match.
		/// Returns true only when the renamed row had an empty ID, telling the caller to append a
		/// new blank row. Nothing changes when the IDs are already equal.
		/// </summary>
		private bool ChangeIDString(int pos, ITextListRow row, TextListNode node, string id)
		{
			bool newIDneeded = false;

			if(!row.ID.Equals(id))
			{
				int foundPos = -1;
				bool nodeAlreadyExist = this.CurrentTextList.ContainsText(id, 0, out foundPos); // test if the new node alreay exist

				if(row.ID.Length == 0)			// Test if row is the empty row, which stands at the end of all rows
				{								//the last row is an empty one for inserting new text rows
					newIDneeded = true;
				}
				
				if(!nodeAlreadyExist)		// Only if the id has changed and it is not a duplicate one, change it
				{
					row.ID = id;
				}
				else						// Give the row an unique id, because the old textnode stands at that position.
				{
					row.ID = CurrentTextList.GetUniqueIDString();
					node.ID = row.ID;
					node.SetValue(0, row.ID);
				}
			}

			return newIDneeded;
		}

		/// <summary>
		/// True only when the ID, the default text and every language text match. Language texts
		/// are compared by index up to the node's count, so the row must have at least that many
		/// entries.
		/// </summary>
		private bool Equals(ITextListRow row, TextListNode node)
		{
			bool result = true;
			if(!row.ID.Equals(node.ID) || !row.Default.Equals(node.Default))
			{
				result = false;
			}

			ArrayList nodeTexts = node.LanguageTexts;
			ArrayList rowTexts = row.LanguageTexts;
			
			for(int i=0; i<nodeTexts.Count; i++)
			{
				if(!rowTexts[i].Equals(nodeTexts[i])) 
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Two editors are equal when they show the same object of the same project. GetHashCode
		/// XORs the same two fields, so it agrees with this.
		/// </summary>
		public override bool Equals(object obj)
		{
			TextListEditor otherEditor = obj as TextListEditor;
			return (otherEditor != null) && (_nProjectHandle == otherEditor._nProjectHandle &&
				this._objectGuid == otherEditor._objectGuid);
		}

		public override int GetHashCode()
		{
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		/// <summary>
		/// Builds the undo action for the given type and records it without executing it (bRedo
		/// false). The caller applies the change to the list itself. An unrecognised type leaves
		/// the action null, and PerformUndoActions skips it.
		/// </summary>
		private void PerformTextListAction(ITextListRow oldRow, ITextListRow newRow, int nPos, TextListActionTypes type)
		{
			IUndoableAction action = null;
			switch(type)
			{
				case TextListActionTypes.AddTextListRowAction:
					action = new AddTextListRowAction(this, newRow, nPos);
					break;
				case TextListActionTypes.RemoveTextListRowAction:
					action = new RemoveTextListRowAction(this, newRow, nPos);
					break;
				case TextListActionTypes.ChangeTestListRowAction:
					action = new ChangeTextListRowAction(this, oldRow, newRow, nPos);
					break;
			}
			PerformUndoActions(new IUndoableAction[]{ action }, false);
		}

		private void PerformTextListLanguageAction(bool bAdd, int nColumn, string stLanguageName, ArrayList oldLanguageTexts)
		{
			// Records a language add or remove that the caller has already applied.
			// oldLanguageTexts holds the removed column's texts for undo and is null when adding.
			IUndoableAction action = new AddRemoveLanguageAction(this, bAdd, nColumn, stLanguageName, oldLanguageTexts);
			PerformUndoActions(new IUndoableAction[]{ action }, false);
		}
		#endregion 
		#region model and view handling

		private void OnTextValueChanged(object sender, EventArgs e)
		{
			// Handles only changes raised by this editor's own model. Parent gives the ID used to
			// find the stored row, and Child carries the edited values.
			if (sender.Equals(_model))
			{
				object args = e as TreeTableModelEventArgs;
				TreeTableModelEventArgs textListModelEventArgs = args as TreeTableModelEventArgs;

				TextListNode newParent = textListModelEventArgs.Parent as TextListNode;
				TextListNode newNode = textListModelEventArgs.Child as TextListNode;

				int row = 0;
				// The row is looked up by the parent node's ID in the ID column (column 0). If no
				// row has that ID, the edit is ignored.
				if(!this.CurrentTextList.ContainsText(newParent.ID, 0, out row))
				{
					return;
				}
				ITextListRow oldRowData = this.CurrentTextList.GetTextListRowAt(row);
				if(Equals(oldRowData, newNode))
					// falls der selbe wert in die zelle eingegeben werden soll, oder es
					// sich nur um ein Mouse Double Click handelt...
				{
					return;
				}

				// If no modify copy can be obtained, the model is reloaded from the stored list,
				// so the grid shows the stored values again.
				if(this.GetObjectToModify() == null)
				{
					LoadTextList(true);
					return;
				}
				// The row is fetched again because GetObjectToModify may have replaced
				// _metaObject, and with it CurrentTextList, with the modify copy.
				oldRowData = this.CurrentTextList.GetTextListRowAt(row); 
				//Clone the old object manually
				ITextListRow oldRow = (ITextListRow)oldRowData.Clone();
				//to set the right owner
				(oldRowData as ITextListRow2).OwningTextList = (ITextListObject2)this.CurrentTextList;

				ArrayList nodeTexts = newNode.LanguageTexts;
				// A changed ID goes through ChangeIDString, which keeps IDs unique. If the blank
				// last row was named, a new blank row with the same number of languages is
				// appended.
				if(!oldRowData.ID.Equals(newNode.ID))
				{
					if(this.ChangeIDString(row, oldRowData, newNode, newNode.ID))
					{
						this.AddEmptyRow(nodeTexts.Count);
					}
				}
								
				// The default text and each language text, by index, are copied from the edited
				// node into the stored row.
				oldRowData.Default = newNode.Default;
				
				ArrayList rowTexts = oldRowData.LanguageTexts;

				for(int i=0; i<nodeTexts.Count; i++)
				{
					rowTexts[i] = nodeTexts[i];
				}

				// Snapshot after the edit. The undo action receives both the before clone and this
				// after clone, plus the row index.
				ITextListRow oldRow2 = (ITextListRow)oldRowData.Clone();

				this.PerformTextListAction(oldRow, oldRow2, row, TextListActionTypes.ChangeTestListRowAction);
			}
		}

		private void OnColumnWidthChanged(object sender, EventArgs e)
		{
			// All current widths are stored in OptionHelper.LastColumnWidths and then applied
			// again through UpdateColumnWidths.
			ListView.ColumnHeaderCollection columns = _treeTableView.Columns;
			int[] aulColWidths = new int[columns.Count];
			for (int i = 0; i < aulColWidths.Length; i++)
				aulColWidths[i] = columns[i].Width;

			OptionHelper.LastColumnWidths = aulColWidths;
			UpdateColumnWidths(false);
		}

		/// <summary>
		/// Runs only once the window handle exists. Each column takes the stored width at its
		/// index, or 200 when no stored width exists for it. For example, stored widths [120, 300]
		/// with four columns give 120, 300, 200, 200.
		/// </summary>
		private void UpdateColumnWidths(bool bInitial)
		{
			if ( this.IsHandleCreated )
			{
				int[] lastColumnWidths = OptionHelper.LastColumnWidths;

				if(_treeTableView.Columns.Count > 0)
				{
					for(int i = 0; i < _treeTableView.Columns.Count; i++)
					{
						if(lastColumnWidths != null && i < lastColumnWidths.Length)
						{
							_treeTableView.Columns[i].Width = lastColumnWidths[i];
						}
						else
						{
							_treeTableView.Columns[i].Width = 200;
						}
					}
				}
			}
		}
		#endregion
		#region Loading

		private void LoadTextList(bool bAllwaysLoad)
		{
			// A nested call during a load or save returns here without reloading.
			if ( _bInLoadSave )
				return;

			try
			{
				_bInLoadSave = true;

				// BeginUpdate holds grid repaints until EndUpdate in the finally block, and the
				// focused row is saved so it can be restored after the model is refilled.
				_treeTableView.BeginUpdate();
				StoreSelection();

				if(CurrentTextList != null)
				{
					// The model is refilled when forced, when nothing was loaded yet, or when
					// CurrentTextList is a different object. The object casts make this a
					// reference comparison.
					if(bAllwaysLoad || _loadedObject == null || (object)_loadedObject != (object)CurrentTextList)
					{
						_model.Load(this.CurrentTextList);
					}
					_loadedObject = CurrentTextList;
				}
			}
			finally
			{
				// Runs even if the load throws, so the selection is restored, repaints resume and
				// the reentrancy flag is cleared.
				RestoreSelection();
				_treeTableView.EndUpdate();

				_bInLoadSave = false;
			} // try
		}
		#endregion
		#region public interface functions

		// This method is defined in the IEditorView interface. 
		public void Reload()
		{
			// Save sets _bDuringSave while it hands over the object. A Reload arriving then
			// returns without touching the cache.
			if ( _bDuringSave )
				return;

			// force reread from DB if cached object is out of date
			if (_metaObject != null)
			{
				Debug.Assert(!_metaObject.IsToModify);
				_metaObject = null;
			}

			// The object is fetched again, and LoadTextList(false) refills the model only if the
			// fetched object is not the one loaded last.
			this.GetObjectToRead();
			LoadTextList(false);
			UpdateColumnWidths(false);
		}

		// This method is defined in the IEditorView interface. 
		public System.Guid ObjectGuid
		{
			get 
			{
				return _objectGuid;
			}
		}

		
		// This method is defined in the IEditorView interface. 
		public void SetObject(int nProjectHandle, System.Guid objectGuid)
		{
			// Both fields must be set before the control loads, because CurrentTextList fetches by
			// them. GetObjectToRead fetches only when no object is cached.
			_nProjectHandle = nProjectHandle;
			_objectGuid     = objectGuid;

			// get object and subscribe to it
			_metaObject = GetObjectToRead();
		}
		#endregion
		#region IEditorView Members


		// This method is defined in the IEditorView interface. 
		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public void ParserXML(Stream stream)
		{
			// Setting XmlResolver to null stops external resources from being resolved, and
			// insignificant whitespace is skipped.
			XmlTextReader xmlReader = new XmlTextReader(stream);
			xmlReader.XmlResolver = null;
			xmlReader.WhitespaceHandling = WhitespaceHandling.None;

			xmlReader.MoveToContent();

			// Parse the file and display each of the nodes.
			do
			{
				if (!xmlReader.Read())
				{
					throw new ArgumentException("An element was expected but could not be read in");
				}
			} while(!xmlReader.EOF);

			xmlReader.Close();
		}

#region Copy, Paste, Import & Export

		/// <summary>
		/// The number of fixed leading file columns (name, ID, default) before the language
		/// columns. For example, the header "TextList\tId\tDefault\tEN\tDE" has five columns,
		/// giving languages EN and DE. Paste also uses it as the stride of three clipboard entries
		/// per row.
		/// </summary>
		const int AdditionalColumns = 3;
		public void ImportExportFromFile(string stImportFileName, string stExportFileName, ImportExportTypes type)
		{
			// Replacement files follow their own format and are handled separately.
			if((type == ImportExportTypes.ImportReplacementFile))
			{
				ImportReplacementFile(stImportFileName);
				return;
			}
			// unIDCounter is the next candidate numeric ID for global-list rows without an ID.
			// idSet holds the IDs of the first global list met, filled once, so candidates can
			// skip taken IDs.
			int unIDCounter = 0;
			Hashtable idSet = null; //Used to store unused texts when importing global text lists
			Hashtable textListSet = new Hashtable();
			FileStream fileStream = null;
			StreamReader streamReader = null;
			FileStream outputFileStream = null;
			StreamWriter streamWriter = null;
			List<string> languages = new List<string>();
			bool bExport = ( (type == ImportExportTypes.Export) || 
				(type == ImportExportTypes.ExportOnlyDifferences));
			// The progress operation cannot be aborted. It is finished in the outer finally on
			// every exit path.
			IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
			string progressCaption = string.Empty;
			string progressPrefix = string.Empty;
			long progressTotal = 0;
			progress.Abortable = false;
			try
			{
				char[]  sep = new char[] {'\t'}; // the column deliminator 
				int nObjIndex = 0;
				// The import file is opened for any import, and for ExportOnlyDifferences when a
				// file name is given. Those file rows are merged into the lists before they are
				// dumped. A plain Export never reads a file.
				if ( !bExport || ( !String.IsNullOrEmpty(stImportFileName) && (type != ImportExportTypes.Export) ) )
				{
					try
					{
						FileInfo info = new FileInfo(stImportFileName);
						progressCaption = Strings.ImportingTextList;
						progressPrefix = stImportFileName;
						progressTotal = info.Length;

						// Import a textlist - open the file for reading
						fileStream = new FileStream(stImportFileName, FileMode.Open, FileAccess.Read);
						if (fileStream != null)
							streamReader = new StreamReader(fileStream, System.Text.Encoding.Default);
					}
					catch(Exception)
					{
						string errorInfo = string.Format(Strings.ImportFileNotAvailable, stImportFileName);
						SystemInstances.Engine.MessageService.Error(errorInfo);
						return;
					}
				}

				// export everything into the new file
				if ( bExport )
                {
					try
					{
                        FileInfo info = new FileInfo(stExportFileName);
                        progressCaption = Strings.ExportingTextList;
                        progressPrefix = stExportFileName;
                        // The length of an existing target file serves as the progress total, and
                        // 0 is used when the file is new.
                        progressTotal = info.Exists ? info.Length : 0;

                        // FileMode.Create overwrites an existing file. Output is written as UTF-16
                        // (Encoding.Unicode), while input is read in the system default code page.
                        outputFileStream = new FileStream(stExportFileName, FileMode.Create);
                        if (outputFileStream != null)
                            streamWriter = new StreamWriter(outputFileStream, System.Text.Encoding.Unicode);
					}
					catch(Exception)
					{
						if (streamReader != null)
						{
							streamReader.Close();
							fileStream.Close();
						}
						string errorInfo = string.Format(Strings.ExportFileNotAvailable, stExportFileName);
						SystemInstances.Engine.MessageService.Error(errorInfo);
						return;
					}
				}

				// now: streamWriter != null <=> bExport

				// read the header line of the import file
				string sHeaderLine = string.Empty;
				string[] headerColumns = null;
				List<string> fileLanguages = null;
				if (streamReader != null)
				{
					// An empty file gives a null line, which is treated as an empty header.
					sHeaderLine = streamReader.ReadLine() ?? string.Empty;
					headerColumns = sHeaderLine.Split(sep);
					// With no tab in the header, a header starting with "TextList" (eight
					// characters) takes the character at index 8 as the separator. For example,
					// "TextList;Id;Default;EN" switches the separator to ';'.
					if (headerColumns.Length < 2 && sHeaderLine.StartsWith("TextList"))
					{
						// the character after the first column name is the separator
						sep[0] = sHeaderLine[8];
						headerColumns = sHeaderLine.Split(sep);
					}
					// fileLanguages lists the non-empty header names from column 3 on, in file
					// order. They map each line's language columns to the list's languages.
					fileLanguages = new List<string>();
					for(int i=0; i<(headerColumns.Length-AdditionalColumns); ++i)
					{
						if(!String.IsNullOrEmpty(headerColumns[i+AdditionalColumns]))
							fileLanguages.Add(headerColumns[i+AdditionalColumns]);
					}
				}

				// Every text list of the primary project is processed, not only the one this
				// editor shows.
				int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				IMetaObjectStub[] textLists = Utilities.GetAllTextListStubs(projectHandle);
				for (int i = 0; i < textLists.Length; i++)
				{
					IMetaObjectStub textList = textLists[i];
					IMetaObject obj = null;
					if ( bExport )
					{
						// Export needs only read copies. Import takes modify copies, because the
						// lists are changed and handed back in the finally block.
						obj = SystemInstances.ObjectMgr.GetObjectToRead(textList.ProjectHandle, textList.ObjectGuid);
					}
					else if (textList.ProjectHandle == _nProjectHandle && textList.ObjectGuid == _objectGuid)
					{
						// This editor's list is taken as the editor takes it, which may hold it already.
						obj = GetObjectToModify();
					}
					else
					{
						obj = SystemInstances.ObjectMgr.GetObjectToModify(textList.ProjectHandle, textList.ObjectGuid);
					}

					// Lists that cannot be fetched are skipped. File lines naming them are then
					// dropped, because their names are not in textListSet.
					if (obj == null)
						continue;

					// Lists are keyed by name, so when two lists share a name the one fetched last
					// is kept.
					textListSet[obj.Name] = obj;

					TextListObject list = obj.Object as TextListObject;
					if ( bExport )
					{
						for(int row=0; row<list.Count; ++row)
						{	// Mark all rows as changed  - for 'only differences' export
							(list.GetTextListRowAt(row) as TextListRow).Changed = true;
						}
					}

					// Collects the union of all lists' languages, in first-seen order.
					foreach(string language in list.Languages)
					{
						if(!languages.Contains(language)) 
							languages.Add(language);
					}
				}

				// Languages that appear only in the file header are added to the union.
				if (streamReader != null)
				{
					for(int i=0; i<(headerColumns.Length-AdditionalColumns); ++i)
						if((!String.IsNullOrEmpty(headerColumns[i+AdditionalColumns])) && 
							(!languages.Contains(headerColumns[i+AdditionalColumns]))) 
							languages.Add(headerColumns[i+AdditionalColumns]);
				}
				
				// On import, every fetched list gets every language in the union, so each has a
				// column for each file language.
				if(!bExport)
				{
					foreach (IMetaObject obj in textListSet.Values)
					{
						Utilities.AddNewLanguages(obj.Object as TextListObject, languages);
					}
				}
				if ( streamReader != null )
				{
					// On import, the progress total is half the file length, and each line
					// advances it by its character count.
					if ( !bExport )
						progress.NextTask(progressCaption, (int)(progressTotal/2), "");

					string sReadLine=streamReader.ReadLine();
					// Reading stops at the first empty line as well as at end of file, so rows
					// after a blank line are not processed.
					while (!String.IsNullOrEmpty(sReadLine))
					{
						// Add or merge entry
						if ( !bExport )
							progress.TaskProgress(progressPrefix, sReadLine.Length);

						string[] stColumns = sReadLine.Split(sep);
						// skip lines of unknown text lists
						string textListName = stColumns[COLUMNINDEX_TEXTLISTNAME];

						if(!textListSet.ContainsKey(textListName))
						{
							sReadLine = streamReader.ReadLine();
							continue;
						}

						IMetaObject metaTextList = (IMetaObject)textListSet[textListName];
						TextListObject textList = metaTextList.Object as TextListObject;
						bool isGlobalTextList = textList is IGlobalTextListObject;
						// idSet is built from the first global list met while reading, and only
						// then.
						if(isGlobalTextList && idSet == null)
						{
							idSet = new Hashtable();
							for(int i=0; i<textList.Count; i++)
							{
								idSet.Add(textList.GetTextListRowAt(i).ID, null);
							}
						}
			
						// Replace masked strings
						UnmaskTextStrings(stColumns, textList, sep, 1);

						TextListRow newRow = new TextListRow();

						string newID = "";

						// The counter steps back one, then moves up to the first value not in
						// idSet. For example, with IDs 0, 1 and 2 present and the counter at 0,
						// the result is 3.
						if (isGlobalTextList)
						{
							// new rows without an id get a free numeric id
							if (unIDCounter > 0)
								unIDCounter--;
							while (idSet.ContainsKey(unIDCounter + ""))
								unIDCounter++;
							newID = unIDCounter + "";
						}
						else
						{
							// New rows without an id, get
							newID = textList.GetUniqueIDString();
						}

						// Only global lists fill an empty ID from the file with the generated
						// numeric ID.
						newRow.ID = stColumns[COLUMNINDEX_ID];
						if(String.IsNullOrEmpty(newRow.ID) && textList is IGlobalTextListObject)
						{
							newRow.ID = newID;
						}

						newRow.Default = stColumns[COLUMNINDEX_DEFAULT];
						// Language texts are taken from column 3 onward and matched to the list's
						// languages through fileLanguages.
						Utilities.AddLanguageTexts(newRow, stColumns, fileLanguages, textList.Languages, COLUMNINDEX_LANGUAGES_START);
						
						string search;
						int col;

						// Global lists are matched on default text (list column 1), other lists on
						// ID (list column 0).
						GetSearchTextAndColumn(stColumns, isGlobalTextList, out search, out col);
						
						// When a row matches, the two rows are merged. The argument order differs
						// between export and import, and the last argument is true for non-global
						// lists.
						if(textList.ContainsText(search, col, out nObjIndex))
						{
							// Merge even if (type == Import) because the 'empty' row is not imported but serves as a substitute for an existing row
							if(bExport)
								Utilities.MergeTextListRows(textList.GetTextListRowAt(nObjIndex) as TextListRow, newRow, !isGlobalTextList);
							else
								Utilities.MergeTextListRows(newRow, textList.GetTextListRowAt(nObjIndex) as TextListRow, !isGlobalTextList);
						}
						else if(!isGlobalTextList)
						{
							// An unmatched row of a non-global list is inserted at count-1, ahead
							// of the final row, or at 0 in an empty list. For example, with five
							// rows it lands at index 4.
							int count = textList.Count;
							if(count>0)
							{
								textList.InsertRow(newRow, count-1);
							}
							else
							{
								textList.InsertRow(newRow, count);
							}
						}
						else if((!bExport && ExcelUtilities.IsMasked(search)) || search.Contains(" "))
						{
							//New rule
							search = ExcelUtilities.UnMaskIfNecessary(search);

							if(textList.ContainsText(search, col, out nObjIndex, 0, true))
							{
								Utilities.MergeTextListRows(newRow, textList.GetTextListRowAt(nObjIndex) as TextListRow, !isGlobalTextList);
							}
						}

						sReadLine=streamReader.ReadLine();
					} // while
				}
			}
			finally // dispose streams
			{
				// Everything below runs in finally, so writing or saving also happens after the
				// early error returns above.
				if (streamReader != null)
				{
					streamReader.Close();
					fileStream.Close();
				}

                if (bExport && streamWriter != null)
                {
                    // The header line is "TextList\tId\tDefault" followed by each language,
                    // separated by tabs and ended with CRLF. With no languages, the line ends
                    // right after Default.
                    progress.NextTask(progressCaption, textListSet.Values.Count, "");
                    string writeText = string.Empty;
                    // write language headers
                    if (languages.Count == 0)
                    {
                        writeText = "TextList\tId\tDefault\r\n";
                    }
                    else
                    {
                        writeText = "TextList\tId\tDefault\t";
                    }
                    streamWriter.Write(writeText);
                    for (int i = 0; i < languages.Count; i++)
                    {
                        string language = languages[i];
                        if (i == languages.Count - 1)
                        {
                            writeText = string.Format("{0}\r\n", language);
                        }
                        else
                        {
                            writeText = string.Format("{0}\t", language);
                        }

                        streamWriter.Write(writeText);
                    }
                    foreach (IMetaObject obj in textListSet.Values)
                    {
                        progress.TaskProgress(progressPrefix, -1);
                        TextListObject textList = obj.Object as TextListObject;
                        // Each list is dumped with the combined language order. The
                        // only-differences flag is set for ExportOnlyDifferences, and the output
                        // separator is always a tab, whatever separator the import file used.
                        if (type == ImportExportTypes.ExportOnlyDifferences)
                        {
                            textList.Dump(streamWriter, languages, true, true, '\t');
                        }
                        else
                        {
                            textList.Dump(streamWriter, languages, true, false, '\t');
                        }
                    }

                    // The writer and the file stream are both flushed before closing, so buffered
                    // text reaches the file.
                    streamWriter.Flush();
                    outputFileStream.Flush();
                    streamWriter.Close();
                    outputFileStream.Close();
                }
                else
                {
                    // Each imported list is handed back to the object manager with commit set to
                    // true.
                    foreach ( IMetaObject obj in textListSet.Values )
                        SystemInstances.ObjectMgr.SetObject(obj, true, null);
                    // The import changed this editor's own object (the same one it shows), so its rows are loaded again.
                    LoadTextList(true);
                }

				// Ends the progress operation on every path, including the error returns.
				progress.Finish(); // end progress bar
			}
		}

		/// <summary>
		/// First every column from nStartIndex is unmasked. Then GetNextToken rebuilds the columns
		/// in place, advancing n through its ref parameter, so the loop depends on each call moving
		/// n forward.
		/// </summary>
		private static void UnmaskTextStrings(string[] stTextComponents, TextListObject textList, char[] sep, int nStartIndex)
		{
			Debug.Assert(!(stTextComponents == null));
			Debug.Assert(!(textList == null));
			Debug.Assert(!(sep == null));
			
			for(int i=nStartIndex; i<stTextComponents.Length; ++i)
			{
				stTextComponents[i] = ExcelUtilities.UnMaskIfNecessary(stTextComponents[i]);
			} // for
			
			int n = nStartIndex;
			while(n<stTextComponents.Length) // mask
			{
				stTextComponents[n] = textList.GetNextToken(stTextComponents, ref n, true, sep[0]);
			}
		}
				
		/// <summary>
		/// The returned column is a text list column for ContainsText: 1 (default text) for global
		/// lists and 0 (ID) for others.
		/// </summary>
		private static void GetSearchTextAndColumn(string[] stTextComponents, bool bGlobalTextList, out string stSearchText, out int nColumnIndex)
		{
			if(bGlobalTextList)
			{
				stSearchText = stTextComponents[COLUMNINDEX_DEFAULT];
				nColumnIndex = 1;
			}
			else
			{
				stSearchText = stTextComponents[COLUMNINDEX_ID];
				nColumnIndex = 0;
			}
		}

		public void ImportReplacementFile(string stImportFileName)
		{
			// Nothing happens for an empty file name or when Utilities.NoPoolObjects is set.
			if(String.IsNullOrEmpty(stImportFileName))
			{
				return;
			}
			if(Utilities.NoPoolObjects)
			{
				return;
			}
			FileStream fileStream = null;
			StreamReader streamReader = null;
			try
			{
				char[]  sep = new char[] {'\t'}; // the column deliminator - 9 is tab
				
				// Import a textlist - open the file for reading
				try
				{
					fileStream = new FileStream(stImportFileName, FileMode.Open, FileAccess.Read);
					if (fileStream != null)
						streamReader = new StreamReader(fileStream, System.Text.Encoding.Default);
				}
				catch(Exception)
				{
					string errorInfo = string.Format(Strings.ImportFileNotAvailable, stImportFileName);
					SystemInstances.Engine.MessageService.Error(errorInfo);
					return;
				}

				if(streamReader == null)
					return;
					
				string sReadLine=streamReader.ReadLine() ?? string.Empty;

				string[] stColumns = sReadLine.Split(sep);

				// With no tab in the header, a header starting with "defaultalt" or "defaultold"
				// (ten characters) takes the character at index 10 as the separator.
				if(stColumns.Length < 2)
				{
					if(sReadLine.ToLowerInvariant().StartsWith("defaultalt") || sReadLine.ToLowerInvariant().StartsWith("defaultold"))
					{
						sep[0] = sReadLine[10];
						stColumns = sReadLine.Split(sep);
					}
				}

				// The header must split into exactly three columns. Otherwise an error is shown
				// and nothing is changed.
				if(stColumns.Length != 3)
				{
					string errorInfo = string.Format(Strings.ImportFileNotReplacementFile, stImportFileName);
					SystemInstances.Engine.MessageService.Error(errorInfo);
					return;
				}

				int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

				// Only the project's global text list is changed. Without one, the file is read no
				// further.
				IMetaObjectStub globalTextListStub = Utilities.GetGlobalTextList(projectHandle);
				if(globalTextListStub != null)
				{
					IMetaObject globalTL = null;
					try
					{
						globalTL = SystemInstances.ObjectMgr.GetObjectToModify(globalTextListStub.ProjectHandle, globalTextListStub.ObjectGuid);
						if(globalTL == null)
						{
							return;
						}

						GlobalTextListObject globalTextList = globalTL.Object as GlobalTextListObject;

						sReadLine=streamReader.ReadLine();
						// Lines without exactly three columns are skipped, and reading stops at
						// the first empty line.
						while (!String.IsNullOrEmpty(sReadLine))
						{
							stColumns = sReadLine.Split(sep);
							if(stColumns.Length != 3)
							{
								sReadLine=streamReader.ReadLine();
								continue;
							}
							
							string oldtoken = stColumns[COLUMNINDEX_DEFAULT_OLD];
							string newtoken = stColumns[COLUMNINDEX_DEFAULT_NEW];
							string command = stColumns[COLUMNINDEX_REPLACEMENT_COMMAND];

							if(command.Equals(REPLACEMENT_COMMAND_REPLACE))
							{
								int posOld = 0;
								// Texts are looked up in column 1, the default text, of the global
								// list.
								bool oldFound = globalTextList.ContainsText(oldtoken, 1, out posOld);

								if(oldFound)
								{
									int posNew = 0;
									bool newFound = globalTextList.ContainsText(newtoken, 1, out posNew);

									// If the new text already exists, the old row is removed,
									// leaving the existing row for the new text. Otherwise the old
									// row's default text is renamed to the new text. Either way,
									// visualizations are updated from the old token to the new
									// one.
									if(newFound)
									{
										globalTextList.RemoveRow(posOld);
									}
									else
									{
										ITextListRow row = globalTextList.GetTextListRowAt(posOld);
										row.Default = newtoken;
									}

									Utilities.UpdateVisualizations(projectHandle, (ITextListObject)globalTL.Object, true, true, oldtoken, newtoken);
								}
							}
                            sReadLine = streamReader.ReadLine();
						} // while
					}
					finally
					{
						// The modify copy is handed back with commit true, even if the loop threw,
						// once it has been obtained.
						if(globalTL != null)
						{
							SystemInstances.ObjectMgr.SetObject(globalTL, true, null);
						}
					}
				}
			}
			finally // dispose streams
			{
				if (streamReader != null)
				{
					streamReader.Close();
					fileStream.Close();
				}
			}
		}

		public void ImportFromFile()
		{
			TextListFileType type;

			// The dialog's directory state is restored and stored under a fixed GUID, so the
			// folder is kept between imports.
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = Strings.TextListFiles_Filter_Txt;
			ofd.Title = Strings.ImportTextListFiles_Name;

			Guid uiDirGuid = new Guid("{2EC6021D-EFD4-4d83-9860-C55636D79945}");
			FileDialogHelper.RestoreState(ofd, uiDirGuid);

			if(ofd.ShowDialog(this) == DialogResult.OK)
			{
				FileDialogHelper.StoreState(ofd, uiDirGuid);
				string fileName = ofd.FileName;

				// The file type comes from a case-sensitive extension check. Any other extension,
				// including ".XML" in capitals, ends the import silently.
				if(fileName.EndsWith(".xml"))
				{
					type = TextListFileType.Xml;
				}
				else if(fileName.EndsWith(".csv"))
				{
					type = TextListFileType.Csv;
				}
				else if(fileName.EndsWith(".txt"))
				{
					type = TextListFileType.Txt;
				}
				else
				{
					return;
				}

				//And now the import...

				if(GetObjectToModify() == null)
				{
					return;
				}
				if(CurrentTextList != null)
				{
					try
					{
						// Save calls are ignored until the finally block, so the import is not
						// handed back halfway.
						_bIgnoreSave = true;

						using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
						using (StreamReader data = new StreamReader(fs, System.Text.Encoding.Default))
						{
					
						// read from declaration string
						string text = data.ReadToEnd();
						// The whole file is read into one string and passed to the list's own
						// Import for the chosen type.
						CurrentTextList.Import(text, type);

						data.Close();
						fs.Close();
						}

						// The model is reloaded and, for a global list, visualizations are
						// updated. The modify copy is then committed with this editor as the
						// source, and the cache is cleared so the next access fetches it again.
						LoadTextList(true);

						if(CurrentTextList is GlobalTextListObject)
						{	// Update visualizations if it's a import of a global text list
							Utilities.UpdateVisualizations(SystemInstances.Engine.Projects.PrimaryProject.Handle, CurrentTextList, true, false, "", "");
						}

						if(_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
						{
							SystemInstances.ObjectMgr.SetObject(_metaObject, true, this);
							_metaObject = null;
						}
					}
					catch (Exception e)
					{
						// Any failure is reported through the message service and not rethrown.
						SystemInstances.Engine.MessageService.Error(e.Message);
					}
					finally
					{
						_bIgnoreSave = false;
					}
				}
			}
		}
#endregion

		// This method is defined in the IEditorView interface. 
		public void Save(bool bCommit)
		{
			try
			{
				// Ignored while an import or language add is in progress.
				if(this._bIgnoreSave)
				{
					return;
				}
				this._bDuringSave = true;
				
				// Only a modify copy is handed back. A cached read copy stays in place. Afterwards
				// the cache is empty, so the next access fetches the object again.
				if(_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
				{
					SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
					_metaObject = null;
				}
			}
			finally
			{
				this._bDuringSave = false;
			}
		}

		// This method is defined in the IEditorView interface. 
		public IMetaObject GetObjectToRead()
		{			
			// Returns whatever is cached, even a modify copy. A read copy is fetched only when
			// nothing is cached, and the kept selection length is reset then.
			if (_metaObject == null)
			{
				_lastSelectedLength = -1;
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			}
			return _metaObject;
		}

		public ITextListObject CurrentTextList
		{
			get
			{
				// Fetches lazily. The result is null when the object is not an ITextListObject.
				if(_metaObject == null)
				{
					_metaObject = GetObjectToRead();
				}
				return _metaObject.Object as ITextListObject;
			}
		}

		// This method is defined in the IEditorView interface. 
		public IMetaObject GetObjectToModify()
		{
			try
			{
				// A cached modify copy is returned as it is. Otherwise the cache is replaced by a
				// newly fetched modify copy, so CurrentTextList then refers to that copy.
				if (_metaObject != null && 
					SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
				{
					return _metaObject;
				}
				_lastSelectedLength = -1;
				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch 
			{
				return null;
			}
		}
		#endregion
		#region private interface functions

		private void RestoreSelection()
		{
			// Clears the selection, then selects and focuses the saved row, limited to the last
			// visible row. For example, a saved row 10 with eight visible rows gives row 7.
			int nRow = _nFocusedRow;

			TreeTableViewNode[] nodes = new TreeTableViewNode[_treeTableView.SelectedNodes.Count];
			_treeTableView.SelectedNodes.CopyTo(nodes, 0);

			// Deselect all selected nodes...
			foreach (TreeTableViewNode nd in nodes)
			{
				nd.Selected = false;
			}

			if (nRow >= 0)
			{
				nRow = Math.Min(nRow, _treeTableView.VisibleRowCount - 1);
				TreeTableViewNode node = _treeTableView.GetNodeAtRow(nRow);
		
				node.Selected = true;
				node.Focus(0);
			}
		}

		private void StoreSelection()
		{
			TreeTableViewNode nd = _treeTableView.FocusedNode;
			// Stores the grid row of the focused node, or -1 when no node is focused.
			_nFocusedRow = (nd != null) ? _treeTableView.GetRowOfNode(nd) : -1;
		}

		private void EnableTextListNodes()
		{
			// Skips nested calls and calls on a disposed control.
			if (_bInEnableTextListNodes || this.IsDisposed)
			{
				return;
			}
			try
			{
				_bInEnableTextListNodes = true;

				TreeTableViewNode nd = _treeTableView.TopNode;

				ArrayList textListNodes = new ArrayList();

				// Walks from the top node through the following visible nodes and stops at the
				// first one that is not displayed.
				while (nd != null && nd.Displayed)
				{
					// Collect the first sequence of visible nodes
					TextListNode accNode = _treeTableView.GetModelNode(nd) as TextListNode;
					if (accNode != null)
					{
						textListNodes.Add(accNode);
					}
					nd = nd.NextVisibleNode;
				}
				TextListNode[] nodes = new TextListNode[textListNodes.Count];
				textListNodes.CopyTo(nodes);
			}
			finally
			{
				_bInEnableTextListNodes = false;
			}
		}

		internal TextListModel Model
		{
			get
			{
				return _model;
			}
		}

		/// <summary>
		/// The model gets a blank node at index Count before the list grows, so the node and the
		/// new list row share one index. For example, with five rows the node goes to 5, the list
		/// then holds six rows, and the add action is recorded for index 5.
		/// </summary>
		private void AddEmptyRow(int nLanguageCount)
		{
			ArrayList alEmptyLanguages = new ArrayList();

			for(int i=0; i<nLanguageCount; ++i)
			{
				alEmptyLanguages.Add("");
			}

			this._model.Insert(CurrentTextList.Count, "", "", alEmptyLanguages); // setting the productive UI
			CurrentTextList.AddEmptyRow(); // setting db textlist

			PerformTextListAction(null, null, CurrentTextList.Count-1, TextListActionTypes.AddTextListRowAction);
		}

		private TextListNode[] GetSelectedNodes()
		{
			// One model node per selected grid node, in SelectedNodes order. An entry is null when
			// its grid node has no TextListNode.
			TextListNode[] nodes = new TextListNode[_treeTableView.SelectedNodes.Count];
			for(int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
			{
				TreeTableViewNode treeTableNode = _treeTableView.SelectedNodes[i];
				TextListNode nd = _treeTableView.GetModelNode(treeTableNode) as TextListNode;
				nodes[i] = nd;
			}
			return nodes;
		}
#region cut copy paste functions
		private bool CanCut
		{
			get 
			{ 
				// Cut, Copy and Delete are offered whenever anything is selected.
				return this.GetSelectedNodes().Length > 0; 
			}
		}
		private void Cut()
		{
			// Delete skips the row with an empty ID, so cutting that row only copies it.
			this.Copy();
			this.Delete();
		}

		private bool CanCopy
		{
			get 
			{ 
				return GetSelectedNodes().Length > 0; 
			}
		}
		private void Copy()
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				Stream stream=null;
				TextListNode[] nodes = GetSelectedNodes();
				stream=new MemoryStream();

				if(stream==null)
					throw new ArgumentNullException("stream");

				// Each selected node adds three entries to one flat list (ID, default text,
				// language text list), which is archived in binary form into memory. The stream's
				// buffer is put on the clipboard as a byte array.
				IArchiveWriter archive = ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEWRITER) as IArchiveWriter;
				Debug.Assert(!(archive == null));
			
				archive.Initialize(stream, System.Text.Encoding.Unicode);

				ArchivableArrayList list = new ArchivableArrayList();

				for(int i=0; i < nodes.Length; ++i)
				{
					// Retreiving all rows in correct order
					TextListNode node = nodes[i];
					list.Add(node.ID);
					list.Add(node.Default);
					list.Add(node.LanguageTexts);
				}
			
				archive.Save(list);	
				stream.Close();

				Clipboard.SetDataObject((byte[])((MemoryStream)stream).GetBuffer());
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private bool CanPaste
		{
			get 
			{ 
				// Paste is offered when the clipboard holds a byte array. Clipboard errors are
				// treated as "cannot paste".
				try
				{
					IDataObject iData = Clipboard.GetDataObject();

					return (iData != null && iData.GetDataPresent(typeof(byte[])));
				}
				catch
				{
					return false;
				}
			}
		}

		private void Paste()
		{
			try
			{
				// A modify copy is required. Both the grid and the model hold their updates until
				// the finally block.
				if(this.GetObjectToModify() == null)
				{
					return;
				}
				this._treeTableView.BeginUpdate();
				this._model.BeginUpdate();

				TextListNode[] currentNodes = this.GetSelectedNodes();				
				TreeTableViewNode treeTableNode = (_treeTableView.SelectedNodes.Count > 0) ? _treeTableView.SelectedNodes[0] : null;
				if(treeTableNode != null)
				{
					while (treeTableNode.Parent != null)
					{
						treeTableNode = treeTableNode.Parent;
					}
				}

				IDataObject clipboardData = Clipboard.GetDataObject();
				if(clipboardData != null && (clipboardData.GetDataPresent(typeof(byte[]))))
				{
					byte[] data = (byte[])clipboardData.GetData(typeof(byte[]));
					
					Stream stream = new MemoryStream(data);
					
					if(stream==null)
					{
						throw new ArgumentNullException("stream");
					}

					IArchiveReader reader = ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEREADER) as IArchiveReader;
					Debug.Assert(!(reader == null));
			
					reader.Initialize(stream);
					Object ob = reader.Load();
					
					ArchivableArrayList aal = ob as ArchivableArrayList;

					ArrayList textList = aal.TextList;
					
					if(textList != null)
					{
						if(this.GetObjectToModify() == null)
						{
							return;
						}
						// Clipboard rows are paired with the selected rows in order, three entries
						// per row, and the loop stops when either side runs out. For example,
						// three copied rows onto two selected rows overwrite two rows, with i at 0
						// and 3.
						for(int i=0, clipBoardIndex = 0; (clipBoardIndex < currentNodes.Length) && (i<textList.Count); ++clipBoardIndex, i=i+AdditionalColumns)
						{
							//increment i by one for id, increment i by one for default text
							//->skip language texts to next row (there are n language texts in each row)

							TextListNode currentNode = currentNodes[clipBoardIndex];
							// The node's index in the model is used as its row index in
							// CurrentTextList.
							int row = this._model.Sentinel.GetIndex(currentNode);
							ITextListRow rowData = CurrentTextList.GetTextListRowAt(row);
							
							string id = (string)textList[i];
							string defaultText = (string)textList[i+1];
							
							ArrayList languageTexts = (ArrayList)textList[i+2];
							// The row is cloned before the change, so the recorded action holds
							// both the old and the new state.
							ITextListRow oldRow = (ITextListRow)rowData.Clone();

							if(!rowData.ID.Equals(id))
							{
								if(this.ChangeIDString(row, rowData, currentNode, id))
								{
									this.AddEmptyRow(languageTexts.Count);
								}
							}
							rowData.Default = defaultText;

							ArrayList rowLanguageTexts = rowData.LanguageTexts;
							// One text is copied for each language of the target row.
							for(int save = 0; save < rowLanguageTexts.Count; ++save)
							{
								rowLanguageTexts[save] = languageTexts[save];
							}
							this.PerformTextListAction(oldRow, (ITextListRow)rowData.Clone(), row, TextListActionTypes.ChangeTestListRowAction);
						}

						// The model is refilled once after all rows are changed.
						LoadTextList(true);
						UpdateColumnWidths(false);
					}
					stream.Close();
				}

				System.Windows.Forms.IDataObject pdis = System.Windows.Forms.Clipboard.GetDataObject();

				if(pdis != null && pdis.GetDataPresent(System.Windows.Forms.DataFormats.StringFormat))
				{
					string stTableText = pdis.GetData(System.Windows.Forms.DataFormats.StringFormat) as string;
					Debug.Assert(!(stTableText == null));

					TextReader trReader = new StringReader(stTableText);
					
					string sReadLine=trReader.ReadLine();

					while (sReadLine != null)
					{
						sReadLine=trReader.ReadLine();
					}// while
				}

			}
			catch
			{
			}
			finally
			{
				this._model.EndUpdate();
				this._treeTableView.EndUpdate();
			}
		}

		private bool CanDelete
		{
			get
			{ 
				return this.GetSelectedNodes().Length > 0; 
			}
		}
		private void Delete()
		{
			try
			{
				if(GetObjectToModify() == null)
				{
					return;
				}
				this._treeTableView.BeginUpdate();
				this._model.BeginUpdate();
				
				TextListNode[] nodes = GetSelectedNodes();

				// The row with an empty ID is never deleted. For the others, the index is looked
				// up again each time, so it reflects earlier removals. The remove action is
				// recorded before the row leaves the list and the model.
				foreach (TextListNode nd in nodes)
				{
					// the last row is not choosable
					if(!nd.ID.Equals(""))
					{
						int row = this._model.Sentinel.GetIndex(nd);
                        
						this.PerformTextListAction(null, null, row, TextListActionTypes.RemoveTextListRowAction);
						this.CurrentTextList.RemoveRow(row);

						this._model.Remove(nd);
					}
				}

				// select something after deletion for future accidental deletion
				nodes = GetSelectedNodes();
				// If nothing is left selected, the last top-level node is selected and focused.
				if(nodes.Length == 0 && this._treeTableView.Nodes.Count > 0)
				{
					int nIndex = this._treeTableView.Nodes.Count - 1;
					this._treeTableView.Nodes[nIndex].Selected = true;
					this._treeTableView.Nodes[nIndex].Focus(0);
				}
			}
			finally
			{
				this._model.EndUpdate();
				this._treeTableView.EndUpdate();
			}
		}

		private bool CanSelectAll
		{
			get 
			{ 
				// Select All needs more than one node, because the last node is never selected.
				return this._treeTableView.Nodes.Count > 1; 
			}
		}
		private void SelectAll()
		{
			try
			{
				_treeTableView.BeginUpdate();

				TreeTableViewNode nd = _treeTableView.Nodes.Count > 0 ? _treeTableView.Nodes[0] : null;
				// Every visible node is selected except the last one, which has no next visible
				// node.
				while(nd != null)
				{
					// dont select the last entry, which is only for inserting rows
					if(nd.NextVisibleNode != null)
						nd.Selected = true;

					nd = nd.NextVisibleNode;
				}
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		private void PerformUndoActions(IUndoableAction[] actions, bool bRedo)
		{
			Debug.Assert(!(actions == null));

			try
			{
				// All actions are grouped into one compound undo step. The compound step is closed
				// in the finally block on every path.
				_undoMgr.BeginCompoundAction(string.Empty); // no caption needed

				// Outer for loop handling: for each action...
				foreach(IUndoableAction action in actions)
				{	// the action may be null
					if(action != null)
					{
						// With bRedo set, the action is executed here before it is recorded.
						// Otherwise the caller has already applied the change.
						if(bRedo)
						{
							action.Redo();
						}
						this._undoMgr.AddAction(action);
					}
				}
			}
			catch
			{
				// On failure, every non-null action in the array is undone, errors during undo are
				// ignored, and the original exception is rethrown.
				try
				{
					// ...undo the task
					foreach(IUndoableAction action in actions)
					{ // when the adding fails, the action is null
						if(action != null)
						{
							action.Undo();
						}
					}
				}
				catch (Exception)
				{
					// ignore
				}

				throw;
			}
			finally // must be called because begin called 
			{
				_undoMgr.EndCompoundAction();
			}
		}
#endregion
		#region IView Implementation

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			// Each command GUID maps to its availability check. Unknown commands are reported as
			// unavailable.
			if(commandGuid == GUID_EDITUNDO) return this._undoMgr.CanUndo;
			else if(commandGuid == GUID_EDITREDO) return this._undoMgr.CanRedo;
			else if(commandGuid == GUID_EDITCUT) return CanCut;
			else if(commandGuid == GUID_EDITCOPY) return CanCopy;
			else if(commandGuid == GUID_EDITPASTE) return CanPaste;
			else if(commandGuid == GUID_EDITDELETE) return CanDelete;
			else if(commandGuid == GUID_EDITSELECTALL) return CanSelectAll;
			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid == GUID_EDITUNDO)
			{
				// Undo and Redo change the stored list, not the model, so a modify copy is taken
				// first. The model is then reloaded by force and the control repainted.
				IMetaObject objP = GetObjectToModify();
				if (objP == null) return;

				_undoMgr.Undo();
				LoadTextList(true);
				this.Invalidate();
			}
			else if(commandGuid == GUID_EDITREDO)
			{
				IMetaObject objP = GetObjectToModify();
				if (objP == null) return;

				_undoMgr.Redo();
				LoadTextList(true);
				this.Invalidate();
			}
			else if(commandGuid == GUID_EDITCUT) Cut();
			else if(commandGuid == GUID_EDITCOPY) Copy();
			else if(commandGuid == GUID_EDITPASTE) Paste();
			else if(commandGuid == GUID_EDITDELETE) Delete();
			else if(commandGuid == GUID_EDITSELECTALL) SelectAll();
		}

		private void OnTreeTableViewSizeChanged(object sender, EventArgs e)
		{
			// A resize reapplies the stored column widths and walks the nodes now on screen.
			UpdateColumnWidths(false);
			EnableTextListNodes();
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public Control[] Panes
		{
			get
			{
				// only one pane supported
				return new Control[] { this };
			}
		}

		public Icon LargeIcon
		{
			get
			{
				// The large icon is the same image as the small one.
				return this.SmallIcon;
			}
		}

		public string Caption
		{
			get
			{
				// Caption and Description ask the object manager each time they are read, so a
				// renamed object shows its current name.
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
			}
		}


		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Document;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				// The icon is loaded from the embedded resource on every access.
				return ResourceHelper.LoadIcon(this.GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListSmall.ico");
			}
		}
		#endregion
		#region event handler

		private void OnColumnClicked(object sender, ColumnClickEventArgs e)
		{
			// Sorting changes only the model's order.
			_model.SortByColumn(e.Column);
		}

		private void OnTreeTableViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_bRightMouseButtonDown = (e.Button == MouseButtons.Right);
		}

		private void OnTreeTableViewMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// A right-button release opens the frame's context menu at the cursor, converted
				// to this control's client coordinates.
				SystemInstances.Engine.Frame.DisplayContextMenu(GUID_EDITOBJECT,
																null,
																null,
																this, this.PointToClient(Control.MousePosition));
			}
			_bRightMouseButtonDown = false;
		}

		public DockingPosition PossibleDockingPositions 
		{
			get
			{
				return DockingPosition.Document; 
			}
		}

		private void OnTreeTableViewScroll(object sender, EventArgs e)
		{
			EnableTextListNodes();
		}

		private void OnTreeTableViewAfterCollapse(object sender, TreeTableViewEventArgs e)
		{
			EnableTextListNodes();
		}

		private void OnTreeTableViewAfterExpand(object sender, TreeTableViewEventArgs e)
		{
			EnableTextListNodes();
		}
		#endregion
		#region helpers

		internal void InsertNewText(int insertionIndex)
		{
			// Needs a modify copy. The insert action gets a unique ID and the default text
			// "NewText". Unlike the other actions, PerformUndoActions executes it (bRedo true)
			// before recording it.
			if(GetObjectToModify() == null)
			{
				return;
			}
			IUndoableAction[] actions = new IUndoableAction[] { new InsertTextListRowAction(this, CurrentTextList.GetUniqueIDString(), "NewText", insertionIndex) };
			this.PerformUndoActions(actions, true);
		}
		internal TreeTableView TreeTableView
		{
			get
			{
				return this._treeTableView;
			}
		}
		#endregion
		#region constansts
		/// <summary>
		/// Command and component identifiers. The command GUIDs are compared in
		/// CanExecuteStandardCommand and ExecuteStandardCommand, and the archive GUIDs are passed
		/// to the component manager in Copy and Paste.
		/// </summary>
		private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		private static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
		private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		private static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
		private static readonly Guid GUID_EDITOBJECT = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
		#endregion
		#region Windows.Forms generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextListEditor));
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _treeTableView
			// 
			this._treeTableView.AllowDrop = true;
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = true;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._treeTableView.HideSelection = true;
			this._treeTableView.ImmediateEdit = true;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = false;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.NoSearchStrings = false;
			this._treeTableView.OpenEditOnDblClk = true;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.ToggleOnDblClk = false;
			// 
			// TextListEditor
			// 
			this.Controls.Add(this._treeTableView);
			this.Name = "TextListEditor";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#endregion 
		// Controls
		private TreeTableView _treeTableView;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components ;
		#region "Language column management" "Add / remove languages"
		/// <summary>
		/// Add Language for all rows 
		/// </summary>
		public void AddLanguage()
		{
			// Save calls are ignored while the dialog is open and the language is added. The flag
			// is cleared again on each return path.
			this._bIgnoreSave = true;
			AddLanguageDialog dlg = new AddLanguageDialog();
			if(this.CurrentTextList != null)
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					if(this.GetObjectToModify() == null)
					{
						this._bIgnoreSave = false;
						return;
					}
					string language = dlg.LanguageName;

					// The language is added to the list first. The action then records the new
					// language count as its column. For example, two languages become three, and 3
					// is recorded.
					this.CurrentTextList.AddLanguage(language);

					this.PerformTextListLanguageAction(true, this.CurrentTextList.Languages.Count, language, null);

					LoadTextList(true);
				}
			}
			this._bIgnoreSave = false;
		}

		/// <summary>
		/// Removes the Language of the focused Column.
		/// The first two columns are Id and Default, the language columns follow them.
		/// </summary>
		public void RemoveLanguage()
		{
			// Needs a selection. Grid columns 0 and 1 hold the ID and the default text, so
			// language index is the column minus 2. For example, column 3 removes language 1.
			if(_treeTableView.SelectedNodes.Count > 0)
			{
				int column = 0;
				_treeTableView.GetFocusedNode(out column);

				if(column > COLUMNINDEX_ID) // first language column
				{
					if(GetObjectToModify() == null)
					{
						return;
					}
					// Backup the translation data for undo handling
					ArrayList textArray = new ArrayList();
					for(int i=0; i<this.CurrentTextList.Count; i++)
					{
						ITextListRow row = this.CurrentTextList.GetTextListRowAt(i);
						textArray.Add(row.LanguageTexts[column-2]);
					}
					string stName = (string)this.CurrentTextList.Languages[column-2];
					// Remove the translation data from the TextList
					this.CurrentTextList.RemoveLanguage(stName);

					// Reload also the data directly within the UI Model not via events			
					LoadTextList(true);
					// The action is recorded after the removal and the reload. It is only
					// recorded, not executed.
					this.PerformTextListLanguageAction(false, column-2, stName, textArray);
				}
				else
				{
					// The ID and default columns cannot be removed.
					return; // remove not allowed
				}
			}
		}
#endregion
		#endregion
		#endregion
	}
}
