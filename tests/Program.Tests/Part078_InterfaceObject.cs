/*
 * Builds interfaces, an interface method and an interface property in a LanguageObjectProject. It
 * checks the XML language model that each object gives and the signatures in the application's
 * precompile context. A second test drives the interface factory's wizard page: batch arguments
 * are written to it and read back, and its validation rejects an EXTENDS list that holds a
 * non-identifier. Dispose disposes the project that _p owns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace Program.Tests
{
    // Part 078 InterfaceObject: interfaces under the Application (EXTENDS from the wizard or the
    // batch arguments), whose language model holds their methods and properties.
    public class Part078_InterfaceObject : IDisposable
    {
        /// <summary>
        /// Component ids for the interface, interface method and interface property factories, used
        /// both by LanguageObjectProject.Add and by CreateInstance.
        /// </summary>
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid InterfaceMethodFactory = new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}");
        static readonly Guid InterfacePropertyFactory = new Guid("{6f3f0bf8-38de-4ed8-81f4-7129e604770d}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        XElement Model(Guid guid)
        {
            // The read object is cast to ILanguageModelProvider, and its language model string is
            // parsed as XML.
            return XElement.Parse(((ILanguageModelProvider)_p.Read(guid).Object).GetLanguageModel());
        }

        [Fact]
        public void LanguageModelOfAnInterfaceHoldsItsMethodsAndProperties()
        {
            // ITF0 is added so that ITF1's EXTENDS names an interface that exists in the
            // application.
            _p.Add(InterfaceFactory, _p.Application, "ITF0", Guid.Empty.ToString(), "INTERFACE ITF0\n");
            Guid itf = _p.Add(InterfaceFactory, _p.Application, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1 EXTENDS ITF0\n");
            Guid m1 = _p.Add(InterfaceMethodFactory, itf, "M1", Guid.Empty.ToString(), "METHOD M1 : BOOL\nVAR_INPUT\nEND_VAR\n");
            Guid p = _p.Add(InterfacePropertyFactory, itf, "P", Guid.Empty.ToString(), "PROPERTY P : INT");

            XElement pou = Model(itf).Element("pou");
            Assert.Equal("ITF1", pou.Attribute("name").Value);
            string stInterface = pou.Element("interface").Value;
            Assert.Contains("INTERFACE ITF1 EXTENDS ITF0", stInterface);
            Assert.Contains("{attribute 'property'}", stInterface);
            Assert.Contains("{attribute 'get'}", stInterface);
            Assert.Matches(@"P : INT\s*;", stInterface);

            XElement method = Model(m1).Element("method");
            Assert.Equal("M1", method.Attribute("name").Value);
            // The method's pou-id attribute points back at the interface that holds it.
            Assert.Equal(itf, new Guid(method.Attribute("pou-id").Value));
            Assert.Contains("METHOD M1 : BOOL", method.Element("interface").Value);

            // the application's precompile context: ITF1 EXTENDS ITF0, with M1 and P's accessors below it
            IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(_p.Application);
            Assert.Equal("ITF0", ((ISignature2)context.GetSignature(itf)).BaseExpression.ToString());
            // The property P gives two sub-signatures, __getP and __setP. The ordinal sort fixes
            // their order against M1.
            Assert.Equal(new[] { "M1", "__getP", "__setP" }, context.GetSubSignatures(itf).Select(s => s.OrgName).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void WizardTakesExtendsFromTheBatchArgumentsAndRefusesAListOfNoIdentifiers()
        {
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(InterfaceFactory);
            Control page = factory.WizardPage;
            factory.ObjectNameControl.Text = "ITF2";
            // The second batch argument carries the declaration text. The round trip at the next
            // assert returns it unchanged.
            factory.AssignBatchArgumentsToWizardPage(page, new[] { Guid.Empty.ToString(), "INTERFACE ITF2 EXTENDS ITF1\n" });

            Assert.Equal("INTERFACE ITF2 EXTENDS ITF1\n", factory.CreateBatchArgumentsFromWizardPage(page)[1]);

            // The semicolon separates names, and "1x" is not an identifier because it starts with
            // a digit.
            page.Controls.Find("_extendsTextBox", true).Single().Text = "ITF1;1x";
            string stMessage = null;
            Control failed = null;
            // Validate reports the failure by its return value and names the failing control
            // through the ref parameter.
            Assert.False(((PELTELOR.ElreVia.Core.Views.IValidateableControl)page).Validate(ref stMessage, ref failed));
            Assert.Equal("_extendsTextBox", failed.Name);
        }
    }
}
