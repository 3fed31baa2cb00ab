// Part of the stand-in for the platform: an object (a list) that the print engine prints, and the
// print engine itself (part 102 implements it).
namespace PELTELOR.ElreVia.Core.Printing
{
    public interface IPrintableObject
    {
        IPrintPainter CreatePrintPainter(bool bSelectionOnly);

        string Caption { get; }

        bool AllowSelection();
    }

    public interface IPrintEngine
    {
        void Print(IPrintableObject printableObject);
    }
}
