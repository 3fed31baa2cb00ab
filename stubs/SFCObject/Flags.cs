// Part of the stand-in for the platform: the implicit flags of an SFC chart (SFCInit, SFCReset, ...) that
// the SFC object (part 117) declares and uses; the value indexes the flag tables of part 117
// (FlagDefinition.FLAGS_VARIABLE), 12 being their sentinel. The sfc... names are the same fourteen flags
// as the SFC properties store them; the other spellings are those of part 117's collectors.
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
    /// <summary>Stored as the keys of a chart's flag settings (hence its TypeGuid).</summary>
    [TypeGuid("{82035399-0933-49BA-B96B-0F9B81745974}")]
    public enum Flags
    {
        EnableLimit = 0,
        Init = 1,
        Reset = 2,
        QuitError = 3,
        Pause = 4,
        Error = 5,
        Trans = 6,
        ErrorStep = 7,
        ErrorPOU = 8,
        CurrentStep = 9,
        Tip = 10,
        TipMode = 11,
        MaxFlags = 12,
        ErrorAnalyzation = 13,
        ErrorAnalyzationTable = 14,
        SFCErrorAnalyzation = ErrorAnalyzation,
        SFCErrorAnalyzationTable = ErrorAnalyzationTable,

        // The spellings of the implementation collector of part 117.
        InitFlag = Init, ResetFlag = Reset, PauseFlag = Pause, QuitErrorFlag = QuitError,
        SingleTip = Trans, TipEdge = Tip, ErrorTip = TipMode,

        // The spellings of the declarations collector of part 117 (it declares each of the twelve once).
        Timeout = EnableLimit, ActivateInit = Init, Restart = QuitError, Deactivate = Pause, Change = Trans,
        DeactivateInit = ErrorStep, DeactivateReset = ErrorPOU, Compile = CurrentStep, Tips = Tip,
        ActivateReset = TipMode, StepDeclAnalyze = ErrorAnalyzation, StepTableDeclAnalyze = ErrorAnalyzationTable,

        sfcTransitionNameRelation = EnableLimit,
        sfcFixIndentation = Init,
        sfcExceptionReset = Reset,
        sfcDependencies = QuitError,
        sfcAliasSubCall = Pause,
        sfcTransitionClassic = Error,
        sfcOptimizeForCodegenerator = Trans,
        sfcChangeNamingConvention = ErrorStep,
        sfcSupervision = ErrorPOU,
        sfcTransitionPrefix = CurrentStep,
        sfcTransitionPostfix = Tip,
        sfcWriteStepTimeElements = TipMode,
        sfcErrorAnalyzation = ErrorAnalyzation,
        sfcErrorAnalyzationTable = ErrorAnalyzationTable
    }
}
