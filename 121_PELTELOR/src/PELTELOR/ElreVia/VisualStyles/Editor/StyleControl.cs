/*
 * Hosts a style editor as three tab pages (general, style entries, localization), each holding a
 * display control that SetModel gives the same StyleModel. Edits go through PerformUndoAction and
 * the compound-action methods, which record them in one shared undo manager and set the model's
 * modified flag from its Dirty state. Undo and redo are handled here with every page control held
 * in update mode, while other standard commands are passed to the control on the selected page.
 * The selected tab index is written to EditorOptions on each change and restored on Load.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using TD.SandDock;
using TabControl = TD.SandDock.TabControl;
using TabPage = TD.SandDock.TabPage;
using VS = PELTELOR.ElreVia.VisualStyles.Resources.Strings;
using System.ComponentModel;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    [TypeGuid( "{E5A4A9F3-449E-41d6-BC76-7766FE97E319}" )]
    public partial class StyleControl : UserControl, IStyleContentControl
    {
        TabControl _tabControl;
        TabPage _tpGeneral;
        TabPage _tpStyle;
        TabPage _tpStrings;
        StyleModel _model;
        /// <summary>
        /// One undo manager per StyleControl, created through the component manager; it is cleared
        /// whenever the model changes and when ClearUndoHistory is called.
        /// </summary>
        IUndoManager _undoManager = (IUndoManager)ComponentManager.Singleton.CreateInstance( Guids.UndoManager );

        public StyleControl()
        {
            InitializeComponent();
            InitializeTabControlGeneral();
        }

        void StyleControl_Load( object sender, EventArgs e )
        {
            // The stored index may come from an earlier session, so it is applied only when it
            // falls within the current page count.
            if( EditorOptions.LastSelectedTabIndex >= 0 && EditorOptions.LastSelectedTabIndex < _tabControl.TabPages.Count )
                _tabControl.SelectedIndex = EditorOptions.LastSelectedTabIndex;
        }

        void InitializeTabControlGeneral()
        {
            // ---------------------------------------------------------------------
            _tabControl = new TabControl();
            _tabControl.Renderer = new TD.SandDock.Rendering.WhidbeyRenderer();
            _tabControl.TabLayout = TD.SandDock.TabLayout.ExcelStyle;
            _tabControl.Dock = DockStyle.Fill;
            // --------------------------------------------------------------------
            _tpGeneral = new TabPage();
            _tpGeneral.Text = VS.General;
            _tpGeneral.BackColor = System.Drawing.SystemColors.Control;
            StyleControlGeneral generalCtrl = new StyleControlGeneral( this );
            _tpGeneral.Controls.Add( generalCtrl );
            generalCtrl.Dock = DockStyle.Fill;

            _tabControl.TabPages.Add( _tpGeneral );
            // --------------------------------------------------------------------
            _tpStyle = new TabPage();
            _tpStyle.Text = VS.StyleProperties;
            StyleControlStyles stylesCtrl = new StyleControlStyles( this );
            _tpStyle.Controls.Add( stylesCtrl );
            stylesCtrl.Dock = DockStyle.Fill;

            _tabControl.TabPages.Add( _tpStyle );
            // --------------------------------------------------------------------
            _tpStrings = new TabPage();
            _tpStrings.Text = VS.Localization;
            StyleControlLocalization languageCtrl = new StyleControlLocalization( this );
            _tpStrings.Controls.Add( languageCtrl );
            languageCtrl.Dock = DockStyle.Fill;
            _tabControl.TabPages.Add( _tpStrings );
            //--------------------------------------------------------------------
            // Finally
            this.Controls.Add( _tabControl );
            _tabControl.SelectedPageChanged += new EventHandler( OnSelectedPageChanged );
        }

        void OnSelectedPageChanged( object sender, EventArgs e )
        {
            // Writes the option at once, so the last tab shown is the one StyleControl_Load
            // restores next time.
            EditorOptions.LastSelectedTabIndex = _tabControl.SelectedIndex;
        }

        #region IStyleContentControl Members

        /// <summary>
        /// A null model is accepted and just detaches the control; any other non-StyleModel
        /// implementation is rejected. The old model's events are unhooked and the undo history
        /// cleared before the new model is attached, so undo cannot replay actions recorded against
        /// the previous model; then each tab's display control is given the new model, possibly
        /// null.
        /// </summary>
        public void SetModel( IStyleContentModel model )
        {
            StyleModel styleModel = model as StyleModel;
            if( model != null && styleModel == null )
                throw new ArgumentException( "Unexpected implementation of IStyleContentModel", "model" );

            DetachFromModel( _model );
            _undoManager.Clear();
            _model = styleModel;
            AttachToModel( _model );

            foreach( TabPage tab in _tabControl.TabPages )
            {
                IStyleModelDisplayControl styleControl = GetStyleControlFromTab( tab );
                if( styleControl != null )
                {
                    styleControl.SetModel( styleModel );
                }
            }
        }

        #endregion

        #region IWindowContentControl Members

        public Control Control
        {
            get
            {
                return this;
            }
        }


        public bool CanExecuteStandardCommand( Guid commandGuid )
        {
            // Undo and redo availability comes from the shared undo manager; any other command is
            // answered by the selected page's control, or false when that page has none.
            if( commandGuid == Guids.EditRedo )
                return _undoManager.CanRedo;
            else if( commandGuid == Guids.EditUndo )
                return _undoManager.CanUndo;
            else
            {
                IStyleModelDisplayControl styleControl = GetSelectedStyleControl();
                return styleControl != null && styleControl.CanExecuteStandardCommand( commandGuid );
            }
        }

        public void ExecuteStandardCommand( Guid commandGuid )
        {
            // Undo and redo bracket the change with BeginUpdate and EndUpdate on every page
            // control; the finally block makes EndUpdate, and with it the deferred actions, run
            // even if the undo manager throws. CheckModified then syncs the model's modified flag.
            if( commandGuid == Guids.EditRedo )
            {
                try
                {
                    BeginUpdate();
                    _undoManager.Redo();
                    CheckModified();
                }
                finally
                {
                    EndUpdate();
                }
            }
            else if( commandGuid == Guids.EditUndo )
            {
                try
                {
                    BeginUpdate();
                    _undoManager.Undo();
                    CheckModified();
                }
                finally
                {
                    EndUpdate();
                }
            }
            else
            {
                IStyleModelDisplayControl styleControl = GetSelectedStyleControl();
                if( styleControl != null )
                    styleControl.ExecuteStandardCommand( commandGuid );
            }
        }

        void EndUpdate()
        {
            // Deferred actions run before the controls leave update mode.
            ExecuteOptionalDeferredActions();
            ForEachStyleModelControl<IStyleModelDisplayControl>( control => control.EndUpdate() );
        }

        void BeginUpdate()
        {
            ForEachStyleModelControl<IStyleModelDisplayControl>( control => control.BeginUpdate() );
        }

        /// <summary>
        /// Only direct children of each tab page are checked, and controls not implementing T are
        /// skipped; in this class T is IStyleModelDisplayControl or the informational-profile
        /// notification interface.
        /// </summary>
        void ForEachStyleModelControl<T>( Action<T> action ) where T : class
        {
            foreach( TabPage tab in _tabControl.TabPages )
            {
                foreach( Control ctrl in tab.Controls )
                {
                    T styleControl = ctrl as T;
                    if( styleControl != null )
                    {
                        action( styleControl );
                    }
                }
            }
        }

        #endregion

        #region Undo/Redo rdStructure
        void ExecuteOptionalDeferredActions()
        {
            ForEachStyleModelControl<IStyleModelDisplayControl>( control => control.ExecuteOptionalDeferredActions() );
        }

        /// <summary>
        /// The action is applied by calling its Redo and only then recorded, and its result is
        /// handed back to the caller. Inside a compound action the deferred actions wait for
        /// EndCompoundAction, so they run once per group instead of after each step; the modified
        /// flag is updated either way.
        /// </summary>
        internal object PerformUndoAction( IUndoableAction action )
        {
            object result = action.Redo();
            _undoManager.AddAction( action );
            if( !_undoManager.InCompoundAction )
            {
                ExecuteOptionalDeferredActions();
            }
            CheckModified();
            return result;
        }

        internal void BeginCompoundAction()
        {
            // Opens an unnamed compound action; each call needs a matching EndCompoundAction so
            // the deferred actions and the modified check eventually run.
            _undoManager.BeginCompoundAction( "" );
        }

        internal void EndCompoundAction()
        {
            _undoManager.EndCompoundAction();
            // Deferred actions and the modified check run only once the outermost compound action
            // has closed, that is when InCompoundAction turns false.
            if( !_undoManager.InCompoundAction )
            {
                ExecuteOptionalDeferredActions();
                CheckModified();
            }
        }

        void CheckModified()
        {
            // The model's modified flag mirrors the undo manager's Dirty state; OnModelSaved sets
            // the manager's save point on each save.
            _model.SetModified( _undoManager.Dirty );
        }
        #endregion

        internal StyleControlPageType SelectedPageType
        {
            get
            {
                // Any selection other than the general or style page, including no selection,
                // reports Strings; likewise the setter sends every value other than General and
                // StyleEntries to the localization page.
                if( _tabControl.SelectedPage == _tpGeneral )
                    return StyleControlPageType.General;
                else if( _tabControl.SelectedPage == _tpStyle )
                    return StyleControlPageType.StyleEntries;
                else
                    return StyleControlPageType.Strings;
            }

            set
            {
                if( value == StyleControlPageType.General )
                    _tabControl.SelectedPage = _tpGeneral;
                else if( value == StyleControlPageType.StyleEntries )
                    _tabControl.SelectedPage = _tpStyle;
                else
                    _tabControl.SelectedPage = _tpStrings;
            }
        }

        internal StyleDataModel DataModel
        {
            get
            {
                // Needs a model to have been set; reads through the current StyleModel.
                return _model.DataModel;
            }
        }

        internal void ClearUndoHistory()
        {
            _undoManager.Clear();
        }

        #region EventHandling
        protected override void OnHandleDestroyed( EventArgs e )
        {
            base.OnHandleDestroyed( e );
            // Unhooks the model's events when the window handle goes away so the model stops
            // calling into this control; SetModel hooks them up for the next model.
            DetachFromModel( _model );
        }

        void AttachToModel( StyleModel model )
        {
            if( model != null )
            {
                model.Saved += new EventHandler( OnModelSaved );
                model.InformationalProfileChanged += new EventHandler( OnInformationalProfileChanged );
            }
        }

        void DetachFromModel( StyleModel model )
        {
            if( model != null )
            {
                model.Saved -= OnModelSaved;
                model.InformationalProfileChanged -= OnInformationalProfileChanged;
            }
        }

        void OnInformationalProfileChanged( object sender, EventArgs e )
        {
            // Forwarded only to page controls that implement the notification interface; the
            // others are not told of the change.
            ForEachStyleModelControl<IStyleModelDisplayControlNotifyInformationalProfileChange>( control => control.OnInformationalProfileChanged() );
        }

        void OnModelSaved( object sender, EventArgs e )
        {
            _undoManager.SetSavePoint();
        }

        IStyleModelDisplayControl GetSelectedStyleControl()
        {
            if( _tabControl.SelectedPage != null )
                return GetStyleControlFromTab( _tabControl.SelectedPage );
            return null;
        }

        IStyleModelDisplayControl GetStyleControlFromTab( TabPage tab )
        {
            // Returns the first child of the page that implements IStyleModelDisplayControl, or
            // null when none does.
            foreach( Control ctrl in tab.Controls )
            {
                IStyleModelDisplayControl styleControl = ctrl as IStyleModelDisplayControl;
                if( styleControl != null )
                    return styleControl;
            }
            return null;
        }

        #endregion
    }
}
