// Part of the stand-in for the platform: the values that generated code shares with the runtime.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class CodegeneratorConstants
    {
        /// <summary>The word that a call with exception information pushes, by which the runtime finds that information on the stack.</summary>
        public const uint STACKMARKER32 = 0x5354434B;
    }
}
