/*
 * Static checks for the CIP device editor. They test whether a value list fits a typed array,
 * whether a requested packet interval fits the bus task cycle, and whether an adapter's IP address
 * is already used by another connector under the scanner.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public static class Helper
    {
        /// <summary>
        /// Compiles stDatatype, rewrites stValues as typed literals and counts elements against
        /// Total / Size, the element capacity. Example: with base type name B, the values "1, 2"
        /// become "B#1,B#2", and with Total 6 and Size 2 at most 3 counted tokens pass. Every
        /// exception, including a Size of 0, is caught and gives false.
        /// </summary>
        public static bool CheckValues(string stDatatype, string stValues)
        {
            try
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDatatype, false, false, false, false);
                IParser2 parser2 = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                ICompiledType compiledData = parser2.ParseTypeDeclaration();
                int Total = compiledData.Size(null);
                int Size = compiledData.BaseType.Size(null);

                IToken token;
                bool bSigned;
                Operator op;
                bool error;
                ulong integerVal;
                double doubleVal;

                int Count = 0;
                string stParsedValue = compiledData.BaseType.ToString() + '#' + stValues.Replace(" ", "").Replace(",", "," + compiledData.BaseType.ToString() + "#");
                scanner.Initialize(stParsedValue);
                scanner.GetNext(out token);
                do
                {
                    if (token.Type == TokenType.Integer)
                    {
                        scanner.GetInteger(token, out integerVal, out bSigned, out op, out error);
                        if (error)
                            throw (new Exception());
                    }

                    if (token.Type == TokenType.Boolean)
                        scanner.GetBoolean(token);

                    // Real literals pass only when the base type class is REAL or LREAL; the cast
                    // throws, and so gives false, when the compiled type is not an IArrayType.
                    if (token.Type == TokenType.Real)
                    {
                        if (((IArrayType)compiledData).BaseType.Class != TypeClass.Real && ((IArrayType)compiledData).BaseType.Class != TypeClass.LReal)
                            throw (new Exception());

                        scanner.GetReal(token, out doubleVal, out op, out error);
                        if (error)
                            throw (new Exception());
                    }
                    if (token.Type == TokenType.Error)
                        throw (new Exception());

                    // Operator tokens are not counted; every other token adds one.
                    if (token.Type != TokenType.Operator)
                        Count++;

                    if (Count > Total / Size)
                        throw (new Exception());

                    scanner.GetNext(out token);
                }
                while (token.Type != TokenType.EndOfText);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when the RPI and the bus task cycle time are both nonzero and the RPI is an
        /// exact multiple of the cycle time. Example: 10000 with a cycle of 2000 passes, but with
        /// 3000 the remainder is 1000 and the check fails.
        /// </summary>
        public static bool CheckRPI(uint uiRPI, IDeviceObject2 scanner)
        {
            long lBusTaskCycletime = CIPHelper.GetBusTaskCycleTime(scanner);

            if (uiRPI != 0 && lBusTaskCycletime != 0 && ((double)uiRPI % (double)lBusTaskCycletime) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when a different connector among the children visited by the iterator has
        /// ModuleType 101 and the same IP text as the adapter; null arguments or no match give
        /// true.
        /// </summary>
        public static bool CheckDuplicateIP(IConnector adapter, IConnector9 scanner)
        {
            if (adapter != null && scanner != null)
            {
                string CurIPAddress = EtherNetIP.EtherNetIPHelper.GetIP(adapter);

                using (IIoModuleIterator it = scanner.CreateModuleIterator())
                {
                    for (bool bOk = it.MoveToFirstChild(); bOk; bOk = it.MoveToNextSibling())
                    {
                        // The adapter is skipped by comparing object references, and the using
                        // blocks dispose the helper and the iterator even on an early return.
                        if (it.Current.IsConnector)
                        {
                            using (IIoModuleEditorHelper mod = it.Current.CreateEditorHelper())
                            {
                                IConnector9 Connctr = (IConnector9)mod.GetConnector(false);
                                if(adapter != Connctr && Connctr.ModuleType == 101 )
                                {
                                    string CIPAddr = EtherNetIP.EtherNetIPHelper.GetIP(Connctr);
                                    // string.Equals compares ordinally and case-sensitively, so
                                    // the two IP strings must match exactly.
                                    if (CurIPAddress.Equals(CIPAddr))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
