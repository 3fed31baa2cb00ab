/*
 * Keeps references to a signature and some of its variables as plain integer ids. They are
 * resolved to ISignature and IVariable objects only later, when a compile context and then a
 * signature are supplied.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class HMISignatureRef
    {
        int _iSignatureId;
        Dictionary<int, HMIVariableRef> _dictVarId2VarRef = new Dictionary<int,HMIVariableRef>();

        internal HMISignatureRef(int iSignatureId)
        {
            _iSignatureId = iSignatureId;
        }

        internal void AddVariableRef(int iVarId)
        {
            // Because this assigns through the indexer, adding the same id twice keeps a single
            // entry, replaced by a new reference.
            _dictVarId2VarRef[iVarId] = new HMIVariableRef(iVarId);
        }

        internal ISignature GetSignature(ICompileContext comcon)
        {
            Debug.Assert(null != comcon, "comcon != null");
            // Returns whatever the compile context yields for the id; no null check is made here.
            ISignature sign = comcon.GetSignatureById(_iSignatureId);
            return sign;
        }

        internal ICollection<HMIVariableRef> GetVariables()
        {
            return _dictVarId2VarRef.Values;
        }
    }

    class HMIVariableRef
    {
        int _iVariableId;
        
        internal HMIVariableRef(int iVariableId)
        {
            _iVariableId = iVariableId;
        }

        internal IVariable GetVariable(ISignature sign)
        {
            Debug.Assert(null != sign, "sign != null");
            // The variable id is used as the index into the signature's All collection.
            IVariable var = sign.All[_iVariableId];
            Debug.Assert(null != var, "var != null");
            return var;
        }
    }
}
