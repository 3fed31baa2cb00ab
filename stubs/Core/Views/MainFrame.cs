// Part of the stand-in for the platform: the main frame. A main window whose menus hold the commands
// of the loaded parts, one menu a command category; a command runs when picked. Views and editors
// open as pages of the area below the menus (a view that docks at a side, such as the tool box, as a page of
// the area beside it, so that both show at once); the status bar shows the active profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Views
{
    [TypeGuid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}")]
    public class MainFrame : Form, IFrame9
    {
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly TabControl _viewArea = new TabControl();
        /// <summary>The pages of the views that dock at the left or right; shown beside the view area while it has any.</summary>
        private readonly TabControl _sideArea = new TabControl();
        private readonly SplitContainer _split = new SplitContainer();
        /// <summary>Whether the view last brought to the front is one of the side area.</summary>
        private bool _bSideInFront;
        private readonly StatusStrip _status = new StatusStrip();

        public MainFrame()
        {
            // The product's name and icon come from the OEM customization (a brand-label provider).
            IOEMCustomization oem = SystemInstances.Engine is IEngine3 ? ((IEngine3)SystemInstances.Engine).OEMCustomization : null;
            Text = oem != null ? oem.ProductName : Application.ProductName;
            if (oem != null && oem.GetValue(null, "Icon") is System.Drawing.Icon)
                Icon = (System.Drawing.Icon)oem.GetValue(null, "Icon");
            Width = 1024;
            Height = 768;
            // It opens at the screen's top-left corner: Mono places each new window 22 pixels further down and to the right,
            // a dozen windows later past the screen's edge.
            StartPosition = FormStartPosition.Manual;
            Location = System.Drawing.Point.Empty;
            _viewArea.Dock = DockStyle.Fill;
            _sideArea.Dock = DockStyle.Fill;
            _split.Dock = DockStyle.Fill;
            _split.Panel1.Controls.Add(_sideArea);
            _split.Panel2.Controls.Add(_viewArea);
            _split.Panel1Collapsed = true;
            _split.SplitterDistance = 250;
            Controls.Add(_split);
            Controls.Add(_menu);
            Controls.Add(_status);
            MainMenuStrip = _menu;
            // The menus wrap into a second row rather than hide behind the window's edge.
            _menu.LayoutStyle = ToolStripLayoutStyle.Flow;
            _status.Items.Add(new ToolStripStatusLabel(ComponentManager.Singleton.ActiveProfileName ?? string.Empty));
            BuildMenus();
            AddStatusFields();
            AddOptionsMenu();
            AddFileMenu();
            AddPropertiesMenu();
            AddWindowMenu();
            // A category's menu is in the menu bar only while one of its items shows there (as the view in front decides),
            // from the window's first showing on.
            Timer menuTimer = new Timer { Interval = 500 };
            menuTimer.Tick += (s, e) => ShowMenusWithItems();
            menuTimer.Start();
            Load += (s, e) => ShowMenusWithItems();
            Disposed += (s, e) => menuTimer.Dispose();
            HelpKeyFilter helpKeyFilter = new HelpKeyFilter(this);
            Application.AddMessageFilter(helpKeyFilter);
            Disposed += (s, e) => Application.RemoveMessageFilter(helpKeyFilter);
            // The editors of a deleted object (and of the objects below it) close.
            Objects.ObjectRemovedEventHandler onRemoved = (s, e) =>
            {
                foreach (IEditorView editorView in GetEditorViews().Where(v => v.Editor.ProjectHandle == e.ProjectHandle
                    && !SystemInstances.ObjectMgr.ExistsObject(e.ProjectHandle, v.Editor.ObjectGuid)).ToArray())
                    CloseView(editorView);
            };
            SystemInstances.ObjectMgr.ObjectRemoved += onRemoved;
            Disposed += (s, e) => SystemInstances.ObjectMgr.ObjectRemoved -= onRemoved;
            // The editors of a renamed object hand in what they hold before the rename (else their copy would put the
            // old declaration header back), then show the object under its new name and with the header renamed with it.
            Objects.ObjectRenamingEventHandler onRenaming = (s, e) =>
            {
                foreach (IEditorView editorView in GetEditorViews(e.ProjectHandle, e.ObjectGuid))
                    SystemInstances.Engine.EditorManager.SaveEditor(editorView.Editor, true);
            };
            Objects.ObjectRenamedEventHandler onRenamed = (s, e) =>
            {
                foreach (IEditorView editorView in GetEditorViews(e.ProjectHandle, e.ObjectGuid))
                {
                    editorView.Reload();
                    UpdateCaption(editorView);
                }
            };
            SystemInstances.ObjectMgr.ObjectRenaming += onRenaming;
            SystemInstances.ObjectMgr.ObjectRenamed += onRenamed;
            Disposed += (s, e) => { SystemInstances.ObjectMgr.ObjectRenaming -= onRenaming; SystemInstances.ObjectMgr.ObjectRenamed -= onRenamed; };
            _viewArea.Enter += (s, e) => _bSideInFront = false;
            _sideArea.Enter += (s, e) => _bSideInFront = _sideArea.TabCount > 0;
            // The editor whose page is left is committed, as the host commits a deactivated editor, so that the others
            // read its changes (062: an ECU's Add PG lists the database that the J1939 manager's editor has just taken).
            _viewArea.Deselected += (s, e) =>
            {
                IEditorView left = EditorViewOfPage(e.TabPage);
                if (left != null && SystemInstances.Engine.EditorManager.GetEditors().Contains(left.Editor))
                    SystemInstances.Engine.EditorManager.SaveEditor(left.Editor, true);
            };
            _viewArea.SelectedIndexChanged += (s, e) =>
            {
                _bSideInFront = false;
                IEditorView editorView = EditorViewOfPage(_viewArea.SelectedTab);
                if (editorView != null)
                    _lastEditorViewInFront = editorView;
                if (ActiveViewChanged != null)
                    ActiveViewChanged(this, EventArgs.Empty);
            };
        }

        public event EventHandler ActiveViewChanged;

        /// <summary>The stand-in frame builds its menus from the loaded commands each start and keeps no
        /// stored menu, toolbar, shortcut or start view configuration.</summary>
        public IFrameConfiguration Configuration
        {
            get { return null; }
        }

        public event ViewEventHandler ViewOpened;

        public event ViewEventHandler ViewClosed;

        public event ViewCancelEventHandler ViewClosing;

        /// <summary>Closes the view's page, unless a handler of ViewClosing cancels; the view's control is disposed.</summary>
        public void CloseView(IView view)
        {
            TabPage page = view == null ? null : view.Control.Parent as TabPage;
            TabControl area = page == null ? null : page.Parent as TabControl;
            if (page == null || (area != _viewArea && area != _sideArea))
                return;
            ViewCancelEventArgs e = new ViewCancelEventArgs(view);
            if (ViewClosing != null)
                ViewClosing(this, e);
            if (e.Cancel)
                return;
            // A closed editor's changes are saved to its object, and the editor manager forgets it. The focus leaves the
            // page first, so that a control takes what was typed into it (Mono's Validate does nothing).
            IEditorView editorView = view as IEditorView;
            if (editorView != null && _editorViews.Contains(editorView))
            {
                if (page.ContainsFocus)
                    area.Focus();
                // (a deleted object's editor has nothing to save to)
                if (SystemInstances.ObjectMgr.ExistsObject(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid))
                    SystemInstances.Engine.EditorManager.SaveEditor(editorView.Editor, true);
                SystemInstances.Engine.EditorManager.CloseEditor(editorView.Editor);
            }
            // Mono moves the active control of a removed page into the tab control, which fails where it was the last page;
            // and it keeps the index in front, which fails to draw once it is past the last page: the page before (or
            // after) the closed one comes to the front first, and the page in front stays there. Mono's tab control takes the
            // focus as its page in front changes: a control outside the closed page that had it takes it back.
            Control focused = ActiveControl;
            while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
                focused = ((ContainerControl)focused).ActiveControl;
            int nIndex = area.TabPages.IndexOf(page);
            if (area.SelectedTab == page)
                area.SelectedIndex = area.TabPages.Count == 1 ? -1 : nIndex > 0 ? nIndex - 1 : 1;
            TabPage front = area.SelectedTab;
            area.TabPages.Remove(page);
            if (front != null)
                area.SelectedTab = front;
            if (focused != null && ContainsFocus && !page.Contains(focused))
                focused.Focus();
            if (area == _sideArea && _sideArea.TabCount == 0)
            {
                _split.Panel1Collapsed = true;
                _bSideInFront = false;
            }
            _views.RemoveAll(v => v.View == view);
            _editorViews.RemoveAll(v => v == view);
            if (ViewClosed != null)
                ViewClosed(this, new ViewEventArgs(view));
            page.Dispose();
        }

        private void OnViewOpened(IView view)
        {
            if (ViewOpened != null)
                ViewOpened(this, new ViewEventArgs(view));
        }

        /// <summary>File > New, Open, Save, Save As and Close work on the primary project through the
        /// engine's project manager (and so through the object manager).</summary>
        private void AddFileMenu()
        {
            ToolStripMenuItem file = Menus.FirstOrDefault(m => m.Text == "File");
            if (file == null)
            {
                file = new ToolStripMenuItem("File");
                _menu.Items.Insert(0, file);
            }
            ToolStripMenuItem save = new ToolStripMenuItem("Save Project", null, (s, e) => FileCommand(() => { CommitFocusedControl(); Projects.PrimaryProject.Save(); }));
            ToolStripMenuItem saveAs = new ToolStripMenuItem("Save Project As...", null, (s, e) => FileCommand(() =>
            {
                CommitFocusedControl();
                string stPath = AskProjectFile(true);
                if (stPath != null)
                    Projects.PrimaryProject.SaveAs(stPath);
            }));
            ToolStripMenuItem close = new ToolStripMenuItem("Close Project", null, (s, e) => FileCommand(() => CloseProject()));
            file.DropDownItems.Insert(0, new ToolStripMenuItem("New Project...", null, (s, e) => FileCommand(() =>
            {
                string stPath = AskProjectFile(true);
                if (stPath != null && CloseProject())
                    Projects.CreateProject(System.IO.Path.GetDirectoryName(stPath), System.IO.Path.GetFileName(stPath), ProjectAttributes.Primary).Save();
            })));
            file.DropDownItems.Insert(1, new ToolStripMenuItem("Open Project...", null, (s, e) => FileCommand(() =>
            {
                string stPath = AskProjectFile(false);
                if (stPath != null && CloseProject())
                    Projects.OpenProject(stPath, ProjectAttributes.Primary);
            })));
            file.DropDownItems.Insert(2, save);
            file.DropDownItems.Insert(3, saveAs);
            file.DropDownItems.Insert(4, close);
            file.DropDownOpening += (s, e) =>
            {
                IProject primary = Projects.PrimaryProject;
                save.Enabled = saveAs.Enabled = primary != null && !primary.ReadOnly;
                close.Enabled = primary != null;
            };
        }

        /// <summary>The focused control hands in what it shows, as when the user clicks an editor's tab: the focus goes to the
        /// view area (its bindings write as it is left; a menu click takes no focus, Mono's Validate does nothing) and back.</summary>
        private void CommitFocusedControl()
        {
            Control control = ActiveControl;
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                control = ((ContainerControl)control).ActiveControl;
            if (control != null && control != _viewArea && _viewArea.Focus())
                control.Focus();
        }

        private static IProjectManager Projects
        {
            get { return SystemInstances.Engine.Projects; }
        }

        /// <summary>Closes the primary project: first its views (a view with changes commits them, or the user
        /// cancels), then, after asking whether to save its changes, the project; false if the user cancels.</summary>
        internal bool CloseProject()
        {
            IProject primary = Projects.PrimaryProject;
            if (primary == null)
                return true;
            foreach (IHasCommittableChanges view in GetViews().OfType<IHasCommittableChanges>().ToArray())
            {
                if (!view.CommitChanges(primary.Handle, true, true))
                    return false;
            }
            foreach (IEditorView editorView in GetEditorViews().Where(v => v.Editor.ProjectHandle == primary.Handle).ToArray())
                CloseView(editorView);
            if (primary.Dirty && !primary.ReadOnly)
            {
                PromptResult result = SystemInstances.Engine.MessageService.Prompt(
                    "Save the changes of the project '" + System.IO.Path.GetFileNameWithoutExtension(primary.Path) + "'?",
                    PromptChoice.YesNoCancel, PromptResult.Yes);
                if (result == PromptResult.Cancel)
                    return false;
                if (result == PromptResult.Yes)
                    primary.Save();
            }
            primary.Close();
            return true;
        }

        /// <summary>Closing the window closes the primary project as Close Project does; Cancel keeps the window open.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            bool bClosed = false;
            if (!e.Cancel)
                FileCommand(() => bClosed = CloseProject());
            e.Cancel = !bClosed;
        }

        private string AskProjectFile(bool bSave)
        {
            using (FileDialog dialog = bSave ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dialog.Filter = "Projects (*" + Engine.ProjectManager.PROJECT_EXTENSION + ")|*" + Engine.ProjectManager.PROJECT_EXTENSION + "|All files (*.*)|*.*";
                dialog.DefaultExt = Engine.ProjectManager.PROJECT_EXTENSION;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private static void FileCommand(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
        }

        /// <summary>Window > Close (Ctrl+F4) closes the active document: the editor or document view whose page is in
        /// front (also while a tool view of the side was clicked last), else the editor in front (a tool view stays); Close
        /// View closes the view last clicked, a tool view too.</summary>
        private void AddWindowMenu()
        {
            ToolStripMenuItem window = new ToolStripMenuItem("Window");
            ToolStripMenuItem close = new ToolStripMenuItem("Close", null, (s, e) => CloseView(ActiveView is IEditorView
                || (ActiveView != null && ActiveView.DefaultDockingPosition == DockingPosition.Document) ? ActiveView
                : _views.Select(v => v.View).FirstOrDefault(v => v.Control.Parent == _viewArea.SelectedTab && v.DefaultDockingPosition == DockingPosition.Document)
                ?? EditorViewInFront)) { ShortcutKeys = Keys.Control | Keys.F4 };
            window.DropDownItems.Add(close);
            window.DropDownItems.Add(new ToolStripMenuItem("Close View", null, (s, e) => CloseView(ActiveView)));
            _menu.Items.Add(window);
        }

        /// <summary>F1 asks the dialog in front (the form of the focused control), else the view in front, for its help
        /// topic and hands it to the online help service (part 088), where one is loaded.</summary>
        private class HelpKeyFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x100;
            private const int WM_LBUTTONDOWN = 0x201;
            private const int WM_RBUTTONDOWN = 0x204;
            private static readonly Guid GUID_ONLINEHELPSERVICE = new Guid("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}");
            private readonly MainFrame _frame;

            public HelpKeyFilter(MainFrame frame)
            {
                _frame = frame;
            }

            public bool PreFilterMessage(ref Message m)
            {
                // A press of a mouse button in a view makes it the active one (its focus may not change: no Enter).
                if (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN)
                {
                    Control pressed = Control.FromChildHandle(m.HWnd);
                    if (pressed != null && pressed.FindForm() == _frame)
                        _frame.ActivateViewOf(pressed, false);
                    return false;
                }
                if (m.Msg != WM_KEYDOWN || (Keys)(int)(long)m.WParam != Keys.F1 || Control.ModifierKeys != Keys.None)
                    return false;
                Control focused = Control.FromChildHandle(m.HWnd);
                Form form = focused == null ? null : focused.FindForm();
                if (form != _frame && form != null && form.Modal)
                    return ShowHelp(form);
                return form == _frame && _frame.ActiveView != null && ShowHelp(_frame.ActiveView);
            }

            /// <summary>False where the help service is missing or the object has no help topic.</summary>
            private static bool ShowHelp(object obj)
            {
                PELTELOR.ElreVia.Core.OnlineHelp.IOnlineHelpService help = CreateOrNull(GUID_ONLINEHELPSERVICE) as PELTELOR.ElreVia.Core.OnlineHelp.IOnlineHelpService;
                if (help == null)
                    return false;
                try
                {
                    help.ShowContextSensitiveHelp(obj);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
        }

        /// <summary>Tools > Options... opens the options dialog with the option editors of the loaded parts.</summary>
        private void AddOptionsMenu()
        {
            ToolStripMenuItem tools = Menus.FirstOrDefault(m => m.Text == "Tools");
            if (tools == null)
            {
                tools = new ToolStripMenuItem("Tools");
                _menu.Items.Add(tools);
            }
            ToolStripMenuItem item = new ToolStripMenuItem("Options...");
            item.Click += (s, e) =>
            {
                using (OptionsDialog dialog = new OptionsDialog())
                    dialog.ShowDialog(this);
            };
            tools.DropDownItems.Add(item);
        }

        /// <summary>The command category of the object commands (the Object menu).</summary>
        private static readonly Guid GUID_OBJECTCOMMANDCATEGORY = new Guid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}");

        /// <summary>Object > Properties... opens the Properties dialog of the object selected in the primary
        /// project (by a navigator; its context menu offers it too).</summary>
        private void AddPropertiesMenu()
        {
            ToolStripMenuItem menu;
            if (!_categoryMenus.TryGetValue(GUID_OBJECTCOMMANDCATEGORY, out menu))
            {
                menu = new ToolStripMenuItem("Object");
                _categoryMenus[GUID_OBJECTCOMMANDCATEGORY] = menu;
                _menu.Items.Add(menu);
            }
            ToolStripMenuItem item = new ToolStripMenuItem("Properties...", null, (s, e) => ShowProperties());
            menu.DropDownItems.Add(item);
            menu.DropDownOpening += (s, e) => item.Enabled = SelectedObject != null;
        }

        /// <summary>The object of the one node selected in the primary project, or null.</summary>
        private PELTELOR.ElreVia.Core.Objects.IMetaObjectStub SelectedObject
        {
            get
            {
                IProject primary = Projects.PrimaryProject;
                PELTELOR.ElreVia.Core.Objects.ISVNode[] nodes = primary == null ? null : primary.SelectedSVNodes;
                if (nodes == null || nodes.Length != 1 || nodes[0].IsFolder)
                    return null;
                return nodes[0].GetMetaObjectStub();
            }
        }

        /// <summary>Shows the Properties dialog of the selected object.</summary>
        public void ShowProperties()
        {
            PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos = SelectedObject;
            if (mos == null)
                return;
            try
            {
                using (PropertiesDialog dialog = new PropertiesDialog(mos.ProjectHandle, mos.ObjectGuid))
                    dialog.ShowDialog(this);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
        }

        public Form Form
        {
            get { return this; }
        }

        public IMessageService MessageService
        {
            get { return SystemInstances.Engine.MessageService; }
        }

        /// <summary>The menus, each with the names of its commands, as the window shows them.</summary>
        public IEnumerable<ToolStripMenuItem> Menus
        {
            get { return _menu.Items.OfType<ToolStripMenuItem>(); }
        }

        /// <summary>The menu of each command category.</summary>
        private readonly Dictionary<Guid, ToolStripMenuItem> _categoryMenus = new Dictionary<Guid, ToolStripMenuItem>();

        private void BuildMenus()
        {
            Dictionary<Guid, ToolStripMenuItem> menus = _categoryMenus;
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICommand).FullName, null))
            {
                ICommand command;
                try
                {
                    command = (ICommand)ComponentManager.Singleton.CreateInstance(guid);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Command {0:B} not created: {1}", guid, e.Message);
                    continue;
                }
                if (command is IHasConditionalVisibility && ((IHasConditionalVisibility)command).Hidden)
                    continue;
                ToolStripMenuItem menu;
                if (!menus.TryGetValue(command.Category, out menu))
                {
                    string stText = CategoryText(command.Category);
                    menu = Menus.FirstOrDefault(m => m.Text == stText);
                    if (menu == null)
                    {
                        menu = new ToolStripMenuItem(stText);
                        _menu.Items.Add(menu);
                    }
                    menus[command.Category] = menu;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(command.Name ?? command.GetType().Name);
                item.ToolTipText = command.Description;
                item.Tag = command;
                if (!(command is IListCommand))
                    item.Click += (s, e) => Run(command);
                menu.DropDownItems.Add(item);
                // Of two commands of one name in one menu, one with another name where no menu tells them apart (021's
                // older Import..., "Import... [Obsolete]") leaves the menu bar; context menus keep it.
                bool bOtherOfSameName = command is IHasContextlessName && ((IHasContextlessName)command).ContextlessName != item.Text;
                menu.DropDownOpening += (s, e) =>
                {
                    // The commands are asked with the focus back where a dialog took it from, as they run (Run).
                    RestoreFocus();
                    // A command that is shown only in context menus (IsVisible(false)) leaves the menu bar.
                    item.Visible = IsVisible(command, false) && !(bOtherOfSameName && menu.DropDownItems.OfType<ToolStripMenuItem>().Any(i => i != item && i.Text == item.Text));
                    item.Enabled = command.Enabled;
                    if (command is IListCommand)
                        FillSubcommands(item, (IListCommand)command, false);
                    if (command is IToggleCommand)
                        item.Checked = ((IToggleCommand)command).Checked;
                };
                command.AddedToUI();
            }
        }

        private void ShowMenusWithItems()
        {
            if (SystemInstances.Engine.Frame != this)
                return;
            foreach (ToolStripMenuItem menu in _categoryMenus.Values.Distinct())
                menu.Visible = menu.DropDownItems.OfType<ToolStripMenuItem>().Any(i => i.Tag is ICommand ? IsVisible((ICommand)i.Tag, false) : i.Available);
        }

        private static string CategoryText(Guid category)
        {
            try
            {
                ICommandCategory cat = ComponentManager.Singleton.CreateInstance(category) as ICommandCategory;
                if (cat != null && !string.IsNullOrEmpty(cat.Text))
                    return cat.Text;
            }
            catch (ArgumentException)
            {
            }
            return "Commands";
        }

        /// <summary>Runs a command as picking it in the menu does.</summary>
        public void Run(ICommand command)
        {
            Run(command, false);
        }

        /// <summary>Runs a command as picking it in a menu does: a standard command of the second version makes its
        /// arguments for the menu bar or, with bContextMenu, a context menu.</summary>
        private void Run(ICommand command, bool bContextMenu)
        {
            try
            {
                string[] arguments = command is IStandardCommand2 ? ((IStandardCommand2)command).CreateBatchArguments(bContextMenu) : command.CreateBatchArguments();
                RestoreFocus();
                Engine.CommandManager.CommitEditors();
                if (arguments != null)
                    command.ExecuteBatch(arguments);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
        }

        /// <summary>Whether the command shows in a context menu (bContextMenu) or in the menu bar.</summary>
        private static bool IsVisible(ICommand command, bool bContextMenu)
        {
            if (command is IStandardCommand)
                return ((IStandardCommand)command).IsVisible(bContextMenu);
            return !bContextMenu;
        }

        /// <summary>A list command's subcommands as the item's submenu; entry n runs the command's arguments for n.</summary>
        private void FillSubcommands(ToolStripMenuItem item, IListCommand command, bool bContextMenu)
        {
            item.DropDownItems.Clear();
            string[] subcommands = command.Subcommands ?? new string[0];
            for (int i = 0; i < subcommands.Length; i++)
            {
                int nIndex = i;
                item.DropDownItems.Add(new ToolStripMenuItem(subcommands[i], null, (s, e) =>
                {
                    try
                    {
                        string[] arguments = command is IListCommand3 ? ((IListCommand3)command).CreateBatchArguments(nIndex, bContextMenu) : command.CreateBatchArguments(nIndex);
                        RestoreFocus();
                        Engine.CommandManager.CommitEditors();
                        if (arguments != null)
                            command.ExecuteBatch(arguments);
                    }
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.Message);
                    }
                }));
            }
            item.Enabled = item.Enabled && subcommands.Length > 0;
        }

        /// <summary>After a command's dialog the window takes the focus back, to the control that had it (as a
        /// window manager does), so that the command runs on it.</summary>
        private void RestoreFocus()
        {
            if (!Visible || ContainsFocus || ActiveControl == null)
                return;
            Control control = ActiveControl;
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                control = ((ContainerControl)control).ActiveControl;
            Activate();
            control.Focus();
        }

        /// <summary>Shows a control as a page of the view area and brings it to the front.</summary>
        public void OpenView(Control control, string stTitle)
        {
            OpenView(control, stTitle, _viewArea);
        }

        private void OpenView(Control control, string stTitle, TabControl area)
        {
            // The page has the area's size before it gets the control, so that a control laid out at its load fills it.
            TabPage page = new TabPage(stTitle) { Size = area.DisplayRectangle.Size };
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            area.TabPages.Add(page);
            area.SelectedTab = page;
            // A new view comes to the front (an editor's page after the views that its window opened beside it).
            if (area == _sideArea)
                _split.Panel1Collapsed = false;
            _bSideInFront = area == _sideArea;
        }

        /// <summary>Whether the view docks at the left or the right by default (it shows beside the view area then).</summary>
        private static bool DocksAtSide(IView view)
        {
            return view.DefaultDockingPosition == DockingPosition.Left || view.DefaultDockingPosition == DockingPosition.Right;
        }

        private class ViewInfo : IViewInfo
        {
            public Guid FactoryGuid { get; set; }
            public IView View { get; set; }
        }

        private readonly List<ViewInfo> _views = new List<ViewInfo>();

        /// <summary>Opens the view of a factory (created by its TypeGuid); a view of it that is open already stays where it is
        /// (beside the view area, or docked as a document, it comes to the front of its pane).</summary>
        public IView OpenView(Guid factoryGuid, string stInstanceArgs)
        {
            return OpenView(factoryGuid, stInstanceArgs, false);
        }

        /// <summary>Opens the view of a factory; a new view comes to the front, an open one only with bActivate (or beside the view area, or a document).</summary>
        public IView OpenView(Guid factoryGuid, string stInstanceArgs, bool bActivate)
        {
            ViewInfo info = _views.FirstOrDefault(v => v.FactoryGuid == factoryGuid && !v.View.Control.IsDisposed);
            if (info == null)
            {
                IViewFactory factory = ComponentManager.Singleton.CreateInstance(factoryGuid) as IViewFactory;
                if (factory == null)
                    return null;
                IView view = factory.Create();
                if (view == null)
                    return null;
                info = new ViewInfo { FactoryGuid = factoryGuid, View = view };
                _views.Add(info);
                OpenView(view.Control, view.Caption ?? factory.Name, DocksAtSide(view) ? _sideArea : _viewArea);
                OnViewOpened(view);
            }
            else if (bActivate)
                ActiveView = info.View;
            // An open view is shown in its pane where that hides no tool view's own pane: beside the view area, or among the
            // editors when it docks there as a document (090 brings the navigator of an undone object forward so, 014 its
            // compare, then focus it); a view that docks at the bottom (Messages) would have a pane of its own: it stays.
            else if (info.View.Control.Parent is TabPage && (DocksAtSide(info.View) || info.View.DefaultDockingPosition == DockingPosition.Document))
                ((TabControl)info.View.Control.Parent.Parent).SelectedTab = (TabPage)info.View.Control.Parent;
            return info.View;
        }

        public IViewFactoryManager ViewFactoryManager
        {
            get { return _viewFactoryManager; }
        }

        private readonly ViewFactoryManagerImpl _viewFactoryManager = new ViewFactoryManagerImpl();

        private class ViewFactoryManagerImpl : IViewFactoryManager
        {
            /// <summary>The default editor view factory found for the object and embedded types (the loaded plug-ins stay).</summary>
            private readonly Dictionary<string, Guid> _defaultFactories = new Dictionary<string, Guid>();

            public Guid GetDefaultEditorViewFactory(Type objectType, Type[] embeddedObjectTypes)
            {
                string stKey = TypesKey(objectType, embeddedObjectTypes);
                Guid found;
                if (_defaultFactories.TryGetValue(stKey, out found))
                    return found;
                found = Guid.Empty;
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEditorViewFactory).FullName, null))
                {
                    IEditorViewFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IEditorViewFactory;
                    // A page of the Properties dialog is never an object's editor.
                    if (factory != null && !(factory is IPropertiesEditorViewFactory) && factory.AcceptsObjectType(objectType, embeddedObjectTypes))
                    {
                        found = guid;
                        break;
                    }
                }
                _defaultFactories[stKey] = found;
                return found;
            }

            public Guid[] GetEditorViewFactories(Type objectType, Type[] embeddedObjectTypes)
            {
                List<Guid> factories = new List<Guid>();
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEditorViewFactory).FullName, null))
                {
                    IEditorViewFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IEditorViewFactory;
                    if (factory != null && factory.AcceptsObjectType(objectType, embeddedObjectTypes))
                        factories.Add(guid);
                }
                return factories.ToArray();
            }

            public IEditorViewFactory GetEditorViewFactory(Guid factoryGuid)
            {
                IEditorViewFactory factory = ComponentManager.Singleton.CreateInstance(factoryGuid) as IEditorViewFactory;
                if (factory == null)
                    throw new ArgumentException("No editor view factory with the GUID " + factoryGuid.ToString("B") + " is loaded.");
                return factory;
            }

            public Guid[] ViewFactories
            {
                get { return ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IViewFactory).FullName, null).ToArray(); }
            }
        }

        private readonly List<IEditorView> _editorViews = new List<IEditorView>();

        private IEditorView _lastEditorViewInFront;

        private IEditorView EditorViewOfPage(TabPage page)
        {
            return page == null ? null : _editorViews.FirstOrDefault(v => !v.Control.IsDisposed && v.Control.Parent == page);
        }

        /// <summary>The open editor view whose page is in front; while the page of a view (find, messages) is in
        /// front, the editor view that was in front last, as the editors stay in front beside the docked views.</summary>
        public IEditorView EditorViewInFront
        {
            get
            {
                TabPage page = _viewArea.SelectedTab;
                IEditorView editorView = EditorViewOfPage(page);
                if (editorView == null && page != null && _views.Any(v => v.View.Control.Parent == page)
                    && _editorViews.Contains(_lastEditorViewInFront) && !_lastEditorViewInFront.Control.IsDisposed)
                    editorView = _lastEditorViewInFront;
                return editorView;
            }
            set
            {
                TabPage page = value == null ? null : value.Control.Parent as TabPage;
                if (page != null && _viewArea.TabPages.Contains(page))
                    _viewArea.SelectedTab = page;
            }
        }

        internal static string TypesKey(Type objectType, Type[] embeddedObjectTypes)
        {
            return (objectType == null ? string.Empty : objectType.AssemblyQualifiedName) + "|" + (embeddedObjectTypes == null ? string.Empty : string.Join("|", embeddedObjectTypes.Select(t => t == null ? string.Empty : t.AssemblyQualifiedName)));
        }

        /// <summary>The icons found for the object types (with bBaseTypes), as the factories of the loaded plug-ins give them.</summary>
        private readonly Dictionary<string, System.Drawing.Icon> _icons = new Dictionary<string, System.Drawing.Icon>();

        /// <summary>The small icon of an object factory, else of an editor view factory, for the object's type.</summary>
        public System.Drawing.Icon GetIconForObject(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, bool bBaseTypes)
        {
            if (mos == null || mos.ObjectType == null)
                return null;
            string stKey = bBaseTypes + "|" + TypesKey(mos.ObjectType, mos.EmbeddedObjectTypes);
            System.Drawing.Icon icon;
            if (!_icons.TryGetValue(stKey, out icon))
                _icons[stKey] = icon = FindIconForObject(mos, bBaseTypes);
            return icon;
        }

        private System.Drawing.Icon FindIconForObject(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, bool bBaseTypes)
        {
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(PELTELOR.ElreVia.Core.Objects.IObjectFactory).FullName, null))
            {
                PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = CreateOrNull(guid) as PELTELOR.ElreVia.Core.Objects.IObjectFactory;
                if (factory != null && factory.ObjectType != null && factory.SmallIcon != null
                    && (factory.ObjectType == mos.ObjectType || (bBaseTypes && factory.ObjectType.IsAssignableFrom(mos.ObjectType))))
                    return factory.SmallIcon;
            }
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEditorViewFactory).FullName, null))
            {
                IEditorViewFactory factory = CreateOrNull(guid) as IEditorViewFactory;
                if (factory != null && factory.SmallIcon != null && factory.AcceptsObjectType(mos.ObjectType, mos.EmbeddedObjectTypes)
                    && (bBaseTypes || guid == ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes)))
                    return factory.SmallIcon;
            }
            return null;
        }

        /// <summary>The image that the object's default editor view factory draws from the object's state, where
        /// that factory draws one (IHasDynamicComplexIcons); else null.</summary>
        public System.Drawing.Image GetComplexIconForObject(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, bool bBaseTypes)
        {
            Guid factoryGuid = ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
            IHasDynamicComplexIcons factory = factoryGuid == Guid.Empty ? null : CreateOrNull(factoryGuid) as IHasDynamicComplexIcons;
            return factory != null ? factory.GetSmallComplexIcon(mos) : null;
        }

        private static object CreateOrNull(Guid guid)
        {
            try
            {
                return ComponentManager.Singleton.CreateInstance(guid);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Opens an editor of the object as a page: its factory's Create() makes the view, which is set to the object
        /// (an external editor view factory opens the object itself, and no view is made).</summary>
        public IEditorView OpenEditorView(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, Guid factoryGuid, string stInstanceArgs)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");
            // An object already open in an editor has its page brought to the front.
            IEditorView open = GetEditorViews(mos).FirstOrDefault();
            if (open != null && open.Control.Parent is TabPage)
            {
                // It shows the online state preselected for the opening (the instance that it is opened for).
                OnlineUI.OnlineUIServices online = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(OnlineUI.IOnlineUIServices).FullName) as OnlineUI.OnlineUIServices;
                if (open is OnlineUI.IHasOnlineMode && online != null && online.PreselectedOnlineState.OnlineApplication != Guid.Empty)
                    ((OnlineUI.IHasOnlineMode)open).OnlineState = online.PreselectedOnlineState;
                _viewArea.SelectedTab = (TabPage)open.Control.Parent;
                _bSideInFront = false;
                return open;
            }
            if (factoryGuid == Guid.Empty)
                factoryGuid = ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
            object factory = factoryGuid == Guid.Empty ? null : ComponentManager.Singleton.CreateInstance(factoryGuid);
            if (factory is IExternalEditorViewFactory)
            {
                ((IExternalEditorViewFactory)factory).Create(mos);
                return null;
            }
            System.Reflection.MethodInfo create = factory == null ? null : factory.GetType().GetMethod("Create", Type.EmptyTypes);
            object created = create == null ? null : create.Invoke(factory, null);
            if (created is IModalEditorView)
            {
                ShowModalEditorView((IModalEditorView)created, mos);
                return null;
            }
            IEditorView view = created as IEditorView;
            if (view == null)
                return null;
            view.SetObject(mos.ProjectHandle, mos.ObjectGuid);
            view.Reload();
            SystemInstances.Engine.EditorManager.AddEditor(view.Editor);
            _editorViews.RemoveAll(v => v.Control.IsDisposed);
            _editorViews.Add(view);
            OpenView(view.Control, mos.Name);
            OnViewOpened(view);
            return view;
        }

        /// <summary>A modal editor view (a dialog) edits the object while it is shown; OK takes the object to
        /// modify and saves what the dialog holds into it, Cancel saves without commit.</summary>
        private void ShowModalEditorView(IModalEditorView modal, PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos)
        {
            PELTELOR.ElreVia.Core.Objects.IEditor editor = modal.Editor;
            editor.SetObject(mos.ProjectHandle, mos.ObjectGuid);
            editor.Reload();
            SystemInstances.Engine.EditorManager.AddEditor(editor);
            // A dialog that names no position opens centred over the frame, as Tools > Options does (Mono puts each
            // new form further down the screen).
            if (modal.Form.StartPosition == FormStartPosition.WindowsDefaultLocation)
                modal.Form.StartPosition = FormStartPosition.CenterParent;
            try
            {
                bool bCommit = modal.Form.ShowDialog(this) == DialogResult.OK;
                if (bCommit)
                    editor.GetObjectToModify();
                SystemInstances.Engine.EditorManager.SaveEditor(editor, bCommit);
            }
            finally
            {
                SystemInstances.Engine.EditorManager.CloseEditor(editor);
                modal.Form.Dispose();
            }
        }

        public IEditorView[] GetEditorViews()
        {
            return _editorViews.Where(v => !v.Control.IsDisposed).ToArray();
        }

        public IEditorView[] GetEditorViews(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos)
        {
            return GetEditorViews().Where(v => v.Editor.ProjectHandle == mos.ProjectHandle && v.Editor.ObjectGuid == mos.ObjectGuid).ToArray();
        }

        public IEditorView[] GetEditorViews(int nProjectHandle, Guid objectGuid)
        {
            return GetEditorViews().Where(v => v.Editor.ProjectHandle == nProjectHandle && v.Editor.ObjectGuid == objectGuid).ToArray();
        }

        private readonly PerspectiveManager _perspectiveMgr = new PerspectiveManager();

        public IPerspectiveManager PerspectiveMgr
        {
            get { return _perspectiveMgr; }
        }

        /// <summary>A view is shown while its page is in the view area.</summary>
        public ViewVisibility GetVisibility(IView view)
        {
            TabPage page = view == null ? null : view.Control.Parent as TabPage;
            return page != null && (page.Parent == _viewArea || page.Parent == _sideArea) ? ViewVisibility.Visible : ViewVisibility.Hidden;
        }

        public IView[] GetViews(Guid factoryGuid)
        {
            return _views.Where(v => v.FactoryGuid == factoryGuid && !v.View.Control.IsDisposed).Select(v => v.View).ToArray();
        }

        public IView[] GetViews()
        {
            return _views.Where(v => !v.View.Control.IsDisposed).Select(v => v.View).ToArray();
        }

        /// <summary>Shows the view's caption as its page title.</summary>
        public void UpdateCaption(IView view)
        {
            TabPage page = view == null ? null : view.Control.Parent as TabPage;
            if (page != null && page.Text != view.Caption)
                page.Text = view.Caption;
        }

        /// <summary>Marks the title of the view's page (when it is not in front) until its caption is shown again.</summary>
        public void FlashView(IView view)
        {
            TabPage page = view == null ? null : view.Control.Parent as TabPage;
            if (page != null && page.Parent is TabControl && ((TabControl)page.Parent).SelectedTab != page)
                page.Text = "* " + view.Caption;
        }

        /// <summary>Draws the field into the image of its label (drawing it first fixes its width).</summary>
        private void DrawStatusField(ToolStripStatusLabel label)
        {
            IOwnerDrawnStatusField field = (IOwnerDrawnStatusField)label.Tag;
            int nWidth;
            System.Drawing.Bitmap bitmap;
            do
            {
                nWidth = field.Width;
                bitmap = new System.Drawing.Bitmap(nWidth, 20);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.Clear(_status.BackColor);
                    field.Draw(g, new System.Drawing.Rectangle(0, 0, nWidth, 20));
                }
                if (nWidth != field.Width)
                    bitmap.Dispose();
            }
            while (nWidth != field.Width);
            System.Drawing.Image old = label.Image;
            label.Width = nWidth;
            label.Image = bitmap;
            if (old != null)
                old.Dispose();
        }

        /// <summary>The owner-drawn status fields of the loaded parts, at the right of the status bar; each is
        /// drawn again when it needs it, shows its tooltip and runs its command on a double-click.</summary>
        private void AddStatusFields()
        {
            List<ToolStripStatusLabel> labels = new List<ToolStripStatusLabel>();
            List<ToolStripStatusLabel> textLabels = new List<ToolStripStatusLabel>();
            ((ToolStripStatusLabel)_status.Items[0]).Spring = true;
            _status.Items[0].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IStatusField).FullName, null))
            {
                object instance = ComponentManager.Singleton.CreateInstance(guid);
                ITextStatusField textField = instance as ITextStatusField;
                if (textField != null)
                {
                    // A text field shows its text; it is read again with the owner-drawn fields.
                    ToolStripStatusLabel textLabel = new ToolStripStatusLabel { AutoSize = false, Width = textField.Width, Tag = textField, DoubleClickEnabled = true, Visible = false };
                    textLabel.DoubleClick += (s, e) =>
                    {
                        if (textField.DoubleClickCommand != null)
                            Run(textField.DoubleClickCommand);
                    };
                    _status.Items.Add(textLabel);
                    textLabels.Add(textLabel);
                    continue;
                }
                IOwnerDrawnStatusField field = instance as IOwnerDrawnStatusField;
                if (field == null)
                    continue;
                ToolStripStatusLabel label = new ToolStripStatusLabel { AutoSize = false, Tag = field, DoubleClickEnabled = true, DisplayStyle = ToolStripItemDisplayStyle.Image, ImageScaling = ToolStripItemImageScaling.None };
                DrawStatusField(label);
                label.MouseEnter += (s, e) => label.ToolTipText = field.ToolTipText;
                label.DoubleClick += (s, e) =>
                {
                    if (field.DoubleClickCommand != null)
                        Run(field.DoubleClickCommand);
                };
                _status.Items.Add(label);
                labels.Add(label);
            }
            if (labels.Count == 0 && textLabels.Count == 0)
                return;
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                foreach (ToolStripStatusLabel label in textLabels)
                {
                    ITextStatusField field = (ITextStatusField)label.Tag;
                    label.Visible = field.Visible;
                    label.Text = field.Text;
                    label.ForeColor = field.ForeColor;
                    label.BackColor = field.BackColor;
                }
                foreach (ToolStripStatusLabel label in labels)
                {
                    IOwnerDrawnStatusField field = (IOwnerDrawnStatusField)label.Tag;
                    label.Visible = field.Visible;
                    if (field.NeedsRedraw)
                        DrawStatusField(label);
                }
            };
            timer.Start();
            Disposed += (s, e) => timer.Dispose();
        }

        public IViewInfo GetViewInfo(IView view)
        {
            return _views.FirstOrDefault(v => v.View == view);
        }

        /// <summary>The open view whose page is in front.</summary>
        public IView ActiveView
        {
            get
            {
                TabPage page = _bSideInFront ? _sideArea.SelectedTab : _viewArea.SelectedTab;
                ViewInfo info = page == null ? null : _views.FirstOrDefault(v => v.View.Control.Parent == page);
                // The page in front may hold an editor view, which is the active view then.
                return info == null ? EditorViewOfPage(page) : info.View;
            }
            set
            {
                TabPage page = value == null ? null : value.Control.Parent as TabPage;
                if (page != null && _viewArea.TabPages.Contains(page))
                {
                    _viewArea.SelectedTab = page;
                    _bSideInFront = false;
                }
                else if (page != null && _sideArea.TabPages.Contains(page))
                {
                    _sideArea.SelectedTab = page;
                    _bSideInFront = true;
                }
            }
        }

        private static readonly Guid GUID_DEVICECOMMANDCATEGORY = new Guid("{61ACA6D6-F298-47be-972E-99601E7E9410}");

        /// <summary>A right-click (and a press of a mouse button) makes the clicked view the active one first (its page
        /// in front, with bFocus the control focused), so that the commands ask that view and its selection.</summary>
        private void ActivateViewOf(Control control, bool bFocus)
        {
            Control page = control;
            while (page != null && !(page is TabPage && (page.Parent == _viewArea || page.Parent == _sideArea)))
                page = page.Parent;
            if (page == null)
                return;
            TabControl area = (TabControl)page.Parent;
            area.SelectedTab = (TabPage)page;
            _bSideInFront = area == _sideArea;
            if (bFocus && !control.ContainsFocus)
                control.Focus();
        }

        /// <summary>A context menu of the loaded standard commands that are visible in context menus (and pass the filter).</summary>
        public void DisplayContextMenu(Guid contextGuid, Guid[] commandGuids, ContextMenuFilterCallback filter, Control control, System.Drawing.Point pt)
        {
            ActivateViewOf(control, true);
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (ToolStripMenuItem item in Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()))
            {
                ICommand command = item.Tag as ICommand;
                if (command == null || !IsVisible(command, true))
                    continue;
                // The device commands act on the devices tree's selection: they show in a navigator's menu.
                if (command.Category == GUID_DEVICECOMMANDCATEGORY && !(ActiveView is PELTELOR.ElreVia.NavigatorControl.INavigatorControl))
                    continue;
                Guid guid = TypeGuidAttribute.FromType(command.GetType()).Guid;
                if ((commandGuids != null && Array.IndexOf(commandGuids, guid) < 0) || (filter != null && !filter(guid)))
                    continue;
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Text) { Enabled = command.Enabled };
                if (command is IListCommand)
                    FillSubcommands(entry, (IListCommand)command, true);
                else
                    entry.Click += (s, e) => Run(command, true);
                menu.Items.Add(entry);
            }
            if (SelectedObject != null && ActiveView is PELTELOR.ElreVia.NavigatorControl.INavigatorControl)
            {
                if (menu.Items.Count > 0)
                    menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add(new ToolStripMenuItem("Properties...", null, (s, e) => ShowProperties()));
            }
            if (menu.Items.Count > 0)
                menu.Show(control, pt);
        }
    }
}
