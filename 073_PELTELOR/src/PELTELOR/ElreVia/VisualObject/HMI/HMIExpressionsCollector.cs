namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System.Collections.Generic;

    /// <summary>
    /// This class collects expressions in the visualization.
    /// </summary>
    class HMIExpressionsCollector
    {
        /// <summary>
        /// dictionary of signatures: each signature refer to a VE.
        /// </summary>
        private Dictionary<int, HMISignatureRef> _dictSignId2Sign = new Dictionary<int, HMISignatureRef>();

        /// <summary>
        /// add a variable id and its signature to the dictionary
        /// </summary>
        /// <param name="iSignatureId">signature id</param>
        /// <param name="iVariableId">variable id</param>
        internal void VariableReferenced(int iSignatureId, int iVariableId)
        {
            // add the signature if not yet
            HMISignatureRef hmisigref;
            // One HMISignatureRef per signature id, created on first reference. Later references
            // to the same id add to that entry.
            if (!_dictSignId2Sign.TryGetValue(iSignatureId, out hmisigref))
            {
                hmisigref = new HMISignatureRef(iSignatureId);
                _dictSignId2Sign.Add(iSignatureId, hmisigref);
            }
            // add the variable to the signature
            hmisigref.AddVariableRef(iVariableId);
        }

        /// <summary>
        /// return all the signatures found in the visu.
        /// </summary>
        internal ICollection<HMISignatureRef> GetSignatures()
        {
            // This is the dictionary's live value collection, not a copy. Adding a new signature
            // while a caller enumerates it makes the enumeration throw.
            return _dictSignId2Sign.Values;
        }
    }
}
