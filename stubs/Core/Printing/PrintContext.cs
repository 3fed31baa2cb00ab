// Part of the stand-in for the platform: the print context that the print engine (part 102) fills for
// each page and hands to the painters: the graphics of the page, the page's whole content area, the
// part of it left, the page number and the kind of print run.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Printing
{
    public class PrintContext : IPrintContext
    {
        public Graphics Graphics { get; set; }

        public Rectangle ThisPageRect { get; set; }

        public Rectangle FullPageRect { get; set; }

        public int CurrentPage { get; set; }

        public PrintType TypeOfPrint { get; set; }
    }
}
