// Part of the stand-in for the platform: the unit conversion object (implemented by part 011,
// edited by part 049).
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IUnitConversionObject : IObject
    {
        IUnitConversionBase CreateConversion(string name, IConversionType type, string setting, ConversionCondition condition, string conditionvalue);

        IUnitConversionBase AddConversion(IUnitConversionBase conversion);

        IUnitConversionBase InsertConversionAt(int iIndex, IUnitConversionBase input);

        void SetConversionId(IUnitConversionBase conversion, int Id);

        void RemoveConversion(string name);

        List<IUnitConversionBase> ConversionList { get; }

        IUnitConversionBase GetConversion(string name);

        IUnitConversionBase GetConversion(int id);
    }
}
