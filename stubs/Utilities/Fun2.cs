// Part of the stand-in for the platform: a function of two arguments and a procedure of one.
namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>A function of two arguments.</summary>
    public delegate R Fun2<A, B, R>(A a, B b);

    /// <summary>A procedure of one argument.</summary>
    public delegate void Proc1<A>(A a);
}
