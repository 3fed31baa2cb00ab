using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TransitionObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 051 TransitionObject: Add Object offers a Transition under a POU; its factory creates it
    /// with the body of the language that its batch argument names; its language model is the BOOL
    /// method __get&lt;name&gt; that returns the body's condition.
    /// </summary>
    public class Part051_TransitionObject : IDisposable
    {
        public static readonly Guid TransitionFactory = new Guid("{49F5A79E-8F4C-4bb7-9D1E-B78C0AA7A4F8}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>A transition in ST with the condition as its body, below a new program P.</summary>
        public static Guid AddTransition(LanguageObjectProject p, string stName, string stCondition)
        {
            Guid pou = p.AddPou("P", "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n");
            Guid transition = p.Add(TransitionFactory, pou, stName, LanguageObjectProject.StFactory.ToString());
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, transition);
            ((ISTImplementationObject)((ITransitionObject)mo.Object).Implementation).TextDocument.Text = stCondition;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return transition;
        }

        /// <summary>The method's body without pragmas, its white space one blank.</summary>
        static string Body(XElement method)
        {
            return Regex.Replace(Regex.Replace(method.Element("body").Value, @"\{[^}]*\}", " "), @"\s+", " ").Trim();
        }

        [Fact]
        public void AnStTransitionGivesTheBoolMethodThatReturnsItsCondition()
        {
            Guid transition = AddTransition(_p, "T1", "x > 5");
            Assert.Contains("Transition...", _p.AddObjectEntries(_p.Child(_p.Application, "P")));

            XElement method = XElement.Parse(((ILanguageModelProvider)_p.Read(transition).Object).GetLanguageModel()).Element("method");
            Assert.Equal("__getT1", method.Attribute("name").Value);
            Assert.Contains("METHOD __getT1 : BOOL", method.Element("interface").Value);
            string stBody = Body(method);
            Assert.StartsWith("T1 := x > 5 ; __getT1 := T1;", stBody);
        }

        [Fact]
        public void ABodyOfTwoStatementsIsKeptAsItIsAndGetsNoAnalysis()
        {
            Guid transition = AddTransition(_p, "T2", "T2 := x > 5;\nx := 0;");
            string stBody = Body(XElement.Parse(((ILanguageModelProvider)_p.Read(transition).Object).GetLanguageModel()).Element("method"));
            Assert.StartsWith("T2 := x > 5; x := 0; __getT2 := T2;", stBody);
            Assert.DoesNotContain("__AnalyzeExpression", stBody);
        }
    }
}
