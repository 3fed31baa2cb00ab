/*
 * Checks text typed into an edit control as a REAL literal by running it through the language
 * model scanner, then applies sign rules and reports the outcome on a WinForms ErrorProvider. The
 * parsed number is the return value and success comes back through the out flag. ep may be null,
 * in which case only the flag and value carry the result. The two properties fetch the compiler
 * version manager from the component manager on each read and ask it for the version to use.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    abstract class General
    {
        //Static method to convert a string to a double and proof the string body
        public static double CheckREALSetEP(ErrorProvider ep
                                          , Control c
                                          , string stValue
                                          , bool bPosAllowed
                                          , bool bZeroAllowed
                                          , bool bNegAllowed
                                          , out bool bResult)
        {
            // Result stays 0 unless a Real token is scanned. bResult is true unless a check fails.
            bResult = true;
            double res=0;
            bool bHexOrOct = false;
            Operator Op = default(Operator);
            bool bOverflow = false;
            ulong iValue = 0;
            int i;
            IScanner scanner = null;
            IToken token = null;
            try
            {
                scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
                SystemInstances.LanguageModelMgr.CreateParser(scanner);
                i = 0;
                //create correct value (necessary for scanner)
                string stLiteral = "REAL#" + stValue;
                //Scanner starter with new string
                scanner.Initialize(stLiteral);
                scanner.GetNext(out token);
                do
                {
                    if (token.Type == TokenType.Integer)
                        scanner.GetInteger(token, ref iValue, ref bHexOrOct, ref Op, ref bOverflow);
                    if (token.Type == TokenType.Boolean)
                        scanner.GetBoolean(token);
                    if (token.Type == TokenType.Real)
                        scanner.GetReal(token, ref res, ref Op, ref bOverflow);
                    // Throwing here sends string input to the catch block below, which also
                    // handles any exception the scanner raises.
                    if ((token.Type == TokenType.String) || (token.Type == TokenType.MultilineString))
                        throw (new System.Exception());
                    if (token.Type != TokenType.Operator)
                        i++;
                    scanner.GetNext(out token);
                } while (token.Type != TokenType.EOF);
            }
            catch
            {
                // On any scan failure the control shows the LREAL message and 0 is returned with
                // bResult false, so callers must test the flag rather than the value.
                if (ep != null)
                    ep.SetError(c, Strings.NotCorrectLREALValue);
                bResult = false;
                return 0;
            }
            if ((res > 0) && (!bPosAllowed))
            {
                if (ep != null)
                    ep.SetError(c, Strings.ValueMustNotBePositive);
                bResult = false;
                return res;
            }
            if ((res < 0) && (!bNegAllowed))
            {
                if (ep != null)
                    ep.SetError(c, Strings.ValueMustNotBeNegative);
                bResult = false;
                return res;
            }
            // Text that yields no Real token leaves res at 0, so it is judged by this zero rule.
            if ((res == 0) && (!bZeroAllowed))
            {
                if (ep != null)
                    ep.SetError(c, Strings.ValueMustNotBeZero);
                bResult = false;
                return res;
            }
            // Passing null clears any message left on the control by an earlier failed check.
            if (ep != null)
                ep.SetError(c, null);
            return res;
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            get 
            {
                // Resolved by the interface's full type name on every access; nothing is cached.
                return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance((typeof(ICompilerVersionManager)).FullName);
            }
        }

        public static Version CompilerVersionToUse
        {
            get 
            {
                return CompilerVersionManager.CompilerVersionToUse();
            }
        }// end of CompilerVersionToUse
    }// end of class General
}
