// Part of the stand-in for the platform: functions and procedures without arguments, and a pair of values.
namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>A function without arguments.</summary>
    public delegate R Fun0<R>();

    /// <summary>A procedure without arguments.</summary>
    public delegate void Proc0();

    /// <summary>Two values.</summary>
    public class Pair<A, B>
    {
        public Pair(A first, B second)
        {
            this.first = first;
            this.second = second;
        }

        public A first;

        public B second;
    }
}
