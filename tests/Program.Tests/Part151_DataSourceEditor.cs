using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.DataSourceEditor;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 151, the data source editor.</summary>
    public class Part151_DataSourceEditor
    {
        [Fact]
        public void TheRebindDialogShowsItsButtonsBelowAPageNarrowerThanTheFrame()
        {
            // The data source's Rebind shows the wizard page, less its name box, in the frame, which takes the page's size.
            using (CustomizableDialogFrame frame = new CustomizableDialogFrame(new Panel { Size = new Size(320, 200) }, "Rebind"))
            {
                Button cancel = frame.Controls.OfType<Button>().Single(b => b.Text == "Cancel");

                Assert.True(cancel.Right <= frame.ClientSize.Width && cancel.Top >= 208 && cancel.Bottom <= frame.ClientSize.Height,
                    cancel.Bounds + " in " + frame.ClientSize);
            }
        }
    }
}
