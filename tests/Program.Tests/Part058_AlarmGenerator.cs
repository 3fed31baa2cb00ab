/*
 * Checks the application composer's alarm generation from a module's declared alarms. A script
 * reads the declared alarm's fields, and the generate command turns each alarm into a condition
 * for the module instance: block variables get the instance path in front and constants are
 * replaced by their values. AddConveyorBlockAndLimit supplies the block and a GVL holding LIMIT,
 * and Generate runs the command and returns the alarm generator's results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApplicationComposerAlarmGenerator;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 058, the alarm generator of the application composer: a module's alarms (section
    /// "alg.Alarms", read by the creator of "alg.AlarmDecl"), as scripts read them, and the generate
    /// run, which prepares each alarm's condition for the instance (variables of the module's block
    /// get the instance path, constants their value).
    /// </summary>
    public class Part058_AlarmGenerator : IDisposable
    {
        private static readonly Guid ReadModuleDecls = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");
        private static readonly Guid GenerateCommand = new Guid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A71}");

        private readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>
        /// The section header decides whether LIMIT is a constant; the object is fetched for
        /// modification, and SetObject commits the changed GVL text.
        /// </summary>
        private void AddConveyorBlockAndLimit(string stLimitSection)
        {
            _p.AddPou("FB_Conveyor", "FUNCTION_BLOCK FB_Conveyor\r\nVAR\r\n\tx : INT;\r\nEND_VAR\r\n");
            Guid gvl = _p.Add(Part109_GVLObject.GvlFactory, _p.Application, "GVL");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
            ((ITextVarDeclObject)((IGVLObject)mo.Object).Interface).TextDocument.Text = stLimitSection + "\r\n\tLIMIT : INT := 10;\r\nEND_VAR";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        private static IList<GeneratedAlarm> Generate()
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GenerateCommand);
            // Single fails the test unless exactly one alarm generator took part in the last
            // generate run.
            return PELTELOR.ElreVia.Composer.GenerateCommand.LastGenerators.OfType<AlarmGenerator>().Single().Alarms;
        }

        [Fact]
        public void ScriptReadsTheDeclaredAlarmAndGenerateRunPreparesItForTheInstance()
        {
            // Reads the test module declarations, among them Conveyor, whose alarm compares x with
            // LIMIT.
            Part013_ScriptDriverApplicationComposer.ReadTestModules();
            AddConveyorBlockAndLimit("VAR_GLOBAL CONSTANT");

            List<string> texts = Part013_ScriptDriverApplicationComposer.RunScript(
                "md = modulerepository.find_module('Conveyor')\n" +
                "modulerepository.add_toplevel_instance('Conv1', md)\n" +
                "a = md.alarm_generator_data.set_alarms[0]\n" +
                "print(a.alarm_id, a.expression, a.comparer, a.limit_expression_1, a.alarm_class)\n");
            IList<GeneratedAlarm> alarms = Generate();

            Assert.Equal(new[] { "HighLevel x GT LIMIT Error" }, texts.ToArray());
            GeneratedAlarm alarm = alarms.Single();
            Assert.Null(alarm.Error);
            Assert.Equal("Conv1", alarm.InstancePath);
            // Worked: the expression x becomes Conv1.x, the comparer GT becomes >, and the
            // constant LIMIT is replaced by its value 10, giving Conv1.x > 10.
            Assert.Equal("Conv1.x > 10", alarm.Condition);
        }

        [Fact]
        public void LimitThatIsAVariableStartingWithTheAlarmsVariableGetsTheInstancePathOnce()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "p058_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            // The limit xMax begins with x, the name of the alarm's expression variable.
            File.WriteAllText(Path.Combine(stFolder, "Tank.module"),
                "MODULE Tank IMPLEMENTED_BY FB_Tank\r\nSEC MetaData\r\n    Desc := 'A tank';\r\nEND_SEC\r\n" +
                "SEC alg.Alarms\r\n    SEC Compare : Overfill\r\n        Expression := x;\r\n        Comparer := GT;\r\n        Limit := xMax;\r\n" +
                "        Class := Error;\r\n    END_SEC\r\nEND_SEC\r\n");
            try
            {
                Platform.Start();
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, stFolder);
                _p.AddPou("FB_Tank", "FUNCTION_BLOCK FB_Tank\r\nVAR\r\n\tx : INT;\r\n\txMax : INT;\r\nEND_VAR\r\n");
                ((IModuleHelpers2)new ComposerHelper()).AddToplevelModule("Tank1", ComposerHelper.Repository.Find("Tank"));

                GeneratedAlarm alarm = Generate().Single();

                Assert.Null(alarm.Error);
                // Each variable gets Tank1. exactly once, so the limit reads Tank1.xMax.
                Assert.Equal("Tank1.x > Tank1.xMax", alarm.Condition);
            }
            finally
            {
                // The folder is removed even when a check fails.
                Directory.Delete(stFolder, true);
            }
        }

        [Fact]
        public void LimitThatIsNoConstantIsReported()
        {
            Part013_ScriptDriverApplicationComposer.ReadTestModules();
            // Plain VAR_GLOBAL makes LIMIT a global variable that is neither constant nor part of
            // FB_Conveyor.
            AddConveyorBlockAndLimit("VAR_GLOBAL");
            ((IModuleHelpers2)new ComposerHelper()).AddToplevelModule("Conv1", ComposerHelper.Repository.Find("Conveyor"));

            GeneratedAlarm alarm = Generate().Single();

            // Such a limit yields no condition, only an error naming it.
            Assert.Null(alarm.Condition);
            Assert.Equal("'LIMIT' is neither a variable of the module nor a constant.", alarm.Error);
        }
    }
}
