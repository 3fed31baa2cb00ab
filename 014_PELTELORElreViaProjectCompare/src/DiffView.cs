/*
 * Hosts one embedded diff viewer at a time: a ProjectDiffView listing the differences between two
 * whole projects, or an object-level viewer built by a plug-in factory for two single objects. The
 * toolbar, tree double-clicks and keyboard shortcuts move between these two levels. Every switch
 * goes through SetEmbeddedDiffViewer, which first calls MaybeCommitChanges so that pending
 * acceptances are committed or discarded. While a viewer is shown, object manager cancel events
 * are used to refuse edits to the compared projects or objects from elsewhere; _bDuringAccept lets
 * this view's own commits through. A 250 ms timer polls the viewer to refresh button states,
 * labels and counts, and replaced or released projects go through Unload, which may close or
 * delete them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using TD.SandBar;

using PELTELOR.ElreVia.ProjectCompare.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
  /// <summary>
  /// Shows the diff view.
  /// </summary>
  [TypeGuid("{77906A48-DDC8-490b-98D5-E1401D86BC2E}")]
  [AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/project_compare.htm")]
  public class DiffView : UserControl, IDiffView, IView, ICloseViewOnClose, IHasCommittableChanges
  {
    /// <summary>
    /// True only between SubscribeToProjectStructures and UnsubscribeFromProjectStructures.
    /// OnObjectModificationRequested uses it to decide whether repeated error messages can be
    /// suppressed.
    /// </summary>
    private bool _bProjectStructureSubscribed;
    /// <summary>
    /// Set after the first refused modification has been reported. The TransactionCompleted and
    /// TransactionAborted handlers clear it again, so only one error message appears per project
    /// transaction.
    /// </summary>
    private bool _bHadCancelledActionDuringTransaction;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Compared projects of the project-level diff. They stay null when the view was opened
    /// directly with DisplayTwoObjects, and that keeps the back button disabled.
    /// </summary>
    private ICompareProject _leftProject;
    private ICompareProject _rightProject;
    /// <summary>
    /// Guid.Empty while the project-level diff is shown. Set by DisplayTwoObjects so
    /// MaybeCancelObjectChange can tell which two objects to protect.
    /// </summary>
    private Guid _leftObjectGuid;
    private Guid _rightObjectGuid;
    private bool _bIgnoreWhitespace;
    private bool _bIgnoreComments;
    private bool _bIgnoreProperties;
    private IEmbeddedDiffViewer _currentEmbeddedDiffViewer;
    private TD.SandBar.ToolBar _toolBar;
    private ButtonItem _backToProjectDiffButton;
    private TD.SandBar.StatusBar statusBar1;
    private StatusBarItem _ignoreWhitespaceItem;
    private StatusBarItem _ignoreCommentsItem;
    private StatusBarItem _ignorePropertiesItem;
    private StatusBarItem _additionsItem;
    private StatusBarItem _deletionsItem;
    private StatusBarItem _changesItem;
    private ButtonItem _opposeChangesButton;
    private ButtonItem _nextDiffButton;
    private ButtonItem _previousDiffButton;
    private ButtonItem _acceptSingleDiffButton;
    private ButtonItem _acceptDiffBlockButton;
    private Panel _hostPanel;
    private ButtonItem _forwardToObjectButton;
    /// <summary>
    /// Tree selection saved when a ProjectDiffView is replaced and restored on the next
    /// ProjectDiffView, so going forward and then back keeps the user's place.
    /// </summary>
    private Guid _selectedObjectGuid;
    /// <summary>
    /// Raised by Unload while it closes a project itself, so OnProjectClosed does not close this
    /// view in response.
    /// </summary>
    private bool _bDuringUnload;
    /// <summary>
    /// Raised only while MaybeCommitChanges runs Finish(true). Both MaybeCancel methods then return
    /// null, so the viewer's own writes into the projects are not refused.
    /// </summary>
    private bool _bDuringAccept;
    private ButtonItem _acceptPropDiffButton;
    private Label _rightLabel;
    /// <summary>
    /// True unless the left project is the engine's primary project; the timer then keeps every
    /// accept button disabled.
    /// </summary>
    private bool _bReadOnly;
    private Label _leftLabel;
    /// <summary>
    /// Set by CommitChanges just before it closes the view during a project close, so the
    /// ViewClosing path does not prompt a second time.
    /// </summary>
    private bool _duringClose;

    /// <summary>
    /// Filled once in the constructor. DisplayTwoObjects lets each selector edit the factory
    /// candidate list in the order they were loaded.
    /// </summary>
    private LList<ICustomizedEmbeddedDiffViewerFactorySelector> _customizedEmbeddedDiffViewerFactorySelectors = new LList<ICustomizedEmbeddedDiffViewerFactorySelector>();

    /// <summary>
    /// Instatiates a DiffView.
    /// </summary>
    public DiffView()
    {
      InitializeComponent();

      // Every registered selector type is instantiated here. A type that fails to create or cast
      // is silently skipped rather than stopping construction.
      foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
        typeof(ICustomizedEmbeddedDiffViewerFactorySelector).FullName, null))
      {
        try
        {
          ICustomizedEmbeddedDiffViewerFactorySelector selector =
            (ICustomizedEmbeddedDiffViewerFactorySelector)ComponentManager.Singleton.CreateInstance(guid);
          _customizedEmbeddedDiffViewerFactorySelectors.Add(selector);
        }
        catch
        {
        }
      }
    }

    #region IView Members

    /// <summary>
    /// Returns this instance.
    /// </summary>
    public Control Control
    {
      get { return this; }
    }

    /// <summary>
    /// Delegates to the embedded diff viewer.
    /// </summary>
    public Control[] Panes
    {
      get
      {
        // Null when no viewer is hosted yet, for example before the first Display call.
        if (_currentEmbeddedDiffViewer == null)
          return null;
        return _currentEmbeddedDiffViewer.Panes;
      }
    }

    /// <summary>
    /// Returns the localized caption of this view.
    /// </summary>
    public string Caption
    {
      get { return Resources.DiffViewCaption; }
    }

    /// <summary>
    /// Returns the localized description of this view.
    /// </summary>
    public string Description
    {
      get { return Resources.DiffViewDescription; }
    }

    /// <summary>
    /// Returns the small icon.
    /// </summary>
    public Icon SmallIcon
    {
      get { return Resources.DiffViewSmallIcon; }
    }

    /// <summary>
    /// Returns the large icon.
    /// </summary>
    public Icon LargeIcon
    {
      // No separate large icon exists; the small one is returned.
      get { return SmallIcon; }
    }

    /// <summary>
    /// No standard commands available.
    /// </summary>
    /// <returns></returns>
    public bool CanExecuteStandardCommand(Guid commandGuid)
    {
      // Returns false for every command guid, so ExecuteStandardCommand is never expected to do
      // anything.
      return false;
    }

    /// <summary>
    /// See: <code>CanExecuteStandardCommand</code>
    /// </summary>
    public void ExecuteStandardCommand(Guid commandGuid)
    {
    }
    #endregion

    #region IViewClassification Members

    /// <summary>
    /// Document area; this is an inherent document window, it will confused if it is docked on the sides.
    /// </summary>
    public DockingPosition DefaultDockingPosition
    {
      get
      {
        return DockingPosition.Document;
      }
    }

    /// <summary>
    /// Always document.
    /// </summary>
    public DockingPosition PossibleDockingPositions
    {
      get
      {
        return DockingPosition.Document;
      }
    }

    #endregion

    #region Lifetime-related

    /// <summary>
    /// Event wiring and layouting.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      // Subscriptions are made on handle creation and mirrored in OnHandleDestroyed. A frame
      // without IFrame4 makes the view unusable, because closing could then not be intercepted to
      // prompt for pending changes.
      if (SystemInstances.Engine.Frame is IFrame4)
      {
        ((IFrame4)SystemInstances.Engine.Frame).ViewClosing += new ViewCancelEventHandler(OnViewClosing);
      }
      else
      {
        throw new ApplicationException("DiffView requires at least IFrame4");
      }

      // These are cancellable "before" events. Each handler asks the MaybeCancel methods whether
      // the change touches what is being compared.
      SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectAdding);
      SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);
      SystemInstances.ObjectMgr.ObjectMoving += new ObjectMovingEventHandler(OnObjectMoving);
      SystemInstances.ObjectMgr.ObjectPropertyModifying += new ObjectPropertyModifyingEventHandler(OnObjectPropertyModifying);
      SystemInstances.ObjectMgr.ObjectRemoving += new ObjectCancelEventHandler(OnObjectRemoving);
      SystemInstances.ObjectMgr.ObjectRenaming += new ObjectRenamingEventHandler(OnObjectRenaming);
      SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);

      // On first handle creation the projects are usually still null, so this only marks the view
      // as subscribed; DisplayTwoProjects subscribes again once projects are set.
      SubscribeToProjectStructures();

      // The oppose-changes mode starts from the persisted option, which the toggle handler writes
      // back.
      _opposeChangesButton.Checked = OptionsHelper.OpposeChanges;
    }

    /// <summary>
    /// Returns the exception to cancel with instead of throwing, so callers can hand it to
    /// e.Cancel. While the project-level diff is shown, any change in either compared project is
    /// refused, because the diff tree would no longer match the projects.
    /// </summary>
    private Exception MaybeCancelStructuralChange(int nProjectHandle)
    {
      if (_bDuringAccept)
        return null;

      if (_currentEmbeddedDiffViewer is ProjectDiffView)
      {
        if ((_leftProject != null && _leftProject.ProjectHandle == nProjectHandle) ||
          (_rightProject != null && _rightProject.ProjectHandle == nProjectHandle))
        {
          return new ApplicationException(Resources.ActionCannotTakePlace);
        }
      }

      return null;
    }

    /// <summary>
    /// Object-level counterpart. While an object viewer is shown, a change is refused only when
    /// both the project handle and the guid match one of the two displayed objects; other objects
    /// in the same projects stay editable.
    /// </summary>
    private Exception MaybeCancelObjectChange(int nProjectHandle, Guid objectGuid)
    {
      if (_bDuringAccept)
        return null;

      if (!(_currentEmbeddedDiffViewer is ProjectDiffView))
      {
        if ((_leftProject != null && _leftProject.ProjectHandle == nProjectHandle && _leftObjectGuid == objectGuid) ||
          (_rightProject != null && _rightProject.ProjectHandle == nProjectHandle && _rightObjectGuid == objectGuid))
        {
          return new ApplicationException(Resources.ActionCannotTakePlace);
        }
      }

      return null;
    }

    /// <summary>
    /// Closing either compared project from elsewhere closes this view. Closes triggered by Unload
    /// are ignored through _bDuringUnload.
    /// </summary>
    private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
    {
      if (_bDuringUnload)
        return;

      if ((_leftProject != null && _leftProject.ProjectHandle == e.ProjectHandle) ||
        (_rightProject != null && _rightProject.ProjectHandle == e.ProjectHandle))
      {
        SystemInstances.Engine.Frame.CloseView(this);
      }
    }

    /// <summary>
    /// Renames, property changes, moves and additions are checked only against the project-level
    /// rule.
    /// </summary>
    private void OnObjectRenaming(object sender, ObjectRenamingEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);
    }

    /// <summary>
    /// Removals run both checks, so an object shown in an object viewer is protected as well as the
    /// project tree. Each refusal is passed to e.Cancel.
    /// </summary>
    private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);

      exception = MaybeCancelObjectChange(e.ProjectHandle, e.ObjectGuid);
      if (exception != null)
        e.Cancel(exception);
    }

    private void OnObjectPropertyModifying(object sender, ObjectPropertyCancelEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);
    }

    private void OnObjectMoving(object sender, ObjectMovingEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);
    }

    /// <summary>
    /// Both rules are applied, as for removals, before the error reporting below.
    /// </summary>
    private void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);

      exception = MaybeCancelObjectChange(e.ProjectHandle, e.ObjectGuid);
      if (exception != null)
        e.Cancel(exception);

      // e.Exception is set when this or another handler has cancelled the request. While
      // subscribed, only the first refusal in a transaction is shown: five refused modifications
      // in one transaction produce one message. Without the subscription, every refusal is
      // reported.
      if (e.Exception != null)
      {
        // Not wanting to get this message at every instruction
        if (_bProjectStructureSubscribed && _bHadCancelledActionDuringTransaction)
          return;

        SystemInstances.Engine.MessageService.Error(e.Exception.Message);
        _bHadCancelledActionDuringTransaction = true;
      }
    }

    private void OnObjectAdding(object sender, ObjectAddingEventArgs e)
    {
      Exception exception = MaybeCancelStructuralChange(e.ProjectHandle);
      if (exception != null)
        e.Cancel(exception);
    }

    /// <summary>
    /// Event unwiring.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnHandleDestroyed(EventArgs e)
    {
      // Unwires everything wired in OnHandleCreated, then releases both projects. Unload closes or
      // deletes them only if their ICompareProject asked for it.
      base.OnHandleDestroyed(e);

      if (SystemInstances.Engine.Frame is IFrame4)
      {
        ((IFrame4)SystemInstances.Engine.Frame).ViewClosing -= OnViewClosing;
      }

      SystemInstances.ObjectMgr.ObjectAdding -= OnObjectAdding;
      SystemInstances.ObjectMgr.ObjectModificationRequested -= OnObjectModificationRequested;
      SystemInstances.ObjectMgr.ObjectMoving -= OnObjectMoving;
      SystemInstances.ObjectMgr.ObjectPropertyModifying -= OnObjectPropertyModifying;
      SystemInstances.ObjectMgr.ObjectRemoving -= OnObjectRemoving;
      SystemInstances.ObjectMgr.ObjectRenaming -= OnObjectRenaming;
      SystemInstances.ObjectMgr.ProjectClosed -= OnProjectClosed;

      UnsubscribeFromProjectStructures();

      if (_leftProject != null)
        Unload(_leftProject);

      if (_rightProject != null)
        Unload(_rightProject);
    }

    /// <summary>
    /// Stupid layout magic without UI panel.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // Splits the width between the two captions, using the left label's Left as the margin for
      // all three gaps. With Width 600 and Left 6, each label gets (600 - 18) / 2 = 291; the right
      // label starts at 297 + 6 = 303 and ends at 594, leaving a 6 pixel right margin.
      _leftLabel.Width = (Width - 3 * _leftLabel.Left) / 2;
      _rightLabel.Width = (Width - 3 * _leftLabel.Left) / 2;

      _rightLabel.Left = _leftLabel.Right + _leftLabel.Left;
    }

    /// <summary>
    /// Normally, keyboard events will arrive from the embedded diff viewer (only if focused). But as
    /// soon as one of the captions has the focus, we need to take care about these commands. So we
    /// need to attach key events down the chain.
    /// </summary>
    /// <param name="control"></param>
    private void AttachKeyboardEvents(Control control)
    {
      // Recurses through the whole child tree of the embedded control so shortcuts work whichever
      // inner control is focused.
      System.Diagnostics.Debug.Assert(control != null);
      control.KeyDown += new KeyEventHandler(OnKeyDown);
      foreach (Control childControl in control.Controls)
        AttachKeyboardEvents(childControl);
    }

    /// <summary>
    /// See <code>AttachKeyboardEvents</code>
    /// </summary>
    /// <param name="control"></param>
    private void DetachKeyboardEvents(Control control)
    {
      System.Diagnostics.Debug.Assert(control != null);
      // A newly created delegate with the same target and method compares equal, so this removes
      // the handler that AttachKeyboardEvents added.
      control.KeyDown -= new KeyEventHandler(OnKeyDown);
      foreach (Control childControl in control.Controls)
        DetachKeyboardEvents(childControl);
    }
    #endregion

    private void OnViewClosing(object sender, ViewCancelEventArgs e)
    {
      // Closing is cancelled when the user picks Cancel in the commit prompt or when committing
      // throws.
      e.Cancel = !MaybeCommitChanges(true);
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      // Only the focused control reacts, so a key bubbling through several attached controls is
      // handled once. Each shortcut runs only if the matching button is currently enabled by the
      // timer; otherwise the key is left unhandled.
      if (sender is Control && ((Control)sender).Focused)
      {
        // Backspace goes back to the project diff, Return opens the selected object, Space accepts
        // a block and Ctrl+Space a single difference. Ctrl+Down and Ctrl+Up step through the
        // differences.
        if (e.KeyData == Keys.Back)
        {
          if (_backToProjectDiffButton.Enabled)
          {
            _backToProjectDiffButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
        else if (e.KeyData == Keys.Return)
        {
          if (_forwardToObjectButton.Enabled)
          {
            _forwardToObjectButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
        else if (e.KeyData == Keys.Space)
        {
          if (_acceptDiffBlockButton.Enabled)
          {
            _acceptDiffBlockButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
        else if (e.KeyData == (Keys.Space | Keys.Control))
        {
          if (_acceptSingleDiffButton.Enabled)
          {
            _acceptSingleDiffButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
        else if (e.KeyData == (Keys.Down | Keys.Control))
        {
          if (_nextDiffButton.Enabled)
          {
            _nextDiffButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
        else if (e.KeyData == (Keys.Up | Keys.Control))
        {
          if (_previousDiffButton.Enabled)
          {
            _previousDiffButton_Activate(this, EventArgs.Empty);
            return;
          }
        }
      }
    }

    #region IDiffView Members

    /// <summary>
    /// Factory method for creating an instance of an <code>ICompareProject</code>. If 
    /// <param name="bCloseProject"/> is true, the created ICompareProject will close the
    /// project as soon as it is replaced on one side. If <param name="bDeleteProject"/>
    /// is true, the project behind this ICompareProject will be deleted on the disk as
    /// soon as it is opened.
    /// </summary>
    /// <returns></returns>
    public ICompareProject CreateCompareProject(int nProjectHandle, string stLabel,
      bool bCloseProject, bool bDeleteProject)
    {
      // Only wraps the arguments; the close and delete flags take effect later in Unload.
      return new CompareProjectImpl(nProjectHandle, stLabel, bCloseProject, bDeleteProject);
    }

    /// <summary>
    /// See <code>IDiffView</code>.
    /// </summary>
    public void DisplayTwoProjects(ICompareProject leftProject, ICompareProject rightProject,
      bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
    {
      if (leftProject == null)
        throw new ArgumentNullException("project1");
      if (rightProject == null)
        throw new ArgumentNullException("project2");

      // The new viewer is built and initialised before any state changes, so a refused switch
      // leaves the fields untouched.
      ProjectDiffView viewer = new ProjectDiffView();
      viewer.Initialize(leftProject, rightProject,
        bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);

      // If the user cancels the pending-changes prompt, the current viewer and projects stay and no
      // equality message is shown.
      if (!SetEmbeddedDiffViewer(viewer))
        return;

      // Unsubscribing while the fields still point at the old projects removes the handlers from
      // the old project structures before the fields are replaced.
      UnsubscribeFromProjectStructures();

      // A project is unloaded only if it is being replaced by a different handle. Going back to
      // the project diff with the same pair therefore keeps both projects open.
      if (_leftProject != null && _leftProject.ProjectHandle != leftProject.ProjectHandle)
        Unload(_leftProject);

      if (_rightProject != null && _rightProject.ProjectHandle != rightProject.ProjectHandle)
        Unload(_rightProject);

      _leftProject = leftProject;
      _rightProject = rightProject;

      SubscribeToProjectStructures();

      // Empty guids mark project mode for MaybeCancelObjectChange.
      _leftObjectGuid = Guid.Empty;
      _rightObjectGuid = Guid.Empty;

      _bIgnoreWhitespace = bIgnoreWhitespace;
      _bIgnoreComments = bIgnoreComments;
      _bIgnoreProperties = bIgnoreProperties;

      // Acceptances are possible only when the left side is the primary project.
      _bReadOnly = !(SystemInstances.Engine.Projects.PrimaryProject != null &&
        SystemInstances.Engine.Projects.PrimaryProject.Handle == _leftProject.ProjectHandle);

      // When there are no additions, deletions or changes, IMessageService3 gets a keyed message
      // together with both projects; otherwise the plain information message is used.
      if (viewer.AdditionsCount == 0 && viewer.DeletionsCount == 0 && viewer.ChangesCount == 0)
      {
        IMessageService3 messageService = SystemInstances.Engine.MessageService as IMessageService3;
        if (messageService != null)
        {
          messageService.Information(Resources.TwoProjectsAreEqual, "TwoProjectsAreEqual",
            _leftProject, rightProject);
        }
        else
        {
          SystemInstances.Engine.MessageService.Information(Resources.TwoProjectsAreEqual);
        }
      }
    }

    /// <summary>
    /// Does nothing without IObjectManager8, and the subscribed flag then stays false. Negative
    /// handles are skipped.
    /// </summary>
    private void SubscribeToProjectStructures()
    {
      IObjectManager8 objMgr = SystemInstances.ObjectMgr as IObjectManager8;
      if (objMgr == null)
        return;

      if (_leftProject != null && _leftProject.ProjectHandle >= 0)
      {
        IProjectStructure4 leftPS = objMgr.GetProjectStructure(_leftProject.ProjectHandle) as IProjectStructure4;
        if (leftPS != null)
        {
          leftPS.TransactionCompleted += ps_TransactionCompleted;
          leftPS.TransactionAborted += ps_TransactionAborted;
        }
      }

      if (_rightProject != null && _rightProject.ProjectHandle >= 0)
      {
        IProjectStructure4 rightPS = objMgr.GetProjectStructure(_rightProject.ProjectHandle) as IProjectStructure4;
        if (rightPS != null)
        {
          rightPS.TransactionCompleted += ps_TransactionCompleted;
          rightPS.TransactionAborted += ps_TransactionAborted;
        }
      }

      _bProjectStructureSubscribed = true;
    }

    /// <summary>
    /// Any end of a transaction re-arms the error message for the next one.
    /// </summary>
    private void ps_TransactionAborted(object sender, PSAbortEventArgs e)
    {
      _bHadCancelledActionDuringTransaction = false;
    }

    private void ps_TransactionCompleted(object sender, PSChangedEventArgs e)
    {
      _bHadCancelledActionDuringTransaction = false;
    }

    /// <summary>
    /// The flag is cleared first. ExistsProject guards against a project that has already been
    /// closed, whose structure can no longer be queried.
    /// </summary>
    private void UnsubscribeFromProjectStructures()
    {
      _bProjectStructureSubscribed = false;

      IObjectManager8 objMgr = SystemInstances.ObjectMgr as IObjectManager8;
      if (objMgr == null)
        return;

      if (_leftProject != null && _leftProject.ProjectHandle >= 0 && objMgr.ExistsProject(_leftProject.ProjectHandle))
      {
        IProjectStructure4 leftPS = objMgr.GetProjectStructure(_leftProject.ProjectHandle) as IProjectStructure4;
        if (leftPS != null)
        {
          leftPS.TransactionCompleted -= ps_TransactionCompleted;
          leftPS.TransactionAborted -= ps_TransactionAborted;
        }
      }

      if (_rightProject != null && _rightProject.ProjectHandle >= 0 && objMgr.ExistsProject(_rightProject.ProjectHandle))
      {
        IProjectStructure4 rightPS = objMgr.GetProjectStructure(_rightProject.ProjectHandle) as IProjectStructure4;
        if (rightPS != null)
        {
          rightPS.TransactionCompleted -= ps_TransactionCompleted;
          rightPS.TransactionAborted -= ps_TransactionAborted;
        }
      }
    }

    /// <summary>
    /// See <code>IDiffView</code>.
    /// </summary>
    /// <param name="leftObjectGuid"></param>
    /// <param name="rightObjectGuid"></param>
    public void DisplayTwoObjects(
      int nLeftProjectHandle, Guid leftObjectGuid,
      int nRightProjectHandle, Guid rightObjectGuid,
      bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges,
      string stLeftLabel, string stRightLabel)
    {
      // The ignore flags are stored before any check, so they stay changed even when the method
      // returns early below.
      _bIgnoreWhitespace = bIgnoreWhitespace;
      _bIgnoreComments = bIgnoreComments;
      _bIgnoreProperties = bIgnoreProperties;

      // Read access to both objects is checked up front. The first failure shows its message and
      // leaves the current viewer as it is.
      if (!(SystemInstances.Engine is IEngine2))
        throw new InvalidOperationException("This operation requires at least IEngine2");

      Exception exception = ((IEngine2)SystemInstances.Engine).CheckObjectAccess(nLeftProjectHandle,
        leftObjectGuid, ObjectPermissionKind.Read);
      if (exception != null)
      {
        SystemInstances.Engine.MessageService.Error(exception.Message);
        return;
      }

      exception = ((IEngine2)SystemInstances.Engine).CheckObjectAccess(nRightProjectHandle,
        rightObjectGuid, ObjectPermissionKind.Read);
      if (exception != null)
      {
        SystemInstances.Engine.MessageService.Error(exception.Message);
        return;
      }

      IMetaObjectStub leftStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nLeftProjectHandle, leftObjectGuid);
      IMetaObjectStub rightStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nRightProjectHandle, rightObjectGuid);

      // The types match only if the object types are equal and the embedded type arrays are both
      // null or both of equal length. The loop below then compares them by index: [A, B] against
      // [A, C] fails at index 1, and the same types in a different order also fail.
      bool bTypesAreEqual =
        leftStub.ObjectType == rightStub.ObjectType &&
        ((leftStub.EmbeddedObjectTypes == null) == (rightStub.EmbeddedObjectTypes == null)) &&
        (leftStub.EmbeddedObjectTypes == null ||
          leftStub.EmbeddedObjectTypes.Length == rightStub.EmbeddedObjectTypes.Length);

      if (bTypesAreEqual)
      {
        // Note: The embedded object types are sorted topologically
        if (leftStub.EmbeddedObjectTypes != null)
        {
          for (int i = 0; i < leftStub.EmbeddedObjectTypes.Length; ++i)
          {
            if (leftStub.EmbeddedObjectTypes[i] != rightStub.EmbeddedObjectTypes[i])
            {
              bTypesAreEqual = false;
              break;
            }
          }
        }
      }

      if (!bTypesAreEqual)
      {
        // The error is shown unless the OEM customization explicitly sets the omit flag to true.
        bool bOmitMessage = false;
        if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue(
          "ProjectCompare", "OmitMessage_CannotCompareDifferentObjectTypes"))
        {
          bOmitMessage = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue(
            "ProjectCompare", "OmitMessage_CannotCompareDifferentObjectTypes");
        }

        if (!bOmitMessage)
          SystemInstances.Engine.MessageService.Error(Resources.CannotCompareDifferentObjectTypes);

        return;
      }

      // Collects every factory that accepts the left object's types, leaving out
      // GenericDiffViewFactory, which is kept as the fallback. The factories here are created only
      // for the test; the chosen one is instantiated again below. Factories that fail to load are
      // skipped.
      LList<Guid> suitableViewerGuids = new LList<Guid>();
      foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
        typeof(IEmbeddedDiffViewerFactory).FullName, null))
      {
        try
        {
          IEmbeddedDiffViewerFactory factory =
            (IEmbeddedDiffViewerFactory)ComponentManager.Singleton.CreateInstance(guid);
          System.Diagnostics.Debug.Assert(factory != null);
          if (factory.AcceptsObjectType(leftStub.ObjectType, leftStub.EmbeddedObjectTypes) &&
            !(factory is GenericDiffViewFactory))
          {
            suitableViewerGuids.Add(guid);
          }
        }
        catch
        {
        }
      }

      // Selectors may add, remove or reorder candidates; order matters because only the first
      // entry is used.
      foreach (ICustomizedEmbeddedDiffViewerFactorySelector selector in _customizedEmbeddedDiffViewerFactorySelectors)
      {
        selector.EditEmbeddedDiffViewerFactoryList(suitableViewerGuids, leftStub.ObjectType, leftStub.EmbeddedObjectTypes);
      }

      IEmbeddedDiffViewerFactory instanceToUse = null;
      // An empty list falls back to the generic viewer; otherwise the first guid wins.
      if (suitableViewerGuids.Count == 0)
      {
        instanceToUse = new GenericDiffViewFactory();
      }
      else
      {
        instanceToUse = (IEmbeddedDiffViewerFactory)ComponentManager.Singleton.CreateInstance(suitableViewerGuids[0]);
      }

      IEmbeddedDiffViewer viewer = instanceToUse.Create(
        nLeftProjectHandle, leftObjectGuid,
        nRightProjectHandle, rightObjectGuid,
        _bIgnoreWhitespace, _bIgnoreComments, _bIgnoreProperties,
        stLeftLabel, stRightLabel);

      // Set before the switch because SetEmbeddedDiffViewer passes this button's Checked state to
      // the new viewer's UpdateContents.
      _opposeChangesButton.Checked = bOpposeChanges;
      // If the user cancels the commit prompt, the newly built control is disposed and the
      // previous viewer and guids remain.
      if (!SetEmbeddedDiffViewer(viewer))
      {
        if (viewer.EmbeddedControl != null)
          viewer.EmbeddedControl.Dispose();
        return;
      }
      _leftObjectGuid = leftObjectGuid;
      _rightObjectGuid = rightObjectGuid;

      // Same read-only rule as for projects, based on the handle passed in.
      _bReadOnly = !(SystemInstances.Engine.Projects.PrimaryProject != null &&
        SystemInstances.Engine.Projects.PrimaryProject.Handle == nLeftProjectHandle);

      if (viewer.AdditionsCount == 0 && viewer.DeletionsCount == 0 && viewer.ChangesCount == 0)
      {
        bool bOmitMessage = false;
        if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue(
          "ProjectCompare", "OmitMessage_TwoObjectsAreEqual"))
        {
          bOmitMessage = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue(
            "ProjectCompare", "OmitMessage_TwoObjectsAreEqual");
        }

        if (!bOmitMessage)
          SystemInstances.Engine.MessageService.Information(Resources.TwoObjectsAreEqual);
      }
    }

    /// <summary>
    /// See <code>IDiffView</code>.
    /// </summary>
    /// <returns></returns>
    public bool IsDirty()
    {
      // False when no viewer is hosted.
      return _currentEmbeddedDiffViewer != null && _currentEmbeddedDiffViewer.IsDirty();
    }

    /// <summary>
    /// See <code>IDiffView</code>.
    /// </summary>
    public void ApplyAcceptions()
    {
      // Commits without prompting; does nothing when no viewer is hosted.
      if (_currentEmbeddedDiffViewer != null)
        _currentEmbeddedDiffViewer.Finish(true);
    }
    #endregion

    /// <summary>
    /// Closes and/or deletes the project file on disk as its ICompareProject requests. Every
    /// exception is swallowed, and the finally block clears _bDuringUnload even on the early return
    /// for an unknown handle.
    /// </summary>
    private void Unload(ICompareProject compareProject)
    {
      if (compareProject == null)
        return;

      try
      {
        _bDuringUnload = true;

        IProject iproject = SystemInstances.Engine.Projects.GetProjectByHandle(compareProject.ProjectHandle);
        if (iproject == null)
          return;

        if (compareProject.CloseProject)
          iproject.Close();

        if (compareProject.DeleteProject)
          System.IO.File.Delete(iproject.Path);
      }
      catch
      {
      }
      finally
      {
        _bDuringUnload = false;
      }
    }

    /// <summary>
    /// Returns false only when MaybeCommitChanges refuses, and that happens before anything is torn
    /// down. Otherwise the old viewer's selection is saved, its events are detached, and its
    /// control is removed and disposed. The new viewer is then docked, told the oppose mode, wired
    /// for keys and focused. Passing null only clears the host.
    /// </summary>
    private bool SetEmbeddedDiffViewer(IEmbeddedDiffViewer embeddedDiffViewer)
    {
      try
      {
        // Setting a new control may take some time
        this.Cursor = Cursors.WaitCursor;

        if (_currentEmbeddedDiffViewer != null)
        {
          if (!MaybeCommitChanges(true))
            return false;

          if (_currentEmbeddedDiffViewer is ProjectDiffView)
          {
            _selectedObjectGuid = ((ProjectDiffView)_currentEmbeddedDiffViewer).SelectedObjectGuid;
            ((ProjectDiffView)_currentEmbeddedDiffViewer).TreeDoubleClick -= OnProjectDiffViewTreeDoubleClick;
          }

          // DetachKeyboardEvents asserts a non-null control in debug builds.
          DetachKeyboardEvents(_currentEmbeddedDiffViewer.EmbeddedControl);

          _hostPanel.Controls.Clear();

          if (_currentEmbeddedDiffViewer.EmbeddedControl != null)
            _currentEmbeddedDiffViewer.EmbeddedControl.Dispose();

          _currentEmbeddedDiffViewer = null;
        }

        if (embeddedDiffViewer != null)
        {
          embeddedDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;
          _hostPanel.Controls.Add(embeddedDiffViewer.EmbeddedControl);

          _currentEmbeddedDiffViewer = embeddedDiffViewer;
          // Important: Inform the new viewer about the current mode
          _currentEmbeddedDiffViewer.UpdateContents(_opposeChangesButton.Checked);
          AttachKeyboardEvents(_currentEmbeddedDiffViewer.EmbeddedControl);
          _currentEmbeddedDiffViewer.EmbeddedControl.Focus();

          // Each visit to the project level creates a fresh ProjectDiffView, so the selection
          // saved when the previous one was replaced is handed over here.
          if (_currentEmbeddedDiffViewer is ProjectDiffView)
          {
            ((ProjectDiffView)_currentEmbeddedDiffViewer).SelectedObjectGuid = _selectedObjectGuid;
            ((ProjectDiffView)_currentEmbeddedDiffViewer).TreeDoubleClick += OnProjectDiffViewTreeDoubleClick;
          }
        }

        return true;
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// A double-click acts like the forward button and is ignored while that button is disabled.
    /// </summary>
    private void OnProjectDiffViewTreeDoubleClick(object sender, EventArgs e)
    {
      if (_forwardToObjectButton.Enabled)
        _forwardToObjectButton_Activate(sender, e);
    }

    /// <summary>
    /// Returns true when the caller may proceed. The prompt appears only for a dirty viewer outside
    /// a close started by CommitChanges, and it defaults to Yes. Yes runs Finish(true) under
    /// _bDuringAccept, No discards with Finish(false), and Cancel returns false. A clean viewer is
    /// still finished with false. Any exception is shown as an error and yields false.
    /// </summary>
    private bool MaybeCommitChanges(bool allowCancel)
    {
      try
      {
        if ((_currentEmbeddedDiffViewer != null) && _currentEmbeddedDiffViewer.IsDirty() && !_duringClose)
        {
          // allowCancel false offers only Yes and No, so the caller is guaranteed to proceed
          // unless committing throws.
          PromptChoice choice = allowCancel ? PromptChoice.YesNoCancel : PromptChoice.YesNo;
          switch (SystemInstances.Engine.MessageService.Prompt(Resources.PromptCommitChanges, choice, PromptResult.Yes))
          {
            case PromptResult.Yes:
              try
              {
                _bDuringAccept = true;
                _currentEmbeddedDiffViewer.Finish(true);
              }
              finally
              {
                _bDuringAccept = false;
              }
              break;
            case PromptResult.No:
              _currentEmbeddedDiffViewer.Finish(false);
              return true;
            default:
              return false;
          }
        }
        else if (_currentEmbeddedDiffViewer != null)
        {
          _currentEmbeddedDiffViewer.Finish(false);
        }

        return true;
      }
      catch (Exception exc)
      {
        SystemInstances.Engine.MessageService.Error(exc.Message);
        return false;
      }
    }

    /// <summary>
    /// Runs every 250 ms (see InitializeComponent) and does nothing until a viewer exists. Back is
    /// enabled only in an object viewer that has both projects known; forward only at project level
    /// when the viewer allows it, and never together with back.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
      if (_currentEmbeddedDiffViewer != null)
      {
        _backToProjectDiffButton.Enabled = _currentEmbeddedDiffViewer.GetType() != typeof(ProjectDiffView) &&
          _leftProject != null && _rightProject != null;

        _forwardToObjectButton.Enabled = !_backToProjectDiffButton.Enabled &&
          _currentEmbeddedDiffViewer is ProjectDiffView && ((ProjectDiffView)_currentEmbeddedDiffViewer).CanForwardToObject;

        _nextDiffButton.Enabled = _currentEmbeddedDiffViewer.CanNextDiff;
        _previousDiffButton.Enabled = _currentEmbeddedDiffViewer.CanPreviousDiff;
        // Every accept button also requires write access to the left project.
        _acceptDiffBlockButton.Enabled = !_bReadOnly && _currentEmbeddedDiffViewer.CanAcceptBlock;
        _acceptSingleDiffButton.Enabled = !_bReadOnly && _currentEmbeddedDiffViewer.CanAcceptSingle;

        _acceptPropDiffButton.Enabled = !_bReadOnly && _currentEmbeddedDiffViewer.CanAcceptProperties;

        _opposeChangesButton.Enabled = _currentEmbeddedDiffViewer.CanOpposeChanges;

        _leftLabel.Text = _currentEmbeddedDiffViewer.LeftLabel;
        _rightLabel.Text = _currentEmbeddedDiffViewer.RightLabel;

        // Shows the ignore flags stored by the last Display call, formatted as "<setting>:
        // <On/Off>".
        _ignoreWhitespaceItem.Text = string.Format("{0}: {1}",
          Resources.IgnoreWhitespace, _bIgnoreWhitespace ? Resources.On : Resources.Off);

        _ignoreCommentsItem.Text = string.Format("{0}: {1}",
          Resources.IgnoreComments, _bIgnoreComments ? Resources.On : Resources.Off);

        _ignorePropertiesItem.Text = string.Format("{0}: {1}",
          Resources.IgnoreProperties, _bIgnoreProperties ? Resources.On : Resources.Off);

        // A flag is greyed out when the current viewer cannot honour it, even if it is switched
        // on.
        _ignoreWhitespaceItem.ForeColor = _currentEmbeddedDiffViewer.CanHandleIgnoreWhitespace ?
          SystemColors.WindowText : SystemColors.GrayText;

        _ignoreCommentsItem.ForeColor = _currentEmbeddedDiffViewer.CanHandleIgnoreComments ?
          SystemColors.WindowText : SystemColors.GrayText;

        _ignorePropertiesItem.ForeColor = _currentEmbeddedDiffViewer.CanHandleIgnoreProperties ?
          SystemColors.WindowText : SystemColors.GrayText;

        // The counts are inserted into localized format strings from the resources.
        _additionsItem.Text = string.Format(Resources.AdditionsCount, _currentEmbeddedDiffViewer.AdditionsCount);
        _deletionsItem.Text = string.Format(Resources.DeletionsCount, _currentEmbeddedDiffViewer.DeletionsCount);
        _changesItem.Text = string.Format(Resources.ChangesCount, _currentEmbeddedDiffViewer.ChangesCount);
      }
    }

    /// <summary>
    /// These handlers pass straight to the hosted viewer. Their availability is governed by the
    /// Enabled flags the timer sets.
    /// </summary>
    private void _nextDiffButton_Activate(object sender, EventArgs e)
    {
      _currentEmbeddedDiffViewer.NextDiff();
    }

    private void _previousDiffButton_Activate(object sender, EventArgs e)
    {
      _currentEmbeddedDiffViewer.PreviousDiff();
    }

    private void _acceptPropDiffButton_Activate(object sender, EventArgs e)
    {
      _currentEmbeddedDiffViewer.AcceptProperties();
    }

    private void _acceptDiffBlockButton_Activate(object sender, EventArgs e)
    {
      _currentEmbeddedDiffViewer.AcceptBlock();
    }

    private void _acceptSingleDiffButton_Activate(object sender, EventArgs e)
    {
      _currentEmbeddedDiffViewer.AcceptSingle();
    }

    /// <summary>
    /// Checked already holds the toggled state here. If the pending-changes prompt is cancelled or
    /// fails, the toggle is reverted and the viewer is not refreshed. The resulting state is
    /// persisted either way.
    /// </summary>
    private void _opposeChangesButton_Activate(object sender, EventArgs e)
    {
      if (MaybeCommitChanges(true))
      {
        _currentEmbeddedDiffViewer.UpdateContents(_opposeChangesButton.Checked);
      }
      else
      {
        _opposeChangesButton.Checked = !_opposeChangesButton.Checked;
      }

      OptionsHelper.OpposeChanges = _opposeChangesButton.Checked;
    }

    /// <summary>
    /// Asks the project-level viewer for the object pair behind the current selection. Each side is
    /// labelled "&lt;object name&gt; @ &lt;side label&gt;", for example "Main @ Left", before the
    /// pair is opened with the current ignore and oppose settings.
    /// </summary>
    private void _forwardToObjectButton_Activate(object sender, EventArgs e)
    {
      if (_currentEmbeddedDiffViewer != null && _currentEmbeddedDiffViewer is ProjectDiffView)
      {
        int nLeftProjectHandle;
        Guid leftObjectGuid;
        int nRightProjectHandle;
        Guid rightObjectGuid;
        AcceptState acceptState;
        if (((ProjectDiffView)_currentEmbeddedDiffViewer).GetForwardToObjectTarget(out nLeftProjectHandle, out leftObjectGuid,
          out nRightProjectHandle, out rightObjectGuid, out acceptState))
        {
          string stLeftObjectName = string.Format("{0} @ {1}",
            SystemInstances.ObjectMgr.GetMetaObjectStub(nLeftProjectHandle, leftObjectGuid).Name,
            ((ProjectDiffView)_currentEmbeddedDiffViewer).LeftLabel);

          string stRightObjectName = string.Format("{0} @ {1}",
            SystemInstances.ObjectMgr.GetMetaObjectStub(nRightProjectHandle, rightObjectGuid).Name,
            ((ProjectDiffView)_currentEmbeddedDiffViewer).RightLabel);

          DisplayTwoObjects(
            nLeftProjectHandle, leftObjectGuid,
            nRightProjectHandle, rightObjectGuid,
            _bIgnoreWhitespace, _bIgnoreComments, _bIgnoreProperties,
            _opposeChangesButton.Checked,
            stLeftObjectName, stRightObjectName);
        }
      }
    }

    /// <summary>
    /// Rebuilds the project-level diff for the same pair. Because the handles are unchanged,
    /// nothing is unloaded, and the saved tree selection is restored.
    /// </summary>
    private void _backToProjectDiffButton_Activate(object sender, EventArgs e)
    {
      DisplayTwoProjects(_leftProject, _rightProject,
        _bIgnoreWhitespace, _bIgnoreComments, _bIgnoreProperties);
    }

    #region IHasCommittableChanges

    /// <summary>
    /// Only the left project matters, because acceptances are written there; other handles return
    /// true. During a project close a successful commit also closes the view, with _duringClose set
    /// so OnViewClosing does not prompt again.
    /// </summary>
    public bool CommitChanges(int projectHandle, bool duringProjectClose, bool allowCancel)
    {
      if (_leftProject != null && _leftProject.ProjectHandle == projectHandle)
      {
        bool res = MaybeCommitChanges(allowCancel);
        if (res && duringProjectClose)
        {
          _duringClose = true;
          SystemInstances.Engine.Frame.CloseView(this);
        }
        return res;
      }
      else
        return true;
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // The timer belongs to components, so disposing them also stops the polling.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiffView));
      this._rightLabel = new System.Windows.Forms.Label();
      this._leftLabel = new System.Windows.Forms.Label();
      this._ignoreWhitespaceItem = new TD.SandBar.StatusBarItem();
      this._ignoreCommentsItem = new TD.SandBar.StatusBarItem();
      this._ignorePropertiesItem = new TD.SandBar.StatusBarItem();
      this._toolBar = new TD.SandBar.ToolBar();
      this._backToProjectDiffButton = new TD.SandBar.ButtonItem();
      this._forwardToObjectButton = new TD.SandBar.ButtonItem();
      this._nextDiffButton = new TD.SandBar.ButtonItem();
      this._previousDiffButton = new TD.SandBar.ButtonItem();
      this._acceptDiffBlockButton = new TD.SandBar.ButtonItem();
      this._acceptSingleDiffButton = new TD.SandBar.ButtonItem();
      this._acceptPropDiffButton = new TD.SandBar.ButtonItem();
      this._opposeChangesButton = new TD.SandBar.ButtonItem();
      this.statusBar1 = new TD.SandBar.StatusBar();
      this._additionsItem = new TD.SandBar.StatusBarItem();
      this._deletionsItem = new TD.SandBar.StatusBarItem();
      this._changesItem = new TD.SandBar.StatusBarItem();
      this._hostPanel = new System.Windows.Forms.Panel();
      StatusBarItem statusBarItem1 = new StatusBarItem();
      Panel panel1 = new Panel();
      TD.SandBar.StatusBar statusBar2 = new TD.SandBar.StatusBar();
      StatusBarItem statusBarItem2 = new StatusBarItem();
      System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer(this.components);
      panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusBarItem1
      // 
      statusBarItem1.MinimumSize = 150;
      resources.ApplyResources(statusBarItem1, "statusBarItem1");
      // 
      // panel1
      // 
      panel1.Controls.Add(this._rightLabel);
      panel1.Controls.Add(this._leftLabel);
      resources.ApplyResources(panel1, "panel1");
      panel1.Name = "panel1";
      // 
      // _rightLabel
      // 
      this._rightLabel.AutoEllipsis = true;
      this._rightLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this._rightLabel, "_rightLabel");
      this._rightLabel.Name = "_rightLabel";
      // 
      // _leftLabel
      // 
      this._leftLabel.AutoEllipsis = true;
      this._leftLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this._leftLabel, "_leftLabel");
      this._leftLabel.Name = "_leftLabel";
      // 
      // statusBar2
      // 
      resources.ApplyResources(statusBar2, "statusBar2");
      statusBar2.Guid = new System.Guid("3dec3fce-5e79-4392-91b7-2b4bd4afb2ab");
      statusBar2.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            statusBarItem2,
            this._ignoreWhitespaceItem,
            this._ignoreCommentsItem,
            this._ignorePropertiesItem});
      statusBar2.Name = "statusBar2";
      statusBar2.OwnerForm = null;
      // 
      // statusBarItem2
      // 
      statusBarItem2.MinimumSize = 150;
      resources.ApplyResources(statusBarItem2, "statusBarItem2");
      // 
      // _ignoreWhitespaceItem
      // 
      this._ignoreWhitespaceItem.MinimumSize = 0;
      resources.ApplyResources(this._ignoreWhitespaceItem, "_ignoreWhitespaceItem");
      // 
      // _ignoreCommentsItem
      // 
      this._ignoreCommentsItem.MinimumSize = 0;
      resources.ApplyResources(this._ignoreCommentsItem, "_ignoreCommentsItem");
      // 
      // _ignorePropertiesItem
      // 
      this._ignorePropertiesItem.MinimumSize = 0;
      resources.ApplyResources(this._ignorePropertiesItem, "_ignorePropertiesItem");
      // 
      // timer1
      // 
      timer.Enabled = true;
      timer.Interval = 250;
      timer.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // _toolBar
      // 
      this._toolBar.Guid = new System.Guid("0bf856f4-8a77-43b8-972b-5a6dd405802f");
      this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._backToProjectDiffButton,
            this._forwardToObjectButton,
            this._nextDiffButton,
            this._previousDiffButton,
            this._acceptDiffBlockButton,
            this._acceptSingleDiffButton,
            this._acceptPropDiffButton,
            this._opposeChangesButton});
      resources.ApplyResources(this._toolBar, "_toolBar");
      this._toolBar.Name = "_toolBar";
      this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
      // 
      // _backToProjectDiffButton
      // 
      this._backToProjectDiffButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_backToProjectDiffButton.Icon")));
      resources.ApplyResources(this._backToProjectDiffButton, "_backToProjectDiffButton");
      this._backToProjectDiffButton.Activate += new System.EventHandler(this._backToProjectDiffButton_Activate);
      // 
      // _forwardToObjectButton
      // 
      this._forwardToObjectButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_forwardToObjectButton.Icon")));
      resources.ApplyResources(this._forwardToObjectButton, "_forwardToObjectButton");
      this._forwardToObjectButton.Activate += new System.EventHandler(this._forwardToObjectButton_Activate);
      // 
      // _nextDiffButton
      // 
      this._nextDiffButton.BeginGroup = true;
      this._nextDiffButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_nextDiffButton.Icon")));
      resources.ApplyResources(this._nextDiffButton, "_nextDiffButton");
      this._nextDiffButton.Activate += new System.EventHandler(this._nextDiffButton_Activate);
      // 
      // _previousDiffButton
      // 
      this._previousDiffButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_previousDiffButton.Icon")));
      resources.ApplyResources(this._previousDiffButton, "_previousDiffButton");
      this._previousDiffButton.Activate += new System.EventHandler(this._previousDiffButton_Activate);
      // 
      // _acceptDiffBlockButton
      // 
      this._acceptDiffBlockButton.BeginGroup = true;
      this._acceptDiffBlockButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_acceptDiffBlockButton.Icon")));
      resources.ApplyResources(this._acceptDiffBlockButton, "_acceptDiffBlockButton");
      this._acceptDiffBlockButton.Activate += new System.EventHandler(this._acceptDiffBlockButton_Activate);
      // 
      // _acceptSingleDiffButton
      // 
      this._acceptSingleDiffButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_acceptSingleDiffButton.Icon")));
      resources.ApplyResources(this._acceptSingleDiffButton, "_acceptSingleDiffButton");
      this._acceptSingleDiffButton.Activate += new System.EventHandler(this._acceptSingleDiffButton_Activate);
      // 
      // _acceptPropDiffButton
      // 
      this._acceptPropDiffButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_acceptPropDiffButton.Icon")));
      resources.ApplyResources(this._acceptPropDiffButton, "_acceptPropDiffButton");
      this._acceptPropDiffButton.Activate += new System.EventHandler(this._acceptPropDiffButton_Activate);
      // 
      // _opposeChangesButton
      // 
      this._opposeChangesButton.AutoToggle = TD.SandBar.AutoToggleType.OnActivate;
      this._opposeChangesButton.BeginGroup = true;
      this._opposeChangesButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_opposeChangesButton.Icon")));
      resources.ApplyResources(this._opposeChangesButton, "_opposeChangesButton");
      this._opposeChangesButton.Activate += new System.EventHandler(this._opposeChangesButton_Activate);
      // 
      // statusBar1
      // 
      resources.ApplyResources(this.statusBar1, "statusBar1");
      this.statusBar1.Guid = new System.Guid("3887c9f2-488b-43d9-8728-ed08269c294d");
      this.statusBar1.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            statusBarItem1,
            this._additionsItem,
            this._deletionsItem,
            this._changesItem});
      this.statusBar1.Name = "statusBar1";
      this.statusBar1.OwnerForm = null;
      // 
      // _additionsItem
      // 
      this._additionsItem.ForeColor = System.Drawing.Color.Green;
      this._additionsItem.MinimumSize = 0;
      resources.ApplyResources(this._additionsItem, "_additionsItem");
      // 
      // _deletionsItem
      // 
      this._deletionsItem.ForeColor = System.Drawing.Color.Blue;
      this._deletionsItem.MinimumSize = 0;
      resources.ApplyResources(this._deletionsItem, "_deletionsItem");
      // 
      // _changesItem
      // 
      this._changesItem.ForeColor = System.Drawing.Color.Red;
      this._changesItem.MinimumSize = 0;
      resources.ApplyResources(this._changesItem, "_changesItem");
      // 
      // _hostPanel
      // 
      resources.ApplyResources(this._hostPanel, "_hostPanel");
      this._hostPanel.Name = "_hostPanel";
      // 
      // DiffView
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._hostPanel);
      this.Controls.Add(statusBar2);
      this.Controls.Add(panel1);
      this.Controls.Add(this.statusBar1);
      this.Controls.Add(this._toolBar);
      this.Name = "DiffView";
      panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
