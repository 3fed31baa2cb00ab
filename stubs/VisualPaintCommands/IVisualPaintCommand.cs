// Part of the stand-in for the platform: the interfaces of the visualization's paint commands and their
// factories (implemented by part 007), as far as their users name them.
using System.Drawing;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    public interface IVisualPaintCommand
    {
        void Execute(Graphics g, IVisualEditorRenderer rend);
    }

    /// <summary>A command that invalidates instead of drawing.</summary>
    public interface IVisualInvalidateCommand : IVisualPaintCommand
    {
        void ExecuteInvalidate(IVisualEditorRenderer rend);
    }

    /// <summary>An offline command that can be moved and scaled in the visual editor.</summary>
    public interface IOfflineCommand
    {
        Rectangle SurroundingRectangle { get; }

        void Scale(Point ptRef, double x, double y);

        void Offset(int x, int y);
    }

    public interface IOfflinePositionablePaintCommand : IVisualPaintCommand, IOfflineCommand
    {
    }

    /// <summary>Decodes one command of a paint-command stream.</summary>
    public interface IVisualPaintCommandFactoryEx
    {
        IVisualPaintCommand CreateCommand(byte[] data, bool bIntelByteOrder, uint dwLen);
    }

    public interface IVisualPaintCommandFactoryEx2 : IVisualPaintCommandFactoryEx
    {
        IVisualPaintCommand CreateDrawBitmap(string stBitmapId, Rectangle rect, uint dwImageFlags, uint dwTransparentColor, byte[] horiFact, byte[] vertFact);
    }

    /// <summary>The factory of the commands that an online visualization sends.</summary>
    public interface IOnlinePaintCommandFactoryEx : IVisualPaintCommandFactoryEx
    {
    }

    /// <summary>The factory of the commands that the visual editor draws (offline).</summary>
    public interface IOfflinePaintCommandFactoryEx2 : IVisualPaintCommandFactoryEx2
    {
    }

    /// <summary>The commands that an element draws offline.</summary>
    public interface IOfflinePaintCommandStream
    {
    }

    public interface IAssignableOfflinePaintCommandStream
    {
        void SetCommands(IVisualPaintCommand[] commands);
    }

    /// <summary>A buffer of length-prefixed paint commands.</summary>
    public interface IPaintCommandBuffer
    {
        int CommandCount { get; }

        byte[] Data { get; }

        bool IntelByteOrder { get; }
    }

    /// <summary>Reads the commands of a paint-command buffer.</summary>
    public interface ICommandReaderUtility
    {
        void Initialize(IPaintCommandBuffer cmdBuffer);

        IVisualPaintCommand[] ReadOnlineCommands();

        IOfflinePaintCommandStream ReadOfflineCommands();
    }

    /// <summary>Turns the text flags of a paint command into a string format and font style.</summary>
    public interface ITextPropertiesService
    {
        StringFormat DetermineStringFormat(uint dwAlignmentCombination);

        FontStyle DetermineFontStyle(uint dwFlags);
    }
}
