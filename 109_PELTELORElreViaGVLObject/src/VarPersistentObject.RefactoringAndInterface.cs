/*
 * Rewrites the declaration of a persistent variable list into the form the compiler gets.
 * GetInterface finds the VAR_GLOBAL PERSISTENT header and replaces it with the declaration and
 * hidden-variable templates. It then either keeps the rest of the text or writes each variable
 * line again from the stored list. The result is parsed into signAdapt. The refactoring service is
 * looked up only when RefactoringHelper is first used.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.GVLObject
{
    public partial class VarPersistentObject
    {
        /// <summary>
        /// Lazy makes the component manager lookup run on first use rather than when the type
        /// loads, and by default only once even across threads.
        /// </summary>
        private static readonly Lazy<IRefactoringService> s_refactoringService = new Lazy<IRefactoringService>
        (
         () => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString())
        );

        private static IRefactoringHelper RefactoringHelper
        {
            get { return s_refactoringService.Value.Helper; }
        }

        /// <summary>
        /// The declaration of the list as the compiler gets it: the VAR_GLOBAL PERSISTENT header, the
        /// hidden variables of the list (application name, checksum, length, init flag), then the
        /// variables. With the stored list (persistents) the variables come in its order, with its
        /// gaps and the dummy variables of removed ones, so the layout in the controller stays; else
        /// as declared. signAdapt is the signature of the result.
        /// </summary>
        internal string GetInterface(ISignature2 sign, string stInterface, string stGVLName, string stAppName, out ISignature2 signAdapt, PELTELOR.ElreVia.Utilities.LList<PersVariable> persistents, bool bExtendedPersistent)
        {
            // Case-insensitive; group 1 takes the rest of the header line, so "VAR_GLOBAL
            // PERSISTENT RETAIN" gives "RETAIN" after trimming.
            Match header = Regex.Match(stInterface, @"VAR_GLOBAL\s+PERSISTENT([^\r\n]*)", RegexOptions.IgnoreCase);
            // Without the header the text and the signature are returned unchanged.
            if (!header.Success)
            {
                signAdapt = sign;
                return stInterface;
            }
            // Any text before the header is kept as it is.
            StringBuilder sb = new StringBuilder(stInterface.Substring(0, header.Index));
            sb.Append(string.Format(s_stDeclString, header.Groups[1].Value.Trim()));
            sb.Append(string.Format(s_stImplVarsTemplate, stGVLName, stAppName));
            // With no stored list the declared rest, including its END_VAR, is appended unchanged.
            if (persistents == null || persistents.Count == 0)
            {
                sb.Append(stInterface.Substring(header.Index + header.Length));
            }
            else
            {
                int nGap = 0;
                foreach (PersVariable pv in persistents)
                {
                    // A gap of n bytes becomes a hidden byte array numbered in order: GapBefore 4
                    // on the first gap gives __Gap0 : ARRAY [0..3] OF BYTE.
                    if (pv.GapBefore > 0)
                        sb.AppendFormat("\t\t\t\t{{attribute 'hide'}}\r\n\t\t\t\t__Gap{0} : ARRAY [0..{1}] OF BYTE;\r\n", nGap++, pv.GapBefore - 1);
                    // Dummy entries, by flag or by the Dummy__ prefix, are hidden and their own
                    // attributes are dropped.
                    if (pv.DummyVar || pv.Name.StartsWith("Dummy__"))
                        sb.Append("\t\t\t\t{attribute 'hide'}\r\n");
                    else if (pv.Attributes != null)
                    {
                        for (int i = 0; i < pv.Attributes.Length; i++)
                        {
                            // Values pair with attributes by index; a missing or empty value gives
                            // the attribute without the := part.
                            string stValue = i < pv.AttributesValue.Count ? pv.AttributesValue[i] : null;
                            if (string.IsNullOrEmpty(stValue))
                                sb.AppendFormat("\t\t\t\t{{attribute '{0}'}}\r\n", pv.Attributes[i]);
                            else
                                sb.AppendFormat("\t\t\t\t{{attribute '{0}' := '{1}'}}\r\n", pv.Attributes[i], stValue);
                        }
                    }
                    // Each line reads name, then AT address if there is one, then : type, then :=
                    // initial if there is one, then a semicolon.
                    sb.Append("\t\t\t\t").Append(pv.Name);
                    if (!string.IsNullOrEmpty(pv.Address))
                        sb.Append(" AT ").Append(pv.Address);
                    sb.Append(" : ").Append(pv.Type);
                    if (!string.IsNullOrEmpty(pv.Initial))
                        sb.Append(" := ").Append(pv.Initial);
                    sb.Append(";\r\n");
                }
                // In this branch the original text after the header is dropped, so END_VAR is
                // written here, and nothing after the original END_VAR is carried over.
                sb.Append("\t\t\tEND_VAR\r\n");
            }
            string stResult = sb.ToString();
            // The signature is parsed from the generated text so it matches what the compiler
            // gets; sign itself is returned only when the header is missing.
            signAdapt = ParseSignature(stGVLName, stResult);
            return stResult;
        }
    }
}
