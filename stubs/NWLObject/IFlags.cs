// Part of the stand-in for the platform: the flags of a network item (negation, set/reset, edges,
// jump, return) that part 111 implements.
namespace PELTELOR.ElreVia.NWLObject
{
    public enum FlagsModifier
    {
        None,
        Negation,
        Set,
        Reset,
        And,
        Or,
        Xor
    }

    public interface IFlags
    {
        bool Negation { get; set; }

        bool Set { get; set; }

        bool Jump { get; set; }

        bool Return { get; set; }

        bool Rtrig { get; set; }

        bool Ftrig { get; set; }

        void CopyFrom(IFlags flagsSource);
    }

    public interface IFlags2 : IFlags
    {
        bool Negation2 { get; set; }

        bool Set2 { get; set; }

        bool Reset { get; set; }

        FlagsModifier Modifier { get; set; }

        bool Fixed { get; set; }
    }
}
