using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.RecipeManObject;
using Xunit;

namespace Program.Tests
{
    // Part 106 RecipeManObject: a Recipe Manager with a Recipe Definition of two GVL variables under an
    // Application, whose recipe R1 is saved to a file and loaded from it.
    public class Part106_RecipeManObject : IDisposable
    {
        public static readonly Guid RecipeManFactory = new Guid("{E0FF89FC-3462-44FD-9A21-620B3680F5E6}");
        public static readonly Guid RecipeDefinitionFactory = new Guid("{9A012DC5-D96A-468E-B79B-735DAE2DBD47}");

        readonly TaskProject _p = new TaskProject();
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly string _stFile = Path.Combine(Path.GetTempPath(), "R1_" + Guid.NewGuid().ToString("N") + ".txtrecipe");
        Guid _definition;

        public Part106_RecipeManObject()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            Guid gvl = _p.Add(Part109_GVLObject.GvlFactory, _p.Application, "GVL");
            Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tnSpeed : INT;\r\n\trTemp : REAL;\r\nEND_VAR");
            _definition = AddRecipes(_p.Project, _p.Application, _p.Add, "12", "2.5");
        }

        /// <summary>A Recipe Manager and its Recipe Definition of GVL.nSpeed and GVL.rTemp under the
        /// application, whose recipe R1 has the values; gives the definition.</summary>
        internal static Guid AddRecipes(IProject project, Guid application, Func<Guid, Guid, string, Guid> add, params string[] values)
        {
            Guid manager = add(RecipeManFactory, application, "Recipe Manager");
            Guid guid = add(RecipeDefinitionFactory, manager, "Recipes");

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, guid);
            IRecipeDefinitionObject2 definition = (IRecipeDefinitionObject2)mo.Object;
            foreach (string stVariable in new[] { "GVL.nSpeed", "GVL.rTemp" })
            {
                IRecipeVariableList2 variables = (IRecipeVariableList2)definition.Variables;
                variables.InsertVariableAt(definition.CreateVariable(), variables.Count).VariableName = stVariable;
            }
            definition.Recipes.Add(definition.CreateRecipe("R1"));
            SetValues(definition, values);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return guid;
        }

        public void Dispose()
        {
            _p.Dispose();
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            File.Delete(_stFile);
        }

        internal static void SetValues(IRecipeDefinitionObject definition, params string[] values)
        {
            IRecipe recipe = definition.Recipes.Cast<IRecipe>().Single(r => r.Name == "R1");
            for (int i = 0; i < values.Length; i++)
                recipe.RecipeValues[i].Value = values[i];
        }

        string[] Values()
        {
            return Values(_p.Project, _definition);
        }

        internal static string[] Values(IProject project, Guid guid)
        {
            IRecipeDefinitionObject definition = (IRecipeDefinitionObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, guid).Object;
            return definition.Recipes.Cast<IRecipe>().Single(r => r.Name == "R1").RecipeValues.Select(v => v.Value).ToArray();
        }

        /// <summary>Runs the action on the definition to modify and saves it.</summary>
        void Modify(Action<IRecipeDefinitionObject2> action)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, _definition);
            try
            {
                action((IRecipeDefinitionObject2)mo.Object);
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }

        [Fact]
        public void AddObjectOffersTextListAndOneRecipeManagerAndBothAreFoundAfterReopening()
        {
            // Both are object types of the feature set, off by default; the Standard profile turns them on.
            Guid app2 = Part104_NVLObject.AddNetVarPlc(_p, "PLC2");
            string[] entries = _p.AddObjectEntries(_p.Application);
            Assert.Contains("Text List...", entries);
            Assert.DoesNotContain("Recipe Manager...", entries);
            entries = _p.AddObjectEntries(app2);
            Assert.Contains("Text List...", entries);
            Assert.Contains("Recipe Manager...", entries);

            _p.Add(Part034_TextList.TextListFactory, app2, "Texts");
            _p.Add(RecipeManFactory, app2, "Recipe Manager");
            Assert.DoesNotContain("Recipe Manager...", _p.AddObjectEntries(app2));

            _p.Reopen();
            app2 = _p.Child(_p.Child(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC2").Single(), "Plc Logic"), "Application");
            Assert.Equal(new[] { "Recipe Manager", "Texts" }, _p.Children(app2).Where(n => n != "Library Administration").ToArray());
            Assert.Equal(new[] { "12", "2.5" }, Values());
        }

        [Fact]
        public void RecipeSavedToAFileIsLoadedBackEqual()
        {
            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().SaveRecipe("R1", _stFile, 1000);
            Modify(d => SetValues(d, "0", "0"));

            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().LoadRecipe("R1", _stFile, null, null);

            Assert.Equal(new[] { "12", "2.5" }, Values());
        }

        [Fact]
        public void StringWithADollarBeforeALetterIsLoadedBackEqual()
        {
            Part109_GVLObject.SetText(_p.Project, _p.Child(_p.Application, "GVL"), "VAR_GLOBAL\r\n\tnSpeed : INT;\r\n\trTemp : REAL;\r\n\tsUnit : STRING;\r\nEND_VAR");
            Modify(d =>
            {
                d.Recipes.Remove(d.Recipes.Cast<IRecipe>().Single());
                IRecipeVariableList2 variables = (IRecipeVariableList2)d.Variables;
                variables.InsertVariableAt(d.CreateVariable(), variables.Count).VariableName = "GVL.sUnit";
                d.Recipes.Add(d.CreateRecipe("R1"));
                SetValues(d, "12", "2.5", "'US$$Total'");
            });
            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().SaveRecipe("R1", _stFile, 1000);
            Modify(d => SetValues(d, "0", "0", "''"));

            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().LoadRecipe("R1", _stFile, null, null);

            Assert.Equal(new[] { "12", "2.5", "'US$$Total'" }, Values());
        }

        [Fact]
        public void FileWithAnotherEntryCountIsRefused()
        {
            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().SaveRecipe("R1", _stFile, 1000);
            File.WriteAllLines(_stFile, File.ReadAllLines(_stFile).Take(1));
            Modify(d => SetValues(d, "0", "0"));

            // The user declines to load a recipe with missing variables: the load is cancelled, not a bad file.
            Assert.Throws<RecipeOperationCanceledException>(() => _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().LoadRecipe("R1", _stFile, null, null));

            Assert.Equal(new[] { "0", "0" }, Values());
        }
    }

    // Part 106: recipe R1 of two INT variables of a GVL written to the stand-in device and read back, on a
    // project of the plain test PLC (the device behind the local gateway), whose application holds the recipe
    // manager's code and the library that code calls.
    public class Part106_RecipeManObjectOnline : IDisposable
    {
        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
            Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part106':\n        librarymanager.remove_repository(r, False)\n");
        }

        /// <summary>The library "Recipe Management, 3.3.1.0 (System)" that the recipe manager's placeholder resolves to
        /// (the test PLC's target settings name it), the stand-in made by the libraries script (bin/Data/Libraries/Libraries.py)
        /// into the library repository "Part106" of its own.</summary>
        void InstallRecipeLibrary()
        {
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", Path.GetDirectoryName(_p.Project.Path));
            executor.ProvideObjectForScript("name", "Part106");
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
        }

        /// <summary>As Add Object adds an object whose factory takes no arguments.</summary>
        Guid Add(Guid factoryGuid, Guid parent, string stName)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, parent, Guid.NewGuid(), factory.Create(), stName, -1);
            factory.ObjectCreated(_p.Project.Handle, guid);
            return guid;
        }

        [Fact]
        public void RecipeWrittenToTheDeviceIsReadBackEqual()
        {
            InstallRecipeLibrary();
            Guid gvl = Add(Part109_GVLObject.GvlFactory, _p.Application, "GVL");
            Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tnSpeed : INT;\r\n\trTemp : INT;\r\nEND_VAR");
            // The recipe manager adds the library's placeholder to the application; the login builds and downloads
            // the recipe manager's code with the rest.
            Guid guid = Part106_RecipeManObject.AddRecipes(_p.Project, _p.Application, Add, "12", "-7");
            // Reopened, the project finds the library again.
            _p.Reopen();
            IGateway gateway = Part061_Breakpoints.Login(_p);
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_p.Application);
            try
            {
                Assert.True(application.IsLoggedIn);
                // The downloaded application holds the recipe manager's variables.
                Assert.NotNull(SystemInstances.LanguageModelMgr.GetVarReference(_p.Application, "GVL_RecipeManagement.g_RecipeManager"));
                using (RecipeDefinitionOnlineAccess online = (RecipeDefinitionOnlineAccess)((IRecipeDefinitionObject2)_p.Read(guid).Object).CreateOnlineAccess())
                    online.WriteRecipe("R1", 1000, true);
                IOnlineVarRef[] watches = new[] { "GVL.nSpeed", "GVL.rTemp" }.Select(v => SystemInstances.OnlineMgr.CreateWatch(SystemInstances.LanguageModelMgr.GetVarReference(_p.Application, v))).ToArray();
                EditorFrame.Pump();
                Assert.Equal(new object[] { (short)12, (short)-7 }, watches.Select(w => w.Value).ToArray());
                // Changed on the device, the value is read into the recipe.
                watches[0].PreparedValue = (short)40;
                application.WriteVariables(new[] { watches[0] });
                foreach (IOnlineVarRef watch in watches)
                    watch.Release();

                using (RecipeDefinitionOnlineAccess online = (RecipeDefinitionOnlineAccess)((IRecipeDefinitionObject2)_p.Read(guid).Object).CreateOnlineAccess())
                    online.ReadToRecipe("R1", 1000, null);

                Assert.Equal(new[] { "40", "-7" }, Part106_RecipeManObject.Values(_p.Project, guid));
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Persistent Variables > Save Actual Values while logged in to an application with a visualization (whose
        /// manager's memory lays the persistent variables out far in the device's data) stores their values the first time.</summary>
        [Fact]
        public void SaveActualValuesOfThePersistentVariablesBesideAVisualizationStoresTheirValues()
        {
            InstallRecipeLibrary();
            string stVisu = Path.Combine(Path.GetTempPath(), "p106v" + Guid.NewGuid().ToString("N"));
            PELTELOR.ElreVia.VisualElemRepository.IRepositorySource elements = Part137_VisualEditor.Elements.Install(stVisu, "Part106V", "VisuFbElemSimple");
            IGateway gateway = null;
            try
            {
                PELTELOR.ElreVia.VisualElemRepository.Profiles.VisualProfileManager profiles = (PELTELOR.ElreVia.VisualElemRepository.Profiles.VisualProfileManager)SystemInstances.Get(typeof(PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager).FullName);
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(v => v.Name == "Part106V");
                Add(new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}"), _p.Application, "Visu1");
                Guid pers = Add(new Guid("{509905c1-389c-4ab0-9409-f430cb10cffe}"), _p.Application, "PersistentVars");
                Part109_GVLObject.SetText(_p.Project, pers, "VAR_GLOBAL PERSISTENT RETAIN\r\n\tnPers : INT := 7;\r\n\tbPers : BOOL := TRUE;\r\nEND_VAR");
                gateway = Part061_Breakpoints.Login(_p);
                Assert.Equal(0, ((PELTELOR.ElreVia.GVLObject.IPersistentGVLObject2)_p.Read(pers).Object).SaveActualValues());
                IRecipeDefinitionObject definition = (IRecipeDefinitionObject)_p.Read(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PersistentVariables").Single()).Object;
                Assert.Equal(new[] { "7", "TRUE" }, definition.Recipes.Cast<IRecipe>().Single(r => r.Name == "PersVars").RecipeValues.Select(v => v.Value).ToArray());
            }
            finally
            {
                if (gateway != null)
                {
                    SystemInstances.OnlineMgr.GetApplication(_p.Application).Logout();
                    ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
                Part137_VisualEditor.Elements.Uninstall(stVisu, "Part106V", elements);
            }
        }
    }
}
