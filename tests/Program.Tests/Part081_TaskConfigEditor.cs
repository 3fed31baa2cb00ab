using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 081 TaskConfigEditor: the task configuration's editor; its System events tab adds an event
    /// with a new handler POU in the chosen language.
    /// </summary>
    public class Part081_TaskConfigEditor : IDisposable
    {
        readonly TaskEditorFrame _f = new TaskEditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void EventAddedInTheSystemEventsTabWithANewHandlerIsInTheLanguageModel()
        {
            Guid config = _f.P.AddMainTask();
            IEditorView view = _f.Open(config);
            UserControl events = TaskEditorFrame.Field<UserControl>(view, "_syseventsWindow");
            TaskEditorFrame.Field<TabControl>(view, "_tabControl").SelectedTab = TaskEditorFrame.Field<TabPage>(view, "_syseventsTab");
            EditorFrame.Pump();

            TaskEditorFrame.WithDialog("AddEventDialog", dialog =>
            {
                Assert.Equal("StartDone", TaskEditorFrame.Field<ComboBox>(dialog, "_cbEvents").Text);
                Assert.Equal(((IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(LanguageObjectProject.StFactory)).Name,
                    TaskEditorFrame.Field<ComboBox>(dialog, "_cbLanguage").Text);
                TaskEditorFrame.Field<TextBox>(dialog, "_tbFunctionName").Text = "OnStartDone";
                Button ok = TaskEditorFrame.Field<Button>(dialog, "_okButton");
                Assert.True(ok.Enabled, "OK enabled");
                ok.PerformClick();
                Application.DoEvents();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }, () => TaskEditorFrame.Field<Button>(events, "_btnAdd").PerformClick());
            ((PELTELOR.ElreVia.Core.Objects.IEditor)view).Save(true);

            Assert.Contains("OnStartDone", _f.P.Children(_f.P.Application));
            XElement model = XElement.Parse(_f.P.Read<ILanguageModelProvider>(config).GetLanguageModel());
            Assert.Contains("OnStartDone(", model.Elements("method").Single(e => (string)e.Attribute("name") == "EventCallback").Element("body").Value);
            Assert.Contains("StartDone", model.Elements("pou").Single(e => (string)e.Attribute("name") == "__SystemEventHandlerFB").Element("interface").Value);
        }
    }
}
