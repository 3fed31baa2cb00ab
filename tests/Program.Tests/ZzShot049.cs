using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using Xunit;
namespace Program.Tests
{
    public class ZzShot049
    {
        static T Find<T>(Control control) where T : Control
        {
            if (control is T) return (T)control;
            return control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }
        [Fact]
        public void Shot()
        {
            using (EditorFrame f = new EditorFrame())
            {
                IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Part011_UnitConversionObject.UnitConversionFactory);
                Guid guid = SystemInstances.ObjectMgr.AddObject(f.P.Project.Handle, f.P.Application, Guid.NewGuid(), factory.Create(), "Units", -1);
                IEditorView view = f.Open(guid);
                f.Frame.WindowState = FormWindowState.Maximized;
                TreeTableView table = Find<TreeTableView>(view.Control);
                ConversionTableModel model = (ConversionTableModel)table.Model;
                ConversionTableNode node = (ConversionTableNode)model.Sentinel.GetChild(model.Sentinel.ChildCount - 1);
                node.SetValue(0, "Temp");
                table.GetViewNode(node).Selected = true;
                node.SetValue(1, 30);
                EditorFrame.Pump(); EditorFrame.Pump();
                Process.Start("sh", "-c \"xwd -root -silent | convert xwd:- /tmp/shot049.png\"").WaitForExit();
            }
        }
    }
}
