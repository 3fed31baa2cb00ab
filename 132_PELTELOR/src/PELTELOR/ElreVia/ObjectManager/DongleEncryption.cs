using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Implements the <see cref="IDongleEncryption"/> interface.
    /// </summary>
    internal class DongleEncryption : IDongleEncryption, ICloneable
    {
        #region Creation

        /// <summary>
        /// Generates a new <see cref="Object">object</see>.
        /// </summary>
        internal DongleEncryption()
        {
            // The 32-byte secret is built from two fresh GUIDs: the first fills bytes 0 to 15, the
            // second bytes 16 to 31.
            byte[] abtData1 = Guid.NewGuid().ToByteArray();
            byte[] abtData2 = Guid.NewGuid().ToByteArray();

            System.Diagnostics.Debug.Assert(abtData1.Length == 16);
            System.Diagnostics.Debug.Assert(abtData2.Length == 16);

            _secretData = new byte[32];
            Array.Copy(abtData1, 0, _secretData, 0, 16);
            Array.Copy(abtData2, 0, _secretData, 16, 16);
        }

        #endregion

        #region IDongleEncryption interface

        /// <summary>
        /// <para>Returns the dongle IDs of all registered dongles.</para>
        /// </summary>
        /// <returns>
        /// <para>An array of strings containing all registered dongle IDs.</para>
        /// </returns>
        public string[] GetRegisteredDongles()
        {
            string[] astDongleID = new string[_registeredDongleData.Count];
            _registeredDongleData.Keys.CopyTo(astDongleID, 0);
            return astDongleID;
        }

        /// <summary>
        /// <para>Determines, whether the specified dongle is registered.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID of the dongle to check.</para>
        /// </param>
        /// <returns>
        /// <para><see langword="true" /> if the dongle is registered; otherwise, <see langword="
        /// false" />.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        public bool IsDongleRegistered(string stId)
        {
            return _registeredDongleData.ContainsKey(stId);
        }

        /// <summary>
        /// <para>Registers a dongle.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID to register.</para>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>The <paramref name="stId" /> parameter specifies an already registered dongle.</para>
        /// </exception>
        public void RegisterDongle(string stId)
        {
            // The duplicate check comes before the dongle is opened, so a second registration
            // never touches the hardware or replaces the existing ciphertext.
            if (GetDongleData(stId, false) != null)
                throw new ArgumentException("The specified dongle is already registered.");

            using (CodeMeterDongle cmDongle = CodeMeterDongle.CreateByID(stId))
            {
                // Each registered dongle stores its own encryption of the same secret, so any one
                // of them can recover it later.
                byte[] encryptedSecretData = cmDongle.Encrypt(_secretData);

                // The entry is stored only after CreateByID and Encrypt succeed, so a failure
                // leaves the dongle unregistered.
                _registeredDongleData[stId] =
                    new DongleData(cmDongle.Info.SerialNumber.ToString(), encryptedSecretData);
            }
        }

        /// <summary>
        /// <para>Unregisters a dongle.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID to unregister.</para>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        public void UnregisterDongle(string stId)
        {
            GetDongleData(stId, false);
            _registeredDongleData.Remove(stId);
        }

        /// <summary>
        /// <para>Returns the comment for the specified dongle.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID of the dongle to query comment for.</para>
        /// </param>
        /// <returns>
        /// <para>The dongle comment, or an empty string if no comment has been set.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>The <paramref name="stId" /> parameter specifies an unregistered dongle.</para>
        /// </exception>
        public string GetDongleComment(string stId)
        {
            // Never null, because the Comment setter turns null into an empty string.
            return GetDongleData(stId, true).Comment;
        }

        /// <summary>
        /// <para>Sets the comment for the specified dongle.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID of the dongle to set the comment for.</para>
        /// </param>
        /// <param name="stComment">
        /// <para>The new dongle comment.</para>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>The <paramref name="stId" /> parameter specifies an unregistered dongle.</para>
        /// </exception>
        public void SetDongleComment(string stId, string stComment)
        {
            // A null comment is stored as an empty string.
            GetDongleData(stId, true).Comment = stComment;
        }

        /// <summary>
        /// <para>Returns the serial number string for the specified dongle.</para>
        /// </summary>
        /// <param name="stId">
        /// <para>The dongle ID of the dongle to query serial number for.</para>
        /// </param>
        /// <returns>
        /// <para>The serial number string for the specified dongle.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="stId" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>The <paramref name="stId" /> parameter specifies an unregistered dongle.</para>
        /// </exception>
        public string GetDongleSerialNumber(string stId)
        {
            return GetDongleData(stId, true).SerialNumber;
        }

        #endregion

        #region ICloneable interface

        /// <summary>
        /// <para>Generates a clone of this object.</para>
        /// </summary>
        /// <returns>
        /// <para>An object clone.</para>
        /// </returns>
        public object Clone()
        {
            // The constructor creates a fresh random secret, which the next line overwrites with a
            // copy of this one.
            DongleEncryption clone = new DongleEncryption();

            clone._secretData = (byte[])_secretData.Clone();

            // Dongle entries are cloned, so the clone and this object share no arrays.
            foreach (KeyValuePair<string, DongleEncryption.DongleData> kvp in _registeredDongleData)
                clone._registeredDongleData[kvp.Key] = (DongleData)kvp.Value.Clone();

            return clone;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// <para>Reads object contents from a stream.</para>
        /// </summary>
        /// <param name="stream">
        /// <para>
        /// The stream that contains the data to read.
        /// </para>
        /// </param>
        internal void Read(Stream stream)
        {
            // State is reset first, so after a failed or partial read no secret from before
            // remains.
            _registeredDongleData.Clear();
            _secretData = null;

            // Stream layout: a little-endian int32 count, then for each dongle the ID, serial
            // number and comment as length-prefixed UTF-8 strings, then the length-prefixed
            // ciphertext. The secret itself is never in the stream.
            int iCount = ReadInt(stream);
            if (iCount < 0)
                throw new InvalidDataException("Invalid dongle count in stream.");
            for (int i = 0; i < iCount; ++i)
            {
                string stId = ReadString(stream);
                string stSerialNumber = ReadString(stream);
                string stComment = ReadString(stream);
                byte[] encryptedSecretData = ReadData(stream);
                DongleData dongleData = new DongleData(stSerialNumber, encryptedSecretData);
                dongleData.Comment = stComment;
                _registeredDongleData[stId] = dongleData;
            }

            // The secret is recovered from the first attached dongle that is also registered; if
            // none is attached, SecretData stays null.
            using (CodeMeterSubSystem cmsys = new CodeMeterSubSystem())
                foreach (CodeMeterDongleInfo cmdi in cmsys.GetConnectedDongles())
                {
                    // A dongle without an ID cannot be looked up among the registered entries.
                    if (cmdi.ID == null)
                        continue;

                    if (!_registeredDongleData.TryGetValue(cmdi.ID, out DongleData dongleData))
                        continue;

                    using (CodeMeterDongle cmDongle = CodeMeterDongle.CreateByID(cmdi.ID))
                    {
                        _secretData = cmDongle.Decrypt(dongleData.EncryptedSecretData);
                        // One successful decryption is enough; the other dongles hold the same
                        // secret. If Decrypt throws, the entries stay loaded and the secret stays
                        // null.
                        break;
                    }
                }
        }

        /// <summary>
        /// <para>Write object contents to a stream.</para>
        /// </summary>
        /// <param name="stream">
        /// <para>The stream to write to.</para>
        /// </param>
        internal void Write(Stream stream)
        {
            // Writes exactly the layout that Read expects, in the same field order.
            WriteInt(stream, _registeredDongleData.Count);

            foreach (KeyValuePair<string, DongleEncryption.DongleData> kvp in _registeredDongleData)
            {
                WriteString(stream, kvp.Key);
                WriteString(stream, kvp.Value.SerialNumber);
                // Comment is never null, so WriteString always receives a string.
                WriteString(stream, kvp.Value.Comment);
                WriteData(stream, kvp.Value.EncryptedSecretData);
            }
        }

        /// <summary>
        /// <para>Returns the secret data.</para>
        /// </summary>
        internal byte[] SecretData => _secretData;

        #endregion

        /// <summary>
        /// With bThrowIfNotExisting false, an unregistered ID returns null instead of throwing.
        /// </summary>
        private DongleData GetDongleData(string stId, bool bThrowIfNotExisting)
        {
            _registeredDongleData.TryGetValue(stId, out DongleData dongleData);

            if (dongleData is null)
                if (bThrowIfNotExisting)
                    throw new ArgumentException("The specified dongle is not registered.");

            return dongleData;
        }

        private static byte[] ReadBytes(Stream stream, int iLength)
        {
            // For seekable streams a length beyond the remaining bytes is rejected before
            // allocation; for example, a prefix of 2147483647 in a 100-byte stream. Non-seekable
            // streams rely on the loop below.
            if (iLength < 0 || (stream.CanSeek && iLength > stream.Length - stream.Position))
                throw new InvalidDataException("Invalid data length in stream.");

            byte[] abt = new byte[iLength];
            int iOffset = 0;
            // Stream.Read may return fewer bytes than requested, so reading continues until the
            // buffer is full; a return of 0 means the stream ended early.
            while (iOffset < iLength)
            {
                int iRead = stream.Read(abt, iOffset, iLength - iOffset);
                if (iRead <= 0)
                    throw new EndOfStreamException();
                iOffset += iRead;
            }
            return abt;
        }

        private static int ReadInt(Stream stream)
        {
            byte[] abt = ReadBytes(stream, 4);
            // Little-endian: bytes 2C 01 00 00 give 300. Bit 7 of the last byte sets the sign, so
            // bytes FF FF FF FF give -1; callers reject negative counts and lengths.
            return abt[0] | (abt[1] << 8) | (abt[2] << 16) | (abt[3] << 24);
        }

        private static string ReadString(Stream stream)
        {
            int iLength = ReadInt(stream);
            byte[] abt = ReadBytes(stream, iLength);
            return Encoding.UTF8.GetString(abt);
        }

        private static byte[] ReadData(Stream stream)
        {
            int iLength = ReadInt(stream);
            return ReadBytes(stream, iLength);
        }

        private static void WriteInt(Stream stream, int n)
        {
            // Lowest byte first, matching ReadInt; 300 becomes 2C 01 00 00. The byte casts keep
            // only the low 8 bits, so negative values also round-trip.
            byte[] abt = new byte[]
                {
                    (byte)(n >> 0), (byte)(n >> 8), (byte)(n >> 16), (byte)(n >> 24)
                };
            stream.Write(abt, 0, 4);
        }

        private static void WriteString(Stream stream, string st)
        {
            byte[] abt = Encoding.UTF8.GetBytes(st);
            // The prefix is the UTF-8 byte count, not the character count; "é" is one character
            // but two bytes.
            WriteInt(stream, abt.Length);
            stream.Write(abt, 0, abt.Length);
        }

        private static void WriteData(Stream stream, byte[] data)
        {
            WriteInt(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Holds one dongle's serial number, comment and its own ciphertext of the secret.
        /// </summary>
        private class DongleData : ICloneable
        {
            internal DongleData(string stSerialNumber, byte[] encryptedSecretData)
            {
                _stSerialNumber = stSerialNumber;
                // The array is copied here and again in the getter, so callers can never change
                // the stored ciphertext.
                _encryptedSecretData = (byte[])encryptedSecretData.Clone();
            }

            public object Clone()
            {
                return new DongleData(_stSerialNumber,
                                      (byte[])_encryptedSecretData.Clone()) {Comment = _stComment};
            }

            internal string Comment
            {
                get => _stComment;
                set => _stComment = value ?? string.Empty;
            }

            internal string SerialNumber => _stSerialNumber;

            internal byte[] EncryptedSecretData => (byte[])_encryptedSecretData.Clone();

            private string _stSerialNumber;
            private byte[] _encryptedSecretData;
            private string _stComment = string.Empty;
        }

        /// <summary>
        /// Keyed by dongle ID.
        /// </summary>
        private LDictionary<string, DongleData> _registeredDongleData =
            new LDictionary<string, DongleData>();
        /// <summary>
        /// 32 bytes after construction; null after Read when no registered dongle is attached.
        /// </summary>
        private byte[] _secretData;
    }
}
