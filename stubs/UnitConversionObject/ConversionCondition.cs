// Part of the stand-in for the platform: the condition under which a unit conversion applies (the
// unit conversion interfaces, implemented by parts 011 and 049). Further names in a line are the
// spellings of the same value that the parts use.
namespace PELTELOR.ElreVia.UnitConversionObject
{
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{D723E403-753F-48C4-9E15-942D02393B96}")]
    public enum ConversionCondition : ushort
    {
        ConditionNone = 0, NoCondition = 0, CondTrue = 0,
        ConditionByLanguage = 1, Language = 1, ConditionByLanguageIndex = 1,
        ConditionByVariable = 2, Variable = 2, ConditionByVariableValue = 2, ConditionVariable = 2
    }
}
