using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TransitionEditor;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 004 TransitionEditor: a double click on a transition in the Devices navigator (its
    /// PerformAction runs Edit Object) opens the transition editor, the shell that the ST editor
    /// factory of part 052 creates around the ST editor; online it shows the instance path above it.
    /// </summary>
    public class Part004_TransitionEditor : IDisposable
    {
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        /// <summary>Double-clicks the object in the Devices navigator, as the mouse does, and gives the editor that opened.</summary>
        IEditorView DoubleClick(Guid objectGuid)
        {
            INavigatorControl navigator = (INavigatorControl)_f.Frame.OpenView(DevicesView, null, true);
            EditorFrame.Pump();
            navigator.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_f.P.Project.Handle, DevicesView).GetNode(objectGuid) };
            Control tree = (Control)navigator.GetType().GetField("_treeTableView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { EventArgs.Empty });
            EditorFrame.Pump();
            return _f.Frame.GetEditorViews(SystemInstances.ObjectMgr.GetMetaObjectStub(_f.P.Project.Handle, objectGuid)).Single();
        }

        [Fact]
        public void ADoubleClickOnAnStTransitionOpensTheTransitionEditorAroundItsBody()
        {
            Guid transition = Part051_TransitionObject.AddTransition(_f.P, "T1", "x > 5");
            IEditorView view = DoubleClick(transition);
            Assert.Equal("TransitionEditor", view.GetType().Name);
            Assert.IsAssignableFrom<IIECTextEditor>(((ITransitionEditor)view).ImplementationEditorView);
            Assert.Equal("x > 5", EditorFrame.Text(view.Control));
        }

        [Fact]
        public void OnlineTheHeaderShowsTheInstancePathAndOfflineItIsHidden()
        {
            Guid transition = Part051_TransitionObject.AddTransition(_f.P, "T1", "x > 5");
            IEditorView view = _f.Open(transition);
            InfoBarControl header = view.Control.Controls.OfType<InfoBarControl>().Single();

            ((IHasOnlineMode)view).OnlineState = new OnlineState { OnlineApplication = _f.P.Application, InstancePath = "Application.P" };
            Assert.True(header.HeaderVisible);
            Assert.Equal("Application.P", header.HeaderText);

            ((IHasOnlineMode)view).OnlineState = new OnlineState();
            Assert.False(header.HeaderVisible);
        }
    }
}
