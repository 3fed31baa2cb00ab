using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualObject.VisualUserManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 073 VisualObject, its code generation: a visualization under an Application, as Add Object adds
    /// it, and the build of the application with the stand-in compiler, which takes the visualization's
    /// language model (its function block Name__vis) into the application; the code that the visualization
    /// manager generates for the user groups of its user management.
    /// </summary>
    public class Part073_CodeGeneration : IDisposable
    {
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");

        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        [Fact]
        public void BuildTakesTheVisualizationsFunctionBlockIntoTheApplication()
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");

            SystemInstances.LanguageModelMgr.Compile(_p.Application);

            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(visu).GetLanguageModel());
            Assert.Equal(_p.Application, new Guid(model.Attribute("application-id").Value));
            XElement pou = model.Elements("pou").Single(e => e.Attribute("name").Value == "Visu1__vis");
            Assert.Contains("FUNCTION_BLOCK Visu1__vis", pou.Element("interface").Value);
            ISignature signature = SystemInstances.LanguageModelMgr.GetPrecompileContext(_p.Application).GetSignature(new Guid(pou.Attribute("id").Value));
            Assert.Equal("Visu1__vis", signature.OrgName);
        }

        [Fact]
        public void ManagersCodeLogsUserGroupsOffAfterTheirTimeInTheirUnit()
        {
            _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, manager);
            IVisuUserManagement userMgmt = ((VisualManagerObject)mo.Object).CreateVisuUserManagement();
            VisuGroupList groups = (VisuGroupList)userMgmt.GetGroups();
            groups.AddGroupToObject(groups.Create("Operators", true, 5, TimeUnit.Hour, false, string.Empty), -1, userMgmt);
            groups.AddGroupToObject(groups.Create("Service", true, 2, TimeUnit.Day, false, string.Empty), -1, userMgmt);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stModel = _p.Read<ILanguageModelProvider>(manager).GetLanguageModel();

            Assert.Contains("UserGroups[0].tAutoLogout := T#5H;", stModel);
            Assert.Contains("UserGroups[1].tAutoLogout := T#2D;", stModel);
        }

        [Fact]
        public void ProbeA8()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "a8_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(stFolder, "repo"));
            Directory.CreateDirectory(Path.Combine(stFolder, "elements"));
            string stLib = Path.Combine(stFolder, "MyLib.library");
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stLib + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = 'VisuElemBase'\npi.company = 'ACME'\npi.version = System.Version('3.5.0.0')\npi.values['VisuBaseLibrariesAsUsed'] = ''\npi.values['VisuDoIecCodeConversion'] = True\n" +
                "lib.save()\nlib.close()\n");
            IProject lib = SystemInstances.Engine.Projects.OpenProject(stLib);
            Func<Guid, string, string[], Guid> add = (factoryGuid, stName, args) =>
            {
                IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(factoryGuid);
                Guid guid = SystemInstances.ObjectMgr.AddObject(lib.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(args), stName, -1);
                factory.ObjectCreated(lib.Handle, guid, args);
                return guid;
            };
            add(new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}"), "IVisualElement", new[] { Guid.Empty.ToString(), "INTERFACE IVisualElement\n" });
            add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), "VisuStructColors", new[] { "TYPE VisuStructColors :\nSTRUCT\n\tdwFillColor : DWORD;\n\tdwFrameColor : DWORD;\nEND_STRUCT\nEND_TYPE\n" });
            add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), "VisuStructStaticColors", new[] { "TYPE VisuStructStaticColors :\nSTRUCT\n\tNormalColors : VisuStructColors;\n\tAlarmColors : VisuStructColors;\nEND_STRUCT\nEND_TYPE\n" });
            add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), "VisuStructColorVars", new[] { "TYPE VisuStructColorVars :\nSTRUCT\n\tNormalColors : VisuStructColors;\n\tAlarmColors : VisuStructColors;\nEND_STRUCT\nEND_TYPE\n" });
            add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), "VisuStructColorVariables", new[] { "TYPE VisuStructColorVariables :\nSTRUCT\n\tColorVars : VisuStructColorVars;\n\tToggleColor : BOOL;\nEND_STRUCT\nEND_TYPE\n" });
            add(LanguageObjectProject.PouFactory, "VisuElemInterface", new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty,
                "{attribute 'VisuElementInterface'}\n{attribute 'comment' := 'Version:3.5$NUpper:A$NLower:a'}\nFUNCTION_BLOCK VisuElemInterface\n", "0" });
            Guid fbA8 = add(LanguageObjectProject.PouFactory, "VisuFbElemSimple", new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty,
                "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemSimple IMPLEMENTS IVisualElement\nVAR\n\tm_StaticColors : VisuStructStaticColors;\n\tm_pColorVariables : POINTER TO VisuStructColorVariables;\nEND_VAR\n", "0" });
            lib.Save();
            {
                IPreCompileContext ctx;
                ISignature2 sig = (ISignature2)((LanguageModelManager)SystemInstances.LanguageModelMgr).FindSignature(fbA8, out ctx);
                File.WriteAllText("/tmp/h073/a8/sig.txt", "sig " + (sig != null) + " attr " + (sig != null && sig.HasAttribute("VisualElement")) + " attrs " + (sig == null ? "" : string.Join(",", sig.Attributes))
                    + " ifexpr " + (sig == null || sig.InterfaceExpressions == null ? -1 : sig.InterfaceExpressions.Length)
                    + " ifs " + (sig == null ? -1 : ((ILanguageModelManager4)SystemInstances.LanguageModelMgr).GetInterfaceSignatures(sig).Length) + " lib " + (ctx == null ? "" : ctx.LibraryPath) + "\n");
            }
            lib.Close();
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(stFolder, "repo") + "', 'PartA8', -1)\n" +
                "installed = librarymanager.install_library(r'" + stLib + "', repo, True)\n");
            try
            {
                ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml"), null);
                IVisualElementRepository repos = (IVisualElementRepository)SystemInstances.Get(typeof(IVisualElementRepository).FullName);
                IRepositorySource src = repos.Sources.AddRepositorySource("PartA8", Path.Combine(stFolder, "elements"), false);
                repos.InstallElement(src, "PartA8", "VisuElemBase, 3.5.0.0 (ACME)", "VisuElemBase, 3.5.0.0 (ACME)", "VisuFbElemSimple");
                IVisualizationProfileManager pm = (IVisualizationProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                File.WriteAllText("/tmp/h073/a8/probe.txt", string.Join(";", pm.AvailableProfiles.Select(p => p.Name)) + "\n");
                ((VisualProfileManager)pm).ActiveProfile = pm.AvailableProfiles.Single(p => p.Name == "PartA8");
                File.AppendAllText("/tmp/h073/a8/probe.txt", "active " + pm.ActiveProfile.Name + " elem " + (repos.FindInstalledElement("VisuFbElemSimple") != null) + "\n");
                Guid gvl = _p.Add(new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}"), _p.Application, "GVL");
                IMetaObject moGvl = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
                ((ITextVarDeclObject)moGvl.Object.GetType().GetProperty("Interface").GetValue(moGvl.Object, null)).TextDocument.Text = "VAR_GLOBAL\n\tdwFill : DWORD;\nEND_VAR\n";
                SystemInstances.ObjectMgr.SetObject(moGvl, true, null);
                Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");
                IVisualElemCreatorFactory creators = (IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"));
                IVisualElemCreator creator = creators.CreateInstance("VisuFbElemSimple");
                creator.GetType().GetProperty("Position").SetValue(creator, new System.Drawing.Rectangle(10, 10, 100, 50), null);
                creator.GetType().GetProperty("ColorExpression").SetValue(creator, "GVL.dwFill", null);
                IVisualElem rect = creator.CreateVisualElement("GenElemInst_1");
                IMetaObject moVisu = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, visu);
                ((IVisualObject)moVisu.Object).VisualElemList.Add(rect);
                SystemInstances.ObjectMgr.SetObject(moVisu, true, null);
                SystemInstances.LanguageModelMgr.Compile(_p.Application);
                File.WriteAllText("/tmp/h073/a8/model.xml", _p.Read<ILanguageModelProvider>(visu).GetLanguageModel());
            }
            finally
            {
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'PartA8':\n        librarymanager.remove_repository(r, False)\n");
            }
        }
    }
}
