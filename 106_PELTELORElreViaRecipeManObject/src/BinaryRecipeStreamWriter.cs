/*
 * Writes each recipe variable as a binary record: a 2-byte value length, a 2-byte type code, then
 * the raw value bytes, in the application's byte order. This is the layout
 * BinaryRecipeStreamReader reads. Initalize must run first to wrap the stream, get the converter
 * from literal text and get the byte order. WriteRecipeVariable is then called once per variable,
 * and Finish closes the writer.
 */
using System;
using System.Text;

using System.IO;

using PELTELOR.ElreVia.RecipeManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;


using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public class BinaryRecipeStreamWriter : IRecipeStreamWriter
    {
        public BinaryRecipeStreamWriter(Guid gdApplication)
        {
            _gdApplication = gdApplication;
        }


        #region IRecipeStreamWriter Members

        public void Initalize(Stream strDestination, int iTimeoutMs)
        {
            Debug.Assert(strDestination != null);
            if (strDestination == null)
                throw new ArgumentNullException("strDestination");

            _binWriter = new BinaryWriter(strDestination, System.Text.UTF8Encoding.UTF8);

            _converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            _byteOrder = BinaryRecipesUtils.GetByteOrderCheckForReferenceInfo(_gdApplication);
        }

        public void Finish()
        {
            Debug.Assert(_binWriter != null, "_binWriter != null");
            // Closing the BinaryWriter also closes the destination stream, so nothing can be
            // written after Finish.
            _binWriter.Close();
        }

        public void WriteRecipeVariable(IRecipeVariable var, IRecipe2 recipe, int nVarIndex)
        {
            Debug.Assert(_binWriter != null, "_binWriter != null");

            // The value comes from the recipe at nVarIndex, but its type comes from the variable,
            // so both must describe the same entry.
            IRecipeValue val = recipe.RecipeValues[nVarIndex];
            TypeClass typeClass = var.Type;

            byte[] byValueRaw = GetValueRaw(val, typeClass);
            Debug.Assert(byValueRaw != null);

            // The length is written before the type code. Both pass through GetShortAsByteArray,
            // so a raw value longer than 32767 bytes throws RecipesFileException.
            byte[] ByteLength = GetShortAsByteArray(byValueRaw.Length);
            _binWriter.Write(ByteLength, 0, ByteLength.Length);

            byte[] Code = GetShortAsByteArray(TypeUtilities.GetRecipesTypeCode(typeClass));
            _binWriter.Write(Code, 0, Code.Length);

            _binWriter.Write(byValueRaw, 0, byValueRaw.Length);
        }

        #endregion

        /// <summary>
        /// Only values in -32768..32767 pass. For example, 300 (0x012C) gives {0x2C, 0x01} in Intel
        /// order and {0x01, 0x2C} in Motorola order. -1 gives 0xFF,0xFF in both.
        /// </summary>
        private byte[] GetShortAsByteArray(int iValue)
        {
            // IEC-INT: -2^15..+2^15-1

            if (iValue < -32768 || iValue > 32767)
                throw new RecipesFileException("Invalid value that is not in the range of an IEC-INT");

            if (_byteOrder == ByteOrder.IntelByteOrder)
            {
                return new byte[] { (byte)(iValue & (int)0x00FF), (byte)((iValue & (int)0xFF00) >> 8) };
            }
            else
            {
                return new byte[] { (byte)((iValue & (int)0xFF00) >> 8), (byte)(iValue & (int)0x00FF) };
            }
        }

        private byte[] GetValueRaw(IRecipeValue val, TypeClass valueTypeClass)
        {
            Debug.Assert(val != null, "val != null");

            IType type = TypeUtilities.GetScalarTypeByTypeClass(valueTypeClass);
            if (type == null)
            {
                throw new RecipesFileException(string.Format(Strings.UnsupportedType, valueTypeClass, val.Value));
            }

            object value = null;
            TypeClass conversionTypeClass = TypeClass.None;
            // A non-empty value is parsed from its literal text, and the type class the parser
            // reports is not used. An empty or null value is replaced by the default init value of
            // the variable's type class.
            if (!string.IsNullOrEmpty(val.Value))
            {
                _converter.GetLiteralValue(val.Value, ref value, ref conversionTypeClass);
            }
            else
            {
                value = TypeUtilities.GetDefaultInitValue(valueTypeClass);
            }

            try
            {
                // Any conversion failure is rethrown as RecipesFileException naming the value text
                // and type class.
                return SystemInstances.LanguageModelMgr.ConvertToRaw(value, type, _gdApplication, _byteOrder);
            }
            catch (Exception ex)
            {
                throw new RecipesFileException(string.Format(Strings.UnsupportedValue, val.Value, valueTypeClass), ex);
            }
        }

        BinaryWriter _binWriter;
        IConverterFromIEC _converter;

        Guid _gdApplication;

        ByteOrder _byteOrder;
    }
}
