// Part of the stand-in for the platform: what the stand-in compiler's code generation hands to a download:
// the areas of the application's compile context, one code piece a POU and one of the data area's (the retain area's) initial
// values (not at an online change), no external references, and the pointers that the device fills (in a
// small area of their own, after them the table of the tasks' information); and the POUs' plain compiled code.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class DownloadInfo : IDownloadInfo6
    {
        internal DownloadInfo(CompileContext context, bool bOnlineChange)
        {
            Areas = new IArea[]
            {
                new Area(CompileContext.CODE_AREA, AreaFlags.None, 0, context.CodeSize),
                new Area(CompileContext.DATA_AREA, AreaFlags.VG | AreaFlags.Instance, 0, context.DataSize),
                new Area(CompileContext.POINTER_AREA, AreaFlags.None, 0, 16 + context.TaskTable().Length),
                new Area(CompileContext.LONG_MEMORY_AREA, AreaFlags.LongMemory, CompileContext.LONG_MEMORY_START, CompileContext.LONG_MEMORY_SIZE),
                new Area(CompileContext.RETAIN_AREA, AreaFlags.Retain, 0, context.RetainSize)
            };
            CodePieces = context.CompiledPOUs.Select(c => (ICodePiece)new CodePiece(c.CompiledCode)).ToArray();
            // After the pointers, the table of the tasks' information that the device keeps for the cycles it runs.
            CodePieces = CodePieces.Concat(new[] { new CodePiece(new PlainCompiledCode(context.TaskTable(), new DataLocation(CompileContext.POINTER_AREA, 16, false))) }).ToArray();
            // A download (not an online change, which keeps the values) sets the data and retain areas to the initial values.
            if (!bOnlineChange)
                CodePieces = CodePieces.Concat(new[] { CompileContext.DATA_AREA, CompileContext.RETAIN_AREA }.Select(a => new CodePiece(new PlainCompiledCode(context.InitialData(a), new DataLocation(a, 0, false))))).ToArray();
            // The ids are those of the text the code is made of: the same text gives the same ids.
            CodeId = IdOf("code\n" + context.FingerprintText);
            DataId = IdOf("data\n" + context.FingerprintText);
        }

        private static Guid IdOf(string stText)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(stText)));
        }

        public Guid CodeId { get; private set; }

        public Guid DataId { get; private set; }

        public IArea[] Areas { get; private set; }

        public ICodePiece[] CodePieces { get; private set; }

        public IExternalReference[] ExternalReferences
        {
            get { return new IExternalReference[0]; }
        }

        public IExternalReference[] SystemApplicationReferences
        {
            get { return new IExternalReference[0]; }
        }

        /// <summary>The code starts with the first POU.</summary>
        public IDataLocation CodeInitLocation
        {
            get { return new DataLocation(CompileContext.CODE_AREA, 0, false); }
        }

        public IDataLocation GlobalInitPointerLocation
        {
            get { return new DataLocation(CompileContext.POINTER_AREA, 0, false); }
        }

        public IDataLocation GlobalExitPointerLocation
        {
            get { return new DataLocation(CompileContext.POINTER_AREA, 4, false); }
        }

        public IDataLocation RelocCodeLocation
        {
            get { return new DataLocation(CompileContext.POINTER_AREA, 8, false); }
        }

        public IDataLocation DownloadPOUPointerLocation
        {
            get { return new DataLocation(CompileContext.POINTER_AREA, 12, false); }
        }

        /// <summary>The stand-in's code needs no target information, function stubs, segment or application
        /// info, nor online-change code.</summary>
        public IDataLocation TargetInformationLocation { get { return null; } }
        public IDataLocation FunctionReferenceResolutionLocation { get { return null; } }
        public IDataLocation SegmentInfoLocation { get { return null; } }
        public IDataLocation OnlineChange1Concurrent { get { return null; } }
        public IDataLocation OnlineChange2Repeatable { get { return null; } }
        public IDataLocation ApplicationInfoLocation { get { return null; } }

        private class CodePiece : ICodePiece2
        {
            internal CodePiece(ICompiledCode code)
            {
                Destination = code.Location;
                MemoryStream stream = new MemoryStream();
                code.GetCode(new BinaryWriter(stream));
                Code = stream.ToArray();
            }

            public IDataLocation Destination { get; private set; }

            public byte[] Code { get; private set; }

            public int Length
            {
                get { return Code.Length; }
            }
        }
    }

    /// <summary>Code bytes at a location, with nothing to relocate.</summary>
    internal class PlainCompiledCode : ICompiledCode
    {
        private readonly byte[] _code;

        internal PlainCompiledCode(byte[] code, IDataLocation location)
        {
            _code = code;
            Location = location;
        }

        public int CodeSize
        {
            get { return _code.Length; }
        }

        public void GetCode(BinaryWriter binwriter)
        {
            binwriter.Write(_code);
            binwriter.Flush();
        }

        public IRelocationList RelocationList
        {
            get { return null; }
        }

        public IDataLocation Location { get; set; }
    }
}
