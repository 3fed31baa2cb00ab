using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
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
            Guid manager = _p.Add(RecipeManFactory, _p.Application, "Recipe Manager");
            _definition = _p.Add(RecipeDefinitionFactory, manager, "Recipes");

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, _definition);
            IRecipeDefinitionObject2 definition = (IRecipeDefinitionObject2)mo.Object;
            foreach (string stVariable in new[] { "GVL.nSpeed", "GVL.rTemp" })
            {
                IRecipeVariableList2 variables = (IRecipeVariableList2)definition.Variables;
                variables.InsertVariableAt(definition.CreateVariable(), variables.Count).VariableName = stVariable;
            }
            definition.Recipes.Add(definition.CreateRecipe("R1"));
            SetValues(definition, "12", "2.5");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        public void Dispose()
        {
            _p.Dispose();
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            File.Delete(_stFile);
        }

        static void SetValues(IRecipeDefinitionObject definition, params string[] values)
        {
            IRecipe recipe = definition.Recipes.Cast<IRecipe>().Single(r => r.Name == "R1");
            for (int i = 0; i < values.Length; i++)
                recipe.RecipeValues[i].Value = values[i];
        }

        string[] Values()
        {
            IRecipeDefinitionObject definition = _p.Read<IRecipeDefinitionObject>(_definition);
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
            // Both are object types of the feature set, off until set (as for the network variable lists).
            FeatureSettingsManager settings = (FeatureSettingsManager)SystemInstances.Get(typeof(IFeatureSettingsManager).FullName);
            Guid app2 = Part104_NVLObject.AddNetVarPlc(_p, "PLC2");
            Assert.DoesNotContain("Recipe Manager...", _p.AddObjectEntries(app2));
            settings.SetFeatureSettingValue("create-object", "text-list", true);
            settings.SetFeatureSettingValue("create-object", "recipe-manager", true);
            try
            {
                string[] entries = _p.AddObjectEntries(_p.Application);
                Assert.Contains("Text List...", entries);
                Assert.DoesNotContain("Recipe Manager...", entries);
                entries = _p.AddObjectEntries(app2);
                Assert.Contains("Text List...", entries);
                Assert.Contains("Recipe Manager...", entries);

                _p.Add(Part034_TextList.TextListFactory, app2, "Texts");
                _p.Add(RecipeManFactory, app2, "Recipe Manager");
                Assert.DoesNotContain("Recipe Manager...", _p.AddObjectEntries(app2));
            }
            finally
            {
                settings.SetFeatureSettingValue("create-object", "text-list", false);
                settings.SetFeatureSettingValue("create-object", "recipe-manager", false);
            }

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
        public void FileWithAnotherEntryCountIsRefused()
        {
            _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().SaveRecipe("R1", _stFile, 1000);
            File.WriteAllLines(_stFile, File.ReadAllLines(_stFile).Take(1));
            Modify(d => SetValues(d, "0", "0"));

            RecipesFileException e = Assert.Throws<RecipesFileException>(() => _p.Read<IRecipeDefinitionObject2>(_definition).CreateFileAccess().LoadRecipe("R1", _stFile, null, null));

            Assert.Equal("The file is no recipe file.", e.Message);
            Assert.IsType<RecipeOperationCanceledException>(e.InnerException);
            Assert.Equal(new[] { "0", "0" }, Values());
        }
    }
}
