using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.PrintEngine;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 102 PrintEngine: Print, Print Preview, Page Setup and Document in the File menu and in
    /// batch; the preview of an ST POU and the documentation of two POUs (039's document()); the
    /// page setup's header kept in the user options. No printer is installed here, so the print
    /// documents end where the part ends without one.
    /// </summary>
    public class Part102_PrintEngine : IDisposable
    {
        static readonly Guid PrintPreview = new Guid("{4DAE020B-79A4-4CDE-AF3D-0FD1D276E887}");

        readonly EditorFrame _f = new EditorFrame();
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _original;

        public Part102_PrintEngine()
        {
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            _f.Dispose();
        }

        /// <summary>Acts on the first open form of the type name once it is shown (a modal dialog).</summary>
        static List<string> WhenShown(string stTypeName, Action<Form> act)
        {
            List<string> seen = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!seen.Contains(form.GetType().Name))
                        seen.Add(form.GetType().Name);
                    if (form.GetType().Name == stTypeName && form.Visible)
                    {
                        timer.Stop();
                        act(form);
                        return;
                    }
                }
            };
            timer.Start();
            return seen;
        }

        [Fact]
        public void CommandsAreInTheFileMenuAndInBatch()
        {
            ToolStripMenuItem file = _f.Frame.Menus.Single(m => m.Text == "File");
            string[] items = file.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
            Assert.Contains("Print...", items);
            Assert.Contains("Print Preview", items);
            Assert.Contains("Page Setup...", items);
            Assert.Contains("Document...", items);
            Assert.Contains("Save Project", items);

            ICommandManager commands = SystemInstances.Engine.CommandManager;
            Assert.IsType<DocumentCommand>(commands.GetBatchCommand(new[] { "print", "document" }));
            Assert.IsType<PrintPreviewCommand>(commands.GetBatchCommand(new[] { "print", "printpreview" }));
            Assert.IsType<PageSetupCommand>(commands.GetBatchCommand(new[] { "print", "pagesetup" }));
            Assert.IsType<PrintCommand>(commands.GetBatchCommand(new[] { "print", "print" }));
        }

        [Fact]
        public void PrintPreviewOfAnStPouEndsInTheNoPrinterMessage()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            _f.Open(pou);
            Assert.True(SystemInstances.Engine.CommandManager.GetCommand(PrintPreview).Enabled);
            List<string> seen = WhenShown("OurPrintPreviewDialog", form => form.Close());
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(PrintPreview, false);
            EditorFrame.Pump();
            // The page setup of the print document needs a printer: without one it is refused
            // before any page is made, and the preview command shows the reason.
            Assert.Equal(new[] { "No printers are installed." }, _messages.Errors);
            Assert.DoesNotContain("OurPrintPreviewDialog", seen);
        }

        /// <summary>The navigator of the open Document dialog.</summary>
        static INavigatorControl2 Navigator(Form dialog)
        {
            return (INavigatorControl2)typeof(DocumentProjectDialog).GetField("_navigator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        [Fact]
        public void DocumentOfTwoPousIsChosenInItsDialogAndTheChoiceIsKept()
        {
            Guid p1 = _f.P.AddPou("P1", "PROGRAM P1\nVAR\n\tx : INT;\nEND_VAR\n");
            Guid p2 = _f.P.AddPou("P2", "PROGRAM P2\nVAR\n\ty : INT;\nEND_VAR\n");
            Guid[] listed = null;
            List<string> printDialog = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                INavigatorControl2 navigator = Navigator(form);
                listed = navigator.AllSVNodes.Select(n => n.ObjectGuid).ToArray();
                navigator.CheckedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == p1 || n.ObjectGuid == p2).ToArray();
                printDialog = WhenShown("DialogForm", print => print.Close());
                ((Button)form.AcceptButton).PerformClick();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            Assert.Contains(p1, listed);
            Assert.Contains(p2, listed);
            Assert.Contains(_f.P.Application, listed);
            // OK leads to the printer's dialog (cancelled here, so nothing is printed).
            Assert.Contains("DialogForm", printDialog);
            Assert.Equal(new string[0], _messages.Errors);

            Guid[] checkedAgain = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                checkedAgain = Navigator(form).CheckedSVNodes.Select(n => n.ObjectGuid).ToArray();
                form.Close();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            Assert.Equal(new[] { p1, p2 }.OrderBy(g => g), checkedAgain.OrderBy(g => g));
        }

        [Fact]
        public void ScriptDocumentOfTwoPousOpensThePrinterDialog()
        {
            _f.P.AddPou("P1", "PROGRAM P1\nVAR\n\tx : INT;\nEND_VAR\n");
            _f.P.AddPou("P2", "PROGRAM P2\nVAR\n\ty : INT;\nEND_VAR\n");
            List<string> seen = WhenShown("DialogForm", form => form.Close());
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            string stPath = Path.Combine(Path.GetTempPath(), "part102_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, "p = projects.primary\np.document(p.find('P1', True)[0], p.find('P2', True)[0])\n");
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                File.Delete(stPath);
            }
            Assert.Contains("DialogForm", seen);
            Assert.Equal(new string[0], _messages.Errors);
        }

        static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in Descendants(child))
                    yield return d;
            }
        }

        [Fact]
        public void PageSetupOpensItsPageInTheProjectSettingsWhichWithoutPrinterIsDisabled()
        {
            PrintOptionControl page = null;
            List<string> seen = WhenShown("WorkspaceEditor", form =>
            {
                EditorFrame.Pump();
                page = Descendants(form).OfType<PrintOptionControl>().FirstOrDefault();
                form.DialogResult = DialogResult.Cancel;
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "pagesetup" }).ExecuteBatch(new string[0]);
            Assert.Contains("WorkspaceEditor", seen);
            Assert.NotNull(page);
            Assert.False(page.Enabled);
            Assert.Equal(new string[0], _messages.Errors);
        }

        [Fact]
        public void PageSetupHeaderIsKeptInTheUserOptions()
        {
            HeaderFooter header = OptionsHelper.GetHeader();
            header.Columns = 2;
            header.SetContent(0, 1, new TextCellContent("{Title} / Part 102"));
            OptionsHelper.SetHeader(header);

            MemoryStream stream = new MemoryStream();
            SystemInstances.OptionStorage.Save(OptionRoot.User, stream);
            SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).DeleteSubKey("{A50130B7-7601-4571-8749-3172B739A380}");
            Assert.Equal(1, OptionsHelper.GetHeader().Columns);
            stream.Position = 0;
            SystemInstances.OptionStorage.Load(OptionRoot.User, stream);

            HeaderFooter read = OptionsHelper.GetHeader();
            Assert.Equal(2, read.Columns);
            Assert.Equal("{Chapter}", ((TextCellContent)read.GetContent(0, 0)).Text);
            Assert.Equal("{Title} / Part 102", ((TextCellContent)read.GetContent(0, 1)).Text);
        }
    }
}
