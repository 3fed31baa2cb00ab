// Part of the stand-in for the platform: the properties that a code generator is asked about.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum CodegeneratorProperties
    {
        ManagedComparison,
        eCDecl,
        Cg64Bit,
        CgShortMemoryAlignment,
        DereferenceLocalVarInOutOnce,
        FRAMEMIRRORING_RELATIVE,
        ComptypeFpu,
        ConvertToNativePou,
        DataCodeUseGP,
        DoublewordGlobalVariables,
        FuncCallInDataInit,
        HasConstantTable,
        LibFuncWithSignatureArgument,
        SetLocalLInstruction,
        ShortCircuitEval,
        StringConstantAlignment,
        StringConstantEncoding,
        SupportsAggregatedMemcopy,
        UsePolling,
        UseSpecificAddressingSchemeForBaseRegister
    }
}
