// Part of the stand-in for the platform: the input assistant category of one unit conversion object (created by
// GUID {A63A082D-...}; no part in the source defines it), as far as the visualization elements (064) use it.
using System;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IUnitConversionInputAssistantCategory : IInputAssistantCategory
    {
        /// <summary>The unit conversion object whose conversions the category lists, and its shown name.</summary>
        void SetObjectData(int nProjectHandle, Guid objectGuid, string stName);
    }
}
