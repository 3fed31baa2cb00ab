using System;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 111, the FBD, LD and IL bodies: made by their factories' type GUIDs as the body of a POU
    /// (part 020), a new FBD body holds one network filled as option DefaultFBDNetworkContent says; the
    /// network's assignment is in the POU's language model, is kept in the project and becomes IL lines.
    /// </summary>
    public class Part111_NWLObject : IDisposable
    {
        static readonly Guid FbdFactory = new Guid("{C2E2244B-C806-41b4-8AD3-7A0E25CE1393}");
        const string OptionSubKey = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

        readonly LanguageObjectProject _project = new LanguageObjectProject();

        public void Dispose()
        {
            _project.Dispose();
        }

        static IOptionKey Options
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Custom).CreateSubKey(OptionSubKey); }
        }

        /// <summary>A program with an FBD body whose one network is "b := a" (option content 1: an assignment).</summary>
        Guid AddFbdProgram()
        {
            Options["DefaultFBDContent"] = 1;
            Guid pou = _project.Add(LanguageObjectProject.PouFactory, _project.Application, "P",
                Guid.Empty.ToString(), FbdFactory.ToString(), string.Empty, "PROGRAM P\nVAR a, b : BOOL; END_VAR", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            INetwork network = ((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0);
            IBoxTreeAssign assign = (IBoxTreeAssign)network.GetTree(0);
            ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr = "a";
            assign.Outputs.List[0].OperandExpr = "b";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return pou;
        }

        [Fact]
        public void FbdBody_IsKeptInTheProject_GivesItsAssignmentToTheLanguageModel_AndBecomesIL()
        {
            Guid pou = AddFbdProgram();
            _project.Reopen();

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            INWLImplementationObject body = Assert.IsAssignableFrom<INWLImplementationObject>(((IPOUObject)mo.Object).Implementation);
            Assert.Equal("Fbd", body.DefaultViewMode);
            INetworkWithIL network = (INetworkWithIL)body.NetworkList.Single();
            IBoxTreeAssign assign = (IBoxTreeAssign)network.GetTree(0);
            Assert.Equal("a", ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr);
            Assert.Equal("b", assign.Outputs.List.Single().OperandExpr);

            string stModel = ((ILanguageModelProvider)mo.Object).GetLanguageModel();
            Assert.Matches(@"b\s*:=\s*a", stModel);

            network.ActivateIL(pou);
            Assert.True(network.ILActive);
            Assert.Equal(new[] { "LD a", "ST b" }, Enumerable.Range(0, network.ILLineCount)
                .Select(i => network.GetILLine(i)).Select(l => (l.Operator + " " + l.Operand.OperandExpr).Trim()));
        }

        [Fact]
        public void PouWizardOffersTheThreeLanguages_AndFindReplaceReachTheBody()
        {
            string[] names = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IImplementationObjectFactory).FullName, null)
                .Select(g => ((IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(g)).Name).ToArray();
            Assert.Contains("Function Block Diagram (FBD)", names);
            Assert.Contains("Ladder Logic Diagram (LD)", names);
            Assert.Contains("Instruction List (IL)", names);

            Guid pou = AddFbdProgram();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            INWLImplementationObject body = (INWLImplementationObject)((IPOUObject)mo.Object).Implementation;
            SearchableTextBlock block = ((IFindReplace)body).GetSearchableTextBlocks().First(b => b.Text == "a");
            ((IFindReplace)body).Replace(block.PositionIds[0], 1, "c");
            IBoxTreeAssign assign = (IBoxTreeAssign)body.GetNetwork(0).GetTree(0);
            Assert.Equal("c", ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr);
        }
    }
}
