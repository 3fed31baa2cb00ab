/*
 * Reads a binary recipe stream as a series of records and turns each into a RecipeLoadedEntry that
 * holds the type class and the value as literal text. Each record is a 2-byte length, a 2-byte
 * type code, then that many value bytes. Initialize must run first: it wraps the stream, gets the
 * application's byte order, which decides how both 16-bit headers and the value bytes are decoded,
 * and gets the converter to text. ReadEntries calls ReadEntry until the stream ends cleanly before
 * a record. A record cut short, an unknown type code or a value that cannot be converted raises
 * RecipesFileException.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.RecipeManObject;

using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public class BinaryRecipeStreamReader : IRecipeStreamReader
    {
        public BinaryRecipeStreamReader(Guid gdApplication)
        {
            _gdApplication = gdApplication;
        }

        #region IRecipeStreamReader Members

        public void Initialize(Stream strSource)
        {
            _binReader = new BinaryReader(strSource, System.Text.UTF8Encoding.UTF8);

            // The byte order is needed before any header can be decoded; this throws
            // RecipesFileException when the application has no reference information.
            _byteOrder = BinaryRecipesUtils.GetByteOrderCheckForReferenceInfo(_gdApplication);

            _converter = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.HexOtherwiseOriginal);
        }

        /// <summary>
        /// ReadEntry sets no variable name, only type class and value, so the order of the returned
        /// entries is their only link to the recipe variables.
        /// </summary>
        public bool OrderIsRelevant
        {
            get { return true; }
        }

        public ICollection<RecipeLoadedEntry> ReadEntries()
        {
            List<RecipeLoadedEntry> entries = new List<RecipeLoadedEntry>();

            while (true)
            {
                RecipeLoadedEntry entry = ReadEntry();
                if (entry == null)
                    break;

                entries.Add(entry);
            }

            return entries;
        }

        #endregion

        private RecipeLoadedEntry ReadEntry()
        {
            // Only the first byte of a record may be missing: that is the normal end of the file
            // and gives null, which ends ReadEntries.
            byte[] bytelength = ReadBytesCheckedAllowFirstNotContained(2);
            if (bytelength == null)
                return null;
            // The length is unsigned: Intel bytes 0x04,0x00 give 4, and the same bytes in Motorola
            // order give 1024.
            int iLength = GetShortFromByteArray(bytelength);

            int iTypeCode = ReadShortChecked();
            IType type = GetTypeFromIecTypeCode(iTypeCode);

            Debug.Assert(type != null);

            // A length of 0 reads an empty array; fewer bytes than the length throws
            // RecipesFileException.
            byte[] byData = ReadBytesChecked(iLength);

            Debug.Assert(byData != null);

            string stValueAsText = GetStringValueFromDataChecked(byData, type);

            RecipeLoadedEntry entry = new RecipeLoadedEntry();
            entry.TypeClass = type.Class;
            entry.Value = stValueAsText;

            return entry;
        }

        private string GetStringValueFromDataChecked(byte[] btData, IType type)
        {
            Debug.Assert(btData != null);
            Debug.Assert(type != null);
            try
            {
                // The raw bytes are converted with the application's byte order and then rendered
                // as literal text; any exception from either step is wrapped as an invalid-value
                // file error.
                object oValue = Core.SystemInstances.LanguageModelMgr.ConvertRaw(btData, type, _gdApplication, _byteOrder);
                return _converter.GetLiteralText(oValue, type.Class);
            }
            catch (Exception ex)
            {
                throw new RecipesFileException(Strings.InvalidFileFormat_InvalidValue_Error, ex);
            }
        }

        private IType GetTypeFromIecTypeCode(int iTypeCode)
        {
            IType type = TypeUtilities.GetTypeFromRecipesTypeCode(iTypeCode);
            if (type == null)
            {
                throw new RecipesFileException(string.Format(Strings.UnsupportedTypeCode, iTypeCode));
            }

            return type;
        }

        private byte[] ReadBytesChecked(int iCount)
        {
            byte[] bytes = _binReader.ReadBytes(iCount);
            if (bytes.Length != iCount)
                throw new RecipesFileException(Strings.InvalidFileFormat_Error);
            return bytes;
        }

        /// <summary>
        /// Tells a clean end of file from a truncated record. An EndOfStreamException on the first
        /// byte returns null, while a shortfall in the remaining iCount - 1 bytes throws. iCount
        /// must be at least 1.
        /// </summary>
        private byte[] ReadBytesCheckedAllowFirstNotContained(int iCount)
        {
            byte bFirst = 0;
            try
            {
                bFirst = _binReader.ReadByte();
            }
            catch (System.IO.EndOfStreamException)
            {
                return null;
            }

            byte[] atTotal = new byte[iCount];
            atTotal[0] = bFirst;
            int iReadRest = _binReader.Read(atTotal, 1, iCount - 1);
            if (iReadRest != iCount - 1)
                throw new RecipesFileException(Strings.InvalidFileFormat_Error);

            return atTotal;
        }

        private int ReadShortChecked()
        {
            byte[] btINT = ReadBytesChecked(2);
            return GetShortFromByteArray(btINT);
        }

        /// <summary>
        /// Combines two bytes into a value from 0 to 65535 with no sign extension. Intel bytes
        /// 0xFF,0xFF give 65535, not -1.
        /// </summary>
        private int GetShortFromByteArray(byte[] btBytes)
        {
            Debug.Assert(btBytes != null);
            Debug.Assert(btBytes.Length == 2);

            if (_byteOrder == ByteOrder.IntelByteOrder)
            {
                return btBytes[0]
                    | (btBytes[1] << 8);
            }
            else
            {
                return btBytes[1]
                    | (btBytes[0] << 8);
            }
        }

        BinaryReader _binReader;
        Guid _gdApplication;
        ByteOrder _byteOrder;
        IConverterToIEC _converter;
    }
}
