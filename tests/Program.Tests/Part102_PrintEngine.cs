/*
 * Tests the print, print preview, page setup and document commands by answering their modal
 * dialogs from WinForms timers. Each helper starts a 100 ms Timer that polls
 * Application.OpenForms, acts on the first visible form of a given type name and stops. The helper
 * is started before the command runs, because its ticks only fire inside the dialog's modal loop.
 * Preview pages are read back by reflection from the preview control's private page list, unzipped
 * into bitmaps and measured by counting pixels between the header and footer rows. Printed output
 * goes to a PostScript file, and ghostscript turns it into text or per-page bounding boxes. The
 * message service is swapped for a recorder for each test, and page settings that a test changes
 * are put back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Compression.Zip;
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
    /// batch; the preview of an ST POU and the documentation of two POUs (039's document()) with
    /// their pages, on the platform's stand-in printer; the page setup's header kept in the user
    /// options.
    /// </summary>
    public class Part102_PrintEngine : IDisposable
    {
        /// <summary>
        /// Id of the preview command, used both to check that it is enabled and to execute it as a
        /// standard command.
        /// </summary>
        static readonly Guid PrintPreview = new Guid("{4DAE020B-79A4-4CDE-AF3D-0FD1D276E887}");

        /// <summary>
        /// Frame whose project (P) receives the test's POUs and objects; it is disposed only after
        /// the message service is restored.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();
        /// <summary>
        /// Tests compare its Errors with an empty array, so any error reported during a command
        /// fails the test and shows its text.
        /// </summary>
        readonly MessageRecorder _messages = new MessageRecorder();
        /// <summary>
        /// The engine's service as it was before this instance swapped it; xUnit builds a new
        /// instance for each fact, so the swap lasts one test.
        /// </summary>
        readonly IMessageService _original;

        /// <summary>
        /// Every message the engine reports while the test runs goes to _messages instead of the
        /// normal service.
        /// </summary>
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
            // Names of all form types seen open on any tick up to and including the target's tick.
            // The list is filled later by the ticks, so callers read it only after the command has
            // returned, for example to prove that a dialog appeared even though the action closed
            // it.
            List<string> seen = new List<string>();
            // A WinForms Timer raises Tick on the UI thread while a message loop is pumping, which
            // here is the modal loop of the dialog the command opens.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToArray takes a snapshot, because the action may close forms and change
                // OpenForms while the loop is running.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!seen.Contains(form.GetType().Name))
                        seen.Add(form.GetType().Name);
                    // Matching on Visible waits until the dialog is actually shown and its modal
                    // loop is running, rather than acting on a form that is only created.
                    if (form.GetType().Name == stTypeName && form.Visible)
                    {
                        // The timer stops before the action runs, so a nested modal loop inside
                        // the action, such as a preview or printer dialog opened by a click,
                        // cannot let a later tick act on the same form again.
                        timer.Stop();
                        act(form);
                        // Only the first matching form is handled; the rest of the snapshot is
                        // ignored.
                        return;
                    }
                }
            };
            timer.Start();
            // The caller gets the list empty and sees it filled as ticks arrive.
            return seen;
        }

        [Fact]
        public void CommandsAreInTheFileMenuAndInBatch()
        {
            // Single throws unless exactly one top-level menu has the text "File".
            ToolStripMenuItem file = _f.Frame.Menus.Single(m => m.Text == "File");
            // OfType drops separators and other non-menu-item entries before the texts are
            // compared.
            string[] items = file.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
            Assert.Contains("Print...", items);
            Assert.Contains("Print Preview", items);
            Assert.Contains("Page Setup...", items);
            Assert.Contains("Document...", items);
            Assert.Contains("Save Project", items);

            // Each batch command is looked up by the word "print" plus its verb, and each verb
            // must map to its own command class.
            ICommandManager commands = SystemInstances.Engine.CommandManager;
            Assert.IsType<DocumentCommand>(commands.GetBatchCommand(new[] { "print", "document" }));
            Assert.IsType<PrintPreviewCommand>(commands.GetBatchCommand(new[] { "print", "printpreview" }));
            Assert.IsType<PageSetupCommand>(commands.GetBatchCommand(new[] { "print", "pagesetup" }));
            Assert.IsType<PrintCommand>(commands.GetBatchCommand(new[] { "print", "print" }));
        }

        /// <summary>The pages of the first preview dialog shown, once it has made them (then it is
        /// closed): each page's image as the preview control keeps it (zipped).</summary>
        static List<Bitmap> WhenPreviewed()
        {
            // Stays empty until the tick that finds the rendered pages; the caller checks it after
            // the command returns.
            List<Bitmap> pages = new List<Bitmap>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The dialog is matched by type name, because the test does not reference its
                // type.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "OurPrintPreviewDialog" && f.Visible);
                if (form == null)
                    return;
                // Reads the private field _preview by reflection, so renaming that field breaks
                // this helper at run time.
                OurPrintPreviewControl preview = (OurPrintPreviewControl)form.GetType().GetField("_preview", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // _pageInfo is still null while the preview is rendering; the tick returns and
                // tries again 100 ms later.
                IEnumerable made = (IEnumerable)typeof(OurPrintPreviewControl).GetField("_pageInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview);
                if (made == null)
                    return;
                // Stopping here ensures the pages are harvested once, before the form is closed.
                timer.Stop();
                // Each stored page is a zip archive; the bytes of its first entry are decoded by
                // Bitmap.
                foreach (byte[] page in made)
                {
                    ZipInputStream zip = new ZipInputStream(new MemoryStream(page));
                    zip.GetNextEntry();
                    MemoryStream png = new MemoryStream();
                    zip.CopyTo(png);
                    // The MemoryStream is left open, because a GDI+ Bitmap created from a stream
                    // needs that stream for its whole lifetime.
                    pages.Add(new Bitmap(png));
                }
                // Closing the preview ends its modal loop, which lets the command that opened it
                // return.
                form.Close();
            };
            timer.Start();
            return pages;
        }

        /// <summary>The dark pixels of a page.</summary>
        static int DarkPixels(Bitmap page)
        {
            // GetBrightness is the HSL lightness from 0 to 1. Black (0,0,0) scores 0 and counts as
            // dark, white scores 1, and pure blue (0,0,255) scores exactly 0.5, so it does not
            // count.
            int n = 0;
            for (int y = 0; y < page.Height; y++)
                for (int x = 0; x < page.Width; x++)
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                        n++;
            return n;
        }

        /// <summary>The coloured pixels in the content area of a preview page (a pixel a hundredth
        /// of an inch), between the page setup's header and footer: these are black on white, the
        /// ST text has its keywords in their syntax colour.</summary>
        static int ColouredPixelsInTheContent(Bitmap page)
        {
            // Rows between the bottom of the header and the top of the footer, so header and
            // footer pixels are not counted.
            int nTop, nBottom;
            ContentRows(out nTop, out nBottom);
            int n = 0;
            // Math.Min keeps the scan inside the bitmap if the computed footer row lies past the
            // page's height.
            for (int y = nTop; y < Math.Min(nBottom, page.Height); y++)
                for (int x = 0; x < page.Width; x++)
                {
                    Color c = page.GetPixel(x, y);
                    // Counts only pixels whose blue exceeds both red and green by more than 40.
                    // For example, (0,0,255) gives 255 and counts, while black, white and any grey
                    // give 0 and do not.
                    if (c.B - Math.Max(c.R, c.G) > 40)
                        n++;
                }
            return n;
        }

        /// <summary>The rows of a preview page between the page setup's header and footer (tenths
        /// of a millimetre) with the 10 mm gaps beside them.</summary>
        static void ContentRows(out int nTop, out int nBottom)
        {
            System.Drawing.Printing.PageSettings pageSettings;
            System.Drawing.Printing.PrinterSettings printerSettings;
            // Margins and Bounds come in hundredths of an inch, the same unit as one preview
            // pixel.
            OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);
            // Header height in tenths of a millimetre, plus 100 for the 10 mm gap, divided by 2.54
            // gives hundredths of an inch. For example, a 150 header gives (150 + 100) / 2.54 =
            // 98; with a top margin of 100, the content starts at row 198.
            nTop = pageSettings.Margins.Top + (int)((OptionsHelper.GetHeader().CalculateTotalHeight() + 100) / 2.54f);
            // Mirrors the top calculation from the page's bottom edge: page height minus bottom
            // margin minus the converted footer height and gap.
            nBottom = pageSettings.Bounds.Height - pageSettings.Margins.Bottom - (int)((OptionsHelper.GetFooter().CalculateTotalHeight() + 100) / 2.54f);
        }

        /// <summary>The lines of text in the content area of a preview page: runs of rows with a
        /// dark pixel.</summary>
        static int TextLinesInTheContent(Bitmap page)
        {
            int nTop, nBottom;
            ContentRows(out nTop, out nBottom);
            // A line is a run of consecutive rows that each contain a dark pixel. For example, the
            // row pattern dark, dark, light, dark gives 2.
            int nLines = 0;
            // Starts outside a line, so a dark first content row already counts as a line.
            bool bInLine = false;
            for (int y = nTop; y < Math.Min(nBottom, page.Height); y++)
            {
                // A row is dark if any pixel in it has lightness below 0.5, the same test
                // DarkPixels uses.
                bool bDark = Enumerable.Range(0, page.Width).Any(x => page.GetPixel(x, y).GetBrightness() < 0.5f);
                if (bDark && !bInLine)
                    nLines++;
                bInLine = bDark;
            }
            return nLines;
        }

        [Fact]
        public void PrintPreviewOfAnStPouShowsItsPage()
        {
            // A one-variable program, short enough to fit on a single page.
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            _f.Open(pou);
            // Checked first, because executing a disabled command would show no preview and leave
            // the timer waiting.
            Assert.True(SystemInstances.Engine.CommandManager.GetCommand(PrintPreview).Enabled);
            // Started before executing the command, since its ticks run inside the preview's modal
            // loop and close it.
            List<Bitmap> pages = WhenPreviewed();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(PrintPreview, false);
            EditorFrame.Pump();
            // Comparing with an empty array rather than checking a count makes a failure print the
            // error texts.
            Assert.Equal(new string[0], _messages.Errors);
            // One page, with the page setup's header drawn on it.
            Assert.Single(pages);
            // Any dark pixel on the page at all; the header is drawn in black.
            Assert.True(DarkPixels(pages[0]) > 0);
            // The POU's text below it.
            Assert.True(ColouredPixelsInTheContent(pages[0]) > 0);
        }

        /// <summary>Answers the printer's dialog (Print to file and OK), then the file's dialog (its
        /// name and Save) once they are shown.</summary>
        static Timer WhenPrintedToFile(string stFile)
        {
            // One timer handles two dialogs in turn; both have the type name DialogForm and are
            // told apart by the controls they contain.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Only visible DialogForm instances are considered, and ToArray snapshots them
                // because clicking OK closes the form.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(fo => fo.Visible && fo.GetType().Name == "DialogForm").ToArray())
                {
                    // Ampersands are stripped because they mark mnemonic letters in control texts.
                    CheckBox toFile = Descendants(form).OfType<CheckBox>().FirstOrDefault(c => c.Text.Replace("&", "") == "Print to file");
                    Button save = Descendants(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Save");
                    // The box is checked only once; on a later tick the same printer dialog,
                    // already switched to file output, is not clicked again.
                    if (toFile != null && !toFile.Checked)
                    {
                        toFile.Checked = true;
                        ((Button)form.AcceptButton).PerformClick();
                    }
                    else if (save != null)
                    {
                        // Stops before Save is pressed, so the finished save dialog cannot be
                        // answered twice.
                        timer.Stop();
                        // The file name box is the editable drop-down of exactly the ComboBox
                        // type, which sets it apart from derived or list-only combos in the same
                        // dialog.
                        Descendants(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = stFile;
                        save.PerformClick();
                    }
                }
            };
            timer.Start();
            // Returned so the caller can stop it after the command, whether or not both dialogs
            // were answered.
            return timer;
        }

        /// <summary>What ghostscript writes of the PostScript file (its text, or with the device bbox
        /// each page's bounding box, on the error stream).</summary>
        static string Ghostscript(string stArguments, string stFile)
        {
            // -q silences the banner, -dNOPAUSE and -dBATCH make ghostscript run every page and
            // exit, and -sOutputFile=- sends the device output to standard output; the file path
            // is quoted in case it contains spaces.
            System.Diagnostics.ProcessStartInfo gs = new System.Diagnostics.ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH " + stArguments + " -sOutputFile=- \"" + stFile + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(gs))
            {
                // Reading standard error asynchronously while standard output is read
                // synchronously keeps either pipe from filling up and blocking the process.
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string stText = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Both streams are joined, because the bbox device writes its %%HiResBoundingBox
                // lines to standard error.
                return stText + error.Result;
            }
        }

        [Fact]
        public void PrintToFileOfAnStPouWritesTheHeaderAndTheWholeFooter()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            _f.Open(pou);
            // A fresh name in the temp folder for each run, so parallel or repeated runs do not
            // share a file.
            string stFile = Path.Combine(Path.GetTempPath(), "print_" + Guid.NewGuid().ToString("N") + ".ps");
            Timer timer = WhenPrintedToFile(stFile);
            // The batch command returns only after the printer dialog and the save dialog, both
            // answered by the timer, have closed.
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "print" }).ExecuteBatch(new string[0]);
            // Stopped in case the save dialog never appeared, so the timer cannot act during a
            // later test.
            timer.Stop();
            Assert.Equal(new string[0], _messages.Errors);

            // The PostScript's text (ghostscript): the header, and the footer's project name, page count and date.
            string stText = Ghostscript("-sDEVICE=txtwrite", stFile);
            // Deleted before the assertions, so a failing assertion does not leave the file
            // behind.
            File.Delete(stFile);
            Assert.Contains("POU: PLC_PRG", stText);
            Assert.Contains(Path.GetFileName(_f.P.Project.Path), stText);
            Assert.Contains("Page 1 of 1", stText);
            // Only the current year is checked, which keeps the test independent of the footer's
            // date format.
            Assert.Contains(DateTime.Now.Year.ToString(), stText);
        }

        [Fact]
        public void DocumentDialogOpensAtTheSamePlaceEachTime()
        {
            List<System.Drawing.Point> places = new List<System.Drawing.Point>();
            // The dialog is opened twice and its position recorded each time.
            for (int i = 0; i < 2; i++)
            {
                WhenShown("DocumentProjectDialog", form =>
                {
                    places.Add(form.Location);
                    // Setting DialogResult on a modal form closes it, so the batch command returns
                    // without documenting anything.
                    form.DialogResult = DialogResult.Cancel;
                });
                SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            }
            Assert.Equal(2, places.Count);
            Assert.Equal(places[0], places[1]);
        }

        [Fact]
        public void DocumentPrintedToFileDrawsEachPageAtItsMargin()
        {
            Guid p1 = _f.P.AddPou("P1", "PROGRAM P1\nVAR\n\tx : INT;\nEND_VAR\n");
            Guid p2 = _f.P.AddPou("P2", "PROGRAM P2\nVAR\n\ty : INT;\nEND_VAR\n");
            string stFile = Path.Combine(Path.GetTempPath(), "document_" + Guid.NewGuid().ToString("N") + ".ps");
            // Assigned inside the dialog action: the printer dialogs appear only after the
            // Document dialog's OK, so their timer is started there, just before the click.
            Timer timer = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                INavigatorControl2 navigator = Navigator(form);
                // Exactly the two new POUs are ticked; every other node in the tree is left
                // unchecked.
                navigator.CheckedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == p1 || n.ObjectGuid == p2).ToArray();
                timer = WhenPrintedToFile(stFile);
                ((Button)form.AcceptButton).PerformClick();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            timer.Stop();
            Assert.Equal(new string[0], _messages.Errors);
            // Each line has the form "%%HiResBoundingBox: llx lly urx ury" in points, one line per
            // printed page.
            string[] boxes = Ghostscript("-sDEVICE=bbox", stFile).Split('\n').Where(l => l.StartsWith("%%HiResBoundingBox:")).ToArray();
            File.Delete(stFile);
            System.Drawing.Printing.PageSettings pageSettings;
            System.Drawing.Printing.PrinterSettings printerSettings;
            OptionsHelper.GetPageAndPrinterSettings(out pageSettings, out printerSettings);
            // The title page, the contents and the POUs' page (in points): each starts at the left
            // margin, as the first did (the later ones were shrunk towards the corner), and ends at
            // the right one (it ended short of it by both margins).
            Assert.Equal(3, boxes.Length);
            foreach (string stBox in boxes)
            {
                // Field 1 is the left edge. A point is 1/72 inch, so a margin in hundredths of an
                // inch times 0.72 gives points; a 100 margin must land between 71 and 73.
                Assert.InRange(double.Parse(stBox.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture), pageSettings.Margins.Left * 0.72 - 1, pageSettings.Margins.Left * 0.72 + 1);
                // Field 3 is the right edge. The expected value is the paper width minus the right
                // margin, converted the same way, and a shortfall of up to 2 points is allowed.
                Assert.InRange(double.Parse(stBox.Split(' ')[3], System.Globalization.CultureInfo.InvariantCulture), (pageSettings.PaperSize.Width - pageSettings.Margins.Right) * 0.72 - 2, (pageSettings.PaperSize.Width - pageSettings.Margins.Right) * 0.72 + 1);
            }
        }

        /// <summary>The text of each page (header and footer: the content is drawn as an image) of File > Document of the
        /// objects, printed to a file.</summary>
        string[] DocumentPages(params Guid[] objects)
        {
            string stFile = Path.Combine(Path.GetTempPath(), "document_" + Guid.NewGuid().ToString("N") + ".ps");
            // Assigned in the dialog action, for the same reason as in the margin test.
            Timer timer = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                INavigatorControl2 navigator = Navigator(form);
                navigator.CheckedSVNodes = navigator.AllSVNodes.Where(n => objects.Contains(n.ObjectGuid)).ToArray();
                timer = WhenPrintedToFile(stFile);
                ((Button)form.AcceptButton).PerformClick();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            timer.Stop();
            // Page count from the number of bounding-box lines.
            int nPages = Ghostscript("-sDEVICE=bbox", stFile).Split('\n').Count(l => l.StartsWith("%%HiResBoundingBox:"));
            // Each page is rendered to text on its own by running ghostscript with FirstPage and
            // LastPage set to that page. For example, 3 pages lead to 3 runs, for pages 1, 2 and
            // 3.
            string[] pages = Enumerable.Range(1, nPages).Select(n => Ghostscript("-sDEVICE=txtwrite -dFirstPage=" + n + " -dLastPage=" + n, stFile)).ToArray();
            File.Delete(stFile);
            Assert.Equal(new string[0], _messages.Errors);
            return pages;
        }

        /// <summary>File > Document of two POUs, the second going on to further pages: those are headed with the second
        /// POU (they were headed with the first chapter of the page before, the first POU).</summary>
        [Fact]
        public void DocumentHeadsAContinuedPageWithItsObject()
        {
            Guid p1 = _f.P.AddPou("A_Short", "PROGRAM A_Short\nVAR\n\tx : INT;\nEND_VAR\n");
            // 300 declared variables, so the declaration runs past the page that also holds
            // A_Short.
            Guid p2 = _f.P.AddPou("B_Long", "PROGRAM B_Long\nVAR\n" + string.Concat(Enumerable.Range(0, 300).Select(i => "\tv" + i + " : INT;\n")) + "END_VAR\n");
            string[] pages = DocumentPages(p1, p2);
            // The title page, the contents, the page of both POUs and those of the rest of B_Long.
            Assert.True(pages.Length > 3);
            // Index 2 is the third page, the first one after the title page and the contents.
            Assert.Contains("POU: A_Short", pages[2]);
            Assert.All(pages.Skip(3), page => Assert.Contains("POU: B_Long", page));
        }

        /// <summary>File > Document of Project Information (ticked and shown printable in the dialog) prints it by its
        /// modal editor's printing, on a page headed with it (it was left out).</summary>
        [Fact]
        public void DocumentPrintsProjectInformation()
        {
            string[] pages = DocumentPages(new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}"));
            // Only the title page, the contents and a single page for the object.
            Assert.Equal(3, pages.Length);
            Assert.Contains("Project Information", pages[2]);
        }

        /// <summary>The navigator of the open Document dialog.</summary>
        static INavigatorControl2 Navigator(Form dialog)
        {
            // Reads the dialog's private _navigator field by reflection, so a change to that
            // field's name breaks every test that uses it.
            return (INavigatorControl2)typeof(DocumentProjectDialog).GetField("_navigator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        [Fact]
        public void DocumentOfTwoPousIsChosenInItsDialogPreviewedAndTheChoiceIsKept()
        {
            Guid p1 = _f.P.AddPou("P1", "PROGRAM P1\nVAR\n\tx : INT;\nEND_VAR\n");
            Guid p2 = _f.P.AddPou("P2", "PROGRAM P2\nVAR\n\ty : INT;\nEND_VAR\n");
            // All three are filled inside the dialog action and read only after the command
            // returns.
            Guid[] listed = null;
            List<string> printDialog = null;
            List<Bitmap> pages = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                INavigatorControl2 navigator = Navigator(form);
                // Records every node the dialog offers, before the checked set is changed.
                listed = navigator.AllSVNodes.Select(n => n.ObjectGuid).ToArray();
                navigator.CheckedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == p1 || n.ObjectGuid == p2).ToArray();
                // Started before the preview button is clicked, because PerformClick blocks inside
                // the preview's modal loop until this timer closes it.
                pages = WhenPreviewed();
                ((Button)typeof(DocumentProjectDialog).GetField("_previewButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
                // Started before OK for the same reason; closing the printer dialog ends the
                // command without printing.
                printDialog = WhenShown("DialogForm", print => print.Close());
                ((Button)form.AcceptButton).PerformClick();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            Assert.Contains(p1, listed);
            Assert.Contains(p2, listed);
            // Besides the POUs, the Application node is offered in the tree.
            Assert.Contains(_f.P.Application, listed);
            // The title page, the contents (its caption and a line for each POU of the Application),
            // and one page holding both POUs under the header.
            Assert.Equal(3, pages.Count);
            Assert.Equal(3, TextLinesInTheContent(pages[1]));
            // The page that holds both POUs must have something drawn on it, and bluish pixels in
            // its content area.
            Assert.True(DarkPixels(pages[2]) > 0);
            Assert.True(ColouredPixelsInTheContent(pages[2]) > 0);
            // OK leads to the printer's dialog (cancelled here, so nothing is printed).
            Assert.Contains("DialogForm", printDialog);
            Assert.Equal(new string[0], _messages.Errors);

            // Opening the dialog a second time shows which nodes it ticks on its own.
            Guid[] checkedAgain = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                checkedAgain = Navigator(form).CheckedSVNodes.Select(n => n.ObjectGuid).ToArray();
                // Closed without OK, so this second opening changes nothing.
                form.Close();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            // Both sides are sorted, so only the set of checked objects counts, not the order the
            // navigator returns them in.
            Assert.Equal(new[] { p1, p2 }.OrderBy(g => g), checkedAgain.OrderBy(g => g));
        }

        /// <summary>File > Document of a DUT prints its declaration on a page after the contents, as of a POU (the
        /// DUT was greyed in the Document dialog and left out: its editor's factory was no modeless one).</summary>
        [Fact]
        public void DocumentOfADutPrintsItsDeclaration()
        {
            Guid dut = _f.P.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _f.P.Application, "ST_Point", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\nEND_STRUCT\nEND_TYPE\n");
            // Filled by the preview timer started inside the dialog action.
            List<Bitmap> pages = null;
            WhenShown("DocumentProjectDialog", form =>
            {
                INavigatorControl2 navigator = Navigator(form);
                navigator.CheckedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == dut).ToArray();
                pages = WhenPreviewed();
                ((Button)typeof(DocumentProjectDialog).GetField("_previewButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
                // After the preview returns, the dialog is closed without OK, so nothing is
                // printed.
                form.Close();
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "document" }).ExecuteBatch(new string[0]);
            Assert.Equal(new string[0], _messages.Errors);
            // Title page, contents, and one page for the DUT.
            Assert.Equal(3, pages.Count);
            Assert.True(ColouredPixelsInTheContent(pages[2]) > 0);
        }

        [Fact]
        public void ScriptDocumentOfTwoPousOpensThePrinterDialog()
        {
            _f.P.AddPou("P1", "PROGRAM P1\nVAR\n\tx : INT;\nEND_VAR\n");
            _f.P.AddPou("P2", "PROGRAM P2\nVAR\n\ty : INT;\nEND_VAR\n");
            // Closes the printer dialog that the script's document call opens, and records that it
            // appeared.
            List<string> seen = WhenShown("DialogForm", form => form.Close());
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // Drivers are loaded before the script runs, so the projects object and its methods
            // are available to it.
            executor.LoadDrivers();
            string stPath = Path.Combine(Path.GetTempPath(), "part102_" + Guid.NewGuid().ToString("N") + ".py");
            // The script takes the primary project and passes the first result of each find to
            // document.
            File.WriteAllText(stPath, "p = projects.primary\np.document(p.find('P1', True)[0], p.find('P2', True)[0])\n");
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                // The temporary script is deleted whether or not execution throws.
                File.Delete(stPath);
            }
            Assert.Contains("DialogForm", seen);
            Assert.Equal(new string[0], _messages.Errors);
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each control before its own children.
        /// </summary>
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
        public void PageSetupOpensItsPageInTheProjectSettingsWithThePrintersPapers()
        {
            PrintOptionControl page = null;
            string[] papers = null;
            List<string> seen = WhenShown("WorkspaceEditor", form =>
            {
                // Pumping lets the options page build its controls before they are read.
                EditorFrame.Pump();
                page = Descendants(form).OfType<PrintOptionControl>().FirstOrDefault();
                // The paper list is read from the private _formatComboBox field.
                papers = ((ComboBox)typeof(PrintOptionControl).GetField("_formatComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).Items.Cast<object>().Select(i => i.ToString()).ToArray();
                // Cancelled, so the stored page settings stay as they were.
                form.DialogResult = DialogResult.Cancel;
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "pagesetup" }).ExecuteBatch(new string[0]);
            Assert.Contains("WorkspaceEditor", seen);
            Assert.NotNull(page);
            Assert.True(page.Enabled);
            // The exact list and order of paper names offered for the printer.
            Assert.Equal(new[] { "A4", "US Letter" }, papers);
            Assert.Equal(new string[0], _messages.Errors);
        }

        [Fact]
        public void PageSetupWithoutStoredSettingsSelectsThePrintersDefaultPaperSourceAndQuality()
        {
            // No stored page, and Mono's printers read anew (it keeps a printer's defaults only from its first reading).
            SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("{A50130B7-7601-4571-8749-3172B739A380}").DeleteValue("PageSettings");
            foreach (object printer in ((Hashtable)typeof(System.Drawing.Printing.PrinterSettings).Assembly.GetType("System.Drawing.Printing.PrintingServicesUnix").GetField("installed_printers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Values)
                printer.GetType().GetField("Settings", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(printer, null);
            string[] selected = null;
            WhenShown("WorkspaceEditor", form =>
            {
                EditorFrame.Pump();
                PrintOptionControl page = Descendants(form).OfType<PrintOptionControl>().First();
                // string.Concat turns a null SelectedItem into an empty string instead of
                // throwing, so an unselected box fails the comparison cleanly.
                selected = new[] { "_formatComboBox", "_sourceComboBox", "_qualityComboBox" }.Select(f => string.Concat(((ComboBox)typeof(PrintOptionControl).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).SelectedItem)).ToArray();
                form.DialogResult = DialogResult.Cancel;
            });
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "pagesetup" }).ExecuteBatch(new string[0]);
            Assert.Equal(new[] { "A4", "Automatic", "300 x 300 dpi" }, selected);
        }

        [Fact]
        public void PageSetupOkKeepsThePageSettings()
        {
            System.Drawing.Printing.PageSettings original;
            System.Drawing.Printing.PrinterSettings printer;
            // The current settings, written back in the finally block so later tests start from
            // the same state.
            OptionsHelper.GetPageAndPrinterSettings(out original, out printer);
            List<string> seen = WhenShown("WorkspaceEditor", form =>
            {
                EditorFrame.Pump();
                PrintOptionControl page = Descendants(form).OfType<PrintOptionControl>().First();
                ComboBox format = (ComboBox)typeof(PrintOptionControl).GetField("_formatComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                format.SelectedItem = format.Items.Cast<object>().First(i => i.ToString() == "US Letter");
                ((RadioButton)typeof(PrintOptionControl).GetField("_landscapeRadioButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).Checked = true;
                // The Margins tab: each label beside its number box, the rows from top to bottom.
                Func<string, Control> field = stName => (Control)typeof(PrintOptionControl).GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                // The label and its number box must be within 8 pixels vertically, with the box to
                // the right of the label.
                Assert.True(Math.Abs(field("_topMarginLabel").Top - field("_topUpDown").Top) < 8 && field("_topUpDown").Left > field("_topMarginLabel").Right);
                // The top row lies above the bottom row, and the unit label starts at or after the
                // box's right edge.
                Assert.True(field("_topUpDown").Bottom <= field("_bottomUpDown").Top && field("_topUnitLabel").Left >= field("_topUpDown").Right);
                ((NumericUpDown)field("_topUpDown")).Value = 3.5m;
                ((Button)form.AcceptButton).PerformClick();
            });
            try
            {
                SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "pagesetup" }).ExecuteBatch(new string[0]);
                Assert.Contains("WorkspaceEditor", seen);
                Assert.Equal(new string[0], _messages.Errors);
                System.Drawing.Printing.PageSettings kept;
                OptionsHelper.GetPageAndPrinterSettings(out kept, out printer);
                Assert.Equal(System.Drawing.Printing.PaperKind.Letter, kept.PaperSize.Kind);
                Assert.True(kept.Landscape);
                // 3.5 cm becomes 350 / 2.54 = 137.8 hundredths of an inch, truncated to 137.
                Assert.Equal((int)(3.5m * 100 / 2.54m), kept.Margins.Top);
                // The stored page settings must still refer to the printer they were read with.
                Assert.Equal(printer.PrinterName, kept.PrinterSettings.PrinterName);
            }
            finally
            {
                // Restores the page and printer settings even when an assertion above fails.
                OptionsHelper.SetPageAndPrinterSettings(original, printer);
            }
        }

        [Fact]
        public void HeaderCellOfTextKeepsItsTextWhenPictureIsTickedBeforeAFileIsChosen()
        {
            using (HeaderFooterDialog dlg = new HeaderFooterDialog())
            {
                // Loaded with the header as it is stored in the options.
                dlg.Initialize("Header", OptionsHelper.GetHeader(), 1000);
                dlg.Show();
                EditorFrame.Pump();
                ((RadioButton)typeof(HeaderFooterDialog).GetField("_pictureRadioButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg)).Checked = true;
                EditorFrame.Pump();
                // Ticking Picture without choosing a file must leave cell (0,0) a text cell that
                // still holds "{Chapter}".
                Assert.Equal("{Chapter}", Assert.IsType<TextCellContent>(dlg.HeaderFooter.GetContent(0, 0)).Text);
                dlg.Close();
            }
        }

        [Fact]
        public void PageSetupTakesSideMarginsThatFitTheLandscapeWidth()
        {
            System.Drawing.Printing.PageSettings original;
            System.Drawing.Printing.PrinterSettings printer;
            // The current settings, restored in the finally block.
            OptionsHelper.GetPageAndPrinterSettings(out original, out printer);
            WhenShown("WorkspaceEditor", form =>
            {
                EditorFrame.Pump();
                PrintOptionControl page = Descendants(form).OfType<PrintOptionControl>().First();
                Func<string, Control> field = stName => (Control)typeof(PrintOptionControl).GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                ComboBox format = (ComboBox)field("_formatComboBox");
                format.SelectedItem = format.Items.Cast<object>().First(i => i.ToString() == "US Letter");
                ((RadioButton)field("_landscapeRadioButton")).Checked = true;
                // 2 x 12 cm is wider than the paper's 21.6 cm but fits its 27.9 cm across in landscape.
                ((NumericUpDown)field("_leftUpDown")).Value = 12m;
                ((NumericUpDown)field("_rightUpDown")).Value = 12m;
                ((Button)form.AcceptButton).PerformClick();
                // If OK was refused, DialogResult stays None; cancelling then ends the modal loop,
                // so the test fails at its assertions instead of hanging.
                if (form.DialogResult == DialogResult.None)
                    form.DialogResult = DialogResult.Cancel;
            });
            try
            {
                SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "print", "pagesetup" }).ExecuteBatch(new string[0]);
                Assert.Equal(new string[0], _messages.Errors);
                System.Drawing.Printing.PageSettings kept;
                OptionsHelper.GetPageAndPrinterSettings(out kept, out printer);
                Assert.True(kept.Landscape);
                // 12 cm becomes 1200 / 2.54 = 472.4, truncated to 472 hundredths of an inch, for
                // both sides.
                Assert.Equal((int)(12m * 100 / 2.54m), kept.Margins.Left);
                Assert.Equal((int)(12m * 100 / 2.54m), kept.Margins.Right);
            }
            finally
            {
                OptionsHelper.SetPageAndPrinterSettings(original, printer);
            }
        }

        [Fact]
        public void PageSetupHeaderIsKeptInTheUserOptions()
        {
            HeaderFooter header = OptionsHelper.GetHeader();
            // A second column, with text in cell (0,1), differs from the default layout, so a
            // round trip that loses it is caught.
            header.Columns = 2;
            header.SetContent(0, 1, new TextCellContent("{Title} / Part 102"));
            OptionsHelper.SetHeader(header);

            MemoryStream stream = new MemoryStream();
            // Saves the whole user option root, including the header just set.
            SystemInstances.OptionStorage.Save(OptionRoot.User, stream);
            // The key is removed, so the checks after Load can only pass if the values come back
            // from the stream.
            SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).DeleteSubKey("{A50130B7-7601-4571-8749-3172B739A380}");
            // With the key gone, the header falls back to one column.
            Assert.Equal(1, OptionsHelper.GetHeader().Columns);
            // The stream is rewound, because Save left its position at the end.
            stream.Position = 0;
            SystemInstances.OptionStorage.Load(OptionRoot.User, stream);

            HeaderFooter read = OptionsHelper.GetHeader();
            Assert.Equal(2, read.Columns);
            // The untouched cell (0,0) also survives the round trip.
            Assert.Equal("{Chapter}", ((TextCellContent)read.GetContent(0, 0)).Text);
            Assert.Equal("{Title} / Part 102", ((TextCellContent)read.GetContent(0, 1)).Text);

            // Its edit dialog fits a 1280x1024 screen, every control inside its parent, each label on its field's row.
            using (HeaderFooterDialog dlg = new HeaderFooterDialog())
            {
                Func<string, Control> field = stName => (Control)typeof(HeaderFooterDialog).GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                // The client area must be smaller than 1200 by 1000, leaving room for borders on a
                // 1280x1024 screen.
                Assert.True(dlg.ClientSize.Height < 1000 && dlg.ClientSize.Width < 1200);
                // No control may stick out of its parent's client rectangle; a failure names the
                // control.
                Assert.All(Descendants(dlg), c => Assert.True(c.Parent.ClientRectangle.Contains(c.Bounds), c.Name));
                Assert.True(Math.Abs(field("_heightLabel").Top - field("_heightUpDown").Top) < 8 && field("_heightUpDown").Left > field("_heightLabel").Right);
                // The left-edge colour picker shares its checkbox's top, and the unit label sits
                // to the right of its number box.
                Assert.True(field("_leftEdgeColorPicker").Top == field("_leftEdgeCheckBox").Top && field("_leftEdgeUnitLabel").Left >= field("_leftEdgeUpDown").Right);
            }
        }
    }
}
