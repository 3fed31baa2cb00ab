// Part of the stand-in for the platform: the content of an application as the code of the stand-in compiler
// (PlainCodegenerator) holds it, in the project's compile context or uploaded from the device: its POUs, each
// with its checksum.
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class ApplicationContent : IApplicationContent
    {
        private readonly List<string> _pous = new List<string>();

        /// <summary>The POUs of the code area's bytes, up to the first zero byte where a POU starts.</summary>
        internal ApplicationContent(byte[] code)
        {
            int nPos = 0;
            while (nPos < code.Length && code[nPos] != 0)
            {
                while (nPos < code.Length && (code[nPos] == 'S' || code[nPos] == 'C'))
                    nPos += code[nPos] == 'C' ? PlainCodegenerator.CALL_SIZE : 1;
                int nName = nPos + 5, nEnd = nName;
                while (nEnd < code.Length && code[nEnd] != 0)
                    nEnd++;
                if (nEnd >= code.Length || code[nPos] != 'R')
                    break;
                _pous.Add(string.Format("{0}\t{1:X8}", Encoding.ASCII.GetString(code, nName, nEnd - nName), System.BitConverter.ToUInt32(code, nPos + 1)));
                nPos = nEnd + 1;
            }
        }

        /// <summary>A line a POU: its name and checksum.</summary>
        public override string ToString()
        {
            return string.Join(System.Environment.NewLine, _pous);
        }
    }
}
