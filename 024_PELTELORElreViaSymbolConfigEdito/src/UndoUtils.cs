/*
 * Provides the undoable actions of the symbol configuration editor, all derived from
 * AbstractSymbolConfigOperation, which gives them one description and never merges them.
 * PerformSetAccessStateOperation applies check-state or access changes to tree nodes while the
 * nodes record old and new access per variable; undo and redo replay that list. After each pass
 * the affected container nodes are re-evaluated deepest first through ChildFirstUpdateSet, so a
 * parent sees its children's final state. PerformSetExportXmlCommentsOperation switches the
 * comment-export flag together with its menu check. SynchronizeTypeTreeNodeAction copies a type
 * node's configuration from the type-editor model into the base type tree model, keeping the prior
 * configuration for undo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SymbolConfigObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{

  #region AbstractSymbolConfigOperation

  /// <summary>
  /// command pattern
  /// </summary>
  internal abstract class AbstractSymbolConfigOperation : IUndoableAction
  {
    #region IUndoStackItem Members

    public abstract object Undo();
    public abstract object Redo();

    public string Description
    {
      get
      {
        return Strings.SymbolConfigUndoOperationDescription;
      }
    }

    /// <summary>
    /// Returning false keeps every action a separate undo step.
    /// </summary>
    public bool Merge(IUndoableAction action)
    {
      return false;
    }

    #endregion
  }

  #endregion

  #region PerformSetAccessStateOperation

  /// <summary>
  /// One recorded access change of one variable node; Undo applies OldAccess and Redo applies
  /// NewAccess.
  /// </summary>
  internal struct SetCheckBoxBackup
  {
    internal SymbolConfigVariableTreeTableNode Node;
    internal SymbolAccess OldAccess;
    internal SymbolAccess NewAccess;
  }

  internal class PerformSetAccessStateOperation : AbstractSymbolConfigOperation
  {

    private readonly SymbolConfigEditorBaseModel _model;

    /// <summary>
    /// Filled by the node methods during PerformAndRecord and replayed in recording order by both
    /// Undo and Redo.
    /// </summary>
    private readonly LList<SetCheckBoxBackup> _oldStateBackup = new LList<SetCheckBoxBackup>();

    public PerformSetAccessStateOperation(SymbolConfigEditorBaseModel symbolConfigEditorModel)
    {
      _model = symbolConfigEditorModel;
    }

    /// <summary>
    /// Restores each recorded node's old access, collecting each node's parent, then re-evaluates
    /// the collected parents deepest first.
    /// </summary>
    public override object Undo()
    {
      ChildFirstUpdateSet notifiedParents = new ChildFirstUpdateSet();

      foreach (SetCheckBoxBackup backup in _oldStateBackup)
      {
        backup.Node.SetAccessStateReplay(backup.OldAccess);
        notifiedParents.Add(backup.Node.InternalParent);
      }

      NotifyParents(notifiedParents);
      return null;
    }

    public override object Redo()
    {
      ChildFirstUpdateSet notifiedParents = new ChildFirstUpdateSet();

      foreach (SetCheckBoxBackup backup in _oldStateBackup)
      {
        backup.Node.SetAccessStateReplay(backup.NewAccess);
        notifiedParents.Add(backup.Node.InternalParent);
      }

      NotifyParents(notifiedParents);
      return null;
    }

    /// <summary>
    /// False when PerformAndRecord led to no backup entries.
    /// </summary>
    internal bool WasEffective
    {
      get
      {
        return _oldStateBackup.Count > 0;
      }
    }

    /// <summary>
    /// One ChildFirstUpdateSet is shared across all nodes, so a container reached from several
    /// changed nodes is held once and evaluated once, after all of them have changed.
    /// </summary>
    internal void PerformAndRecord(CheckState newState, LList<AbstractSymbolConfigTreeTableNode> nodesToChange)
    {
      ChildFirstUpdateSet notifiedParents = new ChildFirstUpdateSet();
      foreach (AbstractSymbolConfigTreeTableNode node in nodesToChange)
      {
        node.SetCheckStateRecursively(newState, notifiedParents, _oldStateBackup);
      }
      NotifyParents(notifiedParents);
    }

    /// <summary>
    /// Only the node's direct parent is queued here; higher containers are reached only if
    /// EvaluateChangedChildren adds them to the set.
    /// </summary>
    internal void PerformAndRecord(SymbolConfigVariableTreeTableNode node, SymbolAccess newAccess)
    {
      node.SetAccessState(newAccess, _oldStateBackup);
      ChildFirstUpdateSet notifiedParents = new ChildFirstUpdateSet();
      notifiedParents.Add(node.InternalParent);
      NotifyParents(notifiedParents);
    }

    /// <summary>
    /// EvaluateChangedChildren receives the set and can add more containers; because the deepest
    /// entry is popped each time, every container is evaluated after all containers currently
    /// queued below it.
    /// </summary>
    private void NotifyParents(ChildFirstUpdateSet notifiedParents)
    {
      while (notifiedParents.Count > 0)
      {
        AbstractSymbolConfigContainerTreeTableNode current = notifiedParents.PopDeepest();
        current.EvaluateChangedChildren(notifiedParents);
      }
    }
  }

  /// <summary>
  /// The set sorts their elements by tree depth.
  /// As a result you can call PopDeepest() so you can work with the children before their parents.
  /// </summary>
  internal class ChildFirstUpdateSet : IComparer<AbstractSymbolConfigContainerTreeTableNode>
  {
    /// <summary>
    /// Ordered by this class's Compare, so entries that compare as 0 are the same node and appear
    /// at most once.
    /// </summary>
    private readonly SortedSet<AbstractSymbolConfigContainerTreeTableNode> _set;

    internal ChildFirstUpdateSet()
    {
      _set = new SortedSet<AbstractSymbolConfigContainerTreeTableNode>(this);
    }

    internal void Add(AbstractSymbolConfigContainerTreeTableNode node)
    {
      _set.Add(node);
    }

    internal int Count
    {
      get
      {
        return _set.Count;
      }
    }

    /// <summary>
    /// Max is the deepest entry, because Compare orders by ascending depth; NotifyParents calls
    /// this only while Count is above 0.
    /// </summary>
    internal AbstractSymbolConfigContainerTreeTableNode PopDeepest()
    {
      AbstractSymbolConfigContainerTreeTableNode deepest = _set.Max;
      _set.Remove(deepest);
      return deepest;
    }

    #region IComparer Members

    /// <summary>
    /// Orders by depth first. For equal depth both nodes are walked up in step until they share a
    /// parent, and the result is their index order in that parent; for example, if first lies under
    /// child 0 and second under child 2 of a common ancestor, the result is negative. Two distinct
    /// nodes of equal depth must share an ancestor for the final index comparison.
    /// </summary>
    public int Compare(AbstractSymbolConfigContainerTreeTableNode first, AbstractSymbolConfigContainerTreeTableNode second)
    {
      if (object.ReferenceEquals(first, second))
        return 0;

      int res = first.Depth.CompareTo(second.Depth);
      if (res != 0)
        return res;

      Debug.Assert(first.Depth == second.Depth, "Depth mismatch");
      Debug.Assert((!object.ReferenceEquals(first, second)), "reference mismatch");

      while (!object.ReferenceEquals(first.InternalParent, second.InternalParent))
      {
        first = first.InternalParent;
        second = second.InternalParent;
        Debug.Assert(first.Depth == second.Depth, "Depth Mismatch in loop");
      }
      res = first.InternalParent.GetIndex(first).CompareTo(second.InternalParent.GetIndex(second));
      Debug.Assert(!(res == 0), "Different Nodes have same index with same parent!");
      return res;
    }

    #endregion
  }

  #endregion

  #region PerformSetExportXmlCommentsOperation

  internal class PerformSetExportXmlCommentsOperation : AbstractSymbolConfigOperation
  {
    private SymbolConfigEditor symbolConfigEditor;
    private bool bNewState;
    private bool bOldState;

    public PerformSetExportXmlCommentsOperation(SymbolConfigEditor symbolConfigEditor,
                                                bool bNewState,
                                                bool bOldState)
    {
      this.symbolConfigEditor = symbolConfigEditor;
      this.bNewState = bNewState;
      this.bOldState = bOldState;
    }

    public override object Undo()
    {
      SetValue(bOldState);
      return null;
    }

    public override object Redo()
    {
      SetValue(bNewState);
      return null;
    }

    /// <summary>
    /// Sets both the config object's flag and the menu check, so the menu mirrors the stored value
    /// after undo and redo. The cast throws InvalidCastException if the object does not implement
    /// ISymbolConfigObject5.
    /// </summary>
    private void SetValue(bool bValue)
    {
      ISymbolConfigObject5 symbolConfig = (ISymbolConfigObject5)symbolConfigEditor.GetSymbolConfigObject(true);
      symbolConfig.ExportCommentsInXML = bValue;
      symbolConfigEditor._includeCommentsDuringExportToolStripMenuItem.Checked = bValue;
    }
  }

  #endregion

  #region SynchronizeTypeTreeNodeAction

  internal class SynchronizeTypeTreeNodeAction : AbstractSymbolConfigOperation
  {
    private readonly SymbolConfigTypeEditorModel _editorModel;
    private readonly SymbolConfigTypeTreeModel _baseModel;

    private readonly string _symbolId;
    private readonly string _fullQualifiedTypeName;

    private readonly ISymbolConfigSignature _configuredVariables;
    private readonly ISymbolConfigSignature _backupVariables;

    /// <summary>
    /// When the type node is found, two empty signatures with its name, library id and GUID are
    /// created, one for the new configuration and one for the backup. If it is not found both stay
    /// null, and Undo and Redo then do nothing.
    /// </summary>
    public SynchronizeTypeTreeNodeAction(SymbolConfigTypeEditorModel editorModel, SymbolConfigTypeTreeModel _baseModel,
      string symbolId, string fullQualifiedTypeName)
    {
      _editorModel = editorModel;
      this._baseModel = _baseModel;

      _symbolId = symbolId;
      _fullQualifiedTypeName = fullQualifiedTypeName;

      ISymbolConfigObject symConfig = _baseModel.MetaObject.Object as ISymbolConfigObject;
      SymbolConfigPouTreeTableNode typeNode = _editorModel.GetPouNode(_symbolId, _fullQualifiedTypeName);

      if (typeNode != null)
      {
        _configuredVariables = symConfig.CreateSignature(typeNode.Signature.Name, typeNode.Signature.LibraryId, typeNode.Signature.SignatureGuid);
        _backupVariables = symConfig.CreateSignature(typeNode.Signature.Name, typeNode.Signature.LibraryId, typeNode.Signature.SignatureGuid);
      }
    }

    /// <summary>
    /// Returns without changes if either model lacks the node. Both write calls take the source
    /// node's signature: the type editor's configuration fills _configuredVariables, the base
    /// model's current configuration fills _backupVariables, and only then is the base node
    /// updated.
    /// </summary>
    internal void PerformAndRecord()
    {
      SymbolConfigPouTreeTableNode sourceNode = _editorModel.GetPouNode(_symbolId, _fullQualifiedTypeName);
      if (sourceNode == null) return;

      SymbolConfigPouTreeTableNode targetNode = _baseModel.GetPouNode(_symbolId, _fullQualifiedTypeName);
      if (targetNode == null) return;

      ISymbolConfigSignature sourceSignature = sourceNode.Signature;

      sourceNode.WriteConfiguredChildrenToList(sourceSignature, _configuredVariables.Variables);
      targetNode.WriteConfiguredChildrenToList(sourceSignature, _backupVariables.Variables);

      UpdateNode(targetNode, _configuredVariables);
    }

    public override object Undo()
    {
      SymbolConfigPouTreeTableNode pou = _baseModel.GetPouNode(_symbolId, _fullQualifiedTypeName);
      if (pou != null && _backupVariables != null)
      {
        UpdateNode(pou, _backupVariables);
      }
      return null;
    }

    public override object Redo()
    {
      SymbolConfigPouTreeTableNode pou = _baseModel.GetPouNode(_symbolId, _fullQualifiedTypeName);
      if (pou != null && _configuredVariables != null)
      {
        UpdateNode(pou, _configuredVariables);
      }
      return null;
    }

    /// <summary>
    /// The three calls make up one update and are made in this order with SignatureType.FromObject
    /// wherever this class changes a node.
    /// </summary>
    private void UpdateNode(SymbolConfigPouTreeTableNode treeNode, ISymbolConfigSignature templateSignature)
    {
      treeNode.PrepareForUpdate(SignatureType.FromObject);
      treeNode.UpdateSignature(SignatureType.FromObject, templateSignature);
      treeNode.AfterUpdateSignature();
    }
  }

  #endregion
}
