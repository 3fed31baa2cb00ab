// Part of the stand-in for the platform: the interfaces of a read CANopen EDS/DCF file (the platform's CanEds library), ICanEdsFile ... ICanEdsFile5.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.CanEds
{
    public interface ICanEdsFile
    {
        void CanEdsFile(Stream stream, string stFilePath);
        bool HasModules { get; }
        ICollection Modules { get; }
        int NbrSupportedObjects { get; }
        int GetAccessType(int nIndex, int nSubIndex);
        string GetAccessTypeString(int nIndex, int nSubIndex);
        int GetBase(ref string str);
        int GetDataType(int nIndex, int nSubIndex);
        int GetDataTypeIndex(int nIndex, int nSubIndex);
        string GetDefaultValue(int nIndex, int nSubIndex);
        int GetHighLimit(int nIndex, int nSubIndex);
        int GetLowLimit(int nIndex, int nSubIndex);
        uint GetNrOfRXPDO();
        int GetNrOfSupportedModules();
        int GetNrOfSupportedObjects(int iSubModule);
        uint GetNrOfTXPDO();
        uint GetObjectIndexInRange(int nLowerBound, int nUpperBound, int iNum);
        int GetObjectIndexModule(int iSubModule, int iEntry);
        int GetObjectModuleCount(int iSubModule, int iIndex, out bool bDataInBit);
        int GetParameterIntValue(int nIndex, int nSubIndex);
        string GetParameterName(int nIndex, int nSubIndex);
        bool GetPDOMapping(int nIndex, int nSubIndex);
        string GetProductName();
        string GetProductNameOfModule(int modulnr);
        int GetSubNumber(int nIndex, bool bAllowGaps);
        string GetValue(int nIndex, int nSubIndex);
        bool HasObject(int nIndex, int nSubIndex);
        int ReadIntValue(int nIndex, int nSubIndex, string pszDefault);
    }

    public interface ICanEdsFile2 : ICanEdsFile
    {
        byte DCFGetNodeId();
        ushort DCFGetBaudrate();
        string DCFGetNodeName();
        bool DCFHasModuleList();
        List<ushort> DCFGetModuleList();
        bool IsCANopenDCF { get; }
        bool IsCANopenEDS { get; }
        string GetObjectName(int nIndex, int nSubIndex);
    }

    public interface ICanEdsFile3 : ICanEdsFile2
    {
        int GetNrOfFixedObjects(int iSubModule);
        int GetFixedObjectModule(int iSubModule, int iEntry);
        List<int> GetSDOServerChannelAccessRights();
    }

    public interface ICanEdsFile4 : ICanEdsFile3
    {
        int GetModuleIdByIdentNr(ushort uiIdentNumber);
    }

    /// <summary>Objects of a module (iModule -1: the device itself); bSubExtends: the object is one of the module's extended objects.</summary>
    public interface ICanEdsFile5 : ICanEdsFile4
    {
        bool GetPDOMapping(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        int GetAccessType(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        int GetDataTypeIndex(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        string GetDefaultValue(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        string GetParameterName(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        int GetSubNumber(int nIndex, int iModule, bool bAllowGaps);
        string GetValue(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        bool HasObject(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        string GetObjectName(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        string GetHighLimitString(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
        string GetLowLimitString(int nIndex, int nSubIndex, int iModule, bool bSubExtends);
    }
}
