// Part of the stand-in for the platform: the refactoring service (its helper that the objects rename
// their texts with, the factories of the operations) and its Rename command, which renames a name
// at all its cross references in the primary project (PELTELOR.ElreVia.Refactoring).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.Refactoring
{
    [SystemInterface("PELTELOR.ElreVia.Refactoring.IRefactoringService")]
    [TypeGuid("{6C0E8A31-2D4B-4F7E-9B55-3A1E7D2C9F40}")]
    public class RefactoringService : IRefactoringService, IRefactoringHelper, IRefactoringOperationFactories
    {
        public IRefactoringHelper Helper
        {
            get { return this; }
        }

        public IRefactoringOperationFactories Factories
        {
            get { return this; }
        }

        /// <summary>
        /// Renames the name at each of its cross references in the project: each object whose text
        /// holds one of them renames there (ISupportRefactoring), others are replaced in their
        /// searchable text. Returns the number of objects changed.
        /// </summary>
        public int Rename(int nProjectHandle, string stOldName, string stNewName)
        {
            return Rename(nProjectHandle, stOldName, stNewName, Guid.Empty);
        }

        /// <summary>Where the name is chosen in an object, only the name that it means there is renamed (the uses that its
        /// declaration has), at the position (the word's in the object, -1: its first use there) as it means it there.
        /// A step of the project's undo manager, which the rename back takes back.</summary>
        public int Rename(int nProjectHandle, string stOldName, string stNewName, Guid chosenIn, long nPosition = -1)
        {
            RenameAction action = new RenameAction(this, nProjectHandle, stOldName, stNewName);
            int nChanged = RenameUses(nProjectHandle, action.Operation, chosenIn, nPosition, ref action.Declaring);
            if (nChanged > 0)
                SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle).AddAction(action);
            return nChanged;
        }

        /// <summary>declaring: the object that declares the name renamed (Undo and Redo give the one the rename took), null: the one
        /// at the position, or every one where the name is chosen in no object.</summary>
        private int RenameUses(int nProjectHandle, RenameVariableOperation operation, Guid chosenIn, long nPosition, ref Guid? declaring)
        {
            string stOldName = operation.OldName, stNewName = operation.NewName;
            CrossReferenceService crossRefs = new CrossReferenceService();
            IList<ICrossReferenceNode> nodes = crossRefs.Collect(nProjectHandle, SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle),
                st => string.Equals(st, stOldName, StringComparison.OrdinalIgnoreCase), CrossRefSearchType.AllReferences);
            ICrossReferenceNode chosen = nodes.FirstOrDefault(n => n.PositionGuid == chosenIn && (nPosition < 0 || n.AccessInfo.Position.PositionCombination == nPosition));
            // A word at the position that is no use of a name (the T of T#1S, a word in a comment or a string) is no name to rename.
            if (chosen == null && nPosition >= 0)
                throw new ArgumentException(string.Format("'{0}' is no declared identifier.", stOldName));
            Guid? declaringObject = declaring = chosen != null ? chosen.ObjectGuid : declaring;
            if (declaringObject != null)
                nodes = nodes.Where(n => n.ObjectGuid == declaringObject).ToList();
            // A keyword or a word that nothing declares is no name to rename; an action is declared by its object alone (its call, fb1.Act(), means it).
            Guid action = chosen != null && chosen.ObjectGuid != Guid.Empty && SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, chosen.ObjectGuid).Object is ActionObject.IActionObject ? chosen.ObjectGuid : Guid.Empty;
            if (!nodes.Any(n => n.IsDeclaration) && action == Guid.Empty)
                throw new ArgumentException(string.Format("'{0}' is no declared identifier.", stOldName));
            // A name that the declaring object declares already would make two variables one (and Undo both the old one).
            if (crossRefs.Collect(nProjectHandle, SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle), st => string.Equals(st, stNewName, StringComparison.OrdinalIgnoreCase),
                CrossRefSearchType.AllReferences).Any(n => n.IsDeclaration && nodes.Any(o => o.IsDeclaration && o.ObjectGuid == n.ObjectGuid)))
                throw new ArgumentException(string.Format("'{0}' is declared there already.", stNewName));
            // A POU's (a method's, an action's, a DUT's) name is renamed with the object, whose rename renames its uses (a step of its own, as in the tree).
            ICrossReferenceNode pou = nodes.FirstOrDefault(n => n.IsDeclaration && RenameRefactoring.DeclaresItsName(SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object)
                && string.Equals(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, n.PositionGuid).Name, stOldName, StringComparison.OrdinalIgnoreCase));
            if (pou != null || action != Guid.Empty)
            {
                SystemInstances.ObjectMgr.RenameObject(nProjectHandle, pou != null ? pou.PositionGuid : action, stNewName);
                return 0;
            }
            RefactoringExecutionPerformerEventArgs args = new RefactoringExecutionPerformerEventArgs(new RenameRefactoring.MultiRefactoringOperation(operation));
            int nChanged = 0;
            foreach (IGrouping<Guid, ICrossReferenceNode> group in nodes.GroupBy(n => n.PositionGuid))
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, group.Key);
                CrossRefCollection collection = new CrossRefCollection(group, operation);
                bool bChanged = false;
                ISupportRefactoring support = mo.Object as ISupportRefactoring;
                if (support != null && support.Supports(operation.GetType()))
                {
                    bChanged = support.Perform(args, collection);
                }
                else if (mo.Object is IFindReplace)
                {
                    // From the last place back, so that the places before keep their offsets.
                    foreach (ICrossReferenceNode node in group.OrderByDescending(n => n.Position).ThenByDescending(n => n.PositionOffset))
                        ((IFindReplace)mo.Object).Replace(node.AccessInfo.Position.PositionCombination, node.Length, operation.Write(node));
                    bChanged = true;
                }
                else
                    bChanged = PerformRefactoringForEmbeddedObjects(args, collection, mo.Object.EmbeddedObjects);
                SystemInstances.ObjectMgr.SetObject(mo, bChanged, null);
                if (bChanged)
                    nChanged++;
            }
            return nChanged;
        }

        #region IRefactoringHelper

        public ICrossRefCollection CreateCrossRefCollection(IEnumerable<ICrossReferenceNode> crossReferences, IRefactoringOperation operation)
        {
            return new CrossRefCollection(crossReferences, operation);
        }

        /// <summary>Replaces the old name by the new one at each cross reference that stands in the text.</summary>
        public bool PerformRenameInText(ICrossRefCollection crossReferences, IEmbeddedObject embeddedObject, ITextDocument textDocument)
        {
            CrossRefCollection collection = crossReferences as CrossRefCollection;
            string stOldName, stNewName;
            if (collection == null || textDocument == null || !GetNames(collection.Operation, out stOldName, out stNewName))
                return false;
            bool bChanged = false;
            foreach (ICrossReferenceNode node in collection.OrderByDescending(n => textDocument.FindLineById(n.Position)).ThenByDescending(n => n.PositionOffset))
            {
                int nLine = textDocument.FindLineById(node.Position);
                if (nLine < 0)
                    continue;
                int nOffset = textDocument.GetLineStartOffset(nLine) + node.PositionOffset;
                if (nOffset + stOldName.Length > textDocument.Length
                    || !string.Equals(textDocument.GetText(nOffset, stOldName.Length), stOldName, StringComparison.OrdinalIgnoreCase))
                    continue;
                textDocument.Remove(nOffset, stOldName.Length);
                textDocument.Insert(nOffset, collection.Operation is RenameVariableOperation ? ((RenameVariableOperation)collection.Operation).Write(node) : stNewName);
                bChanged = true;
            }
            return bChanged;
        }

        public bool CheckRefactoringSupportForEmbeddedObjects(Type operation, params IEmbeddedObject[] embeddedObjects)
        {
            return embeddedObjects.OfType<ISupportRefactoring>().Any(s => s.Supports(operation));
        }

        public bool PerformRefactoringForEmbeddedObjects(RefactoringExecutionPerformerEventArgs args, ICrossRefCollection crossReferences, params IEmbeddedObject[] embeddedObjects)
        {
            bool bChanged = false;
            foreach (ISupportRefactoring support in embeddedObjects.OfType<ISupportRefactoring>())
            {
                if (args.Operation.Any(op => support.Supports(op.GetType())))
                    bChanged |= support.Perform(args, crossReferences);
            }
            return bChanged;
        }

        #endregion

        #region IRefactoringOperationFactories

        public IRefactoringRenameSignatureOperation CreateRenameSignatureOperation(ISignature signature, SignatureRelationFlags reason, string stNewName)
        {
            return new RenameRefactoring.RenameSignatureOperation(signature, signature.Name, stNewName);
        }

        public IRefactoringRenamePropertyOperation CreateRenamePropertyOperation(Guid pouGuid, string stOldName, SignatureRelationFlags reason, string stNewName)
        {
            IPreCompileContext context;
            return new RenamePropertyOperation(SystemInstances.LanguageModelMgr.FindSignature(pouGuid, out context), stOldName, stNewName);
        }

        #endregion

        private static bool GetNames(IRefactoringOperation operation, out string stOldName, out string stNewName)
        {
            stOldName = stNewName = null;
            if (operation is RenameVariableOperation)
            {
                stOldName = ((RenameVariableOperation)operation).OldName;
                stNewName = ((RenameVariableOperation)operation).NewName;
            }
            else if (operation is IRefactoringRenameSignatureOperation)
            {
                stOldName = ((IRefactoringRenameSignatureOperation)operation).OldName;
                stNewName = ((IRefactoringRenameSignatureOperation)operation).NewName;
            }
            else if (operation is IRefactoringRenamePropertyOperation)
            {
                stOldName = ((IRefactoringRenamePropertyOperation)operation).OldName;
                stNewName = ((IRefactoringRenamePropertyOperation)operation).NewName;
            }
            return stOldName != null;
        }

        /// <summary>A rename as a step of the project's undo manager: Undo renames back, each use to its own spelling (the objects' clones share their texts).</summary>
        private class RenameAction : IUndoableAction
        {
            private readonly RefactoringService _service;
            private readonly int _nProjectHandle;
            public RenameVariableOperation Operation;
            public Guid? Declaring;

            public RenameAction(RefactoringService service, int nProjectHandle, string stOldName, string stNewName)
            {
                _service = service;
                _nProjectHandle = nProjectHandle;
                Operation = new RenameVariableOperation(stOldName, stNewName);
            }

            public string Description
            {
                get { return Operation.Description; }
            }

            public object Undo()
            {
                _service.RenameUses(_nProjectHandle, new RenameVariableOperation(Operation.NewName, Operation.OldName) { Spellings = Operation.Written }, Guid.Empty, -1, ref Declaring);
                return null;
            }

            public object Redo()
            {
                Operation = new RenameVariableOperation(Operation.OldName, Operation.NewName);
                _service.RenameUses(_nProjectHandle, Operation, Guid.Empty, -1, ref Declaring);
                return null;
            }

            public bool Merge(IUndoableAction action)
            {
                return false;
            }
        }

        /// <summary>The rename of a variable (or any name) at its cross references.</summary>
        public class RenameVariableOperation : IRefactoringRenameOperation
        {
            public RenameVariableOperation(string stOldName, string stNewName)
            {
                OldName = stOldName;
                NewName = stNewName;
            }

            public string Description
            {
                get { return string.Format("Rename '{0}' to '{1}'", OldName, NewName); }
            }

            public string OldName { get; private set; }

            public string NewName { get; private set; }

            /// <summary>Of a rename back: each use's spelling before the rename, at its place after it (object, line, offset).</summary>
            public List<Tuple<Guid, long, int, string>> Spellings { get; set; }

            /// <summary>The uses written, each with its spelling before, at its place after the writing.</summary>
            public List<Tuple<Guid, long, int, string>> Written = new List<Tuple<Guid, long, int, string>>();

            /// <summary>The name written at the use (its own spelling where a rename is taken back), kept with the use's spelling; the uses
            /// after it on its line, written before it (from the last one back), move by the difference in length.</summary>
            internal string Write(ICrossReferenceNode node)
            {
                Tuple<Guid, long, int, string> spelling = Spellings == null ? null : Spellings.FirstOrDefault(w => w.Item1 == node.PositionGuid && w.Item2 == node.Position && w.Item3 == node.PositionOffset);
                string stName = spelling != null ? spelling.Item4 : NewName;
                Written = Written.Select(w => w.Item1 == node.PositionGuid && w.Item2 == node.Position && w.Item3 > node.PositionOffset ? Tuple.Create(w.Item1, w.Item2, w.Item3 + stName.Length - node.Length, w.Item4) : w).ToList();
                Written.Add(Tuple.Create(node.PositionGuid, node.Position, (int)node.PositionOffset, node.Name));
                return stName;
            }
        }

        private class RenamePropertyOperation : IRefactoringRenamePropertyOperation
        {
            public RenamePropertyOperation(ISignature signature, string stOldName, string stNewName)
            {
                Signature = signature;
                OldName = stOldName;
                NewName = stNewName;
            }

            public string Description
            {
                get { return string.Format("Rename the property '{0}' to '{1}'", OldName, NewName); }
            }

            public ISignature Signature { get; private set; }

            public string OldName { get; private set; }

            public string NewName { get; private set; }

            public ISignature Getter
            {
                get { return null; }
            }

            public ISignature Setter
            {
                get { return null; }
            }
        }

        private class CrossRefCollection : ICrossRefCollection
        {
            private readonly List<ICrossReferenceNode> _nodes;

            public CrossRefCollection(IEnumerable<ICrossReferenceNode> nodes, IRefactoringOperation operation)
            {
                _nodes = nodes.ToList();
                Operation = operation;
            }

            public IRefactoringOperation Operation { get; private set; }

            public IRefactoringOperation this[ICrossReferenceNode node]
            {
                get { return _nodes.Contains(node) ? Operation : null; }
            }

            public IDictionary<long, ICrossRefCollection> SplitByPositionId()
            {
                return _nodes.GroupBy(node => node.Position)
                    .ToDictionary(group => group.Key, group => (ICrossRefCollection)new CrossRefCollection(group, Operation));
            }

            public IEnumerator<ICrossReferenceNode> GetEnumerator()
            {
                return _nodes.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    /// <summary>
    /// Refactoring > Rename: renames a name (the identifier at the editor's selection, as its object
    /// means it) in the primary project. Batch: refactoring rename &lt;old name&gt; &lt;new name&gt; [&lt;object guid&gt; [&lt;position&gt;]].
    /// </summary>
    [TypeGuid("{3B7F1C52-8E0A-4D19-A6C4-5F2B9E8D1A73}")]
    public class RenameCommand : IStandardCommand
    {
        private static readonly string[] BATCH_COMMAND = new string[] { "refactoring", "rename" };

        public Guid Category
        {
            get { return new Guid("{17416da3-1630-4ab1-b220-0325594825f3}"); }
        }

        public string Name
        {
            get { return "Rename"; }
        }

        public string Description
        {
            get { return "Renames a name at all its references in the project."; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool Enabled
        {
            get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>In a context menu only where the editor in front is the active view (its selection is what it renames).</summary>
        public bool IsVisible(bool bContextMenu)
        {
            PELTELOR.ElreVia.Core.Views.IFrame frame = SystemInstances.Engine.Frame;
            return !bContextMenu || (frame != null && frame.EditorViewInFront != null && frame.ActiveView == frame.EditorViewInFront);
        }

        /// <summary>The identifier at the selection of the editor in front (with its position) and the new name the user gives.</summary>
        public string[] CreateBatchArguments()
        {
            if (SystemInstances.Engine.Frame == null || SystemInstances.Engine.Frame.EditorViewInFront == null)
                return null;
            long nPos;
            int nLength;
            SystemInstances.Engine.Frame.EditorViewInFront.GetSelection(out nPos, out nLength);
            IMetaObject mo = SystemInstances.Engine.Frame.EditorViewInFront.Editor.GetObjectToRead();
            string stOldName = mo != null ? mo.Object.GetContentString(ref nPos, ref nLength, true) : null;
            if (string.IsNullOrEmpty(stOldName))
                return null;
            // A selection that the caret ends (a double-click, a drag to the right) is given at the caret, its length negative: the name starts before it.
            if (nLength < 0)
            {
                long nLine;
                short nOffset;
                Utilities.PositionHelper.SplitPosition(nPos, out nLine, out nOffset);
                nPos = Utilities.PositionHelper.CombinePosition(nLine, (short)(nOffset + nLength));
            }
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                System.Windows.Forms.Label label = new System.Windows.Forms.Label { Text = string.Format("New name of '{0}':", stOldName), Location = new Point(8, 11), AutoSize = true };
                System.Windows.Forms.TextBox box = new System.Windows.Forms.TextBox { Name = "_newNameTextBox", Text = stOldName, Location = new Point(8, 32), Size = new Size(284, 20) };
                System.Windows.Forms.Button ok = new System.Windows.Forms.Button { Text = "OK", Location = new Point(136, 64), Size = new Size(75, 23) };
                System.Windows.Forms.Button cancel = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel, Location = new Point(217, 64), Size = new Size(75, 23) };
                // A name that is no identifier is told and the dialog stays (OK carries no DialogResult under Mono).
                ok.Click += (s, e) =>
                {
                    if (IsIdentifier(box.Text.Trim()))
                        form.DialogResult = System.Windows.Forms.DialogResult.OK;
                    else
                        SystemInstances.Engine.MessageService.Error(string.Format("'{0}' is no identifier.", box.Text.Trim()));
                };
                form.Text = Name;
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;
                form.Controls.AddRange(new System.Windows.Forms.Control[] { label, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.ClientSize = new Size(300, 95);
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK || box.Text.Trim() == stOldName)
                    return null;
                return new string[] { stOldName, box.Text.Trim(), SystemInstances.Engine.Frame.EditorViewInFront.Editor.ObjectGuid.ToString(), nPos.ToString() };
            }
        }

        /// <summary>An identifier as the scanner reads one (a keyword is none).</summary>
        private static bool IsIdentifier(string stName)
        {
            IToken token;
            return SystemInstances.LanguageModelMgr.CreateScanner(stName).Match(TokenType.Identifier, true, out token) > 0;
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length < 2)
                throw new BatchTooFewArgumentsException(BATCH_COMMAND, arguments.Length, 2);
            if (arguments.Length > 4)
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 4);
            if (!IsIdentifier(arguments[1]))
                throw new ArgumentException(string.Format("'{0}' is no identifier.", arguments[1]));
            IRefactoringService service = (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).FullName);
            ((RefactoringService)service).Rename(SystemInstances.Engine.Projects.PrimaryProject.Handle, arguments[0], arguments[1], arguments.Length > 2 ? new Guid(arguments[2]) : Guid.Empty, arguments.Length > 3 ? long.Parse(arguments[3]) : -1);
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }
    }
}
