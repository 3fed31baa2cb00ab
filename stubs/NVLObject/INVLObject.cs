// Part of the stand-in for the platform: a network variable list, the receiving side of a sender's
// global variable list (implemented by part 104).
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.NVLObject
{
    public interface INVLObject : IObject
    {
        INetVarProperties NetVarProperties { get; }

        Guid guidTaskSlot { get; }

        /// <summary>The task that receives the list.</summary>
        string TaskName { get; set; }
    }

    public interface INVLObject2 : INVLObject
    {
        void CreateGuids();
    }

    public interface INVLObject3 : INVLObject2
    {
        /// <summary>The GVL whose variables the list receives.</summary>
        Guid SenderGVLGuid { get; set; }

        /// <summary>The full name of the sender GVL, as last known.</summary>
        string SenderGVLName { get; }

        /// <summary>The write time (ticks) of the import file when it was last read.</summary>
        long ImportFileTimeStamp { get; set; }

        void SetImportFromFile(string stFileName, bool bImportFromFile);

        /// <summary>The file the list is imported from, and whether it is.</summary>
        string GetImportFromFile(out bool bImportFromFile);

        void UpdateFileLink();
    }
}
