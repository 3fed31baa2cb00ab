/*
 * Tells whether a string can be used as an IEC identifier. Null, blank, a leading digit or any
 * character other than an ASCII letter, digit or underscore gives false; otherwise the language
 * model's scanner reads the string and only a first token of type IDENTIFIER gives true.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    public class IECHelper
    {

        public static bool CheckIecIdentifier(string stBase)
        {
            // Every accepted character is appended, so after the loop strb holds exactly stBase.
            StringBuilder strb = new StringBuilder();

            if (string.IsNullOrWhiteSpace(stBase) || "0123456789".IndexOf(stBase[0])>=0)
                return false;

            for (int i = 0; i < stBase.Length; i++)
            {
                char c = stBase[i];
                if (('0' <= c && '9' >= c) ||
                    ('a' <= c && 'z' >= c) ||
                    ('A' <= c && 'Z' >= c) ||
                    c == '_')
                {
                    strb.Append(c);
                    continue;
                }
                else
                    return false;
            }

            string stToCheck = strb.ToString();


            IScanner scan = SystemInstances.LanguageModelMgr.CreateScanner(stToCheck, false, false, false, false);
            IToken token = null;
            scan.GetNext(ref token);
            // Only the first token is checked, so a word the scanner reads as any other token type
            // gives false.
            if (token.Type != TokenType.IDENTIFIER)
                return false;

            return true;
        }

    }
}
