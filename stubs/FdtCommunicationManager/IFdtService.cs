// Part of the stand-in for the platform: one service of the FDT communication manager, sent to a master
// module of a device; it carries the fieldbus part's own request and, when it has ended, its result.
using System;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtService
    {
        /// <summary>The caller's object that its writer and reader callbacks put into the request and read the reply into.</summary>
        object FieldbusService { get; set; }

        /// <summary>The invoke id that the service was created with.</summary>
        Guid ReferenceNumber { get; }

        FdtServiceResults ServiceResult { get; }
    }
}
