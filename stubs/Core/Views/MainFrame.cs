// Part of the stand-in for the platform: the main frame. A main window whose menus hold the commands
// of the loaded parts, one menu a command category; a command runs when picked. Views and editors
// open as pages of the area below the menus; the status bar shows the active profile.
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
            _viewArea.Dock = DockStyle.Fill;
            Controls.Add(_viewArea);
            Controls.Add(_menu);
            Controls.Add(_status);
            MainMenuStrip = _menu;
            _status.Items.Add(new ToolStripStatusLabel(ComponentManager.Singleton.ActiveProfileName ?? string.Empty));
            BuildMenus();
            AddStatusFields();
            AddOptionsMenu();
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

        public Form Form
        {
            get { return this; }
        }

        /// <summary>The menus, each with the names of its commands, as the window shows them.</summary>
        public IEnumerable<ToolStripMenuItem> Menus
        {
            get { return _menu.Items.OfType<ToolStripMenuItem>(); }
        }

        private void BuildMenus()
        {
            Dictionary<Guid, ToolStripMenuItem> menus = new Dictionary<Guid, ToolStripMenuItem>();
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
                    menu = new ToolStripMenuItem(CategoryText(command.Category));
                    menus[command.Category] = menu;
                    _menu.Items.Add(menu);
                }
                ToolStripMenuItem item = new ToolStripMenuItem(command.Name ?? command.GetType().Name);
                item.ToolTipText = command.Description;
                item.Tag = command;
                item.Click += (s, e) => Run(command);
                menu.DropDownItems.Add(item);
                menu.DropDownOpening += (s, e) => item.Enabled = command.Enabled;
                command.AddedToUI();
            }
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
            try
            {
                string[] arguments = command.CreateBatchArguments();
                if (arguments != null)
                    command.ExecuteBatch(arguments);
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
        }

        /// <summary>Shows a control as a page of the view area and brings it to the front.</summary>
        public void OpenView(Control control, string stTitle)
        {
            TabPage page = new TabPage(stTitle);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            _viewArea.TabPages.Add(page);
            _viewArea.SelectedTab = page;
        }

        private class ViewInfo : IViewInfo
        {
            public Guid FactoryGuid { get; set; }
            public IView View { get; set; }
        }

        private readonly List<ViewInfo> _views = new List<ViewInfo>();

        /// <summary>Opens the view of a factory (created by its TypeGuid); a view of it that is open already comes to the front.</summary>
        public IView OpenView(Guid factoryGuid, string stInstanceArgs)
        {
            return OpenView(factoryGuid, stInstanceArgs, false);
        }

        /// <summary>Opens the view of a factory; a new view comes to the front, an open one only with bActivate.</summary>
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
                OpenView(view.Control, view.Caption ?? factory.Name);
            }
            else if (bActivate)
                ActiveView = info.View;
            return info.View;
        }

        public IViewFactoryManager ViewFactoryManager
        {
            get { return _viewFactoryManager; }
        }

        private readonly ViewFactoryManagerImpl _viewFactoryManager = new ViewFactoryManagerImpl();

        private class ViewFactoryManagerImpl : IViewFactoryManager
        {
            public Guid GetDefaultEditorViewFactory(Type objectType, Type[] embeddedObjectTypes)
            {
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEditorViewFactory).FullName, null))
                {
                    IEditorViewFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IEditorViewFactory;
                    if (factory != null && factory.AcceptsObjectType(objectType, embeddedObjectTypes))
                        return guid;
                }
                return Guid.Empty;
            }
        }

        /// <summary>Opens an editor of the object as a page: its factory's Create() makes the view, which is set to the object.</summary>
        public IEditorView OpenEditorView(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos, Guid factoryGuid, string stInstanceArgs)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");
            if (factoryGuid == Guid.Empty)
                factoryGuid = ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
            object factory = factoryGuid == Guid.Empty ? null : ComponentManager.Singleton.CreateInstance(factoryGuid);
            System.Reflection.MethodInfo create = factory == null ? null : factory.GetType().GetMethod("Create", Type.EmptyTypes);
            IEditorView view = create == null ? null : create.Invoke(factory, null) as IEditorView;
            if (view == null)
                return null;
            view.SetObject(mos.ProjectHandle, mos.ObjectGuid);
            OpenView(view.Control, mos.Name);
            return view;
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
            if (page != null && _viewArea.SelectedTab != page)
                page.Text = "* " + view.Caption;
        }

        /// <summary>The owner-drawn status fields of the loaded parts, at the right of the status bar; each is
        /// drawn again when it needs it, shows its tooltip and runs its command on a double-click.</summary>
        private void AddStatusFields()
        {
            List<ToolStripStatusLabel> labels = new List<ToolStripStatusLabel>();
            ((ToolStripStatusLabel)_status.Items[0]).Spring = true;
            _status.Items[0].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IStatusField).FullName, null))
            {
                IOwnerDrawnStatusField field = ComponentManager.Singleton.CreateInstance(guid) as IOwnerDrawnStatusField;
                if (field == null)
                    continue;
                ToolStripStatusLabel label = new ToolStripStatusLabel { AutoSize = false, Width = field.Width, Tag = field, DoubleClickEnabled = true };
                label.Paint += (s, e) => field.Draw(e.Graphics, new System.Drawing.Rectangle(System.Drawing.Point.Empty, label.Size));
                label.MouseEnter += (s, e) => label.ToolTipText = field.ToolTipText;
                label.DoubleClick += (s, e) =>
                {
                    if (field.DoubleClickCommand != null)
                        Run(field.DoubleClickCommand);
                };
                _status.Items.Add(label);
                labels.Add(label);
            }
            if (labels.Count == 0)
                return;
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                foreach (ToolStripStatusLabel label in labels)
                {
                    IOwnerDrawnStatusField field = (IOwnerDrawnStatusField)label.Tag;
                    label.Visible = field.Visible;
                    label.Width = field.Width;
                    if (field.NeedsRedraw)
                        label.Invalidate();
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
                TabPage page = _viewArea.SelectedTab;
                ViewInfo info = page == null ? null : _views.FirstOrDefault(v => v.View.Control.Parent == page);
                return info == null ? null : info.View;
            }
            set
            {
                TabPage page = value == null ? null : value.Control.Parent as TabPage;
                if (page != null && _viewArea.TabPages.Contains(page))
                    _viewArea.SelectedTab = page;
            }
        }

        /// <summary>A context menu of the loaded standard commands that are visible in context menus (and pass the filter).</summary>
        public void DisplayContextMenu(Guid contextGuid, Guid[] commandGuids, ContextMenuFilterCallback filter, Control control, System.Drawing.Point pt)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (ToolStripMenuItem item in Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()))
            {
                IStandardCommand command = item.Tag as IStandardCommand;
                if (command == null || !command.IsVisible(true))
                    continue;
                Guid guid = TypeGuidAttribute.FromType(command.GetType()).Guid;
                if ((commandGuids != null && Array.IndexOf(commandGuids, guid) < 0) || (filter != null && !filter(guid)))
                    continue;
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Text) { Enabled = command.Enabled };
                entry.Click += (s, e) => Run(command);
                menu.Items.Add(entry);
            }
            if (menu.Items.Count > 0)
                menu.Show(control, pt);
        }
    }
}
