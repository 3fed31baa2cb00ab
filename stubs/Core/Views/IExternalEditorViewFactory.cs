// Part of the stand-in for the platform: an editor view factory that opens the object outside the
// program (MainFrame.OpenEditorView calls Create(mos) and opens no view), and a factory whose icons
// depend on the object.
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IExternalEditorViewFactory : IEditorViewFactory
    {
        /// <summary>Opens the object (e.g. in another program).</summary>
        void Create(IMetaObjectStub mos);
    }

    public interface IHasDynamicIcons
    {
        Icon GetSmallIcon(IMetaObjectStub mos);

        Icon GetLargeIcon(IMetaObjectStub mos);
    }
}
