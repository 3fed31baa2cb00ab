// Part of the stand-in for the platform: the direction of a neighbour cell in the graphic editor control (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum GfxDirection
    {
        Up,
        Down,
        Left,
        Right,
        North = Up,
        South = Down,
        West = Left,
        East = Right,
        WEST = Left,
        Below = Down
    }
}
