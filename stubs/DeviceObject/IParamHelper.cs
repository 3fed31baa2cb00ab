// Part of the stand-in for the platform: device parameters as traced values ("param::" locators), the
// service of the trace editor (part 143, ParamHelper) that the visualization's trace element uses.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public enum EParamState
    {
        OK,
        NotFound,
        InvalidParamLoc,
        InvalidModule,
        InvalidVariable,
        InvalidDatatype,
        DataTypeTooBig,
        // Part 073's (trace) names: valid is OK, a missing parameter is not found; an orphaned one of its own.
        Valid = OK, InvalidMissing = NotFound, Orphaned = 200
    }

    /// <summary>Where a parameter lies on the device and its state.</summary>
    public interface IParamInfo
    {
        EParamState State { get; }

        AddressFlags AddressFlags { get; }

        uint Bitsize { get; }

        uint Size { get; }

        uint Offset { get; }

        int BitOffset { get; }

        uint ParameterId { get; }

        uint ModuleType { get; }

        uint Instance { get; }

        TypeClass Clazz { get; }
    }

    public interface IParamHelper
    {
        bool IsParamLoc(string stParam);

        string VisibleName(string stParamLoc, bool bParamString);

        bool ParameterExists(string stParamLoc);

        string FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath);

        IType GetParamType(string stParam);

        IParamInfo GetParamInfo(string stParam);
    }
}
