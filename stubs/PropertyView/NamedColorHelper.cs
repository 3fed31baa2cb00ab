// Part of the stand-in for the platform: NamedColorHelper of the property view (parts 046 and 064 name it;
// no part defines it): a named colour of the visualization style travels as object[] { Color, canonical name, localized name }.
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
    public static class NamedColorHelper
    {
        public static object[] CreateNamedColor(Color color, string stCanonicalName, string stLocalizedName)
        {
            return new object[] { color, stCanonicalName, stLocalizedName };
        }

        public static bool IsNamedColor(object namedColor)
        {
            object[] info = namedColor as object[];
            return info != null && info.Length == 3 && info[0] is Color && info[1] is string;
        }

        public static Color GetColor(object namedColor)
        {
            return (Color)((object[])namedColor)[0];
        }

        public static string GetCanonicalName(object namedColor)
        {
            return (string)((object[])namedColor)[1];
        }
    }
}
