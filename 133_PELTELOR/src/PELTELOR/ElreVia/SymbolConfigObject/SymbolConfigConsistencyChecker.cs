using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Instances of this class contain error positions which can be reported to
    /// the output window (and the navigator window).
    /// </summary>
    internal class SymbolConfigConsistencyProblem
    {
        /// <summary>
        /// Position stays as the long given by the caller. Message is never null.
        /// </summary>
        private bool _bError;
        private string _stMessage;
        private long _lPosition;
        /// <summary>
        /// Create with a message
        /// </summary>
        /// <param name="stMessage">report message</param>
        /// <param name="bError">true for error, false for warning</param>
        /// <param name="lPosition">long encoded position</param>
        public SymbolConfigConsistencyProblem(string stMessage, bool bError, long lPosition)
        {
            if (stMessage == null)
                throw new ArgumentNullException("stMessage");

            _stMessage = stMessage;
            _bError = bError;
            _lPosition = lPosition;
        }

        /// <summary>
        /// Determines if it is an error or a warning
        /// </summary>
        public bool Error
        {
            get
            {
                return _bError;
            }
        }
        /// <summary>
        /// Message of the report
        /// </summary>
        public string Message
        {
            get
            {
                return _stMessage;
            }
        }
        /// <summary>
        /// Long encoded position information
        /// </summary>
        public long Position
        {
            get
            {
                return _lPosition;
            }
        }
    }

    /// <summary>
    /// Instances of this class check the consistency of a symbol configuration
    /// </summary>
    internal class SymbolConfigConsistencyChecker
    {
        /// <summary>
        /// These hold the object's own lists, not copies.
        /// </summary>
        private IList<ISymbolConfigSignature> _symbolconfigSignatures;
        private IList<ISymbolConfigSignature> _symbolconfigDatatypeSignatures;
        private LanguageModelSignatureTable _languageModelSignatures;

        public SymbolConfigConsistencyChecker(SymbolConfigObject symbolConfig, ISignature[] signsAvailable)
        {
            if (symbolConfig == null)
                throw new ArgumentNullException("symbolConfig");
            if (signsAvailable == null)
                throw new ArgumentNullException("signsAvailable");
            _symbolconfigSignatures = symbolConfig.SelectedSignatures;
            _symbolconfigDatatypeSignatures = symbolConfig.SelectedTypes;
            _languageModelSignatures = new LanguageModelSignatureTable(signsAvailable);
        }
        /// <summary>
        /// Check for errors and missing signatures/variables
        /// </summary>
        public ICollection<SymbolConfigConsistencyProblem> Check()
        {
            // Check never throws. Problems found before a failure are kept, and the failure itself
            // is added as an error at position 0.
            LList<SymbolConfigConsistencyProblem> problems = new LList<SymbolConfigConsistencyProblem>();
            try
            {
                CheckForUnavailableSignaturesAndVariables(problems);
            }
            catch (Exception e)
            {
                problems.Add(new SymbolConfigConsistencyProblem(
                   "Internal error during symbolconfig check: " + e.ToString(),
                    true, 0) );
            }

            return problems;
        }
        /// <summary>
        /// Check for configured signatures, variables which are not available anymore in the libraries.
        /// </summary>
        /// <param name="problems">given collection is extended</param>
        private void CheckForUnavailableSignaturesAndVariables(LList<SymbolConfigConsistencyProblem> problems)
        {
            Debug.Assert(!object.ReferenceEquals(problems, null));
            // If the manager does not implement ILanguageModelManager4, nothing is checked and an
            // empty result is returned.
            ILanguageModelManager4 languageModelMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
            if (object.ReferenceEquals(languageModelMgr, null))
                return;
            DoCheckForUnavailableSignaturesAndVariables(_symbolconfigSignatures, problems, languageModelMgr);
            DoCheckForUnavailableSignaturesAndVariables(_symbolconfigDatatypeSignatures, problems, languageModelMgr);
        }
        /// <summary>
        /// Check for configured signatures, variables which are not available anymore in the libraries.
        /// </summary>
        /// <param name="problems">given collection is extended</param>
        private void DoCheckForUnavailableSignaturesAndVariables(IList<ISymbolConfigSignature> configuredSignsToCheck, LList<SymbolConfigConsistencyProblem> problems, ILanguageModelManager4 lmm)
        {
            Debug.Assert(!object.ReferenceEquals(configuredSignsToCheck, null));
            Debug.Assert(!object.ReferenceEquals(problems, null));
            Debug.Assert(!object.ReferenceEquals(lmm, null));

            foreach (ISymbolConfigSignature configuredSignature in configuredSignsToCheck)
            {
                // Looks up by name and library id, ignoring case. A null library id is matched as
                // an empty library path.
                ISignature2 availableSignature = _languageModelSignatures.GetSignature(configuredSignature.Name, configuredSignature.LibraryId) as ISignature2;
                if (object.ReferenceEquals(availableSignature, null))
                {
                    string stMessage = string.Format(Strings.GetString("SymbolConfig_Warning_SignatureNotAvailable"),
                        GetFormattedSignatureName(configuredSignature));
                    // Missing entries are warnings, not errors, and all of them use the same
                    // position value.
                    problems.Add(new SymbolConfigConsistencyProblem(stMessage, false, 0xFFFFFFFFFF00));
                }
                else
                {
                    //Check all the variables which are configured and might be not available anymore.
                    LDictionary<string, IVariable> availableVariables = new LDictionary<string, IVariable>(StringComparer.OrdinalIgnoreCase);
                    foreach (IVariable variable in lmm.GetAllVariables(availableSignature))
                    {
                        availableVariables[variable.Name] = variable;
                    }

                    foreach (ISymbolConfigVariable variable in configuredSignature.Variables)
                    {
                        // Only absence is reported. Type or access differences are not checked.
                        if (!availableVariables.ContainsKey(variable.Name))
                        {
                            string stMessage = string.Format(Strings.GetString("SymbolConfig_Warning_VariableNotAvailable"),
                                 variable.Name,
                                GetFormattedSignatureName(configuredSignature)
                                );
                            problems.Add(new SymbolConfigConsistencyProblem(stMessage, false, 0xFFFFFFFFFF00));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Formatted name for GUI presentation
        /// </summary>
        /// <param name="sign"></param>
        /// <returns></returns>
        private string GetFormattedSignatureName(ISymbolConfigSignature sign)
        {
            Debug.Assert(!object.ReferenceEquals(sign, null));
            // For example, name "Motor" with library "Base" becomes "Motor (Base)". With no
            // library it is just "Motor".
            if (String.IsNullOrEmpty(sign.LibraryId))
                return sign.Name;
            return String.Format("{0} ({1})", sign.Name, sign.LibraryId);
        }
    }

    /// <summary>
    /// A class which is a convenient mean to search for a signature in a "search name to signature" dictionary
    /// which is build from a given array of signatures.
    /// </summary>
    internal class LanguageModelSignatureTable
    {
        /// <summary>
        /// Keys are "libraryPath|name", for example "Base|Motor", compared ignoring case. If two
        /// signatures give the same key, the last one wins.
        /// </summary>
        private LDictionary<string, ISignature> _dictSearchName2Signature = new LDictionary<string, ISignature>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws ArgumentNullException if any signature has a null Name or LibraryPath.
        /// </summary>
        public LanguageModelSignatureTable(ISignature[] signs)
        {
            if (signs == null)
                throw new ArgumentNullException("signs");
            foreach (ISignature sign in signs)
            {
                _dictSearchName2Signature[GetSearchName(sign)] = sign;
            }
        }

        public ISignature GetSignature(string stName, string stLibraryPath)
        {
            // A null or empty name gives null instead of throwing.
            if (String.IsNullOrEmpty(stName))
                return null;

            // This mirrors an empty library path, giving the key "|Motor", so lookup never throws
            // on a null library.
            if (stLibraryPath == null) stLibraryPath = string.Empty;
            ISignature sign;
            if (!_dictSearchName2Signature.TryGetValue(GetSearchName(stName, stLibraryPath), out sign))
                return null;
            return sign;
        }

        private string GetSearchName(ISignature sign)
        {
            Debug.Assert(!object.ReferenceEquals(sign, null));
            return GetSearchName(sign.Name, sign.LibraryPath);
        }

        private string GetSearchName(string stName, string stLibPath)
        {
            if (stName == null) throw new ArgumentNullException("stName");
            if (stLibPath == null) throw new ArgumentNullException("stLibPath");
            return String.Format("{0}|{1}", stLibPath, stName);
        }
    }
}
