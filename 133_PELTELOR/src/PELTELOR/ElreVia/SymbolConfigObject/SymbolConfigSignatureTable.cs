using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Lookup table that finds the ISymbolConfigSignature and ISymbolConfigVariable for an ISignature.
    /// </summary>
    public class SymbolConfigSignatureTable
    {
        #region Constructors

        
        /// <summary>
        /// Initialize the table from the signatures.
        /// </summary>
        /// <param name="signs">Required. The signatures</param>
        public SymbolConfigSignatureTable(IEnumerable<ISymbolConfigSignature> signs)
        {
            // Keys ignore case, and a later signature with the same name and library replaces an
            // earlier one.
            foreach (ISymbolConfigSignature sign in signs)
            {
                _dictSearchName2Signature[GetSignatureSearchName(sign)] = sign;
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Search a SymbolConfigSignature from a ISignature.
        /// </summary>
        /// <param name="sign">Required. The signature.</param>
        /// <returns>The found the signature or null.</returns>
        public ISymbolConfigSignature FindSymbolSignature(ISignature sign)
        {
            // Returns null when nothing matches.
            _dictSearchName2Signature.TryGetValue(GetSignatureSearchName(sign), out ISymbolConfigSignature symSign);
            return symSign;
        }
        
        /// <summary>
        /// Searches for a symbol from signature and variable.
        /// </summary>
        /// <param name="sign">Required. The <see cref="ISignature"/></param>
        /// <param name="var">Required. The <see cref="IVariable"/></param>
        /// <returns>The symbol variable corresponding uniquely to the pair (sign and var) or null if not found.</returns>
        public ISymbolConfigVariable FindSymbolVariable(ISignature sign, IVariable var)
        {
            _dictSearchName2Signature.TryGetValue(GetSignatureSearchName(sign), out ISymbolConfigSignature symSign);
            if (symSign != null)
            {
                return FindSymbolVariable(symSign, var);
            }
            return null;
        }

        /// <summary>
        /// Searches a symbol variable from the variable name and the ISymbolConfigSignature containing it.
        /// </summary>
        /// <param name="sign">Required. The <see cref="ISymbolConfigSignature"/> containing the variable.</param>
        /// <param name="var">Required. The required <see cref="IVariable"/> </param>
        /// <returns>The symbol variable or null if not found.</returns>
        public ISymbolConfigVariable FindSymbolVariable(ISymbolConfigSignature sign, IVariable var)
        {
            // Each signature's variable map is built on the first lookup and cached. It reflects
            // Variables as they were at that moment.
            if (!_dictSignature2Variables.TryGetValue(sign, out LDictionary<string, ISymbolConfigVariable> dictSignVars))
            {
                dictSignVars = new LDictionary<string, ISymbolConfigVariable>(StringComparer.OrdinalIgnoreCase);
                foreach (ISymbolConfigVariable symVar in sign.Variables)
                {
                    // Variable names are compared ignoring case. Duplicate names keep the last
                    // variable.
                    dictSignVars[symVar.Name] = symVar;
                }
                _dictSignature2Variables.Add(sign, dictSignVars);
            }
            dictSignVars.TryGetValue(var.Name, out ISymbolConfigVariable symVar2);
            return symVar2;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The symbol side keys on LibraryId, while ISignature keys on LibraryPath. A lookup
        /// matches only when these two strings agree, ignoring case.
        /// </summary>
        private string GetSignatureSearchName(ISymbolConfigSignature sign)
        {
            return GetSignatureSearchName(sign.Name, sign.LibraryId);
        }

        private string GetSignatureSearchName(ISignature sign)
        {
            return GetSignatureSearchName(sign.Name, sign.LibraryPath);
        }

        private string GetSignatureSearchName(string stName, string stLib)
        {
            // For example, name "Pump" and library "Lib" give "Pump;Lib". A null library gives
            // "Pump;".
            return $"{stName};{stLib}";
        }

        #endregion
        #region Private Fields

        // cache search: name of sign to symbol position
        // key: stName;stLibraryId
        private LDictionary<string, ISymbolConfigSignature> _dictSearchName2Signature = new LDictionary<string, ISymbolConfigSignature>(StringComparer.OrdinalIgnoreCase);

        // var name to symbol position
        private LDictionary<ISymbolConfigSignature, LDictionary<string, ISymbolConfigVariable>> _dictSignature2Variables = new LDictionary<ISymbolConfigSignature, LDictionary<string, ISymbolConfigVariable>>();

        #endregion
    }
}
