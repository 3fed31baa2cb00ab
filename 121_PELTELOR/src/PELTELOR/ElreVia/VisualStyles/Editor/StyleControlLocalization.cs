namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    #region Used namespaces
    using System.ComponentModel;

    using System.Windows.Forms;

    using global::PELTELOR.ElreVia.Core;
    using global::PELTELOR.ElreVia.Core.Components;
    using global::PELTELOR.ElreVia.Core.Objects;
    using global::PELTELOR.ElreVia.Utilities;
    using global::PELTELOR.ElreVia.Controls.Common;
    using global::PELTELOR.ElreVia.Controls.Controls;
    using global::System.Drawing;
    using global::System.Collections.Generic;
    using global::System;

    #endregion Used namespaces

    /// <summary>
    /// Dieses Control stellt den Bereichnis zur Verwaltung der Lokalisierungen der Styles bereit.
    /// </summary>
    public class StyleControlLocalization : UserControl, IStyleModelDisplayControl
    {
        #region Fields

        /// <summary>
        /// Schlüssel zum Kopieren von Lokalisierungen in bzw. aus der Zwischenablage.
        /// </summary>
        const string CLIPBOARD_DATA_KEY = "LocalizationEntries";

        private StyleControl _parent;

        /// <summary>
        /// Verweis auf das Datenmodell
        /// </summary>
        private StyleModel _dataModel;

        /// <summary>
        /// Sollen Existierende Knoten neu sortiert werden?
        /// </summary>
        private bool _bResortModel;

        /// <summary>
        /// Aktuell anvisierter Knoten.
        /// </summary>
        private DeferredFocus _deferredFocus;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TreeTableView _ttv;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent">Das Elternfenster</param>
        public StyleControlLocalization(StyleControl parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            // _parent is never null after construction, and undo actions and compound actions go
            // through it.
            _parent = parent;

            this.InitializeComponent();
            // Called with null so that the view gets an empty localization model with attached
            // handlers before any file is loaded. With _dataModel still null, nothing is stored or
            // restored.
            this.SetModel(null);
        }

        #endregion Constructors


        #region Overridden overloads

        /// <summary>
        /// Attaches to the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        private void AttachToModel(StyleControlLocalizationModel model)
        {
            if (model != null)
            {
                // Edits made through the model come back as events and are turned into undo
                // actions. The model's compound events group them into one undo step.
                model.KeyModified += OnKeyModified;
                model.LocalizationModified += OnLocalizationModified;
                model.LocalizationAdded += OnLocalizationAdded;
                model.BeginCompoundAction += OnBeginCompoundAction;
                model.EndCompoundAction += OnEndCompoundAction;
            }
        }

        /// <summary>
        /// Detaches from the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        private void DetachFromModel(StyleControlLocalizationModel model)
        {
            if (model != null)
            {
                model.KeyModified -= OnKeyModified;
                model.LocalizationModified -= OnLocalizationModified;
                model.LocalizationAdded -= OnLocalizationAdded;
                model.BeginCompoundAction -= OnBeginCompoundAction;
                model.EndCompoundAction -= OnEndCompoundAction;
            }
        }

        /// <summary>
        /// Performs the end of a compound modification
        /// </summary>
        private void OnEndCompoundAction(object sender, EventArgs e)
        {
            this.EndCompoundModification();
        }

        /// <summary>
        /// Performs the start of a compound modification.
        /// </summary>
        private void OnBeginCompoundAction(object sender, EventArgs e)
        {
            this.BeginCompoundModifcation();
        }

        /// <summary>
        /// Performs the add localization action.
        /// </summary>
        private void OnLocalizationAdded(object sender, StyleLanguageLocalizationAddedEventArgs e)
        {
            this.PerformUndoAction(new InsertLocalizationAction(this, e.Key, e.LanguageTexts, true));
        }

        /// <summary>
        /// Performs the localization modified action
        /// </summary>
        private void OnLocalizationModified(object sender, StyleLanguageLocalizationModifiedEventArgs e)
        {
            this.PerformUndoAction(new AssignLocalizationTextAction(this, e.Key, e.LanguageIndex, e.NewLocalization));
        }

        /// <summary>
        /// Performs the key modified action
        /// </summary>
        private void OnKeyModified(object sender, StyleLanguageKeyModifiedEventArgs e)
        {
            this.PerformUndoAction(new AssignLocalizationKeyAction(this, e.NewKey, e.OldKey));
        }

        /// <summary>
        /// Performs the spezified undo action
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns/>
        private object PerformUndoAction(IUndoableAction action)
        {
            // The action's result is passed back; the paste uses it to learn which key was
            // actually inserted.
            return _parent.PerformUndoAction(action);
        }

        #endregion Overridden overloads

        #region Definition of public properties

        /// <summary>
        /// Gets the control being the parent of this stylecontrol.
        /// </summary>
        public StyleControl ParentControl
        {
            get
            {
                return _parent;
            }
        }

        #endregion Definition of public properties

        #region Definition of public methods

        /// <summary>
        /// Sets the model to be edited
        /// </summary>
        /// <param name="model">Data model</param>
        public void SetModel(StyleModel model)
        {
            try
            {
                _ttv.BeginUpdate();
                if (_dataModel != null)
                {
                    // This must run before _dataModel is replaced, because it saves the current
                    // view selection under the old file path.
                    StoreSelectedNodes();
                }
                _dataModel = model;

                // Detach from the outgoing model first, so its events can no longer push undo
                // actions once it has been replaced.
                DetachFromModel(_ttv.Model as StyleControlLocalizationModel);
                StyleControlLocalizationModel localizationModel = new StyleControlLocalizationModel();
                // A new localization model is created on every call, so no nodes from the previous
                // file are carried over. The LocalizationModel cast depends on the view model
                // always being of this type.
                _ttv.Model = localizationModel;
                AttachToModel(localizationModel);

                if (_dataModel != null)
                {
                    LocalizationModel.Load(_dataModel);
                    // Restoring must follow Load, because FindNodeByKey can only find nodes that
                    // exist.
                    TryRestoreSelectedNodes();
                }
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the localization model.
        /// </summary>
        /// <value>The localization model.</value>
        internal StyleControlLocalizationModel LocalizationModel
        {
            get
            {
                // This cast holds because SetModel always sets a StyleControlLocalizationModel,
                // beginning in the constructor.
                return (StyleControlLocalizationModel)_ttv.Model;
            }
        }

        /// <summary>
        /// Selects the specified nodes.
        /// </summary>
        /// <param name="keysToSelect">The nodes to select.</param>
        internal void SelectNodesByKeys(IEnumerable<string> keysToSelect)
        {
            // The keys are copied into a list now, because selection happens later on the primary
            // thread and the caller's sequence may change or be lazy.
            SystemInstances.Engine.InvokeInPrimaryThread(new DelayedSelectionDelegate(DelayedSelectNodes), new object[] { new List<string>(keysToSelect) }, true);
        }

        /// <summary>
        /// Selects the before delayed nodes.
        /// </summary>
        /// <param name="keysToSelect">The nodes to select.</param>
        private void DelayedSelectNodes(IEnumerable<string> keysToSelect)
        {
            try
            {
                _ttv.BeginUpdate();

                // The existing selection is replaced, not extended.
                _ttv.DeselectAll();
                foreach (string key in keysToSelect)
                {
                    StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(key);
                    // A key may have disappeared by the time the delayed call runs. Such keys are
                    // skipped.
                    if (node != null)
                    {
                        TreeTableViewNode viewNode = _ttv.GetViewNode(node);
                        if (viewNode != null)
                        {
                            viewNode.Selected = true;
                        }
                    }
                }
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the focused node and if this method returns true the specifed output parameters
        /// contains the actual focused node and its column index.
        /// </summary>
        /// <param name="node">OUT: Focused node</param>
        /// <param name="columnIndex">OUT: Focused columns</param>
        /// <returns>True, if a node is currently focused; otherwise false.</returns>
        internal bool GetFocusedNode(out StyleControlLocalizationNode node, out int columnIndex)
        {
            TreeTableViewNode ttvNode = _ttv.GetFocusedNode(out columnIndex);
            if (ttvNode != null)
            {
                node = _ttv.GetModelNode(ttvNode) as StyleControlLocalizationNode;
                if (node != null)
                {
                    return true;
                }
            }
            node = null;
            return false;
        }

        /// <summary>
        /// Focuses the node with the spezified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="focusedColumn">The focused column.</param>
        internal void FocusNodeByKey(string key, int focusedColumn)
        {
            // The focus is only recorded here and applied in ExecuteOptionalDeferredActions. With
            // false, the current selection is kept.
            _deferredFocus = new DeferredFocus(key, focusedColumn, false);
        }

        /// <summary>
        /// Informs this control that new nodes have been added to the model and a resort will be performed after updates has been completed.
        /// </summary>
        internal void TriggerResortModel()
        {
            // This flag is read in ExecuteOptionalDeferredActions, which sorts the model inside an
            // update block.
            _bResortModel = true;
        }

        #endregion Definition of public methods

        #region Definition of internal methods

        /// <summary>
        /// Try to restore selected nodes and focused node.
        /// </summary>
        private void TryRestoreSelectedNodes()
        {
            // Any exception while restoring is swallowed, so stored editor options never stop the
            // model from loading. EndUpdate still runs.
            try
            {
                _ttv.BeginUpdate();
                // Selection and focus are stored per file path, so models without a path get
                // nothing restored.
                if (_dataModel.OptionalFilePath != null)
                {
                    foreach (string selectedLocalization in EditorOptions.GetSelectedLocalizations(_dataModel.OptionalFilePath))
                    {
                        StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(selectedLocalization);
                        if (node != null)
                        {
                            _ttv.GetViewNode(node).Selected = true;
                        }
                    }
                    FocusLocalization focusedLocalization = EditorOptions.GetFocusedLocalization(_dataModel.OptionalFilePath);
                    if (focusedLocalization != null)
                    {
                        StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(focusedLocalization.Key);
                        if (node != null)
                        {
                            // Focus is applied later on the primary thread, after this update
                            // block ends. False keeps the restored selection.
                            this.DelayFocusNode(new DeferredFocus(focusedLocalization.Key, focusedLocalization.ColumnIndex, false));
                        }
                    }
                }
            }
            catch { }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Remembers that the selected nodes;
        /// </summary>
        private void StoreSelectedNodes()
        {
            // This mirrors TryRestoreSelectedNodes: only models with a file path keep state.
            if (_dataModel.OptionalFilePath != null)
            {
                IEnumerable<string> selectedKeys = Fun.Map(
                    delegate (StyleControlLocalizationNode node)
                    {
                        return node.Key;
                    },
                    this.SelectedLocalizationNodes);
                EditorOptions.SetSelectedLocalizations(_dataModel.OptionalFilePath, selectedKeys);
                StyleControlLocalizationNode focusedNode;
                int columnIndex;
                if (this.GetFocusedNode(out focusedNode, out columnIndex))
                {
                    EditorOptions.SetFocusedLocalization(_dataModel.OptionalFilePath, focusedNode.Key, columnIndex);
                }
                else
                {
                    // Storing a null key with column -1 clears an earlier focus, so it is not
                    // restored on reopen.
                    EditorOptions.SetFocusedLocalization(_dataModel.OptionalFilePath, null, -1);
                }
            }
        }

        #endregion Definition of internal methods



        #region Implementation of IStyleModelDisplayControl

        /// <summary>
        /// Determines whether this control can execute the specified standard command.
        /// </summary>
        /// <param name="commandGuid">The command guid.</param>
        /// <returns>
        /// <c>true</c> if this control can execute the specified command; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Copy is checked before ReadOnly, so copying still works on read-only models.
            if (commandGuid == Guids.EditCopy)
            {
                return this.SelectedLocalizationNodes.Count > 0;
            }

            if (_dataModel.ReadOnly)
            {
                return false;
            }

            if (commandGuid == Guids.EditDelete || commandGuid == Guids.EditCut)
            {
                return this.SelectedLocalizationNodes.Count > 0;
            }
            if (commandGuid == Guids.LocalizationAddLanguage)
            {
                return true;
            }
            if (commandGuid == Guids.LocalizationRemoveLanguage || commandGuid == Guids.LocalizationRenameLanguage)
            {
                // Column 0 is the key column, and GetFocusedColumnIndex returns -1 when nothing is
                // focused. So only a focused language column enables these commands.
                return GetFocusedColumnIndex() > 0;
            }
            if (commandGuid == Guids.EditPaste)
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                // Paste is offered only when the data under the key is a byte array, which is the
                // form CopyToClipboard writes.
                return dataObject != null && dataObject.GetDataPresent(CLIPBOARD_DATA_KEY) && dataObject.GetData(CLIPBOARD_DATA_KEY) is byte[];
            }
            return false;
        }

        /// <summary>
        /// Executes the specified standard command.
        /// </summary>
        /// <param name="commandGuid">The command guid.</param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Guids.EditDelete)
            {
                DeleteSelection();
            }
            else if (commandGuid == Guids.LocalizationAddLanguage)
            {
                AddNewLanguage();
            }
            else if (commandGuid == Guids.LocalizationRemoveLanguage)
            {
                RemoveFocusedLanguage();
            }
            else if (commandGuid == Guids.LocalizationRenameLanguage)
            {
                RenameFocusedLanguage();
            }
            else if (commandGuid == Guids.EditCopy)
            {
                CopyToClipboard();
            }
            else if (commandGuid == Guids.EditPaste)
            {
                PasteFromClipboard();
            }
            else if (commandGuid == Guids.EditCut)
            {
                CutToClipboard();
            }
        }

        /// <summary>
        /// Performs a cut action: Localizations are stored in the clipboard and the deleted afterwards
        /// </summary>
        private void CutToClipboard()
        {
            // Copy must come first, because the delete removes the selected entries.
            CopyToClipboard();
            DeleteSelection();
        }

        /// <summary>
        /// Performs a paste action. Localizations are pasted from clipboard iff their is any.
        /// </summary>
        private void PasteFromClipboard()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            byte[] clipboardData = null;

            // If the clipboard holds no data object, or the data under the key is not a byte
            // array, nothing is pasted.
            if (dataObject != null)
            {
                clipboardData = dataObject.GetData(CLIPBOARD_DATA_KEY) as byte[];
            }

            if (clipboardData != null)
            {
                ChunkedMemoryStream ms = new ChunkedMemoryStream(clipboardData);
                IArchiveReader ar = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
                ar.Initialize(ms);
                ClipboardLocalizations localizations = (ClipboardLocalizations)ar.Load();
                this.CompoundModification(
                    delegate
                    {
                        // The selection and focus before the paste are captured before any insert,
                        // so undo can restore them.
                        this.PerformUndoAction(new LocalizationCaptureSelectionAndFocusUndoAction(this, true));

                        // Build map from language names to indices
                        Dictionary<string, int> languageNamesToIndices = new Dictionary<string, int>();
                        int index = 0;
                        foreach (LocalizationLanguage language in _dataModel.DataModel.Localization.GetAllLanguages())
                        {
                            // Indices follow the order of GetAllLanguages, which is the same order
                            // as the text arrays. A duplicate language name would make
                            // Dictionary.Add throw.
                            languageNamesToIndices.Add(language.Language, index);
                            ++index;
                        }

                        // This holds one empty string per model language. Languages missing from a
                        // clipboard entry stay empty, and clipboard languages unknown to the model
                        // are dropped. Example: model languages de, en, fr and an entry with
                        // en="Hi", it="Ciao" give ["", "Hi", ""].
                        string[] newLocalization = new string[index];
                        for (int i = 0; i < newLocalization.Length; i++)
                        {
                            newLocalization[i] = String.Empty;
                        }

                        // We will insert all localizations into the model and will store
                        // all keys which are really inserted
                        List<string> insertedKeys = new List<string>();
                        foreach (ClipboardLocalizationEntry entry in localizations.Entries)
                        {
                            // Clone current localizations
                            string[] newLocalizations = (string[])newLocalization.Clone();
                            foreach (KeyValuePair<string, string> pair in entry.Language2Localizations)
                            {
                                int lang;
                                if (languageNamesToIndices.TryGetValue(pair.Key, out lang))
                                {
                                    newLocalizations[lang] = pair.Value;
                                }
                            }

                            // Insert new localization
                            string newKey = this.PerformUndoAction(new InsertLocalizationAction(this, UniquifyName(entry.Key), newLocalizations, false)) as string;
                            // The inserted key comes back through PerformUndoAction. A null result
                            // means nothing is recorded for later selection.
                            if (newKey != null)
                            {
                                insertedKeys.Add(newKey);
                            }
                        }
                        if (insertedKeys.Count > 0)
                        {
                            // All inserted keys are selected and the last one gets focus.
                            this.PerformUndoAction(new LocalizationSelectExplicitNodesAction(this, insertedKeys, insertedKeys[insertedKeys.Count - 1]));
                        }
                    });
            }
        }

        /// <summary>
        /// Uniquifies the name so that no name collisions may happen in model
        /// </summary>
        /// <param name="keyToUniquify">The key to uniquify.</param>
        /// <returns>Now, the suggested key is unique.</returns>
        private string UniquifyName(string keyToUniquify)
        {
            // The key set is rebuilt on every call, so keys inserted earlier in the same paste
            // count as existing. Each call scans all top-level nodes.
            HashSet<string> keyExistance = new HashSet<string>();
            for (int i = 0; i < LocalizationModel.Sentinel.ChildCount; ++i)
            {
                StyleControlLocalizationNode child = LocalizationModel.Sentinel.GetChild(i) as StyleControlLocalizationNode;
                keyExistance.Add(child.Key);
            }
            return Utilities.UniquifyName(keyToUniquify, keyExistance);
        }

        /// <summary>
        /// Performs a copy action: Localizations are stored in the clipboard
        /// </summary>
        private void CopyToClipboard()
        {
            List<ClipboardLocalizationEntry> localizations = new List<ClipboardLocalizationEntry>();

            foreach (StyleControlLocalizationNode node in this.SelectedLocalizationNodes)
            {
                Dictionary<string, string> localization = new Dictionary<string, string>();
                foreach (LocalizationLanguage language in _dataModel.DataModel.Localization.GetAllLanguages())
                {
                    string text = language.GetText(node.Key);
                    // Languages without a text for the key are left out. On paste they become
                    // empty strings.
                    if (text != null)
                    {
                        localization.Add(language.Language, text);
                    }
                }
                localizations.Add(new ClipboardLocalizationEntry(node.Key, localization));
            }

            using (ChunkedMemoryStream ms = new ChunkedMemoryStream())
            {
                IArchiveWriter ar = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
                ar.Initialize(ms, global::System.Text.Encoding.UTF8);
                ar.Save(new ClipboardLocalizations(localizations));
                ms.Close();
                // SetDataObject without the copy flag means the data leaves the clipboard when the
                // application exits.
                Clipboard.SetDataObject(new DataObject(CLIPBOARD_DATA_KEY, ms.ToArray()));
            }

        }


        /// <summary>
        /// Renames the name of the currently focused language.
        /// </summary>
        private void RenameFocusedLanguage()
        {
            int columnIndex = this.GetFocusedColumnIndex();
            LocalizationLanguage langFocused = GetLanguageByColumnIndex(columnIndex);
            using (RenameLanguageDlg dlg = new RenameLanguageDlg(langFocused.Language, GetLanguageNames()))
            {
                Guid helpId = new Guid("{19B2B804-AA3F-4DF7-AB54-5567960C5565}");

                DialogHelper.RestoreStateWithPosition(dlg, helpId);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog state is saved only when the user confirms; the GUID is the key
                    // for its saved state and position.
                    DialogHelper.StoreState(dlg, helpId);
                    this.CompoundModification(
                        delegate
                        {
                            // This capture is built now, while the old focus still exists, and
                            // performed last. The capture created with true is performed before
                            // any change, so the undo step covers the state on both sides.
                            LocalizationCaptureSelectionAndFocusUndoAction secondFocusAction = new LocalizationCaptureSelectionAndFocusUndoAction(this, false);
                            this.PerformUndoAction(new LocalizationCaptureSelectionAndFocusUndoAction(this, true));
                            // The new language is added as a copy of the old one before the old
                            // one is removed, because the copy needs the old texts to still be
                            // there. Swapping these two steps would leave the renamed language
                            // empty.
                            this.PerformUndoAction(new AddLanguageAction(this, dlg.NewName, langFocused.Language));
                            this.PerformUndoAction(new RemoveLanguageAction(this, langFocused.Language));
                            if (secondFocusAction.FocusedColumn != -1)
                            {
                                // Column 0 holds the keys, so a language at index i is shown in
                                // column i + 1. A value of -1, meaning nothing was focused, is
                                // left unchanged.
                                secondFocusAction.FocusedColumn = this.GetLanguageIndex(dlg.NewName) + 1;
                            }
                            this.PerformUndoAction(secondFocusAction);
                        });
                }
            }
        }

        /// <summary>
        /// Removes the currently focused language from the model.
        /// </summary>
        private void RemoveFocusedLanguage()
        {
            int columnIndex;
            StyleControlLocalizationNode tmp;
            // The result is ignored. The command is enabled only when a language column (> 0) is
            // focused.
            this.GetFocusedNode(out tmp, out columnIndex);
            this.CompoundModification(
                delegate
                {
                    LocalizationLanguage lang = GetLanguageByColumnIndex(columnIndex);
                    LocalizationCaptureSelectionAndFocusUndoAction secondFocusAction = new LocalizationCaptureSelectionAndFocusUndoAction(this, false);
                    this.PerformUndoAction(new LocalizationCaptureSelectionAndFocusUndoAction(this, true));
                    this.PerformUndoAction(new RemoveLanguageAction(this, lang.Language));
                    // If the last column was focused, focus moves one column to the left, since
                    // that column no longer exists. Example: the key column plus 3 languages makes
                    // 4 columns, with column 3 focused. After the removal ColumnCount is 3, so
                    // focus goes to column 2.
                    if (secondFocusAction.FocusedColumn == LocalizationModel.ColumnCount)
                    {
                        secondFocusAction.FocusedColumn = secondFocusAction.FocusedColumn - 1;
                    }
                    this.PerformUndoAction(secondFocusAction);
                });
        }

        /// <summary>
        /// Opens a dialog for new languages and adds a new one depending on users response.
        /// </summary>
        private void AddNewLanguage()
        {
            using (AddLanguageDlg dlg = new AddLanguageDlg(GetLanguageNames()))
            {
                Guid helpId = new Guid("{68BCA39F-8428-453E-8833-AA173B10196E}");
                
                DialogHelper.RestoreStateWithPosition(dlg, helpId);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog state is saved only on OK, under this dialog's own GUID.
                    DialogHelper.StoreState(dlg, helpId);
                    this.CompoundModification(
                        delegate
                        {
                            LocalizationCaptureSelectionAndFocusUndoAction secondFocusAction = new LocalizationCaptureSelectionAndFocusUndoAction(this, false);
                            this.PerformUndoAction(new LocalizationCaptureSelectionAndFocusUndoAction(this, true));
                            this.PerformUndoAction(new AddLanguageAction(this, dlg.NewLanguageName, dlg.OptionalCopyFromExisting));
                            if (secondFocusAction.FocusedColumn != -1)
                            {
                                // The new language's column is its index plus one for the key
                                // column.
                                secondFocusAction.FocusedColumn = this.GetLanguageIndex(dlg.NewLanguageName) + 1;
                            }
                            this.PerformUndoAction(secondFocusAction);
                        });
                }
            }
        }

        /// <summary>
        /// Gets the index of the specified language.
        /// </summary>
        /// <param name="language">The language we are looking for its index.</param>
        /// <returns>The language index with the spezified name</returns>
        private int GetLanguageIndex(string language)
        {
            // The language name is matched with ordinal, case-sensitive string equality.
            return Fun.FindFirstIdx(delegate (LocalizationLanguage lang) { return lang.Language == language; }, _dataModel.DataModel.Localization.GetAllLanguages());
        }

        /// <summary>
        /// Gets the localization  by index.
        /// </summary>
        /// <param name="columnIndex">The column index (execpt the first column!).</param>
        /// <returns>The language which contained in the corresponding column</returns>
        private LocalizationLanguage GetLanguageByColumnIndex(int columnIndex)
        {
            // The column index is shifted by one because of the key column: column 1 maps to the
            // first language.
            LocalizationLanguage language = Fun.Nth(columnIndex - 1, _dataModel.DataModel.Localization.GetAllLanguages());
            return language;
        }

        /// <summary>
        /// Gets the index of the focused column.
        /// </summary>
        /// <returns>The index of the focused column: -1 if there is not focused column.</returns>
        private int GetFocusedColumnIndex()
        {
            StyleControlLocalizationNode node;
            int columnIndex;
            // -1 is returned both when no node is focused and when the focused node is not a
            // localization node.
            if (this.GetFocusedNode(out node, out columnIndex))
            {
                return columnIndex;
            }
            return -1;
        }

        /// <summary>
        /// Gets a collection of languages currently contained in the model.
        /// </summary>
        /// <returns>Collection of languages/</returns>
        private IEnumerable<string> GetLanguageNames()
        {
            return Fun.Map(delegate (LocalizationLanguage lang) { return lang.Language; }, _dataModel.DataModel.Localization.GetAllLanguages());
        }

        /// <summary>
        /// Deletes the currently selected nodes.
        /// </summary>
        private void DeleteSelection()
        {
            this.CompoundModification(
                delegate
                {
                    this.PerformUndoAction(new LocalizationCaptureSelectionAndFocusUndoAction(this, true));
                    // SelectedLocalizationNodes returns a new list, so removing nodes inside the
                    // loop does not disturb the enumeration.
                    foreach (StyleControlLocalizationNode node in this.SelectedLocalizationNodes)
                    {
                        this.PerformUndoAction(new RemoveLocalizationAction(this, node.Key));
                    }
                });
        }

        /// <summary>
        /// Blockiert die Anzeige bis EndUpdate gerufen wird.
        /// </summary>
        public void BeginUpdate()
        {
            _ttv.BeginUpdate();
        }

        /// <summary>
        /// Lässt ein erneutes Anzeigen zu und sorgt dafür dass alle angefallenen Updates (hoffentlich atomar) ausgeführt werden.
        /// </summary>
        public void EndUpdate()
        {
            _ttv.EndUpdate();
        }

        /// <summary>
        /// Executes the optional deferred actions: these are action that should happen in secondary thread (due to possible delayed calls and so forth...)
        /// </summary>
        public void ExecuteOptionalDeferredActions()
        {
            // When nothing is pending, this returns early and skips the BeginUpdate/EndUpdate
            // pair.
            if (!_bResortModel && _deferredFocus == null)
            {
                // ok, we have nothing to do, so return....
                return;
            }
            try
            {
                this.BeginUpdate();
                if (_bResortModel)
                {
                    LocalizationModel.SortModel();
                }
                if (_deferredFocus != null)
                {
                    DelayFocusNode(_deferredFocus);
                }
            }
            finally
            {
                // Cleared in finally, so a pending focus is applied at most once, even if sorting
                // throws.
                _deferredFocus = null;
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Refreshes the node by key.
        /// </summary>
        /// <param name="key">The key.</param>
        internal void RefreshNodeByKey(string key)
        {
            LocalizationModel.RefreshNodeByKey(key);
        }

        /// <summary>
        /// Refreshes the node by key and focus the specified columns
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="columnIndex">Focused column index.</param>
        internal void RefreshNodeByKeyAndFocus(string key, int columnIndex)
        {
            RefreshNodeByKey(key);
            // With true, the deferred focus clears the selection and selects only this node.
            _deferredFocus = new DeferredFocus(key, columnIndex, true);
        }

        /// <summary>
        /// Gets the selected localization nodes.
        /// </summary>
        /// <value>The selected localization nodes.</value>
        internal ICollection<StyleControlLocalizationNode> SelectedLocalizationNodes
        {
            get
            {
                List<StyleControlLocalizationNode> selectedLocalizationNodes = new List<StyleControlLocalizationNode>();
                foreach (TreeTableViewNode node in _ttv.SelectedNodes)
                {
                    StyleControlLocalizationNode scln = _ttv.GetModelNode(node) as StyleControlLocalizationNode;
                    // Nodes with an empty key are left out, so copy, cut and delete never act on
                    // them.
                    if ((scln != null) && (scln.Key != string.Empty))
                    {
                        selectedLocalizationNodes.Add(scln);
                    }
                }
                return selectedLocalizationNodes;
            }
        }

        /// <summary>
        /// Performs the end of a compound modification
        /// </summary>
        private void EndCompoundModification()
        {
            // The order is the reverse of BeginCompoundModifcation, so the parent compound action
            // and the view update nest inside each other.
            _parent.EndCompoundAction();
            _ttv.EndUpdate();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Performs the start of a compound modification.
        /// </summary>
        private void BeginCompoundModifcation()
        {
            // Each call must be matched by EndCompoundModification, or the view stays in update
            // mode and the wait cursor remains.
            this.Cursor = Cursors.WaitCursor;
            _ttv.BeginUpdate();
            _parent.BeginCompoundAction();
        }

        /// <summary>
        /// Performs the specified action inside compound modification it has been set.
        /// </summary>
        /// <param name="callback">The callback which will be executed insde compound Modification.</param>
        private void CompoundModification(VoidDelegate callback)
        {
            try
            {
                BeginCompoundModifcation();
                callback();
            }
            finally
            {
                // Runs in finally, so the view update and the parent compound action are closed
                // even when the callback throws.
                EndCompoundModification();
            }
        }

        /// <summary>
        /// Focuses a node later in the primary thread.
        /// </summary>
        /// <param name="focus">The focus to be applied.</param>
        private void DelayFocusNode(DeferredFocus focus)
        {
            SystemInstances.Engine.InvokeInPrimaryThread(new DelayedFocusDelegate(DelayedFocusNode), new object[] { focus }, true);
        }

        /// <summary>
        /// Applies the before delayed focus.
        /// </summary>
        /// <param name="focus">The focus to be applied.</param>
        private void DelayedFocusNode(DeferredFocus focus)
        {
            focus.Execute(this);
        }
        #endregion Definition of internal methods

        #region Internal classes

        /// <summary>
        /// Helper class for deferring focus.
        /// </summary>
        private class DeferredFocus
        {
            /// <summary>
            /// Index of focused column.
            /// </summary>
            private int _columnIndex;

            /// <summary>
            /// Key of the node being focused.
            /// </summary>
            private string _key;

            /// <summary>
            /// Iff is true alle nodseslexted and only focused node will be selected; otherwise the old selection will get lost.
            /// </summary>
            private bool _selectOnlyFocusedNode;

            /// <summary>
            /// Constructor.
            /// </summary>
            internal DeferredFocus(string key, int columnIndex, bool selectOnlyFocusedNode)
            {
                _key = key;
                _columnIndex = columnIndex;
                _selectOnlyFocusedNode = selectOnlyFocusedNode;
            }

            /// <summary>
            /// Executes this instance.
            /// </summary>
            internal void Execute(StyleControlLocalization control)
            {
                // The node may be gone by the time this runs. In that case neither focus nor
                // selection changes.
                ITreeTableNode node = control.LocalizationModel.FindNodeByKey(_key);
                if (node != null)
                {
                    // The old selection is cleared only in select-only mode; otherwise it stays as
                    // it is.
                    if (_selectOnlyFocusedNode)
                    {
                        control._ttv.DeselectAll();
                    }
                    TreeTableViewNode ttvNode = control._ttv.GetViewNode(node);
                    if (_selectOnlyFocusedNode)
                    {
                        ttvNode.Selected = true;
                    }
                    ttvNode.EnsureVisible(_columnIndex);
                    ttvNode.Focus(_columnIndex);
                    // Gives the tree view input focus, so the focused cell receives the keyboard.
                    control._ttv.Focus();
                }
            }
        }



        /// <summary>
        /// Delegate for executing DelayedFocus method.
        /// </summary>
        private delegate void DelayedFocusDelegate(DeferredFocus focus);

        /// <summary>
        /// Delegate to execute DelayedSelectNodes
        /// </summary>
        private delegate void DelayedSelectionDelegate(IEnumerable<string> keysToSelect);


        #endregion Internal classes

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StyleControlLocalization));
            this._ttv = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _ttv
            // 
            this._ttv.BackColor = System.Drawing.SystemColors.Window;
            this._ttv.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._ttv, "_ttv");
            this._ttv.DoNotShrinkColumnsAutomatically = true;
            this._ttv.GridLines = true;
            this._ttv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._ttv.HideSelection = true;
            this._ttv.ImmediateEdit = true;
            this._ttv.Indent = 20;
            this._ttv.KeepColumnWidthsAdjusted = true;
            this._ttv.Model = null;
            this._ttv.Name = "_ttv";
            this._ttv.MultiSelect = true;
            this._ttv.OpenEditOnDblClk = true;
            this._ttv.ReadOnly = false;
            this._ttv.Scrollable = true;
            this._ttv.ShowLines = true;
            this._ttv.ShowPlusMinus = true;
            this._ttv.ShowRootLines = false;

            // StyleControlLocalization
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._ttv);
            this.Name = "StyleControlLocalization";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
