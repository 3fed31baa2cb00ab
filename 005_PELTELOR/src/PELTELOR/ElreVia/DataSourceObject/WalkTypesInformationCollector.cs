/*
 * Records property names found while walking class signatures and answers whether a name already
 * exists in any base class. PropertyFound stores names per signature id.
 * IsPropertyDeclaredInBaseClass gets the ancestor chain from GetBaseClassSignatureIds, which is
 * built lazily and cached, and checks each ancestor's recorded names. Answers reflect only what
 * has been reported so far, so a base class's properties must be reported before a derived class
 * is checked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class WalkTypesInformationCollector
    {
        // FIELDS
        private ICompileContext _comcon;
        /// <summary>
        /// Maps a signature id to all its ancestor ids, nearest base first.
        /// </summary>
        private Dictionary<int, List<int>> _dictClassHierarchy = new Dictionary<int, List<int>>();
        /// <summary>
        /// Maps a signature id to its property names. Only the keys matter; the dictionary serves
        /// as a set with an ordinal, case-sensitive name match.
        /// </summary>
        private Dictionary<int, Dictionary<string, object>> _dictKnownProperties = new Dictionary<int, Dictionary<string, object>>();

        // CONSTRUCTOR
        public WalkTypesInformationCollector(ICompileContext comcon)
        {
            if (comcon == null)
                throw new ArgumentNullException("comcon");
            _comcon = comcon;
        }

        // METHODS
        public void PropertyFound(IVariable variable, ISignature signature)
        {
            Debug.Assert(variable != null, "variable != null");
            Debug.Assert(signature != null, "signature != null");

            Dictionary<string, object> dct;
            // Creates the name set the first time a property is reported for a signature. A
            // duplicate name just overwrites the same key.
            if (!_dictKnownProperties.TryGetValue(signature.Id, out dct))
            {
                dct = new Dictionary<string, object>();
                _dictKnownProperties.Add(signature.Id, dct);
            }
            dct[variable.Name] = null; // Will be used to check if the property exists using ContainsKey (keys are NEVER null, so the value is only needed for the TryGetValue method).
        }

        public bool IsPropertyDeclaredInBaseClass(IVariable variable, ISignature signature)
        {
            // Example: if C derives from B and B from A, C's list is [B, A]. A name recorded for A
            // then returns true for C, while a name recorded only for C returns false.
            List<int> baseSignIds = GetBaseClassSignatureIds(signature);
            foreach (int iSignatureId in baseSignIds)
            {
                Dictionary<string, object> dct;
                if (_dictKnownProperties.TryGetValue(iSignatureId, out dct))
                {
                    if (dct.ContainsKey(variable.Name))
                        return true;
                }
            }
            return false;
        }

        private List<int> GetBaseClassSignatureIds(ISignature sign)
        {
            List<int> list;
            // The empty list is cached before recursing, so an id that appears again in the chain
            // returns the partly built list instead of recursing forever.
            if (!_dictClassHierarchy.TryGetValue(sign.Id, out list))
            {
                list = new List<int>();
                _dictClassHierarchy.Add(sign.Id, list);
                // -1 marks a signature with no base. A base id that the context cannot resolve is
                // left out and ends the chain.
                if (sign.BaseSignatureId != -1)
                {
                    ISignature signBase = _comcon.GetSignatureById(sign.BaseSignatureId);
                    if (signBase != null)
                    {
                        list.Add(sign.BaseSignatureId);
                        List<int> baseList = GetBaseClassSignatureIds(signBase);
                        list.AddRange(baseList);
                    }
                }
            }

            return list;
        }
    }
}
