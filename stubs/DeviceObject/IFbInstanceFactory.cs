// Part of the stand-in for the platform: a factory of the function block instance (e.g. a diagnosis FB) that a
// device's I/O provider gets, asked per application during code generation.
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IFbInstanceFactory
    {
        void ReInit(int nProjectHandle, Guid appGuid);

        void CleanUp();

        /// <summary>The FB type of the I/O provider's diagnosis instance and its library, null where it has none.</summary>
        string FBInstanceDiagnosis(IMetaObject mo, IIoProvider ioProvider, out ILibManItem libItem);
    }
}
