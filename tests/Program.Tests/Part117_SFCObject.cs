/*
 * Builds SFC programs, stores them and checks what they turn into: the language model text their
 * POU produces, the compiler's messages and a login. Each chart is assembled from elements that
 * the element factory creates, appended to the root segment of a POU obtained for modification,
 * and stored with SetObject before anything reads it back. Tests that compile or log in first run
 * the libraries script into a temporary repository through WithSfcLibraries, which removes the
 * repository and its folder afterwards. xUnit creates a new instance of the class for each test,
 * so each test gets a fresh project, which Dispose releases when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.SFCObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 117 SFCObject: a program in SFC, made by the POU wizard's batch arguments with the SFC
    /// factory; its chart built with the element factory that the SFC editor and PLCopen import create;
    /// its language model declares the step flags and transition conditions and reports the errors of
    /// the chart.
    /// </summary>
    public class Part117_SFCObject : IDisposable
    {
        /// <summary>
        /// Passed as the implementation factory when a POU is added, so the new POU gets an SFC
        /// body whose root segment the tests fill.
        /// </summary>
        static readonly Guid SfcFactory = new Guid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");
        /// <summary>
        /// Given to the component manager to create the element factory that every step,
        /// transition, jump, branch and action association here comes from.
        /// </summary>
        static readonly Guid ElementFactory = new Guid("{BAB5042C-F193-4f33-8783-01175F3B3267}");

        /// <summary>
        /// Created per test instance and disposed in Dispose, so POUs added by one test never reach
        /// another.
        /// </summary>
        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>
        /// Sets the element's name and returns the same element, so an element can be created,
        /// named and appended in one expression; the ISFCElement constraint lets it serve steps,
        /// transitions, jumps, branches and action associations alike.
        /// </summary>
        static T Named<T>(T element, string stName) where T : ISFCElement
        {
            element.Name.Value.Value = stName;
            return element;
        }

        /// <summary>A program P in SFC: Init, x &gt; 5, S1, TRUE, a jump to the label given; the flags given are used.</summary>
        string LanguageModelOfChart(string stJumpLabel, params Flags[] flags)
        {
            // The declaration gives P one INT variable x, which the transition condition x > 5
            // needs in order to be valid.
            Guid pou = _p.Add(LanguageObjectProject.PouFactory, _p.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            // Changes to this object take effect only when SetObject stores it at the end of the
            // method; until then the project still holds the unchanged POU.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = Named(factory.CreateStep(), "Init");
            init.InitStep = true;
            root.AppendElement(init);
            root.AppendElement(Named(factory.CreateTransition(), "x > 5"));
            root.AppendElement(Named(factory.CreateStep(), "S1"));
            root.AppendElement(Named(factory.CreateTransition(), "TRUE"));
            // The jump closes the chain Init, x > 5, S1, TRUE; with "Init" it returns to the
            // initial step, and with a label no step has (such as "Nowhere") the model reports an
            // error instead.
            root.AppendElement(Named(factory.CreateJump(), stJumpLabel));
            ISFCProperty property = (ISFCProperty)mo.GetProperty(SFCProperty.Guid);
            // With no flags the chart keeps the default flag settings; with flags, each one given
            // is switched to used and declared. For example, (Flags.Init, Flags.Reset) gives
            // UseDefaults false and both Use and Declare true for Init and Reset only.
            property.UseDefaults = flags.Length == 0;
            foreach (Flags flag in flags)
                property.GetFlagData(flag).Use = property.GetFlagData(flag).Declare = true;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // The POU is read again after SetObject, so the language model comes from the stored
            // chart rather than from the object that was being modified.
            return ((ILanguageModelProvider)_p.Read(pou).Object).GetLanguageModel();
        }

        [Fact]
        public void TheLanguageModelDeclaresTheStepFlagsAndTheTransitionConditions()
        {
            // The language model is XML text; its pou element holds the interface (declarations)
            // and the body as separate child elements, which the assertions search as plain
            // strings.
            XElement pou = XElement.Parse(LanguageModelOfChart("Init")).Element("pou");
            string stInterface = pou.Element("interface").Value;
            Assert.Contains("Init : IecSfc.SFCStepType := (_x := TRUE);", stInterface);
            Assert.Contains("S1 : IecSfc.SFCStepType;", stInterface);
            // Each transition gets a BOOL named after the steps it joins, source first: x > 5
            // between Init and S1 gives Init__to__S1, and the body then assigns it the condition
            // text.
            Assert.Contains("Init__to__S1 : BOOL;", stInterface);
            string stBody = pou.Element("body").Value;
            Assert.Contains("Init__to__S1 := x > 5;", stBody);
            Assert.Contains("S1__to__Init := TRUE;", stBody);
            // The jump targets Init, which exists, so no UndefinedLabel error may appear in the
            // body.
            Assert.DoesNotContain("UndefinedLabel", stBody);
        }

        [Fact]
        public void TheInitialStepStaysInitialAfterReopening()
        {
            Guid pou = _p.Add(LanguageObjectProject.PouFactory, _p.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            // A new SFC POU's root already holds elements; removing them all puts Start at index
            // 0, where the check after reopening reads it.
            while (root.ElementCount > 0)
                root.RemoveElement(0);
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep start = Named(factory.CreateStep(), "Start");
            start.InitStep = true;
            root.AppendElement(start);
            root.AppendElement(Named(factory.CreateTransition(), "x > 5"));
            root.AppendElement(Named(factory.CreateStep(), "Fill"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // Reopening reloads the project, so the following read shows the InitStep flag as it
            // was stored rather than as it was set in memory.
            _p.Reopen();

            IMetaObject reopened = _p.Read(pou);
            Assert.True(((ISFCStep)((ISFCImplementationObject)((IPOUObject)reopened.Object).Implementation).Root.GetElement(0)).InitStep);
            Assert.DoesNotContain("The chart has no initial step.", ((ILanguageModelProvider)reopened.Object).GetLanguageModel());
        }

        /// <summary>Runs the job with the stand-in libraries IecSfc and Analyzation made by the libraries script into a repository of its own.</summary>
        static void WithSfcLibraries(Action job)
        {
            // The GUID in "N" format (32 hex digits, no hyphens) gives each run its own temporary
            // folder, so parallel or leftover runs cannot collide.
            string stFolder = Path.Combine(Path.GetTempPath(), "sfclibs_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            // The script reads target and name: the folder to create the libraries in and the name
            // of the repository, which the cleanup below looks up to remove it.
            executor.ProvideObjectForScript("target", stFolder);
            executor.ProvideObjectForScript("name", "Part117");
            try
            {
                // The libraries must exist before job runs, since the charts it compiles use the
                // step type from IecSfc.
                executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
                job();
            }
            finally
            {
                // Runs in finally so the repository is removed even when job throws; it is removed
                // before its folder is deleted, and the second argument is passed as False.
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part117':\n        librarymanager.remove_repository(r, False)\n");
                Directory.Delete(stFolder, true);
            }
        }

        /// <summary>With the stand-in libraries, the chart Start, x &gt; 5, Fill, TRUE, jump Start builds without errors (its step flags are of the library's
        /// IecSfc.SFCStepType) and the application logs in.</summary>
        [Fact]
        public void TheChartBuildsWithTheIecSfcLibraryAndLogsIn()
        {
            WithSfcLibraries(() =>
            {
                LanguageModelOfChart("Init");

                // The message argument joins all compiler messages, so a failed compile shows why
                // in the test output.
                Assert.True(SystemInstances.LanguageModelMgr.Compile(_p.Application), string.Join("\n", SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text)));
                Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application).Where(m => m.Severity == Severity.Error));
                // Logout and gateway removal sit in finally so a failed assertion still ends the
                // session and drops the gateway for later tests.
                PELTELOR.ElreVia.Core.Online.IGateway gateway = Part061_Breakpoints.Login(_p);
                try
                {
                    Assert.True(SystemInstances.OnlineMgr.GetApplication(_p.Application).IsLoggedIn);
                }
                finally
                {
                    SystemInstances.OnlineMgr.GetApplication(_p.Application).Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
            });
        }

        /// <summary>A step's action associations with the qualifiers S and N build; X, which the action block has not, is reported.</summary>
        [Fact]
        public void AStepsActionAssociationsBuildWithTheirQualifiers_AnUndefinedOneIsReported()
        {
            WithSfcLibraries(() =>
            {
                Guid pou = _p.Add(LanguageObjectProject.PouFactory, _p.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\n\tbLamp : BOOL;\n\tbHorn : BOOL;\n\tbFan : BOOL;\nEND_VAR\n", "0");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
                ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
                ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
                ISFCStep init = Named(factory.CreateStep(), "Init");
                init.InitStep = true;
                root.AppendElement(init);
                root.AppendElement(Named(factory.CreateTransition(), "TRUE"));
                root.AppendElement(Named(factory.CreateJump(), "Init"));
                // Each pair is qualifier and action name: S and N are qualifiers the action block
                // has, X is not, so exactly one error is expected.
                foreach (string[] association in new[] { new[] { "S", "bLamp" }, new[] { "N", "bHorn" }, new[] { "X", "bFan" } })
                {
                    ISFCActionAssociation aa = Named(factory.CreateActionAssociation(), association[1]);
                    aa.Qualifier.Value.Value = association[0];
                    init.AppendActionAssociation(aa);
                }
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                SystemInstances.LanguageModelMgr.Compile(_p.Application);
                // Assert.Equal compares whole sequences, so the test fails on a missing error, a
                // duplicate or any other error message, including errors for the S and N
                // associations.
                Assert.Equal(new[] { "The qualifier 'X' is not defined." }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application).Where(m => m.Severity == Severity.Error).Select(m => m.Text));
            });
        }

        /// <summary>A jump to B1 after the parallel branch labelled "B1 " (the label B1 with a blank after it) activates the steps of the branch again.</summary>
        [Fact]
        public void AJumpToTheLabelOfAParallelBranchActivatesItsSteps()
        {
            Guid pou = _p.Add(LanguageObjectProject.PouFactory, _p.Application, "P", Guid.Empty.ToString(), SfcFactory.ToString(), string.Empty, "PROGRAM P\nVAR\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
            ISFCSegment root = ((ISFCImplementationObject)((IPOUObject)mo.Object).Implementation).Root;
            ISFCElementFactory factory = (ISFCElementFactory)ComponentManager.Singleton.CreateInstance(ElementFactory);
            ISFCStep init = Named(factory.CreateStep(), "Init");
            init.InitStep = true;
            root.AppendElement(init);
            root.AppendElement(Named(factory.CreateTransition(), "TRUE"));
            // The trailing blank is kept in the branch name; the jump below targets "B1" without
            // it, so the two must still match for the steps to be reactivated.
            ISFCBranch branch = Named(factory.CreateBranch(), "B1 ");
            branch.Parallel = true;
            foreach (string stStep in new[] { "S1", "S2" })
            {
                ISFCSegment segment = factory.CreateSegment();
                segment.AppendElement(Named(factory.CreateStep(), stStep));
                branch.AppendSegment(segment);
            }
            // Order in the root is Init, TRUE, parallel branch (S1 | S2), TRUE, jump B1.
            root.AppendElement(branch);
            root.AppendElement(Named(factory.CreateTransition(), "TRUE"));
            root.AppendElement(Named(factory.CreateJump(), "B1"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stBody = XElement.Parse(((ILanguageModelProvider)_p.Read(pou).Object).GetLanguageModel()).Element("pou").Element("body").Value;
            // The branch label names no step, so the body must not set a flag of a step called B1.
            Assert.DoesNotContain("B1._x", stBody);
            // Counts occurrences by splitting: "a S2._x := TRUE; b S2._x := TRUE; c" splits into 3
            // parts, so 3 - 1 = 2. S2 is set once on entering the branch after Init and once more
            // by the jump.
            Assert.Equal(2, stBody.Split(new[] { "S2._x := TRUE;" }, StringSplitOptions.None).Length - 1);
        }

        /// <summary>Init or reset, which activate the initial step, and pause start its time from zero, as they do the other steps'.</summary>
        [Fact]
        public void InitResetAndPauseStampTheInitialStepsTime()
        {
            // With Init, Reset and Pause used and declared, the body must contain these exact
            // lines, tabs and line breaks included.
            string stBody = XElement.Parse(LanguageModelOfChart("Init", Flags.Init, Flags.Reset, Flags.Pause)).Element("pou").Element("body").Value;
            // Init or reset sets both step flags of the initial step and stamps its start time
            // with TIME().
            Assert.Contains("IF SFCInit OR SFCReset THEN\n\tInit._x := Init.x := TRUE;\n\tInit._t := TIME();\n", stBody);
            // Pause stamps the time of every step, initial or not, in chart order.
            Assert.Contains("IF SFCPause THEN\n\tInit._t := TIME();\n\tS1._t := TIME();\n", stBody);
        }

        [Fact]
        public void AJumpToALabelThatNoStepHasPutsUndefinedLabelIntoTheLanguageModel()
        {
            string stModel = LanguageModelOfChart("Nowhere");
            Assert.Contains("{error 'UndefinedLabel: no step or branch has the label $'Nowhere$'.'}", stModel);
        }
    }
}
