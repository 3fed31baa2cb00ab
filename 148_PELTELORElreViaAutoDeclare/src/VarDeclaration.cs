/*
 * Exposes the settings of an AutoDeclare instance as a variable declaration. Each property is read
 * live from that instance on every access, so later changes to it show through. Flags are
 * assembled from its constant, retain and persistent settings.
 */
using System;

using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>
    /// Represents a VarDeclaration.
    /// </summary>
    class VarDeclaration : IVarDeclaration
    {
        private AutoDeclare _autoDeclare;

        public VarDeclaration(AutoDeclare autoDeclare)
        {
            // Null is rejected here, so every getter can use the instance without checking it.
            if (autoDeclare == null) throw new ArgumentNullException("autoDeclare");
            _autoDeclare = autoDeclare;
        }

        #region IVarDeclaration Members

        public string Comment
        {
            get { return _autoDeclare.Comment; }
        }

        public string Address
        {
            get { return _autoDeclare.Address; }
        }

        public VarDeclarationFlags Flags
        {
            get
            {
                // Starts with no flags set. For example, Constant and Retain set with Persistent
                // clear yields Const | Retain.
                VarDeclarationFlags flags = (VarDeclarationFlags)0;

                if (_autoDeclare.Constant)
                    flags |= VarDeclarationFlags.Const;
                if (_autoDeclare.Retain)
                    flags |= VarDeclarationFlags.Retain;
                if (_autoDeclare.Persistent)
                    flags |= VarDeclarationFlags.Persistent;

                return flags;
            }
        }

        public string Name
        {
            get { return _autoDeclare.Name; }
        }

        public string InitValue
        {
            get { return _autoDeclare.InitValue; }
        }

        public VarDeclarationScope Scope
        {
            get { return _autoDeclare.Scope; }
        }

        public string Type
        {
            get { return _autoDeclare.Type; }
        }

        #endregion
    }
}
