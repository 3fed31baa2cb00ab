using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 013, the script object `modulerepository` of the application composer (stand-in in
    /// stubs/Composer): modules of the declarations in Data/Modules, top-level instances with their
    /// parameters and I/O mappings, kept in the project; the slot kind checks.
    /// </summary>
    public class Part013_ScriptDriverApplicationComposer
    {
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");
        private static readonly Guid ReadModuleDecls = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");

        /// <summary>The composer's repository with the test modules, read as "Read Module Declarations" does.</summary>
        public static void ReadTestModules()
        {
            Platform.Start();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Modules"));
        }

        /// <summary>Runs the script in an executor with all drivers (`folder`: a new folder); the texts it printed.</summary>
        public static List<string> RunScript(string stSource)
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "part013_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stPath = Path.Combine(stFolder, "job.py");
            File.WriteAllText(stPath, "folder = r'" + stFolder + "'\n" + stSource);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            return texts;
        }

        [Fact]
        public void ScriptAddsInstanceSetsParameterAndMappingAndReadsThemBackAfterReopening()
        {
            ReadTestModules();
            List<string> texts = RunScript(
                "path = folder + '/Modules.project'\n" +
                "p = projects.create(path, True)\n" +
                "md = modulerepository.find_module('Conveyor')\n" +
                "inst = modulerepository.add_toplevel_instance('Conv1', md)\n" +
                "[x for x in inst.parameters if x.id == 'Speed'][0].set_value('7')\n" +
                "[x for x in inst.ios if x.id == 'Motor'][0].set_expression_mapping('GVL.xMotorOut')\n" +
                "p.save()\n" +
                "p.close()\n" +
                "p = projects.open(path)\n" +
                "inst = modulerepository.toplevel_instances[0]\n" +
                "print(inst.name, inst.module.name, [x.get_value() for x in inst.parameters], [x.get_display_mapping() for x in inst.ios])\n" +
                "try:\n" +
                "    modulerepository.add_submodule_instance('Sub1', md, inst.slots[0], 0)\n" +
                "except Exception as e:\n" +
                "    print(e)\n" +
                "p.close()\n");

            Assert.Equal(new[]
            {
                "Conv1 Conveyor ['7'] ['GVL.xMotorOut']",
                "The slot is not a submodule slot: 'Drive'."
            }, texts.ToArray());
        }

        [Fact]
        public void UnsetParameterShowsTheDeclaredDefaultAndUnmappedIoShowsMissing()
        {
            ReadTestModules();
            List<string> texts = RunScript(
                "p = projects.create(folder + '/Defaults.project', True)\n" +
                "inst = modulerepository.add_toplevel_instance('Conv2', modulerepository.find_module('Conveyor'))\n" +
                "print(inst.parameters[0].get_value(), inst.ios[0].get_display_mapping(), inst.is_submodule)\n" +
                "p.close()\n");

            Assert.Equal(new[] { "5 <missing> False" }, texts.ToArray());
        }
    }
}
