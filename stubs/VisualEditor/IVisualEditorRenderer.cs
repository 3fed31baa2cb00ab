// Part of the stand-in for the platform: the visual editor's renderer interfaces (part 137's
// namespace; the renderers are the editor's), as far as the paint commands of part 007 draw with them.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualEditor
{
    /// <summary>What a paint command draws with: the current drawing state and the renderer's data.</summary>
    public interface IVisualEditorRenderer
    {
        IVisuState VisuState { get; }

        /// <summary>The data that the commands keep with the renderer between commands.</summary>
        IVisuStateData Data { get; set; }

        void AddInvalidRect(Rectangle rect);
    }

    /// <summary>A renderer's drawing options.</summary>
    public interface IRendererExtension
    {
        bool AntialiasedDrawing { get; }
    }

    /// <summary>A renderer that maps the visualization's coordinates (zoom).</summary>
    public interface ITransformingRenderer
    {
        Rectangle TransformRectangle(Rectangle rect);

        int TransformInt(int i);

        double TransformDouble(double d);
    }

    /// <summary>The renderer of an online visualization: its events go back to the device.</summary>
    public interface IOnlineEditorRenderer : IVisualEditorRenderer
    {
        Size Size { get; }

        Guid ApplicationGuid { get; }

        Control InputControl { get; set; }

        void PostEvent(uint dwTag, uint dwParam1, uint dwParam2, Rectangle rect, byte[] data);

        void PostEvent(uint dwTag, IntPtr param1, IntPtr param2, Rectangle rect, byte[] data);
    }

    public interface IOnlineEditorRenderer2 : IOnlineEditorRenderer
    {
        /// <summary>The control that shows the visualization.</summary>
        Control Control { get; }
    }

    /// <summary>The renderer of the visual editor (offline): the object whose elements it draws.</summary>
    public interface IOfflineEditorRenderer : IVisualEditorRenderer
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }
    }

    public interface IOfflineEditorRenderer2 : IOfflineEditorRenderer
    {
        int TopLevelProjectHandle { get; }

        Guid TopLevelObjectGuid { get; }
    }
}
