using System;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// The licence runtime of this machine, asked for the connected dongles. The runtime is not
    /// on this machine: the stand-in reports no dongle.
    /// </summary>
    public sealed class CodeMeterSubSystem : IDisposable
    {
        private bool _bDisposed;

        public CodeMeterDongleInfo[] GetConnectedDongles()
        {
            if (_bDisposed)
                throw new ObjectDisposedException("CodeMeterSubSystem");
            return new CodeMeterDongleInfo[0];
        }

        public void Dispose()
        {
            _bDisposed = true;
        }
    }
}
