// Part of the stand-in for the platform: what the online manager asks of the compiler. The stand-in
// compiles no application and makes no code, so it has no variable references, download infos or
// download ids; it converts the values of elementary types to and from the bytes of a device.
using System;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public IVarRef GetVarReference(string stInstancePath)
        {
            return null;
        }

        public IVarRef GetVarReference(Guid applicationGuid, string stInstancePath)
        {
            return null;
        }

        public bool GenerateCode(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly)
        {
            // The objects that prepare the application for a compile (file links, network variables,
            // persistent lists) do so now; the stand-in then makes no code.
            CompileEventHandler beforeCompile = BeforeCompile;
            if (beforeCompile != null)
                beforeCompile(this, new BeforeCompileEventArgs(applicationGuid));
            AddLanguageModelEventHandler addLateLanguageModel = AddLateLanguageModel;
            if (addLateLanguageModel != null)
                addLateLanguageModel(this, new AddLanguageModelEventArgs(applicationGuid));
            return false;
        }

        public void GetDownloadIds(Guid applicationGuid, ref Guid guidData, ref Guid guidCode)
        {
        }

        public IDownloadInfo GetDownloadInfo(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly)
        {
            return null;
        }

        public bool IsUpToDate(Guid applicationGuid, out bool bChanged)
        {
            bChanged = false;
            return false;
        }

        public void UpdateDownloadContext(Guid applicationGuid)
        {
        }

        public void UpdateDownloadContext(Guid applicationGuid, bool bOnlineChange)
        {
        }

        public void UpdateDownloadContextSynchWriteContext(Guid applicationGuid)
        {
        }

        public IDownloadInfo GetOfflineBootProjectInfo(Guid applicationGuid)
        {
            return null;
        }

        public IDownloadInfo GetOnlineBootProjectInfo(Guid applicationGuid)
        {
            return null;
        }

        public bool GenerateCodeForSystemApp(Guid applicationGuid, string stLibraryId)
        {
            return false;
        }

        public void CreateBootDuplicate(Guid applicationGuid)
        {
        }

        public IApplicationContent BuildApplicationContentFromUpload(byte[] content)
        {
            return null;
        }

        public bool CanConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            int nSize = RawSize(type);
            return raw != null && nSize > 0 && raw.Length >= nSize;
        }

        public object ConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            if (!CanConvertRaw(raw, type, applicationGuid, byteOrder))
                throw new ArgumentException("The bytes are no value of the type.");
            TypeClass tc = ((ICompiledType)type).Class;
            if (tc == TypeClass.String)
            {
                int nEnd = Array.IndexOf(raw, (byte)0);
                return Encoding.ASCII.GetString(raw, 0, nEnd < 0 ? raw.Length : nEnd);
            }
            byte[] bytes = new byte[RawSize(type)];
            Array.Copy(raw, bytes, bytes.Length);
            if ((byteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            switch (tc)
            {
                case TypeClass.Bool: return bytes[0] != 0;
                case TypeClass.Byte: case TypeClass.USInt: return bytes[0];
                case TypeClass.SInt: return (sbyte)bytes[0];
                case TypeClass.Word: case TypeClass.UInt: return BitConverter.ToUInt16(bytes, 0);
                case TypeClass.Int: return BitConverter.ToInt16(bytes, 0);
                case TypeClass.DWord: case TypeClass.UDInt: return BitConverter.ToUInt32(bytes, 0);
                case TypeClass.DInt: return BitConverter.ToInt32(bytes, 0);
                case TypeClass.LWord: case TypeClass.ULInt: return BitConverter.ToUInt64(bytes, 0);
                case TypeClass.LInt: return BitConverter.ToInt64(bytes, 0);
                case TypeClass.Real: return BitConverter.ToSingle(bytes, 0);
                default: return BitConverter.ToDouble(bytes, 0);
            }
        }

        public byte[] ConvertToRaw(object value, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            ICompiledType compiledType = type as ICompiledType;
            if (compiledType == null || RawSize(type) <= 0)
                throw new ArgumentException("The type has no bytes of its own.");
            byte[] bytes;
            switch (compiledType.Class)
            {
                case TypeClass.String: return Encoding.ASCII.GetBytes(Convert.ToString(value) + "\0");
                case TypeClass.Bool: bytes = new byte[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 }; break;
                case TypeClass.Byte: case TypeClass.USInt: bytes = new byte[] { Convert.ToByte(value) }; break;
                case TypeClass.SInt: bytes = new byte[] { (byte)Convert.ToSByte(value) }; break;
                case TypeClass.Word: case TypeClass.UInt: bytes = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                case TypeClass.Int: bytes = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                case TypeClass.DWord: case TypeClass.UDInt: bytes = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                case TypeClass.DInt: bytes = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case TypeClass.LWord: case TypeClass.ULInt: bytes = BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                case TypeClass.LInt: bytes = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case TypeClass.Real: bytes = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                default: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
            }
            if ((byteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>The bytes of a value of the elementary type, 0 for other types.</summary>
        private static int RawSize(IType type)
        {
            ICompiledType compiledType = type as ICompiledType;
            if (compiledType == null)
                return 0;
            switch (compiledType.Class)
            {
                case TypeClass.Bool: case TypeClass.Byte: case TypeClass.SInt: case TypeClass.USInt: return 1;
                case TypeClass.Word: case TypeClass.Int: case TypeClass.UInt: return 2;
                case TypeClass.DWord: case TypeClass.DInt: case TypeClass.UDInt: case TypeClass.Real: return 4;
                case TypeClass.LWord: case TypeClass.LInt: case TypeClass.ULInt: case TypeClass.LReal: return 8;
                case TypeClass.String: return 1;
                default: return 0;
            }
        }
    }
}
