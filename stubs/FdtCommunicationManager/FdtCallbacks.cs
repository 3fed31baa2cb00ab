// Part of the stand-in for the platform: the callbacks of a service of the FDT communication manager,
// which write the fieldbus part's request and read its reply (false: not finished, the reader sent the
// service again for its next part).
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public delegate void FdtWriterCallback(IDataNodeWriter writer, IFdtService fdtservice);

    public delegate bool FdtReaderCallback(IServiceTagReader reader, IFdtService fdtservice);
}
