// Part of the stand-in for the platform: collects the warnings and errors of an archive's save or load.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IArchiveReporter
    {
        void Warn(string stMessage);

        void Cancel(string stMessage);
    }

    public interface IArchiveReporter2 : IArchiveReporter
    {
        void ReportDataSkipped(Type type, string stSerializableValueName);
    }
}
