/*
 * Drives the real user management forms: each test creates a project in a private temp folder,
 * opens commands and dialogs, and checks the status field, the recorded messages and the kept
 * permissions. Modal dialogs block the calling code, so every call that can open one runs inside
 * WithDialogs, whose timer answers the dialogs in turn by type. Private controls are reached by
 * name through Field, so a renamed field makes a test fail with a null reference rather than a
 * clear message. The constructor and Dispose share the engine's frame and message service,
 * swapping them in and restoring them around each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.UserManagementUI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 135: a user added on the Users and Groups page of Project Settings logs in with "usermgmt
    /// login" and its dialog; the status field names the user; a wrong password is refused.
    /// </summary>
    public class Part135_UserManagementUI : IDisposable
    {
        /// <summary>
        /// Component identifiers handed to ComponentManager to create the commands and the status
        /// field the tests use.
        /// </summary>
        static readonly Guid WorkspaceCommand = new Guid("{F97DFCB1-28A0-4af5-AC78-D20E8F17249A}");
        static readonly Guid LoginCommandGuid = new Guid("{C0130D68-F78B-4e12-9C50-AC27371EEA79}");
        static readonly Guid StatusFieldGuid = new Guid("{6C58C857-A1E5-4ef7-BFEE-88FDF1056403}");

        /// <summary>
        /// A new folder name for each test instance; the "N" format gives 32 hex digits with no
        /// braces or hyphens, so the name is valid on disk.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p135_" + Guid.NewGuid().ToString("N"));
        readonly MainFrame _frame;
        /// <summary>
        /// Takes the place of the engine's message service, so a test can count the errors shown
        /// instead of having a message box block it.
        /// </summary>
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _oldMessages;

        /// <summary>
        /// The platform must be started before the frame is made or the engine is used; the message
        /// service is swapped last, once the engine is there.
        /// </summary>
        public Part135_UserManagementUI()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _oldMessages = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        /// <summary>
        /// The recorder is taken out first, then every project a test left open is closed, since no
        /// test closes its own. The frame is detached from the engine before it is disposed, and
        /// the temp folder is removed with all its content.
        /// </summary>
        public void Dispose()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_oldMessages);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Looks up a non-public instance field on the object's runtime type; private fields
        /// declared on a base class are not found that way. A missing name gives null and a
        /// NullReferenceException; a wrong T gives an InvalidCastException.
        /// </summary>
        static T Field<T>(object owner, string stName)
        {
            return (T)owner.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs the action while a timer answers the modal dialogs that come up, each by the
        /// next answer of its type; a dialog without an answer left is cancelled.</summary>
        static void WithDialogs(Action action, params KeyValuePair<Type, Action<Form>>[] answers)
        {
            // Answers are used once each, in list order among those that match, so two answers of
            // one type serve the first and the second dialog of that type.
            List<KeyValuePair<Type, Action<Form>>> left = answers.ToList();
            Form last = null;
            // A Windows Forms timer ticks on the UI thread, also inside the message loop of a
            // modal dialog that action opens, which is how the answers reach dialogs while action
            // is still blocked.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                // The dialog answered last is left alone while still shown once no answer is left,
                // so it closes by its own answer instead of being cancelled on a later tick.
                if (dialog == null || dialog == last && dialog.Visible && left.Count == 0)
                    return;
                // A Form key is a wildcard for any dialog except the two login and user dialogs;
                // any other key must be the exact type, so a subclass does not match. In
                // AddUserInProjectSettings the first Form answer takes the settings dialog, the
                // UserDialog answer the user dialog, and the second Form answer the settings
                // dialog once it is on top again.
                int i = left.FindIndex(a => a.Key == dialog.GetType() || a.Key == typeof(Form) && !(dialog is UserDialog) && !(dialog is PlainLoginDialog));
                if (i < 0)
                {
                    // Cancelling ends the dialog's modal loop. With no answers given, as in
                    // WrongPasswordIsRefused, every modal dialog that comes up is cancelled.
                    dialog.DialogResult = DialogResult.Cancel;
                    return;
                }
                Action<Form> answer = left[i].Value;
                left.RemoveAt(i);
                last = dialog;
                answer(dialog);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposing stops the timer even when action throws, so no tick from this call
                // answers dialogs of a later one.
                timer.Dispose();
            }
        }

        /// <summary>
        /// Pairs the dialog type with its handler; Answer&lt;Form&gt; makes the wildcard entry.
        /// </summary>
        static KeyValuePair<Type, Action<Form>> Answer<T>(Action<Form> answer)
        {
            return new KeyValuePair<Type, Action<Form>>(typeof(T), answer);
        }

        /// <summary>Shows the Users and Groups page of the Project Settings dialog and presses its Add.</summary>
        static void PressAddUser(Form dialog)
        {
            // The editors table maps each tree node of the settings dialog to its page editor;
            // selecting the node of the Users and Groups editor makes the dialog show that page.
            foreach (DictionaryEntry entry in Field<Hashtable>(dialog, "_editors"))
            {
                if (entry.Value is UsersAndGroupsOptionEditor)
                    ((TreeTableViewNode)entry.Key).Selected = true;
            }
            // The selection change is handled through the message loop, so the page is in the
            // panel only after these events are run.
            Application.DoEvents();
            // Single also asserts the panel holds exactly one page.
            Control page = Field<Panel>(dialog, "_panel").Controls.Cast<Control>().Single();
            Assert.IsType<UsersAndGroupsOptionControl>(page);
            // The user dialog opens after this tick, its own modal loop answered by the timer.
            dialog.BeginInvoke(new Action(() => Field<Button>(page, "_addUserButton").PerformClick()));
        }

        /// <summary>Adds the user on the Users and Groups page of Project Settings and presses OK.</summary>
        static void AddUserInProjectSettings(string stName, string stPassword)
        {
            // The workspace command opens Project Settings modally; the three answers below handle
            // it, the user dialog it opens, and the settings dialog again.
            ICommand settings = (ICommand)ComponentManager.Singleton.CreateInstance(WorkspaceCommand);
            WithDialogs(() => settings.ExecuteBatch(new string[0]),
                Answer<Form>(PressAddUser),
                Answer<UserDialog>(dialog =>
                {
                    Field<TextBox>(dialog, "_nameTextBox").Text = stName;
                    Field<TextBox>(dialog, "_passwordTextBox").Text = stPassword;
                    Field<TextBox>(dialog, "_confirmPasswordTextBox").Text = stPassword;
                    ((Button)dialog.AcceptButton).PerformClick();
                }),
                Answer<Form>(dialog => ((Button)dialog.AcceptButton).PerformClick()));
        }

        /// <summary>
        /// Builds a handler for any login dialog that has these two text boxes, so it serves both
        /// PlainLoginDialog and SimplePlainLoginDialog.
        /// </summary>
        static Action<Form> Login(string stName, string stPassword)
        {
            return dialog =>
            {
                Field<TextBox>(dialog, "_userNameTextBox").Text = stName;
                Field<TextBox>(dialog, "_passwordTextBox").Text = stPassword;
                ((Button)dialog.AcceptButton).PerformClick();
            };
        }

        [Fact]
        public void UserAddedInProjectSettingsLogsInAndShowsInStatusField()
        {
            // Created as the primary project, which the login dialog and the status field refer
            // to.
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Users", ProjectAttributes.Primary);
            AddUserInProjectSettings("Ann", "s3cret");

            IStandardCommand login = (IStandardCommand)ComponentManager.Singleton.CreateInstance(LoginCommandGuid);
            Assert.Equal(new[] { "usermgmt", "login" }, login.BatchCommand);
            Assert.True(login.Enabled);
            ITextStatusField status = (ITextStatusField)ComponentManager.Singleton.CreateInstance(StatusFieldGuid);
            // Before any login the status field shows Nobody.
            Assert.Equal("Current user: Nobody", status.Text);

            string[] arguments = null;
            string stProject = null;
            // CreateBatchArguments shows the login dialog and turns its answers into arguments;
            // ExecuteBatch then logs in with them outside WithDialogs, as no dialog is expected
            // there.
            WithDialogs(() => arguments = login.CreateBatchArguments(), Answer<PlainLoginDialog>(dialog =>
            {
                // The project name is read before the login fills the dialog and closes it.
                stProject = Field<ComboBox>(dialog, "_projectComboBox").Text;
                Login("Ann", "s3cret")(dialog);
            }));
            login.ExecuteBatch(arguments);
            // The dialog names the project by its file name.
            Assert.Equal("Project: Users", stProject);
            Assert.Equal("Current user: Ann", status.Text);
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void UsersListNamesTheGroupsOfAUserAndAddGroupEachMemberOnce()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Users", ProjectAttributes.Primary);
            // A new project has exactly one user, Owner; Single fails otherwise.
            IUser owner = PELTELOR.ElreVia.UserManagementUI.Common.UserMgmt.GetUsers(project.Handle).GetAll().Single();
            // The Users list: the row below the user Owner names the group it is a member of.
            Type nodeType = typeof(GroupDialog).Assembly.GetType("PELTELOR.ElreVia.UserManagementUI.UserTreeTableNode");
            // The user node type is not public, so it is found by name and built through its
            // non-public constructor taking the project handle and the user.
            ITreeTableNode node = (ITreeTableNode)Activator.CreateInstance(nodeType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { project.Handle, owner }, null);
            Assert.Equal("Is member of Owner", ((IconLabelTreeTableViewCellData)node.GetChild(0).GetValue(0)).Label);
            // Add Group offers the user Owner and the group Owner, told apart.
            using (GroupDialog dialog = new GroupDialog())
            {
                // No group is passed, so the dialog is set up for a new group.
                dialog.Initialize(project.Handle, null);
                Assert.Equal(new[] { "Owner", "Owner (Group)" }, Field<CheckedListBox>(dialog, "_membersListBox").Items.Cast<object>().Select(o => o.ToString()));
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Refused", ProjectAttributes.Primary);
            AddUserInProjectSettings("Bob", "right");
            IStandardCommand login = (IStandardCommand)ComponentManager.Singleton.CreateInstance(LoginCommandGuid);
            ITextStatusField status = (ITextStatusField)ComponentManager.Singleton.CreateInstance(StatusFieldGuid);

            // The refused login shows the error and asks again; that dialog is cancelled.
            WithDialogs(() => login.ExecuteBatch(new[] { project.Handle.ToString(), "Bob", "wrong" }));
            // Exactly one error is recorded for the refused password.
            Assert.Single(_messages.Errors);
            Assert.Equal("Current user: Nobody", status.Text);
        }

        /// <summary>Change User logs in a user whose password begins and ends with a space (the password was
        /// passed on trimmed and refused).</summary>
        [Fact]
        public void ChangeUserLogsInWithAPasswordBetweenSpaces()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Spaces", ProjectAttributes.Primary);
            AddUserInProjectSettings("Ann", " s3cret ");
            // The Change User command; its login dialog is the SimplePlainLoginDialog type,
            // answered below with the password and its spaces.
            IStandardCommand change = (IStandardCommand)ComponentManager.Singleton.CreateInstance(new Guid("{AA65559B-3BCB-40B3-A6FE-871E3BAA8191}"));
            ITextStatusField status = (ITextStatusField)ComponentManager.Singleton.CreateInstance(StatusFieldGuid);

            string[] arguments = null;
            WithDialogs(() => arguments = change.CreateBatchArguments(), Answer<SimplePlainLoginDialog>(Login("Ann", " s3cret ")));
            change.ExecuteBatch(arguments);
            Assert.Equal("Current user: Ann", status.Text);
        }

        [Fact]
        public void ModifyDeniedToEveryoneIsKeptWithTheObjectAndRefusesTheLoggedOnUsersChange()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Denied", ProjectAttributes.Primary);
            // The first object of the new project is the one whose access is changed and then
            // checked.
            Guid info = SystemInstances.ObjectMgr.GetAllObjects(project.Handle)[0];
            ICommand login = (ICommand)ComponentManager.Singleton.CreateInstance(LoginCommandGuid);
            // Permissions are changed by a member of the group Owner.
            login.ExecuteBatch(new[] { project.Handle.ToString(), "Owner", "" });
            using (PropertiesDialog dialog = new PropertiesDialog(project.Handle, info))
            {
                // Shown without a modal loop, so the test sets the cell and presses OK without
                // WithDialogs.
                dialog.Show();
                Control page = dialog.Pages.OfType<ObjectAccessPropertiesEditorView>().Single();
                // The row of the group Everyone, its Modify column.
                Field<TreeTableView>(page, "_treeTableView").Model.Sentinel.GetChild(0).SetValue(2, (int)PermissionState.Denied);
                ((Button)dialog.AcceptButton).PerformClick();
            }
            // The path is read before Close, then the project is opened again from it, so the
            // denial checked below must have been saved with the object.
            string stPath = project.Path;
            project.Save();
            project.Close();

            project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            // Ann is added after the reopen and is only a member of Everyone, the group denied
            // Modify.
            AddUserInProjectSettings("Ann", "pw");
            login.ExecuteBatch(new[] { project.Handle.ToString(), "Ann", "pw" });
            // The login that the change asks for is cancelled.
            Exception refused = null;
            // No answer is given, so the login prompt that GetObjectToModify opens is cancelled
            // and the call throws.
            WithDialogs(() => refused = Record.Exception(() => SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, info)));
            Assert.IsType<UnauthorizedAccessException>(refused);
            // The refusal shows as an exception, not as an error message.
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void ObjectAccessListsTheActionsOnTheObjectsAndDenyIsKeptWithTheObject()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Actions", ProjectAttributes.Primary);
            // The stub of the project's first object, found again below by name in the actions
            // tree.
            IMetaObjectStub info = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, SystemInstances.ObjectMgr.GetAllObjects(project.Handle)[0]);
            using (PermissionsDialog dialog = new PermissionsDialog())
            {
                dialog.Show(_frame);
                TreeTableView actions = Field<TreeTableView>(dialog, "_actionsTreeTableView");
                Func<TreeTableViewNode, string> label = node => ((IconLabelTreeTableViewCellData)actions.GetModelNode(node).GetValue(0)).Label.ToString();
                // The object rows sit under each action node, so all levels are expanded before
                // they are searched.
                actions.Nodes[0].ExpandAll();
                Assert.Equal(new[] { "Add/Remove...", "Modify", "Remove", "View" }, actions.Nodes[0].Nodes.Cast<TreeTableViewNode>().Select(label));
                TreeTableViewNode modify = actions.Nodes[0].Nodes.Cast<TreeTableViewNode>().Single(node => label(node) == "Modify");
                modify.Nodes.Cast<TreeTableViewNode>().Single(node => label(node) == info.Name).Selected = true;
                // The first row of the permissions tree is taken as the group Everyone, whose
                // Modify permission is checked below.
                Field<TreeTableView>(dialog, "_permissionsTreeTableView").Nodes[0].Selected = true;
                // Deny applies to the selected action, object and group.
                Field<TD.SandBar.ButtonItem>(dialog, "_denyPermissionButtonItem").PerformClick();
            }
            IObjectAccessProperty access = (IObjectAccessProperty)info.GetProperty(new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}"));
            IGroup everyone = PELTELOR.ElreVia.UserManagementUI.Common.UserMgmt.GetGroups(project.Handle)["Everyone"];
            // Specified but not granted is how a denial reads, as opposed to a permission never
            // set.
            Assert.True(access.IsPermissionSpecified(everyone.Id, access.GetPermissionId("Modify")));
            Assert.False(access.IsPermissionGranted(everyone.Id, access.GetPermissionId("Modify")));
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void WithoutAProjectEveryOptionsPageOpens()
        {
            // Tools > Options with no project open: the Users and groups page shows the users of no project.
            Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
            using (OptionsDialog dialog = new OptionsDialog())
            {
                dialog.Show();
                // Every editor is shown in turn and its events run, so any page that throws
                // without a project fails the test.
                for (int i = 0; i < dialog.Editors.Count; i++)
                {
                    dialog.ShowEditor(i);
                    Application.DoEvents();
                }
                dialog.ShowEditor(dialog.Editors.ToList().FindIndex(editor => editor is UsersAndGroupsOptionEditor));
                ITreeTableNode users = ((TreeTableView)dialog.Controls.Find("_userTreeTableView", true).Single()).Model.Sentinel;
                // With no project, the users list still names Owner in its first row.
                Assert.Equal("Owner", ((IconLabelTreeTableViewCellData)users.GetChild(0).GetValue(0)).Label);
            }
        }

        [Fact]
        public void UsersAndGroupsListsShowANewMembershipAtOnce()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Lists", ProjectAttributes.Primary);
            using (OptionsDialog dialog = new OptionsDialog())
            {
                dialog.Show();
                dialog.ShowEditor(dialog.Editors.ToList().FindIndex(editor => editor is UsersAndGroupsOptionEditor));
                // As the Add User and Add Group dialogs do: a user, then a group that is made, then given the user.
                IUser ann = PELTELOR.ElreVia.UserManagementUI.Common.UserMgmt.GetUsers(project.Handle).Create("Ann");
                IGroup dev = PELTELOR.ElreVia.UserManagementUI.Common.UserMgmt.GetGroups(project.Handle).Create("Dev");
                dev.AddMember(ann.Id);
                // The lists update through the message loop, so these events are run before the
                // rows are read.
                Application.DoEvents();
                // Reads the row texts of the list view inside the named control, trimmed so
                // indentation does not count.
                Func<string, string[]> rows = stView => Field<ListView>(dialog.Controls.Find(stView, true).Single(), "_listView").Items.Cast<ListViewItem>().Select(item => item.Text.Trim()).ToArray();
                // A new user appears at once as a member of Everyone, besides the group Dev it was
                // added to.
                Assert.Equal(new[] { "Owner", "Has user member Owner", "Everyone", "Has user member Owner", "Has user member Ann", "Dev", "Has user member Ann" }, rows("_groupsTreeTableView"));
                Assert.Equal(new[] { "Owner", "Is member of Owner", "Is member of Everyone", "Ann", "Is member of Everyone", "Is member of Dev" }, rows("_userTreeTableView"));
                // As Remove on the Groups tab does: Ann is no longer a member of Dev.
                PELTELOR.ElreVia.UserManagementUI.Common.UserMgmt.GetGroups(project.Handle).Remove(dev.Id);
                Application.DoEvents();
                Assert.Equal(new[] { "Owner", "Is member of Owner", "Is member of Everyone", "Ann", "Is member of Everyone" }, rows("_userTreeTableView"));
            }
        }

        [Fact]
        public void CommandsAreInTheMenusAndTheAccessPageIsAPropertiesPage()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Access", ProjectAttributes.Primary);
            // Only the items one level below the top menus are collected.
            string[] menuItems = _frame.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(menu => menu.DropDownItems.OfType<ToolStripItem>()).Select(item => item.Text).ToArray();
            Assert.Contains("Login...", menuItems);

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, SystemInstances.ObjectMgr.GetAllObjects(project.Handle)[0]);
            // The object access page has to be one of the page factories offered for a project
            // object.
            Assert.Contains(PropertiesDialog.GetFactories(mos), factory => factory is ObjectAccessPropertiesEditorViewFactory);
        }

        [Fact]
        public void PermissionsDialogShowsTheOwnerNoteWhole()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Note", ProjectAttributes.Primary);
            using (PermissionsDialog dialog = new PermissionsDialog())
            {
                dialog.Show(_frame);
                Application.DoEvents();
                Label note = Field<Label>(dialog, "_note2Label");
                // The note about the owner wrapped at its width fits the label, above the divider.
                System.Drawing.Size needed = TextRenderer.MeasureText(note.Text, note.Font, new System.Drawing.Size(note.Width, int.MaxValue), TextFormatFlags.WordBreak);
                // The message shows both heights when the text does not fit.
                Assert.True(needed.Height <= note.Height, needed.Height + " > " + note.Height);
                Assert.True(note.Bottom <= Field<Control>(dialog, "_divider").Top);
            }
        }

        [Fact]
        public void PermissionsShowGrantedAndDeniedByTheirImages()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Legend", ProjectAttributes.Primary);
            // An image as its pixels, with at least one that can be seen.
            Func<System.Drawing.Image, string> pixels = image =>
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image);
                // Pixels are read row by row: with a width of 16, index 17 is x 1, y 1.
                int[] argb = Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();
                // Alpha is the top byte of ToArgb; the mask is needed because shifting a negative
                // int keeps its sign. An image with no pixel above half alpha fails here.
                Assert.Contains(argb, c => (c >> 24 & 0xFF) > 0x80);
                // The joined pixels stand for the image, so images are equal when their strings
                // are.
                return string.Join(",", argb);
            };
            Type node = typeof(PermissionsDialog).Assembly.GetType("PELTELOR.ElreVia.UserManagementUI.GroupPermissionTreeTableNode");
            // The four static images of the permission node are read from its non-public fields.
            string[] cells = new[] { "IMAGE_GRANTED", "IMAGE_DENIED", "IMAGE_CLEARED_GRANTED", "IMAGE_CLEARED_DENIED" }
                .Select(stName => pixels((System.Drawing.Image)node.GetField(stName, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))).ToArray();
            // Four distinct strings means all four images differ.
            Assert.Equal(4, cells.Distinct().Count());
            using (PermissionsDialog dialog = new PermissionsDialog())
            {
                // The legend of the dialog has to show four different images as well.
                string[] legend = new[] { "_grantedPictureBox", "_deniedPictureBox", "_clearedGrantedPictureBox", "_clearedDeniedPictureBox" }
                    .Select(stName => pixels(Field<PictureBox>(dialog, stName).Image)).ToArray();
                Assert.Equal(4, legend.Distinct().Count());
            }
        }

        [Fact]
        public void PermissionsDialogOpensCentredOverTheWindowEachTime()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Place", ProjectAttributes.Primary);
            // Command identifier; its execution opens PermissionsDialog modally.
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{7A979090-1138-4b26-AABC-9A10983D6B4D}"));
            _frame.Show();
            // Integer division: a frame at 100,100 and 801 by 601 pixels has its centre at
            // 500,400.
            System.Drawing.Point frameCentre = new System.Drawing.Point(_frame.Left + _frame.Width / 2, _frame.Top + _frame.Height / 2);
            List<System.Drawing.Point> centres = new List<System.Drawing.Point>();
            Action<Form> close = dialog =>
            {
                centres.Add(new System.Drawing.Point(dialog.Left + dialog.Width / 2, dialog.Top + dialog.Height / 2));
                dialog.DialogResult = DialogResult.Cancel;
            };
            // Each run answers one dialog and then cancels it; the answered dialog is left to
            // close by itself.
            WithDialogs(() => command.ExecuteBatch(new string[0]), Answer<PermissionsDialog>(close));
            WithDialogs(() => command.ExecuteBatch(new string[0]), Answer<PermissionsDialog>(close));
            Assert.Equal(2, centres.Count);
            Assert.Equal(centres[0], centres[1]);
            // Both centres must match and lie within 20 pixels of the frame's centre on each axis.
            Assert.True(Math.Abs(centres[0].X - frameCentre.X) < 20 && Math.Abs(centres[0].Y - frameCentre.Y) < 20, centres[0] + " " + frameCentre);
        }

        [Fact]
        public void LoginDialogOpensAtTheSamePlaceEachTime()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Place", ProjectAttributes.Primary);
            ICommand login = (ICommand)ComponentManager.Singleton.CreateInstance(LoginCommandGuid);
            _frame.Show();
            List<System.Drawing.Point> places = new List<System.Drawing.Point>();
            Action<Form> close = dialog =>
            {
                places.Add(dialog.Location);
                dialog.DialogResult = DialogResult.Cancel;
            };
            // Only the dialog is shown and cancelled; no login is made.
            WithDialogs(() => login.CreateBatchArguments(), Answer<PlainLoginDialog>(close));
            WithDialogs(() => login.CreateBatchArguments(), Answer<PlainLoginDialog>(close));
            Assert.Equal(2, places.Count);
            Assert.Equal(places[0], places[1]);
        }

        [Fact]
        public void AddUserDialogOpensAtTheSamePlaceEachTime()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Place", ProjectAttributes.Primary);
            ICommand settings = (ICommand)ComponentManager.Singleton.CreateInstance(WorkspaceCommand);
            _frame.Show();
            List<System.Drawing.Point> places = new List<System.Drawing.Point>();
            for (int i = 0; i < 2; i++)
            {
                // Only the user dialog is answered; the settings dialog that comes up again then
                // has no answer left and is cancelled, ending each run.
                WithDialogs(() => settings.ExecuteBatch(new string[0]), Answer<Form>(PressAddUser), Answer<UserDialog>(dialog =>
                {
                    places.Add(dialog.Location);
                    dialog.DialogResult = DialogResult.Cancel;
                }));
            }
            Assert.Equal(2, places.Count);
            Assert.Equal(places[0], places[1]);
        }
    }
}
