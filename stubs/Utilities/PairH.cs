// Part of the stand-in for the platform: the helper that makes a Pair of two values.
namespace PELTELOR.ElreVia.Utilities
{
    public static class PairH
    {
        public static Pair<A, B> Create<A, B>(A first, B second)
        {
            return new Pair<A, B>(first, second);
        }
    }
}
