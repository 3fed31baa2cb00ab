/*
 * Main window of the editor. It hosts a menu bar, a toolbar and at most one open style, whose
 * editing control fills the remaining area. On load it finds every command class in this assembly
 * by reflection, sorts them, and builds the menu and toolbar from that list. A 250 ms timer then
 * re-polls each command's Enabled state. Menu items call back into ExecuteCommand, which checks
 * Enabled and reports any exception through the message service.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using TD.SandBar;
using System.IO;
using PELTELOR.ElreVia.VisualStyles;
using System.Collections.Generic;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.VisualStylesEditor.Commands;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.VisualStylesEditor
{
    public class MainForm : Form
    {
        private MenuBar _menuBar;
        private TD.SandBar.ToolBar _toolBar;
        private IEnumerable<Commands.ICommandBase> _commands;
        private ControlAndModel _style;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer _menuTimer;

        #region ctor
        /// <summary>
        /// The bars are created after the designer code, inside a layout suspension, so docking is
        /// computed once when ResumeLayout runs.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            try
            {
                SuspendLayout();
                InitializeToolbarGeneral();
                InitializeMenuGeneral();
            }
            finally
            {
                ResumeLayout();
            }
        }
        #endregion

        #region Command Stuff
        public void ExecuteCommand(ICommand cmd)
        {
            Debug.Assert(cmd != null, "cmd != null");

            try
            {
                // Enabled is checked again here because the timer refreshes item states only every
                // 250 ms. An exception from either call is shown as an error instead of
                // propagating out of the menu event.
                if (cmd.Enabled(this))
                {
                    cmd.Execute(this);
                }
            }
            catch (Exception e)
            {
                Engine.MessageService.Error(e.Message);
            }
        }

        public void ExecuteCommand(ICommandWithArgs cmd, object arg)
        {
            Debug.Assert(cmd != null, "cmd != null");

            try
            {
                if (cmd.Enabled(this))
                {
                    cmd.Execute(this, arg);
                }
            }
            catch (Exception e)
            {
                Engine.MessageService.Error(e.Message);
            }
        }
        #endregion

        public static string AppName
        {
            get { return Properties.Resources.VisualStylesEditor; }
        }

        private void InitializeToolbarGeneral()
        {
            // Configure toolbar
            _toolBar = new TD.SandBar.ToolBar();
            _toolBar.Guid = new Guid("556AA281-D985-464a-8E26-755699006435");
            _toolBar.Name = "_toolBar";
            _toolBar.Renderer = new WhidbeyRenderer();
            _toolBar.Dock = DockStyle.Top;

            // Add ToolBar to form
            Controls.Add(_toolBar);
        }

        /// <summary>
        /// The menu bar is added after the toolbar. WinForms docks later-added controls first, so
        /// the menu bar takes the top edge and the toolbar sits beneath it.
        /// </summary>
        private void InitializeMenuGeneral()
        {
            // Configure menubar
            _menuBar = new MenuBar();
            _menuBar.AllowHorizontalDock = false;
            _menuBar.AllowVerticalDock = false;
            _menuBar.Guid = new Guid("EB44B69D-9032-4ea3-94EA-FBAD2E6AB578");
            _menuBar.Movable = false;
            _menuBar.Name = "_menuBar";
            _menuBar.OwnerForm = this;
            _menuBar.Renderer = new WhidbeyRenderer();
            _menuBar.Resizable = false;
            _menuBar.ShowMdiSystemMenu = false;
            _menuBar.Tearable = false;
            _menuBar.Dock = DockStyle.Top;
            // Add MenuBar to form
            Controls.Add(_menuBar);
        }

        public MenuBar MenuBar
        {
            get { return _menuBar; }
        }

        public TD.SandBar.ToolBar ToolBar
        {
            get { return _toolBar; }
        }

        internal ControlAndModel StyleControlAndModel
        {
            set
            {
                // The old style is closed, unhooked from the caption handler and removed before
                // the new one is attached, so the form never holds two editing controls.
                if (_style != null)
                {
                    _style.Close();
                    _style.ModifiedChanged -= ModifiedChanged;
                    Controls.Remove(_style.Control);
                    _style = null;
                }
                if (value != null)
                {
                    value.ModifiedChanged += ModifiedChanged;
                    Controls.Add(value.Control);
                    // Index 0 puts the editor at the front of the z-order, so it is docked last
                    // and Fill takes only the space left under the bars.
                    Controls.SetChildIndex(value.Control, 0);
                    value.Control.Dock = DockStyle.Fill;
                    _style = value;
                }

                // Runs in every case, including null, so the caption drops the file name once no
                // style is open.
                UpdateCaption();
            }
            get { return _style; }
        }

        internal void UpdateCaption()
        {
            if (_style != null)
            {
                // For example, a style saved as blue.style shows "blue.style* - " followed by
                // AppName while Modified is true, and the same text without the asterisk
                // otherwise.
                string name = Path.GetFileName(_style.Path);
                if (_style.Modified)
                {
                    Text = string.Format("{0}* - {1}", name, AppName);
                }
                else
                {
                    Text = string.Format("{0} - {1}", name, AppName);
                }
            }
            else
            {
                Text = string.Format("{0}", AppName);
            }
        }

        internal void RebuildMenu()
        {
            MenuHelper helper = new MenuHelper(this);
            helper.RebuildMenuBar(Commands);
        }

        #region Events
        private void ModifiedChanged(object sender, EventArgs e)
        {
            UpdateCaption();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            UpdateCaption();
            RebuildMenu();

            // Rebuild ToolBar
            ToolBarHelper tbhelper = new ToolBarHelper(this);
            tbhelper.RebuildTooBar(Commands);

            // The timer starts only after the menu and toolbar exist, because each tick walks
            // their items.
            _menuTimer.Start();

            try
            {
                CommandLine cmd = new CommandLine();
                // A file is opened only when exactly one command-line subject is given. A failure
                // is reported rather than escaping the Load handler.
                if (cmd.Subjects.Length == 1)
                {
                    FileCommandHelper.OpenFile(this, cmd.Subjects[0]);
                }
            }
            catch (Exception ex)
            {
                Engine.MessageService.Error(ex.Message);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A false result from CloseCurrentStyle cancels the window close.
            if (!FileCommandHelper.CloseCurrentStyle(this))
            {
                e.Cancel = true;
            }
        }

        private void _menuTimer_Tick(object sender, EventArgs e)
        {
			MenuHelper helper = new MenuHelper(this);
			helper.RefreshState();

			ToolBarHelper tbhelper = new ToolBarHelper(this);
			tbhelper.RefreshState();
        }
        #endregion

        private IEnumerable<Commands.ICommandBase> Commands
        {
            get
            {
                // The list is built once on first use, then reused by both the menu and toolbar
                // rebuilds.
                if (_commands == null)
                {
                    FillCommands();
                }
                return _commands;
            }
        }

        private void FillCommands()
        {
            List<Commands.ICommandBase> commands = new List<ICommandBase>();

            foreach (Type type in GetType().Assembly.GetTypes())
            {
                // Every concrete type assignable to ICommandBase is created through its
                // parameterless constructor. A type that cannot be created is left out of the
                // menus without any message.
                if (typeof(Commands.ICommandBase).IsAssignableFrom(type)
                    && !type.IsInterface && !type.IsAbstract)
                {
                    try
                    {
                        commands.Add((Commands.ICommandBase)Activator.CreateInstance(type));
                    }
                    catch
                    {
                    }
                }
            }

            // Orders by group ordinal, then by command ordinal, so StyleAddChildCommand (3000,
            // 100) precedes LocalizationAddLanguageCommand (4000, 100). MenuHelper depends on this
            // order, because it opens a new top-level menu whenever the group name changes.
            commands.Sort((Commands.ICommandBase cmd1, Commands.ICommandBase cmd2) =>
            {
                Debug.Assert(cmd1.Group != null, "cmd1.Group != null");
                Debug.Assert(cmd2.Group != null, "cmd2.Group != null");

                if (cmd1.Group.Ordinal != cmd2.Group.Ordinal)
                {
                    return cmd1.Group.Ordinal - cmd2.Group.Ordinal;
                }
                return cmd1.Ordinal - cmd2.Ordinal;
            });

            _commands = commands;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the refresh timer, so disposing the form disposes the
            // timer as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this._menuTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _menuTimer
            // 
            this._menuTimer.Interval = 250;
            this._menuTimer.Tick += new System.EventHandler(this._menuTimer_Tick);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "MainForm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
