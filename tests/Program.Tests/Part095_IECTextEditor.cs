/*
 * Tests of the declaration and IEC text editors, driven through an EditorFrame helper. Each test
 * adds objects by factory id, opens their editors, edits text through the SynEd buffer or typed
 * keys, then saves and reopens to check what was kept. One test hosts the text editor on a plain
 * form with a small IEditor and ITextDocumentProvider of its own, exercising the editor's
 * copy-to-modify, save and reload cycle. Another fills two Tools > Options pages and checks the
 * stored user option values, deleting them afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 095 IECTextEditor: a DUT opens in the declaration editor and keeps what is typed; the IEC
    /// text editor of an ST body shows and edits the body's text document; the option pages Text
    /// editor and Syntax highlighting are in Tools > Options and store their values.
    /// </summary>
    public class Part095_IECTextEditor : IDisposable
    {
        /// <summary>
        /// Component ids passed to ComponentManager or used as a factory; both tests that add a DUT
        /// use this one.
        /// </summary>
        static readonly Guid DutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
        static readonly Guid IecTextEditor = new Guid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}");

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own EditorFrame,
        /// disposed in Dispose.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void ADutOpensInTheDeclarationEditor_TypedTextIsKeptAfterSaveAndReopen()
        {
            Guid dut = _f.P.Add(DutFactory, _f.P.Application, "MyStruct", "TYPE MyStruct :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n");
            IEditorView view = _f.Open(dut);
            // The editor kind is checked by type name only.
            Assert.Equal("SwitchableDeclarationEditor", view.GetType().Name);
            Assert.Equal("MyStruct", view.Caption);
            Assert.StartsWith("TYPE MyStruct :", EditorFrame.Text(view.Panes[0]));

            SynEdControl synEd = EditorFrame.SynEd(view.Panes[0]);
            synEd.Buffer.Insert(synEd.Buffer.GetLineStartOffset(2), "\tcounter : INT;\n");
            // The editor's text is saved into the project before the view closes; Reopen then
            // shows whether it was kept.
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            _f.Frame.CloseView(view);
            _f.P.Reopen();

            // Reads the DUT's declaration text document from the reopened project.
            string stDeclaration = ((ITextVarDeclObject)((IDUTObject)_f.P.Read(dut).Object).Interface).TextDocument.Text;
            Assert.Equal("TYPE MyStruct :\nSTRUCT\n\tcounter : INT;\nEND_STRUCT\nEND_TYPE\n", stDeclaration);
            Assert.Contains("counter : INT;", EditorFrame.Text(_f.Open(dut).Panes[0]));
        }

        [Fact]
        public void AnInterfaceMethodOpensInTheDeclarationEditor_TypedInputsReachAnImplementingBlock()
        {
            Guid itf = _f.P.Add(new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}"), _f.P.Application, "I_Drive", Guid.Empty.ToString(), "INTERFACE I_Drive\n");
            Guid start = _f.P.Add(new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}"), itf, "Start", Guid.Empty.ToString(), "METHOD Start : BOOL\nVAR_INPUT\nEND_VAR\n");
            Assert.Equal("SwitchableDeclarationEditor", _f.Open(itf).GetType().Name);
            IEditorView view = _f.Open(start);
            Assert.Equal("SwitchableDeclarationEditor", view.GetType().Name);

            SynEdControl synEd = EditorFrame.SynEd(view.Panes[0]);
            synEd.Buffer.Insert(synEd.Buffer.GetLineStartOffset(2), "\ttarget : INT;\n");
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            _f.Frame.CloseView(view);

            // The POU wizard's batch arguments with ST as the language of the interface's methods.
            string stSt = LanguageObjectProject.StFactory.ToString();
            // The block implements I_Drive, so it gets its own Start method; the regex accepts any
            // whitespace before the colon in that method's declaration.
            Guid fb = _f.P.Add(LanguageObjectProject.PouFactory, _f.P.Application, "FB_Motor", Guid.Empty.ToString(), stSt, stSt, "FUNCTION_BLOCK FB_Motor IMPLEMENTS I_Drive\nVAR\nEND_VAR\n", "0");
            Assert.Matches(@"target\s*: INT;", Declaration(_f.P.Child(fb, "Start")));
            // After reopening, the interface method still has the typed input.
            _f.P.Reopen();
            Assert.Contains("target : INT;", Declaration(start));
        }

        [Fact]
        public void TheEditorsOfADeletedObjectAndOfTheObjectsBelowItClose()
        {
            Guid itf = _f.P.Add(new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}"), _f.P.Application, "I_Drive", Guid.Empty.ToString(), "INTERFACE I_Drive\n");
            Guid start = _f.P.Add(new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}"), itf, "Start", Guid.Empty.ToString(), "METHOD Start : BOOL\n");
            Guid dut = _f.P.Add(DutFactory, _f.P.Application, "MyStruct", "TYPE MyStruct :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n");
            _f.Open(start);
            IEditorView dutView = _f.Open(dut);

            // Removing the interface also removes its method; Pump lets the close happen, after
            // which only the DUT's view is left.
            SystemInstances.ObjectMgr.RemoveObject(_f.P.Project.Handle, itf);
            EditorFrame.Pump();
            Assert.Equal(new[] { dutView }, _f.Frame.GetEditorViews());
        }

        /// <summary>
        /// Reads a method object's declaration text from the project.
        /// </summary>
        string Declaration(Guid method)
        {
            return ((ITextVarDeclObject)((PELTELOR.ElreVia.MethodObject.IMethodObject)_f.P.Read(method).Object).Interface).TextDocument.Text;
        }

        [Fact]
        public void TheEditorOfAnStBodyShowsAndEditsItsTextDocument()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tcounter : INT;\nEND_VAR\n");
            BodyEditor editor = new BodyEditor(_f.P.Project.Handle, pou);
            IIECTextEditor textEditor = (IIECTextEditor)ComponentManager.Singleton.CreateInstance(IecTextEditor);
            // The text editor reads and modifies the POU through BodyEditor and finds the body's
            // text document in it through BodyProvider.
            textEditor.Initialize(editor, null, null, new BodyProvider(), MonitoringMode.AutoInstance, false);
            using (Form form = new Form())
            {
                textEditor.Control.Dock = DockStyle.Fill;
                form.Controls.Add(textEditor.Control);
                // The editor sits on a visible form before it is reloaded and typed into.
                form.Show();
                textEditor.Reload();
                EditorFrame.Type(textEditor.Control, "counter := counter + 1;");
                Assert.False(((AbstractIECTextEditorBase)textEditor).IsDeclarationEditor());

                // The typed text is in the body's text document, which the editor saves.
                editor.Save(true);
                Assert.Equal("counter := counter + 1;", Body(_f.P.Read(pou)).Text);

                // A change of the document shows after Reload; Select takes a position of the document.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, pou);
                Body(mo).Text = "a := 1;\nb := 2;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                editor.Reload();
                textEditor.Reload();
                Assert.Equal("a := 1;\nb := 2;", EditorFrame.Text(textEditor.Control));
                ITextDocument document = Body(_f.P.Read(pou));
                textEditor.Select(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(document.GetLineId(1), 0), 1);
                Assert.Equal(document.GetLineStartOffset(1), EditorFrame.SynEd(textEditor.Control).CaretPosition);
            }
        }

        [Fact]
        public void TheOptionPagesShowInToolsOptions_AndStoreTheirValues()
        {
            using (OptionsDialog dialog = new OptionsDialog())
            {
                // Pages are found by their names; both must exist.
                int nText = dialog.Editors.Select(e => e.Name).ToList().IndexOf("Text editor");
                int nSyntax = dialog.Editors.Select(e => e.Name).ToList().IndexOf("Syntax highlighting");
                Assert.True(nText >= 0 && nSyntax >= 0);
                dialog.Show();

                dialog.ShowEditor(nText);
                // The shown page is the first control of the dialog's only Panel.
                Control page = dialog.Controls.Cast<Control>().Single(c => c is Panel).Controls[0];
                // Pending messages are handled before the page's controls are searched by name.
                EditorFrame.Pump();
                NumericUpDown tabSize = (NumericUpDown)page.Controls.Find("_tabSizeUpDown", true).Single();
                // Tab size 7 and "keep tabs" checked are expected to be stored as TabSize 7 and
                // NoTabs false.
                tabSize.Value = 7;
                ((CheckBox)page.Controls.Find("_keepTabsCheckBox", true).Single()).Checked = true;

                dialog.ShowEditor(nSyntax);
                SyntaxHighlightingOptionControl syntax = (SyntaxHighlightingOptionControl)dialog.Controls.Cast<Control>().Single(c => c is Panel).Controls[0];
                // With the Keyword kind selected, the first color picker sets its foreground and
                // the first checkbox makes it bold, stored as FontStyle.Bold.
                syntax.SelectedKind = "Keyword";
                syntax.Controls.OfType<ColorPicker>().First().Color = Color.FromArgb(255, 10, 20, 30);
                syntax.Controls.OfType<CheckBox>().First().Checked = true;

                // SavePages must report success before the stored values are checked.
                Assert.True(dialog.SavePages());
            }
            // The same user subkey Part093's tests use for the text editor options.
            IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey("{E364D5B6-081C-495e-B183-7B798ACF5144}");
            try
            {
                Assert.Equal(7, key["TabSize"]);
                Assert.Equal(false, key["NoTabs"]);
                // The color is stored as its ARGB integer.
                Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), key["KeywordForegroundColor"]);
                Assert.Equal((int)FontStyle.Bold, key["KeywordFontStyle"]);
            }
            finally
            {
                // The options of the test process are shared by the tests that run after this one.
                foreach (string stName in new[] { "TabSize", "NoTabs", "KeywordForegroundColor", "KeywordBackgroundColor", "KeywordFontStyle" })
                    key.DeleteValue(stName);
            }
        }

        /// <summary>
        /// Casts the POU's implementation to an ST implementation; a POU of another language throws
        /// InvalidCastException.
        /// </summary>
        static ITextDocument Body(IMetaObject mo)
        {
            return ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument;
        }

        /// <summary>The body of an ST POU, as the ST editors give it to the text editor.</summary>
        class BodyProvider : ITextDocumentProvider
        {
            /// <summary>
            /// The same cast as Body, applied to the object the text editor passes in.
            /// </summary>
            public ITextDocument GetTextDocument(IObject obj)
            {
                return ((ISTImplementationObject)((IPOUObject)obj).Implementation).TextDocument;
            }
        }

        /// <summary>An editor of one object, as the POU editor is: one copy to modify, written back on Save.</summary>
        class BodyEditor : IEditor
        {
            /// <summary>
            /// The copy being modified; null means none has been taken since the last Save or
            /// Reload.
            /// </summary>
            IMetaObject _metaObject;

            public BodyEditor(int nProjectHandle, Guid objectGuid)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
            }

            public Guid ObjectGuid { get; private set; }
            public int ProjectHandle { get; private set; }
            public void SetObject(int nProjectHandle, Guid objectGuid) { }
            /// <summary>
            /// While a copy is held, reads return it, so unsaved edits are visible; otherwise a
            /// fresh read is made.
            /// </summary>
            public IMetaObject GetObjectToRead() { return _metaObject ?? SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, ObjectGuid); }

            /// <summary>
            /// The copy is taken once; later calls return the same object until Save or Reload
            /// clears it.
            /// </summary>
            public IMetaObject GetObjectToModify()
            {
                if (_metaObject == null)
                    _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(ProjectHandle, ObjectGuid);
                return _metaObject;
            }

            /// <summary>
            /// Writes the copy with bCommit, passing itself as the editor, then clears it so the
            /// next modification takes a fresh copy; without a copy it only clears.
            /// </summary>
            public void Save(bool bCommit)
            {
                if (_metaObject != null)
                    SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }

            /// <summary>
            /// Drops the copy without writing it, discarding unsaved changes.
            /// </summary>
            public void Reload() { _metaObject = null; }
        }
    }
}
