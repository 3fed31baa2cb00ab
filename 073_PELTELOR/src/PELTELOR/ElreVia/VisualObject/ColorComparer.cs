// Orders colours by their ARGB value (the target colour list is sorted with it); the class was missing from the source.
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualObject
{
    internal class ColorComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((Color)x).ToArgb().CompareTo(((Color)y).ToArgb());
        }
    }
}
