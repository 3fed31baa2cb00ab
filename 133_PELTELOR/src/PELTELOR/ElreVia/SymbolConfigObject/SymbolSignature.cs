using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    [StorageVersion("3.3.0.0"), TypeGuid("{A7616865-54DA-4628-9587-695C8E270109}")]
    public class SymbolSignature : GenericObject2, ISymbolConfigSignature
    {
        [DefaultSerialization("SignName"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
        string _stName;
        [DefaultSerialization("SignGuid"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
        Guid _gdSignature;

        /// <summary>
        /// Has no serialization attribute, so it is null after loading until set through the
        /// internal LibraryId setter.
        /// </summary>
        string _stLibId;

        [DefaultSerialization("SignLibIdIndex"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
        int _iLibIdIndex = -1;

        [DefaultSerialization("SignVariables"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
        LList<ISymbolConfigVariable> _variables = new LList<ISymbolConfigVariable>();
        
        /// <summary>
        /// Leaves the name null and the variable list empty; every other constructor insists on a
        /// non-null name.
        /// </summary>
        public SymbolSignature()
        {
        }
        public SymbolSignature(string stName)
            : this(stName, null)
        {
        }
        public SymbolSignature(string stName, string stLibId)
            : this(stName, stLibId, Guid.Empty)
        {
        }

        /// <summary>
        /// The name is required, while the library id may be null and the guid may be empty.
        /// </summary>
        public SymbolSignature(string stName, string stLibId, Guid gdSignature)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            _stName = stName;
            _stLibId = stLibId;
            _gdSignature = gdSignature;
        }
        
        public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            if(stValueName == null || info == null)
                return base.GetSerializableValue(stValueName, info, reporter);
            if(IsCompatibilitySerialization(stValueName, info))
            { // export as list
                return new List<ISymbolConfigVariable>(_variables);
            }
            return base.GetSerializableValue(stValueName, info, reporter);
        }
        
        /// <summary>
        /// For "SignVariables" alone, forceLegacy selects the legacy GenericReflectionList mode
        /// even when the target version is new.
        /// </summary>
        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
        {
            if(IsCompatibilitySerializationMember(valueName))
            { // Variables as legacy List
                if (forceLegacy || IsCompatibilitySerializationVersion(info))
                    return GenericCollectionSerializationMode.GenericReflectionList;
            }
            return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
        }
        
        private bool IsCompatibilitySerialization(string valueName, IArchiveVersionInfo info)
        {
            return  IsCompatibilitySerializationMember(valueName) && IsCompatibilitySerializationVersion(info);
        }
        
        private bool IsCompatibilitySerializationMember(string valueName)
        {
            return valueName == "SignVariables";
        }
        
        private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
        {
            return info != null && ((Version)info.GetTargetVersion(this)) < (new Version(3, 5, 1, 0));
        }
        
        #region ISymbolConfigSignature Members

        public string SignatureName
        {
            get
            {
                return _stName;
            }
        }
        public string LibraryId
        {
            get
            {
                return _stLibId;
            }
            internal set
            {
                _stLibId = value;
            }
        }
        internal int LibraryIdIndex
        {
            get { return _iLibIdIndex; }
            set { _iLibIdIndex = value; }
        }
        /// <summary>
        /// Alias for SignatureName.
        /// </summary>
        public string Name
        {
            get
            {
                return SignatureName;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers change this signature.
        /// </summary>
        public IList<ISymbolConfigVariable> Variables
        {
            get
            {
                return _variables;
            }
        }

        /// <summary>
        /// Only builds the variable; the caller must add it to Variables for it to belong to this
        /// signature.
        /// </summary>
        public ISymbolConfigVariable CreateVariable(string stName, string stType, SymbolAccess access, SymbolAccess maxAccess, PELTELOR.ElreVia.Core.LanguageModel.Operator varType)
        {
            return new SymbolVariable(stName, stType, access, maxAccess, varType);
        }

        public Guid SignatureGuid
        {
            get
            {
                return _gdSignature;
            }
        }

        #endregion
    }
}
