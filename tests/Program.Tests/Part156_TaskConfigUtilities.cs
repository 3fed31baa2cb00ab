/*
 * Tests the task-configuration service, which is created through the component manager and
 * initialized with a project handle and a POU guid, as it adds a cyclic task calling that POU.
 * Each test works on its own TaskProject and checks the outcome by reading the project tree back.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TaskConfigUtilities;
using Xunit;

namespace Program.Tests
{
    // Part 156 TaskConfigUtilities: the service that other parts create by its TypeGuid to make a task
    // call their POU.
    public class Part156_TaskConfigUtilities : IDisposable
    {
        static readonly Guid TaskConfigUtilities = new Guid("{2E14C805-0529-4776-A96F-EC7446113CB4}");

        /// <summary>
        /// xUnit constructs the class for each test, so every test gets a new project, which
        /// Dispose releases.
        /// </summary>
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>
        /// Each call creates and initializes a separate service instance on the same project.
        /// </summary>
        ITaskConfigUtilities2 Utilities(Guid pou)
        {
            ITaskConfigUtilities2 utilities = (ITaskConfigUtilities2)ComponentManager.Singleton.CreateInstance(TaskConfigUtilities);
            utilities.Initialize(_p.Project.Handle, pou);
            return utilities;
        }

        [Fact]
        public void AddTaskCreatesTheTaskConfigurationWithACyclicTaskCallingThePouOnce()
        {
            Guid pou = _p.AddPou("PLC_PRG", "PROGRAM PLC_PRG VAR END_VAR");

            Utilities(pou).AddTask("PLC_PRG", "PlcTask", "plc", 20, false);
            // The second call names the same POU, and only PlcTask is expected afterwards.
            Utilities(pou).AddTask("PLC_PRG", "OtherTask", "plc", 50, false);

            Guid config = _p.Child(_p.Application, "Task configuration");
            Assert.Equal(new[] { "PlcTask" }, _p.Children(config));
            ITaskObject task = _p.Read<ITaskObject>(_p.Child(config, "PlcTask"));
            Assert.Equal(KindOfTask.Cyclic, task.KindOf);
            Assert.Equal("20", task.Interval);
            Assert.Equal("ms", task.IntervalUnit);
            Assert.Equal("15", task.Priority);
            Assert.Equal(new[] { "PLC_PRG" }, task.POUs.Cast<IPouObject>().Select(p => p.Name));
        }

        [Fact]
        public void WithoutCreatingATaskConfigurationNothingIsAdded()
        {
            Guid pou = _p.AddPou("PLC_PRG", "PROGRAM PLC_PRG VAR END_VAR");

            // With the final argument false, no task configuration is created, so the application
            // keeps only its earlier children.
            Utilities(pou).AddTask("PLC_PRG", "PlcTask", "plc", 20, false, false);

            Assert.Equal(new[] { "Library Administration", "PLC_PRG" }, _p.Children(_p.Application));
        }
    }
}
