// Part of the stand-in for the platform: the names of the standard attributes of a graphic editor cell (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public static class StandardCellAttributes
    {
        public const string FORE_COLOR = "ForeColor";
        public const string BACK_COLOR = "BackColor";
        public const string FONT = "Font";
    }
}
