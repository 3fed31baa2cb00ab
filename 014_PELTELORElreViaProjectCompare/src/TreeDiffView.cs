/*
 * Hosts a side-by-side comparison of two projects as a document view: a project-level tree diff
 * fills the left panel and a per-object diff fills the right panel. DisplayTwoProjects installs
 * the tree. Selecting an entry, by Return, Right or a click, builds or reuses a cached viewer for
 * that object pair. Accept and reject actions taken in either panel are copied to the other, so
 * the tree and the object viewers agree. While the handle exists, object manager events that would
 * change a compared project are vetoed, except while a commit is running. Closing the view or
 * switching projects goes through a commit prompt, and the compared projects are then closed or
 * deleted according to their flags.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectCompare.Properties;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>
    /// Places the tree diff in Panel1 of the split container and the object diff in Panel2, with
    /// one context menu serving both panels. Keyboard and right-click handlers are attached
    /// recursively to each embedded viewer.
    /// </summary>
    [TypeGuid("8BDD6093-A998-483E-B4F1-FA9180272D14")]
    [AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/project_compare.htm")]
    public class TreeDiffView : UserControl, ITreeDiffView, ICloseViewOnClose, IHasCommittableChanges
    {
        #region fields

        /// <summary>
        /// The compared projects. Their handles decide which object manager events are vetoed and
        /// which project closing shuts this view. Unload closes or deletes them according to their
        /// flags.
        /// </summary>
        private ICompareProject _leftProject;
        private ICompareProject _rightProject;

        /// <summary>
        /// GUIDs of the object pair shown in Panel2, copied from the tree's forward target.
        /// Guid.Empty on the left marks an added object and on the right a removed one. Both are
        /// reset to Guid.Empty when new projects are displayed.
        /// </summary>
        private Guid _leftObjectGuid;
        private Guid _rightObjectGuid;

        /// <summary>
        /// Options from the last DisplayTwoProjects call. They are read whenever an object viewer
        /// is built, for the ignore filters and the failure callback.
        /// </summary>
        private IProjectDiffOptions _options;

        /// <summary>
        /// Object viewers keyed by (left GUID, right GUID). A viewer is built once per pair and
        /// then kept, together with its control in Panel2, so returning to an object shows the same
        /// viewer with its accept states intact. Failed pairs are cached as exception viewers too.
        /// IsDirty and FinishAll walk every entry.
        /// </summary>
        private readonly LDictionary<Tuple<Guid, Guid>, IEmbeddedDiffViewer2> _cachedDiffViewers = new LDictionary<Tuple<Guid, Guid>, IEmbeddedDiffViewer2>();
        /// <summary>
        /// Loaded once in the constructor. Each selector may edit the list of candidate factories
        /// before a viewer is built for a changed object.
        /// </summary>
        private readonly LList<ICustomizedEmbeddedDiffViewerFactorySelector> _customizedEmbeddedDiffViewerFactorySelectors = new LList<ICustomizedEmbeddedDiffViewerFactorySelector>();

        /// <summary>
        /// Viewer whose control is at the front of Panel2; null until the first object is opened.
        /// </summary>
        private IEmbeddedDiffViewer2 _currentObjectDiffViewer;
        private ProjectDiffView _currentProjectDiffViewer;

        /// <summary>
        /// Tree selection saved when a project viewer is replaced and handed to the next one, so
        /// the selection survives the swap.
        /// </summary>
        private Guid _selectedObjectGuid;

        /// <summary>
        /// Set only inside Unload, so that the ProjectClosed event raised by this view's own
        /// project.Close does not close the view a second time.
        /// </summary>
        private bool _bDuringUnload;
        /// <summary>
        /// True only while FinishAll runs with bCommit set. Both veto helpers then allow every
        /// change, so the commit can write into the projects.
        /// </summary>
        private bool _bDuringAccept;
        /// <summary>
        /// Set by CommitChanges before it closes the view during a project close.
        /// MaybeCommitChanges then finishes without prompting.
        /// </summary>
        private bool _duringClose;

        /// <summary>
        /// True between SubscribeToProjectStructures and UnsubscribeFromProjectStructures when an
        /// IObjectManager8 is present. Only then is the cancellation message limited to one per
        /// transaction.
        /// </summary>
        private bool _bProjectStructureSubscribed;
        /// <summary>
        /// Set after the error message for a cancelled change has been shown. Cleared when a
        /// transaction completes or aborts.
        /// </summary>
        private bool _bHadCancelledActionDuringTransaction;

        private IContainer components;
        private SplitContainer _splitContainer;
        private ContextMenuStrip _contextMenuStrip;
        private ToolStripMenuItem _contextMenuAcceptThis;
        private ToolStripMenuItem _contextMenuRejectThis;
        private ToolStripMenuItem _contextMenuToggleThis;
        private ToolStripMenuItem _contextMenuAcceptWholeObject;
        private ToolStripMenuItem _contextMenuRejectWholeObject;
        private ToolStripMenuItem _contextMenuAcceptProject;
        private ToolStripMenuItem _contextMenuRejectProject;

        #endregion

        #region constructors

        /// <summary>
        /// public default constructor, the using class must call Initialize in order to set required data
        /// </summary>
        public TreeDiffView()
        {
            InitializeComponent();

            // Each registered selector plug-in is instantiated here. One that cannot be created or
            // cast is skipped by the empty catch, so a broken plug-in cannot stop the view from
            // being built.
            foreach (var guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICustomizedEmbeddedDiffViewerFactorySelector).FullName, null))
            {
                try
                {
                    var customizer = (ICustomizedEmbeddedDiffViewerFactorySelector)ComponentManager.Singleton.CreateInstance(guid);
                    _customizedEmbeddedDiffViewerFactorySelectors.Add(customizer);
                }
                catch { }
            }
        }

        #endregion

        #region IView Members

        /// <summary>
        /// Control which implements the view functionality
        /// </summary>
        public Control Control { get { return this; } }

        /// <summary>
        /// Panes content of diff view
        /// </summary>
        public Control[] Panes
        {
            // Object viewer panes come first. For example, 2 object panes and 1 project pane give
            // an array of 3, with the object panes at indexes 0 and 1. If neither viewer offers
            // panes, the result is null rather than an empty array.
            get 
            {
                Control[] objectDiffViewerControls = null;

                if (_currentObjectDiffViewer != null && _currentObjectDiffViewer.Panes != null)
                {
                    objectDiffViewerControls = _currentObjectDiffViewer.Panes;
                }

                Control[] projectDiffViewerControls = null;

                if (_currentProjectDiffViewer != null && _currentProjectDiffViewer.Panes != null)
                {
                    projectDiffViewerControls = _currentProjectDiffViewer.Panes;
                }

                if (objectDiffViewerControls == null || objectDiffViewerControls.Length == 0)
                {
                    return projectDiffViewerControls;
                }
                else if (projectDiffViewerControls == null || projectDiffViewerControls.Length == 0)
                {
                    return objectDiffViewerControls;
                }

                return objectDiffViewerControls.Concat(projectDiffViewerControls).ToArray();
            }
        }

        /// <summary>
        /// Caption or Title of the view
        /// </summary>
        public string Caption
        {
            get
            {
                return Resources.DiffViewCaption;
            }
        }

        /// <summary>
        /// Further description of the view
        /// </summary>
        public string Description
        {
            get
            {
                return Resources.DiffViewDescription;
            }
        }

        /// <summary>
        /// Small icon of the view (16x16)
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return Resources.DiffViewSmallIcon;
            }
        }

        /// <summary>
        /// Large icon of the view (32x32)
        /// </summary>
        public Icon LargeIcon
        {
            get
            {
                // No separate 32x32 resource is used; the large icon is the small one.
                return SmallIcon;
            }
        }

        /// <summary>
        /// Invoked when the framework determines whether a <c>StandardCommand</c> can be executed
        /// </summary>
        /// <param name="commandGuid">a command guid, should be contained in <c>StandardCommand</c></param>
        /// <returns></returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // No standard command is reported as executable, and ExecuteStandardCommand below has
            // an empty body.
            return false;
        }

        /// <summary>
        /// Invoked when the framework executes a <c>StandardCommand</c>
        /// </summary>
        /// <param name="commandGuid">a command guid, should be contained in <c>StandardCommand</c></param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        /// <summary>
        /// Specifies the default docking position
        /// </summary>
        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Document; }
        }

        /// <summary>
        /// Specifies the possible docking positions.
        /// </summary>
        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Document; }
        }
        #endregion

        #region Project & Object Management

        /// <summary>
        /// Handlers are added once the window handle exists, and OnHandleDestroyed removes the same
        /// set. The veto on project changes is therefore active only while the control has a
        /// handle.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The ViewClosing event is reached through IFrame4, so any older frame is rejected
            // with an ApplicationException.
            if (!(SystemInstances.Engine.Frame is IFrame4))
            {
                throw new ApplicationException("DiffView requires at least IFrame4");
            }

            ((IFrame4)SystemInstances.Engine.Frame).ViewClosing += new ViewCancelEventHandler(OnViewClosing);

            // Register cancel and do not allow any project or object operation which affects our object
            SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectAdding);
            SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);
            SystemInstances.ObjectMgr.ObjectMoving += new ObjectMovingEventHandler(OnObjectMoving);
            SystemInstances.ObjectMgr.ObjectPropertyModifying += new ObjectPropertyModifyingEventHandler(OnObjectPropertyModifying);
            SystemInstances.ObjectMgr.ObjectRemoving += new ObjectCancelEventHandler(OnObjectRemoving);
            SystemInstances.ObjectMgr.ObjectRenaming += new ObjectRenamingEventHandler(OnObjectRenaming);

            // Register project closing to remove the projects
            SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);

            // If no projects are set yet, this only sets the subscription flag. DisplayTwoProjects
            // resubscribes once projects are known.
            SubscribeToProjectStructures();
        }

        /// <summary>
        /// Returns an exception to veto any change anywhere in either compared project, or null to
        /// allow it. For example, with a left handle of 3 and a right handle of 4, a change in
        /// project 3 is vetoed and one in project 5 is allowed. During a commit, everything is
        /// allowed.
        /// </summary>
        private Exception MaybeCancelStructuralChange(int nProjectHandle)
        {
            if (_bDuringAccept)
                return null;

            if ((_leftProject != null && _leftProject.ProjectHandle == nProjectHandle) ||
                (_rightProject != null && _rightProject.ProjectHandle == nProjectHandle))
            {
                return new ApplicationException(Resources.ActionCannotTakePlace);
            }
            return null;
        }

        /// <summary>
        /// Narrower than the structural check: it matches only the project plus the object
        /// currently shown on that side of Panel2. It also allows everything during a commit.
        /// </summary>
        private Exception MaybeCancelObjectChange(int nProjectHandle, Guid objectGuid)
        {
            if (_bDuringAccept)
                return null;

            if ((_leftProject != null && _leftProject.ProjectHandle == nProjectHandle && _leftObjectGuid == objectGuid) ||
                (_rightProject != null && _rightProject.ProjectHandle == nProjectHandle && _rightObjectGuid == objectGuid))
            {
                return new ApplicationException(Resources.ActionCannotTakePlace);
            }
            return null;
        }

        /// <summary>
        /// Invoked if a project was closed
        /// </summary>
        private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
        {
            // Projects closed by this view's own Unload are ignored, so the view does not try to
            // close itself while its handle is being torn down.
            if (_bDuringUnload)
                return;

            // Closing either compared project ends the comparison by closing the whole view.
            if ((_leftProject != null && _leftProject.ProjectHandle == e.ProjectHandle) ||
                (_rightProject != null && _rightProject.ProjectHandle == e.ProjectHandle))
            {
                SystemInstances.Engine.Frame.CloseView(this);
            }
        }

        /// <summary>
        /// Renaming, property changes, moves and additions get only the project-wide check.
        /// </summary>
        private void OnObjectRenaming(object sender, ObjectRenamingEventArgs e)
        {
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }
        }

        private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            // Removals get both checks, so Cancel may be called twice for the same event, each
            // time with the same kind of exception.
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }

            ex = MaybeCancelObjectChange(e.ProjectHandle, e.ObjectGuid);
            if (ex != null)
            {
                e.Cancel(ex);
            }
        }

        private void OnObjectPropertyModifying(object sender, ObjectPropertyCancelEventArgs e)
        {
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }
        }

        private void OnObjectMoving(object sender, ObjectMovingEventArgs e)
        {
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }
        }

        private void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
        {
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }

            // The object-level check follows the project-wide one, as for removals.
            ex = MaybeCancelObjectChange(e.ProjectHandle, e.ObjectGuid);
            if (ex != null)
            {
                e.Cancel(ex);
            }

            // When the event carries an exception, its message is shown. With transaction events
            // subscribed, only the first message per transaction appears, because the flag is
            // cleared again in PSTransactionCompleted and PSTransactionAborted. Without those
            // events, every cancellation is reported.
            if (e.Exception != null)
            {
                if (_bProjectStructureSubscribed && _bHadCancelledActionDuringTransaction)
                    return; // Show error message just once per transaction

                SystemInstances.Engine.MessageService.Error(e.Exception.Message);
                _bHadCancelledActionDuringTransaction = true;
            }
        }

        private void OnObjectAdding(object sender, ObjectAddingEventArgs e)
        {
            Exception ex = MaybeCancelStructuralChange(e.ProjectHandle);
            if (ex != null)
            {
                e.Cancel(ex);
            }
        }

        /// <summary>
        /// Mirror of OnHandleCreated. The IFrame4 test repeats here because the frame may not
        /// support ViewClosing.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            if (SystemInstances.Engine.Frame is IFrame4)
            {
                ((IFrame4)SystemInstances.Engine.Frame).ViewClosing -= new ViewCancelEventHandler(OnViewClosing);
            }

            // Unsubscribe project events
            SystemInstances.ObjectMgr.ObjectAdding -= new ObjectAddingEventHandler(OnObjectAdding);
            SystemInstances.ObjectMgr.ObjectModificationRequested -= new ObjectCancelEventHandler(OnObjectModificationRequested);
            SystemInstances.ObjectMgr.ObjectMoving -= new ObjectMovingEventHandler(OnObjectMoving);
            SystemInstances.ObjectMgr.ObjectPropertyModifying -= new ObjectPropertyModifyingEventHandler(OnObjectPropertyModifying);
            SystemInstances.ObjectMgr.ObjectRemoving -= new ObjectCancelEventHandler(OnObjectRemoving);
            SystemInstances.ObjectMgr.ObjectRenaming -= new ObjectRenamingEventHandler(OnObjectRenaming);

            SystemInstances.ObjectMgr.ProjectClosed -= new ProjectClosedEventHandler(OnProjectClosed);

            // Structure handlers are removed before Unload, while the projects still exist and
            // ExistsProject can find them.
            UnsubscribeFromProjectStructures();

            // Unloading may close the project or delete its file, depending on the flags given to
            // CreateCompareProject.
            if (_leftProject != null)
                Unload(_leftProject);

            if (_rightProject != null)
                Unload(_rightProject);
        }

        /// <summary>
        /// Adds the handlers to the control and, recursively, to each child it holds at this
        /// moment. Controls added later get no handlers. The key-down handlers check Focused, so
        /// only the focused control in the tree acts on a key.
        /// </summary>
        private static void AttachKeyboardEvents(Control control, KeyEventHandler handler, MouseEventHandler mouseHandler)
        {
            Debug.Assert(control != null);

            control.KeyDown += handler;
            control.MouseClick += mouseHandler;

            foreach (Control subControl in control.Controls)
            {
                AttachKeyboardEvents(subControl, handler, mouseHandler);
            }
        }

        /// <summary>
        /// Undoes AttachKeyboardEvents. It must get the same delegates and walk the same control
        /// tree, or handlers stay attached to some children.
        /// </summary>
        private static void DetachKeyboardEvents(Control control, KeyEventHandler handler, MouseEventHandler mouseHandler)
        {
            Debug.Assert(control != null);

            control.KeyDown -= handler;
            control.MouseClick -= mouseHandler;

            foreach (Control subControl in control.Controls)
            {
                DetachKeyboardEvents(subControl, handler, mouseHandler);
            }
        }

        #endregion


        private void OnViewClosing(object sender, ViewCancelEventArgs e)
        {
            // Cancel is offered in the commit prompt. Choosing Cancel, or an error during commit,
            // keeps the view open.
            e.Cancel = !MaybeCommitChanges(true);
        }

        /// <summary>
        /// Tree keys: Return or Right opens the selected pair, Space accepts a block, Ctrl+Space
        /// accepts a single change, and Down or Up move between differences. e.Handled is set only
        /// when an action ran, so other keys reach the control.
        /// </summary>
        private void OnKeyDownProjectView(object sender, KeyEventArgs e)
        {
            if (sender is Control && ((Control)sender).Focused && _currentProjectDiffViewer != null)
            {
                if (e.KeyData == Keys.Return || e.KeyData == Keys.Right)
                {
                    TryForwardToObject();
                    e.Handled = true;
                }
                else if (e.KeyData == Keys.Space)
                {
                    if (_currentProjectDiffViewer.CanAcceptBlock)
                    {
                        _currentProjectDiffViewer.AcceptBlock();

                        // Accepting in the tree may change the state of the pair shown in Panel2,
                        // so that viewer is refreshed from the tree.
                        UpdateObjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == (Keys.Space | Keys.Control))
                {
                    if (_currentProjectDiffViewer.CanAcceptSingle)
                    {
                        _currentProjectDiffViewer.AcceptSingle();

                        UpdateObjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == Keys.Down)
                {
                    if (_currentProjectDiffViewer.CanNextDiff)
                    {
                        _currentProjectDiffViewer.NextDiff();

                        // Moving does not change the displayed pair. Its accept state is still
                        // re-read from the tree.
                        UpdateObjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == Keys.Up)
                {
                    if (_currentProjectDiffViewer.CanPreviousDiff)
                    {
                        _currentProjectDiffViewer.PreviousDiff();

                        UpdateObjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the tree which pair its current selection points to, with the tree's accept state
        /// for it. When the tree names no target, Panel2 keeps its current viewer.
        /// </summary>
        private void TryForwardToObject()
        {
            int nSourceProjectHandle;
            Guid sourceObjectGuid;
            int nDestProjectHandle;
            Guid destObjectGuid;
            AcceptState acceptState;

            if (_currentProjectDiffViewer.GetForwardToObjectTarget(out nSourceProjectHandle, out sourceObjectGuid, out nDestProjectHandle, out destObjectGuid, out acceptState))
            {
                DisplayTwoObjects(sourceObjectGuid, destObjectGuid, acceptState);
            }
        }

        /// <summary>
        /// Object keys: Back or Left return focus to the tree, and are marked handled even when
        /// there is no tree. Space and Ctrl+Space accept and then push the state to the tree. Up
        /// and Down only move inside the object, so the tree is not touched.
        /// </summary>
        private void OnKeyDownObjectView(object sender, KeyEventArgs e)
        {
            if (sender is Control && ((Control)sender).Focused && _currentObjectDiffViewer != null)
            {
                if (e.KeyData == Keys.Back || e.KeyData == Keys.Left)
                {
                    if (_currentProjectDiffViewer != null)
                    {
                        _currentProjectDiffViewer.EmbeddedControl.Focus();
                    }
                    e.Handled = true;
                }
                else if (e.KeyData == Keys.Space)
                {
                    if (_currentObjectDiffViewer.CanAcceptBlock)
                    {
                        _currentObjectDiffViewer.AcceptBlock();

                        UpdateProjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == (Keys.Space | Keys.Control))
                {
                    if (_currentObjectDiffViewer.CanAcceptSingle)
                    {
                        _currentObjectDiffViewer.AcceptSingle();

                        UpdateProjectViewerAcceptState();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == Keys.Down)
                {
                    if (_currentObjectDiffViewer.CanNextDiff)
                    {
                        _currentObjectDiffViewer.NextDiff();

                        e.Handled = true;
                    }
                }
                else if (e.KeyData == Keys.Up)
                {
                    if (_currentObjectDiffViewer.CanPreviousDiff)
                    {
                        _currentObjectDiffViewer.PreviousDiff();

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the object's state to the tree. A dirty object viewer marks the pair Accepted in
        /// the tree, and a clean one marks it Rejected. The guard checks only the object viewer, so
        /// it assumes a tree is installed.
        /// </summary>
        private void UpdateProjectViewerAcceptState()
        {
            if (_currentObjectDiffViewer == null)
            {
                return;
            }

            _currentProjectDiffViewer.SetAcceptState(
                _leftObjectGuid,
                _rightObjectGuid,
                _currentObjectDiffViewer.IsDirty() ? AcceptState.Accepted : AcceptState.Rejected);
        }

        /// <summary>
        /// Copies the tree's state to the object viewer. The tree's state is masked to the bits of
        /// AcceptState.Accepted, dropping any other flag bits, and the result is applied to every
        /// change in the object viewer.
        /// </summary>
        private void UpdateObjectViewerAcceptState()
        {
            if (_currentObjectDiffViewer == null)
            {
                return;
            }

            AcceptState state = _currentProjectDiffViewer.GetAcceptState(_leftObjectGuid, _rightObjectGuid);

            _currentObjectDiffViewer.SetAllAcceptStates((AcceptState)((byte)state & (byte)AcceptState.Accepted));
        }

        public ICompareProject CreateCompareProject(int nProjectHandle, string stLabel, bool bCloseProject, bool bDeleteProject)
        {
            // The close and delete flags stored here are what Unload reads later.
            return new CompareProjectImpl(nProjectHandle, stLabel, bCloseProject, bDeleteProject);
        }

        /// <summary>
        /// Creates an options object, to be filled in by the application and
        /// passed to the Display functions, see <see cref="IProjectDiffOptions"/>
        /// </summary>
        /// <returns></returns>
        public IProjectDiffOptions CreateProjectDiffOptions()
        {
            return new ProjectDiffOptions();
        }

        /// <summary>
        /// Displays two projects for comparison
        /// </summary>
        /// <param name="leftProject">project on the left, simulates the original project</param>
        /// <param name="rightProject">project on the right, the new project</param>
        /// <param name="options">options for this compare</param>
        public void DisplayTwoProjects(ICompareProject leftProject, ICompareProject rightProject, IProjectDiffOptions options)
        {
            if (leftProject == null)
            {
                throw new ArgumentNullException("leftProject");
            }

            if (rightProject == null)
            {
                throw new ArgumentNullException("rightProject");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // The new tree is installed first. If the user cancels the commit prompt for the
            // previous comparison, SetProjectDiffViewer returns false and nothing else changes,
            // including the old projects and subscriptions.
            ProjectDiffView projView = new ProjectDiffView();
            projView.Initialize(leftProject, rightProject, options);
            if (!SetProjectDiffViewer(projView))
                return;

            // Transaction handlers move from the old projects to the new ones. This must run while
            // the fields still hold the old projects.
            UnsubscribeFromProjectStructures();

            // An old project is unloaded only when the new one has a different handle, so
            // redisplaying the same project does not close or delete it.
            if (_leftProject != null && _leftProject.ProjectHandle != leftProject.ProjectHandle)
                Unload(_leftProject);

            if (_rightProject != null && _rightProject.ProjectHandle != rightProject.ProjectHandle)
                Unload(_rightProject);

            _leftProject = leftProject;
            _rightProject = rightProject;

            SubscribeToProjectStructures();

            // No object pair is shown for the new projects yet.
            _leftObjectGuid = Guid.Empty;
            _rightObjectGuid = Guid.Empty;

            _options = options;

            // Projects count as equal when the tree reports zero additions, deletions and changes.
            if (_options.ShowProjectsAreEqualMessage && projView.AdditionsCount == 0 && projView.DeletionsCount == 0 && projView.ChangesCount == 0)
            {
                // The richer overload also gets a message key and both projects. Otherwise the
                // plain information message is used.
                IMessageService3 msgService3 = SystemInstances.Engine.MessageService as IMessageService3;
                if (msgService3 != null)
                {
                    msgService3.Information(Resources.TwoProjectsAreEqual, "TwoProjectsAreEqual", _leftProject, rightProject);
                }
                else
                {
                    SystemInstances.Engine.MessageService.Information(Resources.TwoProjectsAreEqual);
                }
            }

            // Automatically move to the first changed item once the application is idle
            Application.Idle += this.ApplicationIdle;
        }

        /// <summary>
        /// Moves to the first difference and shows it in the object diff viewer
        /// </summary>
        private void ApplicationIdle(object sender, EventArgs e)
        {
            // run this method only once
            Application.Idle -= this.ApplicationIdle;

            // Runs once after DisplayTwoProjects. If there is a difference, the tree moves to the
            // first one and that pair opens in Panel2, as if Return had been pressed.
            if (this._currentProjectDiffViewer != null && this._currentProjectDiffViewer.CanNextDiff)
            {
                this._currentProjectDiffViewer.NextDiff();

                // show compared content in diff editor panel.
                this.TryForwardToObject();
            }
        }

        /// <summary>
        /// Transaction events are reached only through IObjectManager8 and IProjectStructure4. With
        /// an older object manager, nothing is subscribed and the flag stays false. Negative
        /// handles are skipped.
        /// </summary>
        private void SubscribeToProjectStructures()
        {
            IObjectManager8 modernObjectMgr = SystemInstances.ObjectMgr as IObjectManager8;
            if (modernObjectMgr == null)
                return;

            if (_leftProject != null && _leftProject.ProjectHandle >= 0)
            {
                IProjectStructure4 projStruct = modernObjectMgr.GetProjectStructure(_leftProject.ProjectHandle) as IProjectStructure4;
                if (projStruct != null)
                {
                    projStruct.TransactionCompleted += new EventHandler<PSChangedEventArgs>(PSTransactionCompleted);
                    projStruct.TransactionAborted += new EventHandler<PSAbortEventArgs>(PSTransactionAborted);
                }
            }

            if (_rightProject != null && _rightProject.ProjectHandle >= 0)
            {
                IProjectStructure4 projStruct = modernObjectMgr.GetProjectStructure(_rightProject.ProjectHandle) as IProjectStructure4;
                if (projStruct != null)
                {
                    projStruct.TransactionCompleted += new EventHandler<PSChangedEventArgs>(PSTransactionCompleted);
                    projStruct.TransactionAborted += new EventHandler<PSAbortEventArgs>(PSTransactionAborted);
                }
            }

            // Set even when neither project structure supports IProjectStructure4.
            _bProjectStructureSubscribed = true;
        }

        /// <summary>
        /// Either end of a transaction re-arms the one-message-per-transaction guard.
        /// </summary>
        private void PSTransactionAborted(object sender, PSAbortEventArgs e)
        {
            _bHadCancelledActionDuringTransaction = false;
        }

        private void PSTransactionCompleted(object sender, PSChangedEventArgs e)
        {
            _bHadCancelledActionDuringTransaction = false;
        }

        private void UnsubscribeFromProjectStructures()
        {
            // Cleared first, so the guard is off even when the method returns early below.
            _bProjectStructureSubscribed = false;

            IObjectManager8 modernObjectMgr = SystemInstances.ObjectMgr as IObjectManager8;
            if (modernObjectMgr == null)
                return;

            // ExistsProject keeps a project that has already been closed from being queried for
            // its structure.
            if (_leftProject != null && _leftProject.ProjectHandle >= 0 && modernObjectMgr.ExistsProject(_leftProject.ProjectHandle))
            {
                IProjectStructure4 projStruct = modernObjectMgr.GetProjectStructure(_leftProject.ProjectHandle) as IProjectStructure4;
                if (projStruct != null)
                {
                    projStruct.TransactionCompleted -= new EventHandler<PSChangedEventArgs>(PSTransactionCompleted);
                    projStruct.TransactionAborted -= new EventHandler<PSAbortEventArgs>(PSTransactionAborted);
                }
            }

            if (_rightProject != null && _rightProject.ProjectHandle >= 0 && modernObjectMgr.ExistsProject(_rightProject.ProjectHandle))
            {
                IProjectStructure4 projStruct = modernObjectMgr.GetProjectStructure(_rightProject.ProjectHandle) as IProjectStructure4;
                if (projStruct != null)
                {
                    projStruct.TransactionCompleted -= new EventHandler<PSChangedEventArgs>(PSTransactionCompleted);
                    projStruct.TransactionAborted -= new EventHandler<PSAbortEventArgs>(PSTransactionAborted);
                }
            }
        }

        /// <summary>
        /// A newly built viewer starts fully accepted when the tree reports the pair as Accepted. A
        /// cached viewer keeps its own states. For example, with the tree at Accepted, the first
        /// visit accepts everything and a later visit leaves the viewer as the user left it.
        /// </summary>
        private void DisplayTwoObjects(Guid leftObjectGuid, Guid rightObjectGuid, AcceptState state)
        {
            GetOrCreateViewer(leftObjectGuid, rightObjectGuid, out var viewer, out var bCached);

            bool bAcceptAll = !bCached && state == AcceptState.Accepted;

            SetObjectDiffViewer(viewer, bCached, bAcceptAll);

            // Stored after the viewer is installed. The sync methods and the whole-object menu
            // items read these GUIDs.
            _leftObjectGuid = leftObjectGuid;
            _rightObjectGuid = rightObjectGuid;
        }

        /// <summary>
        /// Looks up the pair in the cache. On a miss, the failure callback is asked first and only
        /// then is a real viewer built. Any exception thrown on the way becomes an
        /// ExceptionDiffViewer.
        /// </summary>
        private void GetOrCreateViewer(Guid leftObjectGuid, Guid rightObjectGuid, out IEmbeddedDiffViewer2 viewer, out bool bCached)
        {
            bCached = _cachedDiffViewers.TryGetValue(Tuple.Create(leftObjectGuid, rightObjectGuid), out viewer);

            if (!bCached)
            {
                try
                {
                    IEnumerable<Exception> markAsFailureExceptions = CheckMarkAsFailureCallback(leftObjectGuid, rightObjectGuid);

                    if (markAsFailureExceptions != null && markAsFailureExceptions.Any())
                    {
                        viewer = new ExceptionDiffViewer(markAsFailureExceptions);
                    }
                    else
                    {
                        viewer = CheckAndCreateDiffViewer(leftObjectGuid, rightObjectGuid);
                    }
                }
                catch (Exception ex)
                {
                    viewer = new ExceptionDiffViewer(new[] { ex });
                }

                Debug.Assert(viewer != null, "Viewer is null!");

                // Failures are reported to the tree, which must already be installed. Every
                // result, failures included, is cached, so the checks run only once per pair.
                if (viewer is ExceptionDiffViewer)
                {
                    _currentProjectDiffViewer.MarkAsFailure(leftObjectGuid, rightObjectGuid, ((ExceptionDiffViewer)viewer).Exceptions);
                }

                _cachedDiffViewers.Add(Tuple.Create(leftObjectGuid, rightObjectGuid), viewer);
            }
        }

        /// <summary>
        /// Returns null when no callback is set. GetOrCreateViewer also treats an empty sequence
        /// from the callback as no failure.
        /// </summary>
        private IEnumerable<Exception> CheckMarkAsFailureCallback(Guid leftObjectGuid, Guid rightObjectGuid)
        {
            if (_options.MarkAsFailureCallback != null)
            {
                return _options.MarkAsFailureCallback(leftObjectGuid, rightObjectGuid);
            }
            return null;
        }

        /// <summary>
        /// Needs IEngine2 for the access checks. A missing view permission on either side is
        /// returned as an exception viewer rather than thrown. An empty left GUID means the object
        /// was added, an empty right GUID means it was removed, and otherwise both sides exist.
        /// </summary>
        private IEmbeddedDiffViewer2 CheckAndCreateDiffViewer(Guid leftObjectGuid, Guid rightObjectGuid)
        {
            if (!(SystemInstances.Engine is IEngine2))
                throw new InvalidOperationException("This operation requires at least IEngine2");

            Exception exception = ((IEngine2)SystemInstances.Engine).CheckObjectAccess(_leftProject.ProjectHandle, leftObjectGuid, ObjectPermissionKind.View);
            if (exception != null)
            {
                return new ExceptionDiffViewer(new Exception[] { exception });
            }

            exception = ((IEngine2)SystemInstances.Engine).CheckObjectAccess(_rightProject.ProjectHandle, rightObjectGuid, ObjectPermissionKind.View);
            if (exception != null)
            {
                return new ExceptionDiffViewer(new Exception[] { exception });
            }

            if (leftObjectGuid == Guid.Empty) // Added Object
            {
                // The last argument is true for an added object, which lives only in the right
                // project. The viewer's AcceptStateChanged is forwarded so the tree follows.
                AddedOrRemovedObjectDiffViewer addedOrRemovedView = new AddedOrRemovedObjectDiffViewer(
                    this._leftProject.ProjectHandle,
                    this._rightProject.ProjectHandle,
                    rightObjectGuid,
                    true);

                addedOrRemovedView.AcceptStateChanged += this.AcceptStateChanged;

                return addedOrRemovedView;
            }
            else if (rightObjectGuid == Guid.Empty) // Removed Object
            {
                // Same viewer type with false, for an object that exists only in the left project.
                AddedOrRemovedObjectDiffViewer addedOrRemovedView = new AddedOrRemovedObjectDiffViewer(
                    this._leftProject.ProjectHandle,
                    this._rightProject.ProjectHandle,
                    leftObjectGuid,
                    false);

                addedOrRemovedView.AcceptStateChanged += this.AcceptStateChanged;

                return addedOrRemovedView;
            }
            else // Changed/Unchanged object
            {
                IMetaObjectStub leftStub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._leftProject.ProjectHandle, leftObjectGuid);
                IMetaObjectStub rightStub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._rightProject.ProjectHandle, rightObjectGuid);

                // Both sides must have the same object type and embedded type arrays of equal
                // length that match element by element in order. For example, [A, B] against [B,
                // A] fails. If either array is null, the objects count as different types. A
                // mismatch throws, and GetOrCreateViewer turns that into an exception viewer.
                bool bSameObjectType = leftStub.ObjectType == rightStub.ObjectType &&
                    leftStub.EmbeddedObjectTypes != null &&
                    rightStub.EmbeddedObjectTypes != null &&
                    leftStub.EmbeddedObjectTypes.Length == rightStub.EmbeddedObjectTypes.Length;

                if (bSameObjectType && leftStub.EmbeddedObjectTypes != null)
                {
                    for (int nCnt = 0; nCnt < leftStub.EmbeddedObjectTypes.Length; nCnt++)
                    {
                        if (leftStub.EmbeddedObjectTypes[nCnt] != rightStub.EmbeddedObjectTypes[nCnt])
                        {
                            bSameObjectType = false;
                            break;
                        }
                    }
                }

                if (!bSameObjectType)
                    throw new InvalidOperationException(Resources.CannotCompareDifferentObjectTypes);

                // Collects plug-in GUIDs of factories that accept the left object's type,
                // excluding GenericDiffViewFactory. Each factory is instantiated only for this
                // test. Factories that fail to load are skipped.
                LList<Guid> specificDiffViewFactories = new LList<Guid>(); // "Specific" means: not the generic/default one!
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEmbeddedDiffViewerFactory).FullName, null))
                {
                    try
                    {
                        IEmbeddedDiffViewerFactory factory = (IEmbeddedDiffViewerFactory)ComponentManager.Singleton.CreateInstance(guid);
                        Debug.Assert(factory != null);

                        if (factory.AcceptsObjectType(leftStub.ObjectType, leftStub.EmbeddedObjectTypes) && !(factory is GenericDiffViewFactory))
                        {
                            specificDiffViewFactories.Add(guid);
                        }
                    }
                    catch { }
                }

                // Selectors run in the order they were loaded, and each sees the list as the
                // previous one left it.
                foreach (ICustomizedEmbeddedDiffViewerFactorySelector customizer in _customizedEmbeddedDiffViewerFactorySelectors)
                {
                    customizer.EditEmbeddedDiffViewerFactoryList(specificDiffViewFactories, leftStub.ObjectType, leftStub.EmbeddedObjectTypes);
                }

                IEmbeddedDiffViewerFactory diffFactory;
                // The first entry wins. With no entries left, the generic factory is used.
                if (specificDiffViewFactories.Count == 0)
                {
                    diffFactory = new GenericDiffViewFactory();
                }
                else
                {
                    diffFactory = (IEmbeddedDiffViewerFactory)ComponentManager.Singleton.CreateInstance(specificDiffViewFactories[0]);
                }

                var viewer = diffFactory.Create(
                    _leftProject.ProjectHandle,
                    leftObjectGuid,
                    _rightProject.ProjectHandle,
                    rightObjectGuid,
                    _options.IgnoreWhitespace,
                    _options.IgnoreComments,
                    _options.IgnoreProperties,
                    "left",
                    "right");

                // Viewers without IEmbeddedDiffViewer2 are wrapped. The wrapper's
                // AcceptStateChanged feeds the tree. Wrapped viewers get the toggle item instead
                // of the accept or reject items in the context menu.
                IEmbeddedDiffViewer2 viewer2 = viewer as IEmbeddedDiffViewer2;
                if (viewer2 == null)
                {
                    EmbeddedDiffViewerWrapper wrapper = new EmbeddedDiffViewerWrapper(
                        viewer,
                        this._leftProject.ProjectHandle,
                        leftObjectGuid,
                        this._rightProject.ProjectHandle,
                        rightObjectGuid);

                    wrapper.AcceptStateChanged += AcceptStateChanged;

                    viewer2 = wrapper;
                }

                // Graphical mode is preferred when supported, otherwise Text, each combined with
                // All. The mode is set only when the viewer is not already in it. A viewer
                // supporting neither keeps its initial mode.
                if (viewer2.SupportedDisplayModes.HasFlag(DiffDisplayMode.Graphical))
                {
                    if (viewer2.CurrentDisplayMode != DiffDisplayMode.Graphical)
                    {
                        viewer2.SetDisplayMode(DiffDisplayMode.Graphical | DiffDisplayMode.All);
                    }
                }
                else if (viewer2.SupportedDisplayModes.HasFlag(DiffDisplayMode.Text))
                {
                    if (viewer2.CurrentDisplayMode != DiffDisplayMode.Text)
                    {
                        viewer2.SetDisplayMode(DiffDisplayMode.Text | DiffDisplayMode.All);
                    }
                }

                return viewer2;
            }
        }

        /// <summary>
        /// Raised by added, removed and wrapped viewers, and copied to the tree.
        /// </summary>
        private void AcceptStateChanged(object sender, EventArgs eventArgs)
        {
            UpdateProjectViewerAcceptState();
        }

        /// <summary>
        /// Returns true if any project or any object is dirty
        /// </summary>
        public bool IsDirty()
        {
            // Any cached viewer counts, not only the one shown. Changes left behind in an object
            // the user navigated away from still trigger the commit prompt.
            if (_currentProjectDiffViewer != null && _currentProjectDiffViewer.IsDirty())
                return true;

            return _cachedDiffViewers.Values.Any(dv => dv.IsDirty());
        }

        private void Unload(ICompareProject compareProject)
        {
            // A null project, or a handle the engine no longer knows, is skipped.
            if (compareProject == null)
                return;

            try
            {
                _bDuringUnload = true;

                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(compareProject.ProjectHandle);
                if (project == null)
                    return;

                // The project is closed before its file is deleted, so the file is no longer held
                // by an open project. Any failure is swallowed.
                if (compareProject.CloseProject)
                {
                    project.Close();
                }

                if (compareProject.DeleteProject)
                {
                    File.Delete(project.Path);
                }
            }
            catch
            {
                // ignore, we do hereby swallow the exception
            }
            finally
            {
                // Reset in finally, so later ProjectClosed events are handled again even after an
                // error.
                _bDuringUnload = false;
            }
        }

        /// <summary>
        /// Returns false only when the user cancels the commit prompt for the previous tree, which
        /// then stays in place. Setting the same instance again is a no-op that returns true.
        /// </summary>
        private bool SetProjectDiffViewer(ProjectDiffView projectDiffViewer)
        {
            if (_currentProjectDiffViewer == projectDiffViewer)
                return true;

            try
            {
                // The cursor and layout are restored in finally, also on the early false return.
                Cursor = Cursors.WaitCursor;
                SuspendLayout();

                if (_currentProjectDiffViewer != null)
                {
                    if (!MaybeCommitChanges(true))
                        return false;

                    // The selection is saved before the old tree goes away and is restored on the
                    // new one below.
                    _selectedObjectGuid = _currentProjectDiffViewer.SelectedObjectGuid;

                    _currentProjectDiffViewer.TreeClick -= new EventHandler(OnProjectDiffViewTreeClick);
                    DetachKeyboardEvents(
                        _currentProjectDiffViewer.EmbeddedControl,
                        OnKeyDownProjectView,
                        MouseClickProjectHandler);
                    // Trees are not cached like object viewers. The old control is removed and
                    // disposed.
                    _splitContainer.Panel1.Controls.Clear();

                    if(_currentProjectDiffViewer.EmbeddedControl != null)
                    {
                        _currentProjectDiffViewer.EmbeddedControl.Dispose();
                    }

                    _currentProjectDiffViewer = null;
                }

                if (projectDiffViewer != null)
                {
                    projectDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;
                    _splitContainer.Panel1.Controls.Add(projectDiffViewer.EmbeddedControl);

                    _currentProjectDiffViewer = projectDiffViewer;
                    // The tree is always in Text mode. UpdateContents fills it before the
                    // selection is restored.
                    _currentProjectDiffViewer.SetDisplayMode(DiffDisplayMode.Text);
                    _currentProjectDiffViewer.UpdateContents(true);

                    AttachKeyboardEvents(
                        _currentProjectDiffViewer.EmbeddedControl,
                        OnKeyDownProjectView,
                        MouseClickProjectHandler);
                    _currentProjectDiffViewer.EmbeddedControl.Focus();

                    _currentProjectDiffViewer.SelectedObjectGuid = _selectedObjectGuid;
                    // TreeClick is attached only after the saved selection is set, so restoring
                    // the selection cannot open an object through this handler.
                    _currentProjectDiffViewer.TreeClick += new EventHandler(OnProjectDiffViewTreeClick);
                }

                return true;
            }
            finally
            {
                ResumeLayout();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Object controls stay in Panel2 after use, because the cache keeps them. An outgoing
        /// viewer only loses its handlers. A control is added once and later brought to index 0,
        /// which, with Dock Fill, makes it the visible one.
        /// </summary>
        private void SetObjectDiffViewer(IEmbeddedDiffViewer2 objectDiffViewer, bool bCached, bool bAcceptAll)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                // This early return still resets the cursor through finally.
                if (_currentObjectDiffViewer == objectDiffViewer)
                    return;

                if (_currentObjectDiffViewer != null)
                {
                    DetachKeyboardEvents(
                        _currentObjectDiffViewer.EmbeddedControl,
                        OnKeyDownObjectView,
                        MouseClickObjectHandler);

                    _currentObjectDiffViewer = null;
                }

                if (objectDiffViewer != null)
                {
                    objectDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;

                    if (!bCached)
                    {
                        _splitContainer.Panel2.Controls.Add(objectDiffViewer.EmbeddedControl);
                    }

                    _splitContainer.Panel2.Controls.SetChildIndex(objectDiffViewer.EmbeddedControl, 0);

                    _currentObjectDiffViewer = objectDiffViewer;
                    // Contents are loaded only on the first display. Accept-all runs after that,
                    // so the changes exist when they are accepted.
                    if (!bCached)
                    {
                        objectDiffViewer.UpdateContents(true);
                    }
                    AttachKeyboardEvents(
                        _currentObjectDiffViewer.EmbeddedControl,
                        OnKeyDownObjectView,
                        MouseClickObjectHandler);
                    _currentObjectDiffViewer.EmbeddedControl.Focus();

                    if (bAcceptAll && !bCached)
                    {
                        AcceptAllChanges(objectDiffViewer);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void OnProjectDiffViewTreeClick(object sender, EventArgs e)
        {
            // A tree click acts like Return: it opens the selected pair.
            TryForwardToObject();
        }

        private bool MaybeCommitChanges(bool allowCancel)
        {
            try
            {
                // When nothing is dirty, or a project close is in progress, the prompt is skipped
                // and the view finishes without committing.
                if (IsDirty() && !_duringClose)
                {
                    PromptChoice choice = allowCancel ? PromptChoice.YesNoCancel : PromptChoice.YesNo;

                    // Both Yes and No finish every viewer, with Yes applying the accepted changes.
                    // Cancel, or any other answer, returns false without finishing.
                    switch (SystemInstances.Engine.MessageService.Prompt(Resources.PromptCommitChanges, choice, PromptResult.Yes))
                    {
                        case PromptResult.Yes: FinishAll(true); return true;
                        case PromptResult.No: FinishAll(false); return true;
                        case PromptResult.Cancel:
                        default: return false;
                    }
                }
                else
                {
                    FinishAll(false);
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Errors are shown and reported as false. Through OnViewClosing, that keeps the
                // view open.
                SystemInstances.Engine.MessageService.Error(exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Finishes the textdiff. 
        /// </summary>
        /// <param name="bCommit">if true the compare result will be applied to one of the compared project</param>
        public void Finish(bool bCommit)
        {
            FinishAll(bCommit);
        }

        private void FinishAll(bool bCommit)
        {
            try
            {
                // ViewClosing is removed first, so a close that follows finishing does not prompt
                // again. FinishAll can itself be running from OnViewClosing.
                if (SystemInstances.Engine.Frame is IFrame4)
                {
                    ((IFrame4)SystemInstances.Engine.Frame).ViewClosing -= new ViewCancelEventHandler(OnViewClosing);
                }

                // collect the left object guids of all finished object viewers
                var objGuidsSet = new Set<Guid>();
                // Set only when committing, so the veto handlers let the commit's own changes
                // through. The finally resets it even on an exception.
                _bDuringAccept = bCommit;
                foreach (var pair in _cachedDiffViewers)
                {
                    pair.Value.Finish(bCommit);
                    // The left GUID of each cached pair is collected. An added object contributes
                    // Guid.Empty.
                    objGuidsSet.Add(pair.Key.Item1);
                }

                // The tree gets a predicate telling whether a left GUID had its own object viewer
                // finished. For example, cached pairs (A, A2) and (Empty, N) give the set {A,
                // Empty}.
                this._currentProjectDiffViewer.Finish(bCommit, objGuidsSet.Contains);
            }
            finally
            {
                _bDuringAccept = false;
            }
        }

        public bool CommitChanges(int projectHandle, bool duringProjectClose, bool allowCancel)
        {
            // Only the left project's handle triggers a commit. For example, with left 3 and right
            // 4, a call for handle 4 returns true without prompting.
            if (_leftProject != null && _leftProject.ProjectHandle == projectHandle)
            {
                var bCommitted = MaybeCommitChanges(allowCancel);
                if (bCommitted && duringProjectClose)
                {
                    // Set before closing, so any later MaybeCommitChanges finishes without asking
                    // again.
                    this._duringClose = true;
                    SystemInstances.Engine.Frame.CloseView(this);
                }
                return bCommitted;
            }
            return true;
        }

        public void SetAllAccepted(AcceptState state = AcceptState.Accepted)
        {
            // Sets states in the tree only. Cached object viewers are not updated here.
            _currentProjectDiffViewer.SetAllAcceptStates(state);
        }

        private static void AcceptAllChanges(IEmbeddedDiffViewer2 viewer)
        {
            viewer.SetAllAcceptStates(AcceptState.Accepted);
        }

        private void MouseClickProjectHandler(object sender, MouseEventArgs args)
        {
            if (args.Button != MouseButtons.Right)
                return;

            // The tag records which panel opened the menu. The whole-object handlers use it to
            // pick their target.
            _contextMenuStrip.Tag = _currentProjectDiffViewer;

            bool bCanAccept = _currentProjectDiffViewer.CanAcceptBlock || _currentProjectDiffViewer.CanAcceptSingle;

            _contextMenuAcceptThis.Visible = _contextMenuRejectThis.Visible = false;

            _contextMenuToggleThis.Visible = false;

            // From the tree, the whole-object items act on the tree's current target. Only the
            // item opposite to the current state is shown, and both are hidden when nothing can be
            // accepted.
            _contextMenuAcceptWholeObject.Visible = bCanAccept && _currentProjectDiffViewer.CurrentAcceptState == AcceptState.Rejected;
            _contextMenuRejectWholeObject.Visible = bCanAccept && _currentProjectDiffViewer.CurrentAcceptState != AcceptState.Rejected;

            _contextMenuAcceptProject.Visible = _contextMenuRejectProject.Visible = true;

            _contextMenuStrip.Show((Control)sender, args.Location);
        }

        private void MouseClickObjectHandler(object sender, MouseEventArgs args)
        {
            if (args.Button != MouseButtons.Right)
                return;

            _contextMenuStrip.Tag = _currentObjectDiffViewer;

            bool bCanAccept = _currentObjectDiffViewer.CanAcceptBlock || _currentObjectDiffViewer.CanAcceptSingle;
            // A wrapped viewer gets only the toggle item. Other viewers get accept or reject
            // depending on the current state.
            bool bIsWrapper = _currentObjectDiffViewer is IEmbeddedDiffViewerWrapper;

            _contextMenuAcceptThis.Visible = bCanAccept && !bIsWrapper && _currentObjectDiffViewer.CurrentAcceptState == AcceptState.Rejected;
            _contextMenuRejectThis.Visible = bCanAccept && !bIsWrapper && _currentObjectDiffViewer.CurrentAcceptState != AcceptState.Rejected;

            _contextMenuToggleThis.Visible = bCanAccept && bIsWrapper;

            // The whole-object items are always offered here and act on the pair shown in Panel2.
            _contextMenuAcceptWholeObject.Visible = _contextMenuRejectWholeObject.Visible = true;

            _contextMenuAcceptProject.Visible = _contextMenuRejectProject.Visible = false;

            _contextMenuStrip.Show((Control)sender, args.Location);
        }

        private void ContextMenuAcceptAnyClick(object sender, EventArgs e)
        {
            Debug.Assert(_contextMenuStrip.Tag == _currentObjectDiffViewer);

            // A single change is preferred when both single and block accept are possible. The tag
            // assertion applies only in debug builds.
            if (_currentObjectDiffViewer.CanAcceptSingle)
            {
                _currentObjectDiffViewer.AcceptSingle();
            }
            else
            {
                _currentObjectDiffViewer.AcceptBlock();
            }

            UpdateProjectViewerAcceptState();
        }

        private void ContextMenuAcceptWholeObjectClick(object sender, EventArgs e)
        {
            // Opened from the object panel, the shown pair is updated in both panels. Opened from
            // the tree, the tree's forward target is used instead.
            if (_contextMenuStrip.Tag == _currentObjectDiffViewer)
            {
                if (_currentObjectDiffViewer != null)
                {
                    _currentObjectDiffViewer.SetAllAcceptStates(AcceptState.Accepted);
                }

                _currentProjectDiffViewer.SetAcceptState(
                    _leftObjectGuid,
                    _rightObjectGuid,
                    AcceptState.Accepted);
            }
            else
            {
                int nSourceProjectHandle;
                Guid sourceObjectGuid;
                int nDestProjectHandle;
                Guid destObjectGuid;
                AcceptState acceptState;

                if (_currentProjectDiffViewer.GetForwardToObjectTarget(
                    out nSourceProjectHandle,
                    out sourceObjectGuid,
                    out nDestProjectHandle,
                    out destObjectGuid,
                    out acceptState))
                {
                    // Only an already cached viewer is updated; none is built here. A viewer built
                    // later picks up Accepted through the accept-all rule in DisplayTwoObjects.
                    if (_cachedDiffViewers.TryGetValue(Tuple.Create(sourceObjectGuid, destObjectGuid), out var viewer))
                    {
                        viewer.SetAllAcceptStates(AcceptState.Accepted);
                    }

                    _currentProjectDiffViewer.SetAcceptState(
                        sourceObjectGuid,
                        destObjectGuid,
                        AcceptState.Accepted);
                }
            }
        }

        private void ContextMenuRejectWholeObjectClick(object sender, EventArgs e)
        {
            // Mirrors the accept handler with Rejected, using the same choice of target by tag.
            if (_contextMenuStrip.Tag == _currentObjectDiffViewer)
            {
                if (_currentObjectDiffViewer != null)
                {
                    _currentObjectDiffViewer.SetAllAcceptStates(AcceptState.Rejected);
                }

                _currentProjectDiffViewer.SetAcceptState(
                    _leftObjectGuid,
                    _rightObjectGuid,
                    AcceptState.Rejected);
            }
            else
            {
                int nSourceProjectHandle;
                Guid sourceObjectGuid;
                int nDestProjectHandle;
                Guid destObjectGuid;
                AcceptState acceptState;

                if (_currentProjectDiffViewer.GetForwardToObjectTarget(
                    out nSourceProjectHandle,
                    out sourceObjectGuid,
                    out nDestProjectHandle,
                    out destObjectGuid,
                    out acceptState))
                {
                    // As in the accept handler, only an existing cached viewer is changed.
                    if (_cachedDiffViewers.TryGetValue(Tuple.Create(sourceObjectGuid, destObjectGuid), out var viewer))
                    {
                        viewer.SetAllAcceptStates(AcceptState.Rejected);
                    }

                    _currentProjectDiffViewer.SetAcceptState(
                        sourceObjectGuid,
                        destObjectGuid,
                        AcceptState.Rejected);
                }
            }
        }

        private void ContextMenuAcceptProjectClick(object sender, EventArgs e)
        {
            Debug.Assert(_contextMenuStrip.Tag == _currentProjectDiffViewer);

            // The tree and every cached viewer are set. Pairs not yet opened start accepted on
            // their first display because the tree now reports Accepted.
            _currentProjectDiffViewer.SetAllAcceptStates(AcceptState.Accepted);

            foreach (var diffViewer in _cachedDiffViewers.Values)
            {
                diffViewer.SetAllAcceptStates(AcceptState.Accepted);
            }
        }

        private void ContextMenuRejectProjectClick(object sender, EventArgs e)
        {
            Debug.Assert(_contextMenuStrip.Tag == _currentProjectDiffViewer);

            // Rejecting the project clears the tree and every cached viewer. Pairs opened later
            // start without accept-all.
            _currentProjectDiffViewer.SetAllAcceptStates(AcceptState.Rejected);

            foreach (var diffViewer in _cachedDiffViewers.Values)
            {
                diffViewer.SetAllAcceptStates(AcceptState.Rejected);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container, which owns the context menu, is disposed here. Child
            // controls are left to base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup. Sizes and texts come from the TreeDiffView resources through
        /// ApplyResources. Layout stays suspended until every menu item is added and wired.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TreeDiffView));
            _splitContainer = new SplitContainer();
            _contextMenuStrip = new ContextMenuStrip(components);
            _contextMenuAcceptThis = new ToolStripMenuItem();
            _contextMenuRejectThis = new ToolStripMenuItem();
            _contextMenuToggleThis = new ToolStripMenuItem();
            _contextMenuAcceptWholeObject = new ToolStripMenuItem();
            _contextMenuRejectWholeObject = new ToolStripMenuItem();
            _contextMenuAcceptProject = new ToolStripMenuItem();
            _contextMenuRejectProject = new ToolStripMenuItem();
            ((ISupportInitialize)_splitContainer).BeginInit();
            _splitContainer.SuspendLayout();
            _contextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // _splitContainer
            // 
            resources.ApplyResources(_splitContainer, "_splitContainer");
            _splitContainer.Name = "_splitContainer";
            // 
            // _contextMenuStrip
            // 
            resources.ApplyResources(_contextMenuStrip, "_contextMenuStrip");
            _contextMenuStrip.Items.AddRange(new ToolStripItem[] {
                _contextMenuAcceptThis,
                _contextMenuRejectThis,
                _contextMenuToggleThis,
                _contextMenuAcceptWholeObject,
                _contextMenuRejectWholeObject,
                _contextMenuAcceptProject,
                _contextMenuRejectProject});
            _contextMenuStrip.Name = "_contextMenuStrip";
            // 
            // _contextMenuAcceptThis
            // 
            _contextMenuAcceptThis.Name = "_contextMenuAcceptThis";
            resources.ApplyResources(_contextMenuAcceptThis, "_contextMenuAcceptThis");
            _contextMenuAcceptThis.Click += new EventHandler(ContextMenuAcceptAnyClick);
            // 
            // _contextMenuRejectThis
            // 
            _contextMenuRejectThis.Name = "_contextMenuRejectThis";
            resources.ApplyResources(_contextMenuRejectThis, "_contextMenuRejectThis");
            _contextMenuRejectThis.Click += new EventHandler(ContextMenuAcceptAnyClick);
            // 
            // _contextMenuToggleThis
            // 
            _contextMenuToggleThis.Name = "_contextMenuToggleThis";
            resources.ApplyResources(_contextMenuToggleThis, "_contextMenuToggleThis");
            _contextMenuToggleThis.Click += new EventHandler(ContextMenuAcceptAnyClick);
            // 
            // _contextMenuAcceptWholeObject
            // 
            _contextMenuAcceptWholeObject.Name = "_contextMenuAcceptWholeObject";
            resources.ApplyResources(_contextMenuAcceptWholeObject, "_contextMenuAcceptWholeObject");
            _contextMenuAcceptWholeObject.Click += new EventHandler(ContextMenuAcceptWholeObjectClick);
            // 
            // _contextMenuRejectWholeObject
            // 
            _contextMenuRejectWholeObject.Name = "_contextMenuRejectWholeObject";
            resources.ApplyResources(_contextMenuRejectWholeObject, "_contextMenuRejectWholeObject");
            _contextMenuRejectWholeObject.Click += new EventHandler(ContextMenuRejectWholeObjectClick);
            // 
            // _contextMenuAcceptProject
            // 
            _contextMenuAcceptProject.Name = "_contextMenuAcceptProject";
            resources.ApplyResources(_contextMenuAcceptProject, "_contextMenuAcceptProject");
            _contextMenuAcceptProject.Click += new EventHandler(ContextMenuAcceptProjectClick);
            // 
            // _contextMenuRejectProject
            // 
            _contextMenuRejectProject.Name = "_contextMenuRejectProject";
            resources.ApplyResources(_contextMenuRejectProject, "_contextMenuRejectProject");
            _contextMenuRejectProject.Click += new EventHandler(ContextMenuRejectProjectClick);
            // 
            // TreeDiffView
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_splitContainer);
            Name = "TreeDiffView";
            ((ISupportInitialize)_splitContainer).EndInit();
            _splitContainer.ResumeLayout(false);
            _contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
