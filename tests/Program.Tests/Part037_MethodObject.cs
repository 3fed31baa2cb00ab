/*
 * Tests method objects: a method added under a function block keeps its declaration and ST body
 * across a reopen, the interface-method wizard page replaces a return type left over from an
 * earlier use, and Add Object offers Method only under function blocks and interfaces. Factories
 * are created from their GUIDs, and objects are added through LanguageObjectProject's Add, which
 * passes the wizard's batch arguments.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 037 MethodObject: methods under function blocks (declaration and body) and under
    // interfaces (declaration only), added by Add Object through the method factories.
    public class Part037_MethodObject : IDisposable
    {
        /// <summary>
        /// The factories for methods under POUs and under interfaces, and the interface factory, in
        /// that order.
        /// </summary>
        static readonly Guid PouMethodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
        static readonly Guid InterfaceMethodFactory = new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}");
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        [Fact]
        public void MethodOfAFunctionBlockKeepsItsDeclarationAndBodyAfterReopening()
        {
            Guid fb = _p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            // the batch arguments of the method wizard: name slot, declaration, language
            Guid method = _p.Add(PouMethodFactory, fb, "M1", Guid.Empty.ToString(), "METHOD M1 : INT\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());

            // Reopen reloads the project, so everything below reads what was stored.
            _p.Reopen();

            Assert.Equal(new[] { "M1" }, _p.Children(fb));
            IPOUMethodObject m1 = (IPOUMethodObject)_p.Read(method).Object;
            Assert.Equal("METHOD M1 : INT\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", ((ITextVarDeclObject)m1.Interface).TextDocument.Text);
            Assert.IsAssignableFrom<ISTImplementationObject>(m1.Implementation);
            // After loading, the implementation's owner is the method itself.
            Assert.Same(m1, m1.Implementation.OwnerObject);
        }

        [Fact]
        public void ReturnTypeKeptFromACancelledAddIsReplacedByWhatIsTypedAgain()
        {
            // The factory keeps its page, so Add Object > Method shows it again with the return type typed
            // before (BOOL, Cancel). Tabbing from the name into the box selects that text: typing replaces it.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(InterfaceMethodFactory);
            // The control is found by its name; the same TextBox is checked at the end.
            TextBox returnType = (TextBox)factory.WizardPage.Controls["_returnTypeTextBox"];
            // Two passes with the same factory and page, as two runs of Add Object would give.
            for (int i = 0; i < 2; i++)
            {
                using (Form dialog = new Form())
                {
                    // The page moves into a new form on each pass and is removed again before the
                    // form is disposed, so the factory's page is not disposed with the form.
                    dialog.Controls.Add(factory.WizardPage);
                    dialog.Show();
                    Application.DoEvents();
                    // Tabbing forward from the name control selects the return type's text.
                    dialog.SelectNextControl(factory.ObjectNameControl, true, true, true, true);
                    Application.DoEvents();
                    // SelectedText replaces the selection: on the second pass it overwrites the
                    // first BOOL, so the text ends as BOOL, not BOOLBOOL.
                    returnType.SelectedText = "BOOL";
                    dialog.Controls.Remove(factory.WizardPage);
                }
            }
            Assert.Equal("BOOL", returnType.Text);
        }

        [Fact]
        public void AddObjectOffersMethodUnderFunctionBlocksAndInterfacesOnly()
        {
            Guid fb = _p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid function = _p.AddPou("F1", "FUNCTION F1 : INT\nVAR_INPUT\nEND_VAR\n");
            Guid itf = _p.Add(InterfaceFactory, _p.Application, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1\n");

            Assert.Contains("Method...", _p.AddObjectEntries(fb));
            Assert.Contains("Method...", _p.AddObjectEntries(itf));
            // Neither a function nor the application offers a Method entry.
            Assert.DoesNotContain("Method...", _p.AddObjectEntries(function));
            Assert.DoesNotContain("Method...", _p.AddObjectEntries(_p.Application));
        }
    }
}
