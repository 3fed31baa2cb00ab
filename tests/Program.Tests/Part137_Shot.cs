using System.Diagnostics;
using Xunit;

namespace Program.Tests
{
    public class Part137_Shot
    {
        [Fact]
        public void Shot()
        {
            using (var t = new Part137_VisualEditor())
            {
                var m = typeof(Part137_VisualEditor).GetMethod("OpenedVisualizationShowsItsRectangleAndText");
                m.Invoke(t, null);
                typeof(Part137_VisualEditor).GetMethod("Run", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { new System.Guid("{04F25B75-8EBF-41f2-86B5-8A7B4153C1D2}") });
                EditorFrame.Pump();
                Process.Start("/bin/sh", "-c \"xwd -root -silent | convert xwd:- /tmp/h137/shot.png\"").WaitForExit();
            }
        }
    }
}
