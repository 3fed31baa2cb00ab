using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.CodeMeter.Properties;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// An open handle to a CodeMeter dongle that holds a licence.
    /// The licence runtime (the native library behind CmW) is not on this machine: this is its
    /// stand-in, which finds no dongle. Every way to open a dongle throws CodeMeterException, so
    /// no key and no licence is ever given out, and a licence check stays in force.
    /// </summary>
    public sealed class CodeMeterDongle : IDisposable
    {
        private CodeMeterDongleInfo _info;

        private CodeMeterDongle(CodeMeterDongleInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// The dongle this handle is open on.
        /// </summary>
        public CodeMeterDongleInfo Info
        {
            get
            {
                CheckOpen();
                return _info;
            }
        }

        #region Finding a dongle

        /// <summary>
        /// Opens a dongle that holds the licence firm/product; with bAllowNetwork also one served
        /// over the network.
        /// </summary>
        /// <exception cref="CodeMeterException">No dongle holds the licence.</exception>
        public static CodeMeterDongle FindByProductCode(uint nFirmCode, uint nProductCode, bool bAllowNetwork)
        {
            return Open(FindDongles(nFirmCode, nProductCode, bAllowNetwork));
        }

        /// <summary>
        /// Opens a dongle whose licence firm/product holds the feature nFeatureCode.
        /// </summary>
        /// <exception cref="CodeMeterException">No dongle holds the feature.</exception>
        public static CodeMeterDongle FindByFeatureCode(uint nProductCode, uint nFirmCode, uint nFeatureCode, bool bAllowNetwork)
        {
            return Open(FindDongles(nFirmCode, nProductCode, bAllowNetwork));
        }

        /// <summary>
        /// Opens the connected dongle with the ID that CodeMeterDongleInfo.ID gives.
        /// </summary>
        /// <exception cref="CodeMeterException">The dongle is not connected.</exception>
        public static CodeMeterDongle CreateByID(string stId)
        {
            if (stId == null)
                throw new ArgumentNullException("stId");
            return Open(FindConnected(d => d.ID == stId));
        }

        /// <summary>
        /// Opens the connected dongle with the serial number.
        /// </summary>
        /// <exception cref="CodeMeterException">The dongle is not connected.</exception>
        public static CodeMeterDongle CreateBySerialNumber(uint nSerialNumber)
        {
            return Open(FindConnected(d => d.SerialNumber == nSerialNumber));
        }

        /// <summary>
        /// The dongles on which the runtime finds the licence: the stand-in runtime finds none.
        /// </summary>
        private static IList<CodeMeterDongleInfo> FindDongles(uint nFirmCode, uint nProductCode, bool bAllowNetwork)
        {
            return new CodeMeterDongleInfo[0];
        }

        private static IList<CodeMeterDongleInfo> FindConnected(Predicate<CodeMeterDongleInfo> match)
        {
            List<CodeMeterDongleInfo> found = new List<CodeMeterDongleInfo>();
            using (CodeMeterSubSystem subSystem = new CodeMeterSubSystem())
            {
                foreach (CodeMeterDongleInfo info in subSystem.GetConnectedDongles())
                {
                    if (match(info))
                        found.Add(info);
                }
            }
            return found;
        }

        private static CodeMeterDongle Open(IList<CodeMeterDongleInfo> dongles)
        {
            if (dongles.Count == 0)
                throw new CodeMeterException(Resources.NoDongleFound);
            return new CodeMeterDongle(dongles[0]);
        }

        #endregion

        #region Licences on the dongle

        /// <summary>
        /// The licences of the firms on this dongle.
        /// </summary>
        public CodeMeterLicenseInfo[] GetLicenses(params uint[] firmCodes)
        {
            CheckOpen();
            throw NoRuntime();
        }

        /// <summary>
        /// Activates the licences of a ticket on the dongle through the licence server.
        /// </summary>
        /// <returns>Null on success, else the error to show.</returns>
        public static string Update(string stTicketId, string stLicenseServer, IEnumerable<uint> firmCodes, CodeMeterDongleInfo dongleInfo)
        {
            if (dongleInfo == null)
                throw new ArgumentNullException("dongleInfo");
            try
            {
                using (CodeMeterDongle dongle = CreateBySerialNumber(dongleInfo.SerialNumber))
                {
                    throw NoRuntime();
                }
            }
            catch (CodeMeterException ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Writes the request (context) file for the firms' licences of this dongle.
        /// </summary>
        public void CreateContextFile(uint[] firmCodes, string stPath)
        {
            CheckOpen();
            throw NoRuntime();
        }

        /// <summary>
        /// Installs a licence update file on this dongle.
        /// </summary>
        /// <returns>False when the dongle refuses the file.</returns>
        public bool InstallUpdateFile(string stPath)
        {
            CheckOpen();
            throw NoRuntime();
        }

        #endregion

        #region Encryption with the dongle's key

        public byte[] Encrypt(byte[] data)
        {
            CheckOpen();
            throw NoRuntime();
        }

        public byte[] Decrypt(byte[] data)
        {
            CheckOpen();
            throw NoRuntime();
        }

        /// <summary>
        /// Encrypts the data with the key of the licence firm/product and the counter; gives the
        /// counter the dongle used.
        /// </summary>
        public byte[] EncryptSim(byte[] data, uint nFirmCode, uint nProductCode, uint nCounter, out uint nCounterUsed)
        {
            CheckOpen();
            throw NoRuntime();
        }

        /// <summary>
        /// Encrypts the data in place with the runtime's AES.
        /// </summary>
        public static void EncryptAES(byte[] data, byte[] key, byte[] initVector)
        {
            throw NoRuntime();
        }

        #endregion

        public void Dispose()
        {
            _info = null;
        }

        private void CheckOpen()
        {
            if (_info == null)
                throw new ObjectDisposedException("CodeMeterDongle");
        }

        private static CodeMeterException NoRuntime()
        {
            return new CodeMeterException(Resources.NoDongleFound);
        }
    }
}
