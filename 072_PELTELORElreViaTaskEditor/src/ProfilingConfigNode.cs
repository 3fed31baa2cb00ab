/*
 * Wraps one call-tree info node as a tree table row, and on construction builds wrapper rows for
 * its whole subtree. Column 0 shows the element name; columns 1 and 2 show the info node's profile
 * and coverage flags. Through CurrentTaskGuid the profiler belongs to at most one task. Flags are
 * shown, and may be switched on, only while that guid is empty or equals this model's task.
 * Switching a flag on claims the profiler, and switching it off releases the profiler once it is
 * inactive. Setting a flag on a node passes it to all descendants, clears the other flag and
 * raises Changed for every row showing an affected info node.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
    internal class ProfilingConfigNode : ITreeTableNode
    {
        /// <summary>
        /// These indices match the order in which ProfilingConfigModel adds its columns: name,
        /// profile, coverage.
        /// </summary>
        private const int COLUMN_ELEMENTNAME = 0;
        private const int COLUMN_PROFILE = 1;
        private const int COLUMN_COVERAGE = 2;

        private TreeTableView _treeTableView;
        private IProfilingInfoNode _node;
        /// <summary>
        /// Holds wrapper rows for the info node's children, in the same order. SwapChildren
        /// reorders only this list, not the info node.
        /// </summary>
        private System.Collections.ArrayList _alChildren = new System.Collections.ArrayList();
        /// <summary>
        /// The top row of the wrapper tree. RefreshNode always starts its search here, so every row
        /// showing a changed info node is found.
        /// </summary>
        private ProfilingConfigNode _root;
        private ProfilingConfigModel _model;
        private ProfilingConfigNode _parent;

        /// <summary>
        /// root is null only for the top row, which then becomes its own root. Children get that
        /// root and this node as their parent. The info node's Children must not be null, so a leaf
        /// needs an empty collection.
        /// </summary>
        public ProfilingConfigNode(TreeTableView treeTableView, IProfilingInfoNode node, ProfilingConfigModel model, ProfilingConfigNode root, ProfilingConfigNode parent)
        {
            _treeTableView = treeTableView;
            _model = model;
            _node = node;
            if (root == null)
            {
                _root = this;
            }
            else
            {
                _root = root;
            }
            _parent = parent;
            foreach (IProfilingInfoNode child in _node.Children)
            {
                ProfilingConfigNode configNode = new ProfilingConfigNode(_treeTableView, child, model, _root, this);
                _alChildren.Add(configNode);
            }
        }

        #region ITreeTableNode Members

        public bool HasChildren
        {
            get
            {
                return _alChildren.Count != 0;
            }
        }

        public int ChildCount
        {
            get
            {
                return _alChildren.Count;
            }
        }

        public object GetValue(int nColumnIndex)
        {
            // Flags are shown only while the profiler is free (CurrentTaskGuid empty) or held by
            // this model's task. Otherwise both checkboxes read false, even when the info node has
            // them set.
            bool activateControls = false;
            Profiler profiler = _model.GetProfiler();
            ITaskObject task = _model.GetTask();
            if (profiler.CurrentTaskGuid == Guid.Empty || profiler.CurrentTaskGuid == task.MetaObject.ObjectGuid)
            {
                activateControls = true;
            }

            switch (nColumnIndex)
            {
                case COLUMN_ELEMENTNAME:
                    // Strips the ten-character CALLTASK__ prefix, so CALLTASK__Main shows as Main;
                    // other names appear unchanged.
                    if (_node.Name.StartsWith( "CALLTASK__" ) )
                        return _node.Name.Substring( 10 );
                    else
                        return _node.Name;
                case COLUMN_PROFILE:
                     if (activateControls)
                        return _node.Active;
                    return false;
                case COLUMN_COVERAGE:
                    if (activateControls)
                        return _node.Coverage;
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // This repeats GetValue's ownership check on each call, because another task may have
            // claimed the profiler since.
            bool activateControls = false;
            Profiler profiler = _model.GetProfiler();
            ITaskObject task = _model.GetTask();
            if (profiler.CurrentTaskGuid == Guid.Empty || profiler.CurrentTaskGuid == task.MetaObject.ObjectGuid)
            {
                activateControls = true;
            }

            switch (nColumnIndex)
            {
                // The name column is read-only, so an edit to it is ignored.
                case COLUMN_ELEMENTNAME:
                    break;
                case COLUMN_PROFILE:
                    // value must be a boxed bool from the checkbox editor; any other type makes
                    // the cast throw.
                    bool active = (bool)value;
                    if (active)
                    {
                        // Checking while another task holds the profiler only informs the user,
                        // naming that task, and leaves every flag and the claim unchanged.
                        // Unchecking skips this check.
                        if (!activateControls)
                        {
                            string taskName = GetProfilingTaskName(profiler);
                            string msg = string.Format(ProfilingConfigModel.I18N("ProfilingNotPossible"), taskName);
                            PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Information(msg);
                            break;
                        }
                        // Claims the profiler for this task before any flag changes.
                        profiler.CurrentTaskGuid = task.MetaObject.ObjectGuid;
                    }
                    // With one selected row the edit applies to this node; with several, it
                    // applies to each selected row, so a multi-selection is checked or unchecked
                    // together. Each target also passes the value on to all its descendants.
                    if (_treeTableView.SelectedNodes.Count == 1)
                    {
                        SelectTiming(this, active);
                    }
                    else
                    {
                        foreach (TreeTableViewNode node in _treeTableView.SelectedNodes)
                        {
                            ProfilingConfigNode standardNode = _treeTableView.GetModelNode(node) as ProfilingConfigNode;
                            SelectTiming(standardNode, active);
                        }
                    }
					
                    // Unchecking that leaves IsActive false releases the claim, so other tasks can
                    // switch flags on again.
                    if (!active && profiler.IsActive() == false)
                        profiler.CurrentTaskGuid = Guid.Empty;
					
                    // einmal das LanguageModel füllen lassen 
                    PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.PutLanguageModel(_model.Editor.GetTaskConfigObjectToRead(), true );
                    break;
                case COLUMN_COVERAGE:
                    bool coverage = (bool)value;
                    if (coverage)
                    {
                        if (!activateControls)
                        {
                            string taskName = GetProfilingTaskName(profiler);
                            string msg = string.Format(ProfilingConfigModel.I18N("ProfilingNotPossible"), taskName);
                            PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Information(msg);
                            break;
                        }
                        if (this != _root)
                            profiler.CurrentTaskGuid = task.MetaObject.ObjectGuid;
                    }
                    // The root makes no claim above, since checking it marks nothing.
                    if (this == _root) // root node(= task) has no coverage value
                    {
                        break;
                    }
                    // Uses the same selection rule as the profile column, but through
                    // SelectCoverage.
                    if (_treeTableView.SelectedNodes.Count == 1)
                    {
                        SelectCoverage(this, coverage);
                    }
                    else
                    {
                        foreach (TreeTableViewNode node in _treeTableView.SelectedNodes)
                        {
                            ProfilingConfigNode standardNode = _treeTableView.GetModelNode(node) as ProfilingConfigNode;
                            SelectCoverage(standardNode, coverage);
                        }
                    }

                    // Uses the same release rule as the profile column.
                    if (!coverage && profiler.IsActive() == false)
                        profiler.CurrentTaskGuid = Guid.Empty;
					
                    // einmal das LanguageModel füllen lassen 
                    PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.PutLanguageModel(_model.Editor.GetTaskConfigObjectToRead(), true );
                    break;
                default:
                    // Rejects any index outside the three columns, matching IsEditable, which
                    // allows only 1 and 2.
                    throw new System.InvalidOperationException("Cannot modify the cells of this node.");
            }
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // Swaps only wrapper rows. Indices outside the list make ArrayList throw
            // ArgumentOutOfRangeException.
            object temp = _alChildren[nIndex1];
            _alChildren[nIndex1] = _alChildren[nIndex2];
            _alChildren[nIndex2] = temp;

        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return (ITreeTableNode)_alChildren[nIndex];
        }

        public bool IsEditable(int nColumnIndex)
        {
            // These are COLUMN_PROFILE and COLUMN_COVERAGE; the name column stays read-only.
            return nColumnIndex == 1 || nColumnIndex == 2;
        }

        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        #endregion

        /// <summary>
        /// Finds the name of the task whose guid the profiler holds, for the conflict message.
        /// Returns an empty string when no task in the configuration matches.
        /// </summary>
        private string GetProfilingTaskName(Profiler profiler)
        {
            ITaskConfigObject taskConfigObject = _model.Editor.GetTaskConfigObjectToRead();
            ITaskObject[] tasks = taskConfigObject.Tasks;
            foreach (ITaskObject task in tasks)
            {
                if (task.MetaObject.ObjectGuid == profiler.CurrentTaskGuid)
                {
                    return task.MetaObject.Name;
                }
            }
            return String.Empty;
        }


        #region Select, change stuff

        // recursiv RefreshNode aufrufen bis du alle nodes erwischt hast
        private void RefreshNode(ProfilingConfigNode configNode, IProfilingInfoNode infoNode, int index)
        {            
            // Info nodes are compared by reference, so every row wrapping the changed info node
            // raises Changed with its parent and its index among its siblings. The root is
            // reported with a null parent and index 0.
            if (configNode._node == infoNode)
            {
                _model.RaiseChanged(new TreeTableModelEventArgs(configNode._parent, index, configNode));
            }
            // idx counts the position within configNode's children, so each recursive call gets
            // that child's sibling index.
            int idx = 0;
            foreach (ProfilingConfigNode node in configNode._alChildren)
            {
                RefreshNode(node, infoNode, idx);
                ++idx;
            }
        }

        /// <summary>
        /// Profile and coverage exclude each other. Checking profile clears coverage, while
        /// unchecking it leaves coverage as it was. For example, if a node with coverage on is
        /// checked for profile, it ends with Active true and Coverage false, and so do all its
        /// descendants.
        /// </summary>
        private void SelectTiming(ProfilingConfigNode configNode, bool bValue)
        {
            configNode._node.Active = bValue;

            if (configNode._node.Active == true)
            {
                configNode._node.Coverage = false;
            }
            // Each call searches the whole tree from the root, so checking a subtree of n rows
            // walks the tree n times.
            RefreshNode(_root, configNode._node, 0);
            foreach (ProfilingConfigNode childrenNode in configNode._alChildren)
            {
                SelectTiming(childrenNode, bValue);
            }
        }

        /// <summary>
        /// Mirrors SelectTiming: checking coverage clears profile on this node and all its
        /// descendants, while unchecking leaves profile untouched.
        /// </summary>
        private void SelectCoverage(ProfilingConfigNode configNode, bool bValue)
        {
            configNode._node.Coverage = bValue;

            if (configNode._node.Coverage == true)
            {
                configNode._node.Active = false;
            }
            RefreshNode(_root, configNode._node, 0);
            foreach (ProfilingConfigNode childrenNode in configNode._alChildren)
            {
                SelectCoverage(childrenNode, bValue);
            }
        }
        #endregion
    }
}
