using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using Xunit;

namespace Program.Tests
{
    // Part 010 TaskObject: the tasks under a task configuration (as many as the target allows), their
    // program calls, kept in step with the calls' objects and with renamed POUs.
    public class Part010_TaskObject : IDisposable
    {
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        [Fact]
        public void AddTaskWizardMarksTheNameWhenTheTargetsMaximumOfTasksIsReached()
        {
            Guid config = _p.AddMainTask();
            // as Add Object asks the factory: the parent selected, then its page
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskProject.TaskFactory);
            Assert.True(factory.AcceptsParentObject(_p.Read<IObject>(config)));
            Control page = factory.WizardPage;

            ErrorProvider errors = (ErrorProvider)page.GetType().GetField("_errorProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            Assert.Equal("The target allows no more tasks.", errors.GetError(factory.ObjectNameControl));
        }

        [Fact]
        public void RenamingPlcPrgRenamesItsCallInMainTask()
        {
            Guid config = _p.AddMainTask();
            Guid task = _p.Child(config, "MainTask");
            Assert.Equal(new[] { "PLC_PRG" }, _p.Children(task));

            SystemInstances.ObjectMgr.RenameObject(_p.Project.Handle, _p.Child(_p.Application, "PLC_PRG"), "PLC_MAIN");

            Assert.Equal("PLC_MAIN", _p.Read<ITaskObject>(task).POUs.Cast<IPouObject>().Single().Name);
            Assert.Equal(new[] { "PLC_MAIN" }, _p.Children(task));
        }
    }
}
