// Part of the stand-in for the platform: the values of GradientView.UseTwoColors (part 046 names them, part 064
// stores them as numbers: 1 two colours, else one colour and the brightness).
namespace PELTELOR.ElreVia.PropertyView
{
    public static class UseTwoColor
    {
        public const int OneColor = 0;
        public const int TwoColors = 1;
    }
}
