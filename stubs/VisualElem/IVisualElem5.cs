// Part of the stand-in for the platform: the interface IVisualElem5 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElem5 : IVisualElem4
    {
        IVisualElem[] NestedElements { get; set; }

        void DoAdditionalPainting(System.Drawing.Graphics graphics);

        IVisualElemMemberList MemberList { get; }

        object GetAdditionalData(object whichData);

        IInputEvent[] InternalInputEvents { get; }

        void SetRect(int x, int y, int width, int height);

        /// <summary>Puts the center back into the element's rectangle.</summary>
        void UpdateCenter();
    }
}
