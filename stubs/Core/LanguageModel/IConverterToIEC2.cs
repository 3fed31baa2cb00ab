// Part of the stand-in for the platform: the IEC literals of durations (TIME in milliseconds, LTIME in
// nanoseconds), which the trace editor (part 143) writes on its time axis.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IConverterToIEC2 : IConverterToIEC
    {
        string GetDuration(long lMilliseconds);

        string GetLDuration(long lNanoseconds);
    }
}
