using System;
using System.Text;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// Handles naming conventions for the generated mapping table.
    /// </summary>
    public class HotkeysMappingTable
    {
        /// <summary>
        /// The suffix is part of GVLName. It and the prefix are shared by the declaration and both
        /// name builders, so a change renames every constant consistently.
        /// </summary>
        private const string UniquenessGuid = "52CCF8F172854";
        private const string KeyMappingConstantPrefix = "KM_"; // After ELREVIA-CR  
        public const string GVLName = "KEYMAP" + UniquenessGuid;


        /// <summary>
        /// Gets the full name of the variable representing the Key press with the specified cannonical name.
        /// </summary>
        /// <remarks>
        /// The name is the fully qualified means including the GVLName.
        /// </remarks>
        /// <param name="stCanonicalKey">The cannonical name of the key, e.g. "A", "F1", "BackSpace".</param>
        /// <returns>The full name of the global variable representing the key, e.g. "KEYMAP52CC....KM_A".</returns>
        public static string GetQualifiedKeyVariableName (string stCanonicalKey)
        {
            if (stCanonicalKey == null) {
                throw new ArgumentNullException ("stCanonicalKey");
            }
            // E.g. "F1" gives "KEYMAP52CCF8F172854.KM_F1".
            return string.Format ("{0}.{1}{2}",
                                  GVLName,
                                  KeyMappingConstantPrefix,
                                  stCanonicalKey);
        }
        
        /// <summary>
        /// Gets an expression representing a Key identifier.
        /// </summary>
        /// <param name="canonicalKey">The canonical key name.</param>
        /// <param name="lmHelp">The LanguageModelHelper to use.</param>
        /// <returns>An expression that represents a literal of the enumeration.</returns>
        public static IExpression GetQualifiedKeyVariableExpr (string canonicalKey, CodeGeneration.LanguageModelHelper lmHelp)
        {
            if (canonicalKey == null) {
                throw new ArgumentNullException ("canonicalKey");
            }
            if (lmHelp == null) {
                throw new ArgumentNullException ("lmHelp");
            }
            // Same GVLName.KM_<key> access as the string form, built as an expression.
            return lmHelp.Builder.CreateCompoAccessExpression (
                null,
                lmHelp.CreateVarExpr (GVLName),
                lmHelp.CreateVarExpr (KeyMappingConstantPrefix + canonicalKey)
                );
        }
        
        
        /// <summary>
        /// Gets the declaration that represents the mapping-enumeration, e.g. for the ELREVIA-library.
        /// </summary>
        /// <param name="provider">The KeyProvider to use for the declaration.</param>
        /// <returns>The string of the enumeration for accessing the key-codes, or <c>null</c> if
        /// no <paramref name="provider"/> is given as argument.</returns>
        public static string GetMappingTableDeclaration (IAvailableHotkeysProvider provider)
        {
            // A null provider yields null, not an empty declaration; callers must test for it.
            if (provider == null) {
                return null;
            }
            string[] keys = provider.AvailableKeys;
            // Capacity is only a hint: 100 characters for the header plus about 23 per key, e.g.
            // 80 keys give 1940.
            StringBuilder sb = new StringBuilder (100 + 23 * keys.Length);
            // These attribute lines are emitted only when the compiler version flag is set; older
            // compilers get only the lines below.
            if (CodeGeneration.CompilerVersions.GE_V34_3) {
                sb.AppendLine (string.Format (
                    "{{attribute '{0}' := '{1}'}}",
                    CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG,
                    33554432L // Every Project has this behaviour
                ));
                sb.AppendLine (string.Format ("{{attribute '{0}'}}", CompileAttributes.ATTRIBUTE_LINK_ALWAYS));
            }
            // ELREVIA-87712 qualified_onlyussed to be an error. It's just a warning now, 
            //so the old attribute 'qualified_only' can be used again.
            sb.AppendLine ("{attribute 'qualified_only'}");
            // qualified_only means every access must go through GVLName, which is the form both
            // name builders produce.
            sb.AppendLine ("{attribute 'hide'}");
            sb.AppendLine ("VAR_GLOBAL CONSTANT");
            // Sorts in place the array the provider returned. For AllStandardKeysHotkeyProvider
            // that is its shared cached array.
            Array.Sort<string> (keys); // Sort the declaration for convenience
            foreach (string key in keys) {
                // Produces lines like "KM_A : UINT := 65;". Each canonical name must form a valid
                // identifier after the prefix.
                sb.AppendLine (string.Format ("{0}{1} : UINT := {2};", 
                                              KeyMappingConstantPrefix,
                                              key, 
                                              provider.GetKeyCodeByCanonicalKeyName (key)));
            }
            sb.AppendLine ("END_VAR");
            return sb.ToString ();
        }
    }
}
