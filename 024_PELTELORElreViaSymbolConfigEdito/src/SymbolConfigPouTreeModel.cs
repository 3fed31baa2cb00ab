/*
 * Defines three concrete models that differ mainly in where their signatures come from. The POU
 * model lists top-level signatures; the type tree model lists data types, has no view and creates
 * the undo manager that the POU model reuses through the editor's TypeModel. The type editor model
 * shows a single type for one variable: it takes that type's signature from the type tree model's
 * node and shares the undo manager of the variable node's model. SaveResultToTypeTreeModel writes
 * its edits back to the type tree model as one undoable action.
 */
namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.SymbolConfigEditor;
    using PELTELOR.ElreVia.SymbolConfigObject;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    #region --- SymbolConfigPouTreeModel ---

    /// <summary>
    /// The model
    /// </summary>
    internal class SymbolConfigPouTreeModel : SymbolConfigEditorBaseModel
    {
        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="symbolConfigEditor">The Editor</param>
        /// <param name="treeTableView">The the TreeTable View</param>
        internal SymbolConfigPouTreeModel(SymbolConfigEditor symbolConfigEditor, PELTELOR.ElreVia.Controls.Controls.TreeTableView treeTableView)
            : base(symbolConfigEditor, treeTableView, symbolConfigEditor.TypeModel.UndoManager)
        {
        }

        /// <inheritdoc/>
        protected override IList<ISymbolConfigSignature> GetSignatures(SignatureType sigType, bool bForceCompile)
        {
            // Object signatures come from the stored selection, and compiler signatures from the
            // available top-level list.
            switch (sigType)
            {
                case SignatureType.FromObject:
                    return Symbols.SelectedSignatures;
                case SignatureType.FromCompiler:
                    // The flag stays set for the whole fetch so the base class's AfterCompile
                    // handler ignores compiles it triggers; finally clears it after return or
                    // exception.
                    _bDuringForcedCompile = true;
                    try
                    {
                        return Symbols.GetAvailableTopLevelSignatures(bForceCompile);
                    }
                    finally { _bDuringForcedCompile = false; }
                default:
                    // Any other SignatureType value is rejected.
                    throw new InvalidOperationException();
            }
        }
    }
    #endregion

    #region --- SymbolConfigTypeTreeModel ---
    internal class SymbolConfigTypeTreeModel : SymbolConfigEditorBaseModel
    {
        /// <summary>
        /// Has no view, so its tree updates are not batched. It creates its own undo manager
        /// through the component factory, and the POU model later takes that instance.
        /// </summary>
        internal SymbolConfigTypeTreeModel(SymbolConfigEditor symbolConfigEditor)
            : base(symbolConfigEditor, null, (PELTELOR.ElreVia.Core.Objects.IUndoManager)
                                                PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.GUID_UNDOMANAGER, null))
        {
        }

        /// <inheritdoc/>
        protected override IList<ISymbolConfigSignature> GetSignatures(SignatureType sigType, bool bForceCompile)
        {
            switch (sigType)
            {
                case SignatureType.FromObject:
                    return Symbols.SelectedTypes;
                case SignatureType.FromCompiler:
                    _bDuringForcedCompile = true;
                    try
                    {
                        // Same flag handling as the POU model: set around the fetch, cleared in
                        // finally.
                        return Symbols.GetAvailableDatatypeSignatures(bForceCompile);
                    }
                    finally
                    {
                        _bDuringForcedCompile = false;
                    }
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Searches this model's own nodes instead of asking the editor's type model as the base
        /// does. It returns the object-side or compiler-side signature of the node, or null when no
        /// node matches.
        /// </summary>
        internal override ISymbolConfigSignature GetTypeSignature(SignatureType sigType, string stRawName, string stFullQualifiedBaseType)
        {
            var pouNode = GetPouNode(stRawName, stFullQualifiedBaseType);
            if (pouNode == null)
            {
                return null;
            }
            if (sigType == SignatureType.FromObject)
                return pouNode.SignatureFromObject;
            else
                return pouNode.SignatureFromCompiler;
        }
    }
    #endregion

    #region --- SymbolConfigTypeEditorModel ---

    /// <summary>
    /// The model
    /// </summary>
    internal class SymbolConfigTypeEditorModel : SymbolConfigEditorBaseModel
    {
        /// <summary>
        /// The variable whose type this model edits; its TypeId and FullQualifiedBaseType locate
        /// the type node in the type tree model.
        /// </summary>
        private readonly SymbolConfigVariableTreeTableNode _parentVariableNode;
        private readonly SymbolConfigTypeTreeModel _baseModel;

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="symbolConfigEditor">The Editor</param>
        /// <param name="treeTableView">The the TreeTable View</param>
        /// <param name="parentVariableNode">The the Variable Node</param>
        internal SymbolConfigTypeEditorModel(SymbolConfigEditor symbolConfigEditor, PELTELOR.ElreVia.Controls.Controls.TreeTableView treeTableView, SymbolConfigVariableTreeTableNode parentVariableNode, SymbolConfigTypeTreeModel typeTreeModel)
            : base(symbolConfigEditor, treeTableView, parentVariableNode.Model.UndoManager)
        {
            _parentVariableNode = parentVariableNode;
            _baseModel = typeTreeModel;
        }

        /// <summary>
        /// Copies the type tree model's state and message instead of querying the compile context;
        /// debug builds assert that the type tree model is up to date.
        /// </summary>
        protected override void CheckLanguageModelUpToDate()
        {
            System.Diagnostics.Debug.Assert(_baseModel.LanguageModelUpToDate, "Base Language Model is not up to date!");

            CompileContextErrorMessage = _baseModel.CompileContextErrorMessage;
            LanguageModelUpToDate = _baseModel.LanguageModelUpToDate;
        }

        /// <inheritdoc/>
        protected override IList<ISymbolConfigSignature> GetSignatures(SignatureType sigType, bool bForceCompile)
        {
            // An unknown type yields null, and TryReload then leaves the tree unchanged.
            var baseNode = _baseModel.GetPouNode(_parentVariableNode.TypeId, _parentVariableNode.FullQualifiedBaseType);
            if (baseNode == null)
            {
                return null;
            }
            // The compiler side is a one-element list holding the type node's compiler signature,
            // or null if that node has none.
            if (sigType == SignatureType.FromCompiler)
            {
                if (baseNode.SignatureFromCompiler != null)
                {
                    return new ISymbolConfigSignature[] { baseNode.SignatureFromCompiler };
                }
                else
                    return null;
            }

            // take all not configured children, even when collapsed
            var pouSignatureTargetObject = Symbols.CreateSignature(baseNode.Signature.Name, baseNode.Signature.LibraryId, baseNode.Signature.SignatureGuid);
            IList<ISymbolConfigVariable> destList = pouSignatureTargetObject.Variables;
            // The fresh signature is filled from the type node's children through
            // WriteConfiguredChildrenToList. If nothing is written, null is returned, so the
            // object-side reload leaves the tree alone.
            baseNode.WriteConfiguredChildrenToList(baseNode.Signature, destList);

            if (destList.Count > 0)
            {
                return new ISymbolConfigSignature[] { pouSignatureTargetObject };
            }
            else
                return null;
        }

        /// <summary>
        /// Runs the synchronization at once and always records it in the shared undo manager, even
        /// when nothing changed, unlike SetCheckStateAction.
        /// </summary>
        internal void SaveResultToTypeTreeModel()
        {
            SynchronizeTypeTreeNodeAction action = new SynchronizeTypeTreeNodeAction(this, _baseModel, _parentVariableNode.TypeId, _parentVariableNode.FullQualifiedBaseType);
            action.PerformAndRecord();
            UndoManager.AddAction(action);
        }
    }

    #endregion
}
