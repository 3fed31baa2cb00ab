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

        [Fact]
        public void MainTaskShowsItsCallInTheDevicesViewAfterReopeningWithAMessageShownMeanwhile()
        {
            Guid task = _p.Child(_p.AddMainTask(), "MainTask");
            // a message shown before the switch to the opened project (as the library manager's "One or
            // more libraries failed to load."): the object manager's idle loading waits behind it
            PrimaryProjectSwitchedEventHandler message = (oldProject, newProject) =>
            {
                using (Form form = new Form())
                using (Timer timer = new Timer { Interval = 500 })
                {
                    timer.Tick += (s, e) => form.Close();
                    timer.Start();
                    form.ShowDialog();
                }
            };
            SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += message;
            try
            {
                _p.Reopen();
            }
            finally
            {
                SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched -= message;
            }

            Assert.Equal(new[] { "PLC_PRG" }, SystemInstances.ObjectMgr.GetStructuredView(_p.Project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}"))
                .GetNode(task).Children.Select(n => n.Name).ToArray());
        }
    }
}
