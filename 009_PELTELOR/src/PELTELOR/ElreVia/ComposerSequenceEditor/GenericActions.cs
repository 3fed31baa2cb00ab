/*
 * Provides undoable actions for the module step editor. GenericAction and GenericObjAction run
 * caller-supplied redo and undo delegates with the editor's MSEEdit flag raised around each call.
 * The object variant first resolves its target by project index and GUID, runs the delegate inside
 * a CommitWrapper, and can merge with a later action on the same object. CompoundUndoAction opens
 * a compound action on an undo manager and closes it on Dispose, so it belongs in a using block.
 * RemoveModuleAction builds a GenericAction that removes a structured-view node and restores it
 * from a saved stream.
 */
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// Because Merge returns false, each instance always stays a separate undo step.
    /// </summary>
    public class GenericAction : IReversableUndoableAction
    {
        Proc0 m_Redo, m_Undo;
        string m_sDescription;
        string m_sReverseDescription;
        IModuleStepEditor m_MSE;

        public GenericAction(IModuleStepEditor MSE, Proc0 redo, Proc0 undo, string stDescription, string stReverseDescription) 
        {
            m_Redo = redo;
            m_Undo = undo;
            m_sDescription = stDescription;
            m_sReverseDescription = stReverseDescription;
            m_MSE = MSE;
        }

        public string Description
        {
            get { return m_sDescription;  }
        }

        public string ReverseDescription
        {
            get { return m_sReverseDescription; }
        }

        public object Undo()
        {
            // The flag is raised only for the duration of the delegate call and reset afterwards,
            // the same pattern Redo uses.
            m_MSE.MSEEdit = true;
            m_Undo();
            m_MSE.MSEEdit = false;
            return null;
        }

        public object Redo()
        {
            m_MSE.MSEEdit = true;
            m_Redo();
            m_MSE.MSEEdit = false;            
            return null;
        }

        public bool Merge(IUndoableAction a)
        {
            return false;
        }
    }

    public class GenericObjAction<T> : IReversableUndoableAction where T : IObject
    {
        int m_iProj;
        System.Guid m_gdObj;
        Proc1<T> m_Redo, m_Undo;
        string m_sDescription;
        string m_sReverseDescription;
        IModuleStepEditor m_MSE;

        public GenericObjAction(IModuleStepEditor MSE, int nProj, System.Guid gdObj, Proc1<T> redo, Proc1<T> undo, string stDescription, string stReverseDescription)
        {
            m_iProj = nProj;
            m_gdObj = gdObj;
            m_Redo = redo;
            m_Undo = undo;
            m_sDescription = stDescription;
            m_sReverseDescription = stReverseDescription;
            m_MSE = MSE;
        }

        public string Description
        {
            get { return m_sDescription; }
        }

        public string ReverseDescription
        {
            get { return m_sReverseDescription; }
        }

        public object Undo()
        {
            m_MSE.MSEEdit = true;
            Do(m_Undo);
            m_MSE.MSEEdit = false;
            return null;
        }

        public object Redo()
        {
            m_MSE.MSEEdit = true;
            Do(m_Redo);
            m_MSE.MSEEdit = false;
            return null;
        }

        /// <summary>
        /// The object is resolved again on every call rather than held. When resolution yields
        /// null, the delegate still runs, with default(T) and without a CommitWrapper, so the
        /// delegates must accept null.
        /// </summary>
        void Do(Proc1<T> p)
        {
            T t = OH.ResolveW<T>(m_iProj, m_gdObj);
            if(t == null)
            {
                p(default(T));
                return;
            }

            // The wrapper is disposed only after p returns, so every change p makes falls inside
            // its scope.
            using (CommitWrapper cw = new CommitWrapper(t))
            {
                p(t);
            }
        }

        public bool Merge(IUndoableAction a)
        {
            // Only another GenericObjAction<T> with the same project and GUID is absorbed. Merging
            // A then B gives a redo that runs A then B and an undo that runs B's undo then A's, so
            // the combined step reverses in the right order. The description becomes "A;B", while
            // ReverseDescription keeps A's text.
            if (a is GenericObjAction<T>)
            {
                GenericObjAction<T> mea = (GenericObjAction<T>)a;
                if (mea.m_iProj == m_iProj && mea.m_gdObj == m_gdObj)
                {
                    m_Undo = Comp(mea.m_Undo, m_Undo);
                    m_Redo = Comp(m_Redo, mea.m_Redo);
                    m_sDescription = m_sDescription + ";" + mea.Description;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a delegate that calls p1 and then p2 with the same argument.
        /// </summary>
        static Proc1<T> Comp(Proc1<T> p1, Proc1<T> p2)
        {
            return delegate(T t)
            {
                p1(t);
                p2(t);
            };
        }
    }

    /// <summary>
    /// The compound action starts, with an empty name, in the constructor. A null manager throws
    /// before anything starts.
    /// </summary>
    public class CompoundUndoAction : System.IDisposable
    {
        IUndoManager m_um;

        public CompoundUndoAction(IUndoManager um)
        {
            if (um == null)
                throw new System.ArgumentNullException("CompoundUndoAction");
            um.BeginCompoundAction("");
            m_um = um;
        }

        public void Dispose()
        {
            m_um.EndCompoundAction();
        }
    }

    public class RemoveModuleAction
    {

        /// <summary>
        /// Captures the node's serialized stream and a path to reinsert it at, then wraps removal
        /// and restore in a GenericAction. Reverse swaps both the delegates and the descriptions,
        /// so the action's first Redo restores the node.
        /// </summary>
        public static GenericAction GenAction(System.Guid MIGuid, IModuleStepEditor MSE, bool Reverse)
        {
            IStructuredView sv = MSESVH.GetStructuredView();

            System.IO.Stream stream = null;
            DPath prePath;

            ISVNode node = MSESVH.GetNodeFromGuid(MIGuid, sv.Children);
            Proc0 redo, undo;
            // This test is true when the node has a following sibling, which then serves as the
            // anchor for pasting it back.
            if (node.Index < (node.Parent.Children.Length - 1))
            {

                stream = MSESVH.GetStreamForNode(node, sv);
                prePath = MSESVH.GetPathFromNode(MSESVH.GetChildByIndex(node.Parent, node.Index + 1));

                redo = delegate()
                {
                    MSESVH.RemoveNode(node, sv);
                };

                undo = delegate()
                {
                    ISVNode n = MSESVH.GetNodeFromPath(prePath, sv);
                    if (n != null)
                    {
                        MSESVH.PasteFromStream(n, stream, sv);

                        // The restored node is taken as the child just before the anchor. The
                        // node, stream and prePath are refreshed so that a later redo removes this
                        // new node.
                        node = MSESVH.GetChildByIndex(n.Parent, n.Index - 1);
                        stream = MSESVH.GetStreamForNode(node, sv);
                        prePath = MSESVH.GetPathFromNode(MSESVH.GetChildByIndex(node.Parent, node.Index + 1));
                    }
                };
            }
            else
            {

                stream = MSESVH.GetStreamForNode(node, sv);
                // For the last child, the anchor is the parent itself.
                prePath = MSESVH.GetPathFromNode(node.Parent);

                redo = delegate()
                {
                    MSESVH.RemoveNode(node, sv);
                };

                undo = delegate()
                {
                    ISVNode n = MSESVH.GetNodeFromPath(prePath, sv);
                    if (n != null)
                    {
                        MSESVH.PasteFromStream(n, stream, sv);

                        // The parent's last child is taken as the restored node. The node and
                        // stream are refreshed, while prePath keeps pointing at the parent.
                        node = MSESVH.GetChildByIndex(n, n.Children.Length - 1);
                        stream = MSESVH.GetStreamForNode(node, sv);
                        n = node.Parent;
                    }
                };
            }

            if (Reverse)
            {
                return new GenericAction(MSE, undo, redo, "Undo Remove SubModule", "Remove Submodule");
            }

            return new GenericAction(MSE, redo, undo, "Remove SubModule", "Undo Remove Submodule");
        }
    }
}
