// Part of the stand-in for the platform: a view that can be printed, and the painters that print it
// page by page (the plain one draws into a rectangle, the context-based one into a print context).
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Printing
{
    public interface IPrintPainter
    {
        /// <summary>Prints the next part into the rectangle; true while more pages follow.</summary>
        bool PrintPage(Graphics g, Rectangle rc, out int nConsumedHeight);
    }

    public interface IPrintContext
    {
        Graphics Graphics { get; }

        /// <summary>The rectangle left on this page.</summary>
        Rectangle ThisPageRect { get; set; }

        /// <summary>The whole content area of a page.</summary>
        Rectangle FullPageRect { get; }
    }

    public interface IPrintContext2 : IPrintContext
    {
        /// <summary>What is printed: the editor alone or the project's documentation.</summary>
        PrintType TypeOfPrint { get; }
    }

    public interface IPrintPainterEx
    {
        bool PrintPage(IPrintContext ctx, out int nConsumedHeight);
    }

    public interface IPrintable
    {
        /// <summary>A painter of the view's text (nLength 0: all of it).</summary>
        IPrintPainter CreatePrintPainter(long nPosition, int nLength);
    }

    public interface IPrintableEx
    {
        IPrintPainterEx CreatePrintPainter(long nPosition, int nLength);
    }
}
