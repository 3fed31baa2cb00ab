// Part of the stand-in for the platform: one conversion of a unit conversion object (part 011).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IUnitConversionBase : IGenericObject
    {
        int ConversionId { get; set; }

        string ConversionName { get; set; }

        IConversionType ConversionType { get; set; }

        string ConversionSetting { get; set; }

        ConversionCondition ConversionCondition { get; set; }

        string ConditionValue { get; set; }

        Guid ConversionFBGuid { get; set; }

        Guid MethodConvertGuid { get; set; }

        Guid MethodReverseGuid { get; set; }
    }
}
