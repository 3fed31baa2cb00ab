using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Debug = System.Diagnostics.Debug;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem.Table.Exceptions;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Table model for a variable of a user-defined type. It always has one row, with one column
    /// per member of the type followed by the members of each base type.
    /// </summary>
    internal sealed class UserDefTableDataProvider : AbstractTableDataProvider
    {

        #region Members

        private IUserdefType _type;

        #endregion Members.

        #region Internals

        private List<ISignature> _signaturesUserDefType;

        #endregion Internals.


        #region Implementation of AbstractTableDataProvider

        public override void SetType(IType type)
        {
            // This is only checked in debug builds; in release, any other type leaves _type null.
            Debug.Assert(type is IUserdefType, "No IUserdefType passed");
            _type = type as IUserdefType;
        }

        public override int GetFirstRowIndex()
        {
            return 0;
        }

        public override int GetFirstColumnIndex()
        {
            return 0;
        }

        /// <summary>
        /// The signature list is rebuilt on every call, so this throws
        /// UnknownUserDefinedTypeException when the type or a base type cannot be found. Example: 3
        /// own members over a base with 2 give 5 columns.
        /// </summary>
        public override int GetColumnCount()
        {
            int iColumnCount = 0;
            DetermineSignaturesUserDefType();
            foreach (ISignature signature in _signaturesUserDefType)
            {
                // Check for null, since There is a table entry aut_0, for scalar user defined types. 
                // aut_0 is alway null.
                if (signature.All != null)
                {
                    // Note: Columns of structure can never be more than one! 
                    // Therefore we check for Union and Struct....
                    if (signature.GetFlag(SignatureFlag.Union))
                    {
                        // A union shows as a single column; whatever was summed for earlier
                        // signatures is dropped.
                        iColumnCount = 1;
                        break;
                    }
                    iColumnCount += signature.All.Length;
                }
            }
            return iColumnCount;
        }

        public override int GetRowCount()
        {
            return 1;
        }

        /// <summary>
        /// For variable "v" and a column on member "p" of pointer type, this returns "v.p^", or
        /// ".p^" when not fully qualified. For a union or an unfound column, only the variable name
        /// part is returned.
        /// </summary>
        public override string GetColumnName(int iColumnIndex, bool bFullyQualified)
        {
            StringBuilder sb = new StringBuilder();

            if (bFullyQualified)
            {
                sb.Append(GetVariableName());
            }
            DetermineSignaturesUserDefType();
            ISignature signatureUsr = null;
            int index = -1; // index of signature
            // here if Flags == Struct or == 0 (base extended)
            if (FindSignatureAndIndex(0, iColumnIndex, out signatureUsr, out index)
                && !signatureUsr.GetFlag(SignatureFlag.Union))
            {
                sb.Append(".");
                if (signatureUsr.All != null)
                {
                    // A negative column index passes FindSignatureAndIndex and ends up here as
                    // "???".
                    if (index >= 0 && index < signatureUsr.All.Length)
                    {
                        sb.Append(signatureUsr.All[index].OrgName);
                        if (signatureUsr.All[index].Type.Class == TypeClass.Pointer)
                        {
                            sb.Append("^");
                        }
                    }
                    else
                    {
                        sb.Append("???");
                    }
                }
            }

            return sb.ToString();
        }

        public override TypeClass GetColumnType(int iColumnIndex)
        {
            DetermineSignaturesUserDefType();
            ISignature signatureUsr = null;
            int index = -1; // index of signature
            // A negative column index is reported as found and then throws
            // IndexOutOfRangeException when All is indexed.
            if (FindSignatureAndIndex(0, iColumnIndex, out signatureUsr, out index))
            {
                return signatureUsr.All[index].Type.Class;
            }
            return TypeClass.None;
        }

        public override bool HasBaseType()
        {
            return false;
        }

        #endregion Implementation.


        #region Hidden methods

        /// <summary>
        /// Collects the signatures of the user defined type and of all its base types.
        /// </summary>
        private void DetermineSignaturesUserDefType()
        {
            Debug.Assert(null != VisualizationContext, "SetVisualizationContext must be called before using GetSignatureUserDefType");
            // Replaced on every call, so each public query reads the language model again.
            _signaturesUserDefType = new List<ISignature>();
            String stSearchedType = String.Empty;
            IUserdefType2 tUsrDefTypeExt = _type as IUserdefType2;
            if (tUsrDefTypeExt != null)
            {
                // get the type..
                stSearchedType = tUsrDefTypeExt.NameExpression.ToString();
            }
            // This is null when the manager lacks ILanguageModelManager9. The lookup then uses the
            // older overload with the language model context guid instead of the application guid.
            ILanguageModelManager9 lmm9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            DetermineSignaturesUserDefType(stSearchedType, lmm9);

        }

        /// <summary>
        /// Adds the signature of the searched type and continues with its base type.
        /// </summary>
        /// <param name="stSearchedType">name of the type to search</param>
        /// <param name="lmm9">extended language model manager, may be null</param>
        private void DetermineSignaturesUserDefType(
            String stSearchedType,
            ILanguageModelManager9 lmm9)
        {
            ISignature[] signatures = null;

            if (null == lmm9)
            {
                signatures =
                                    SystemInstances.LanguageModelMgr.FindSignaturesByName(
                                                                                VisualizationContext.VisualizationProjectHandle,
                                                                                VisualizationContext.LanguageModelContextGuid,
                                                                                stSearchedType);
            }
            else
            {
                signatures =
                    lmm9.FindSignaturesByName(
                    VisualizationContext.VisualizationProjectHandle,
                    VisualizationContext.ApplicationGuid,
                    Guid.Empty, stSearchedType);
            }
            if (signatures != null && signatures.Length > 0)
            {
                // Only the first match is used. The list holds the type itself, then its base,
                // then the base's base; FindSignatureAndIndex relies on this column order.
                _signaturesUserDefType.Add(signatures[0]);
                ISignature2 u = signatures[0] as ISignature2; // base type?
                if (null != u && null != u.BaseExpression)
                {
                    DetermineSignaturesUserDefType(u.BaseExpression.ToString(), lmm9);
                }
            }
            else
            {
                // Also thrown for a base type that cannot be found, which aborts the whole
                // collection.
                throw new UnknownUserDefinedTypeException(stSearchedType);
            }
        }


        /// <summary>
        /// Finds the signature holding the given column and the index of the column within it.
        /// </summary>
        /// <param name="iSignatureIndex"> index of signature</param>
        /// <param name="iColumnIndex">column index relative to the signature</param>
        /// <param name="signature">the signature found</param>
        /// <param name="iIndex">index of the column within the signature found</param>
        /// <returns>true if a signature was found</returns>
        private bool FindSignatureAndIndex(
            int iSignatureIndex,
            int iColumnIndex, out ISignature signature, out int iIndex)
        {
            // Walks the chain, subtracting each signature's member count. Example with 3 and 2
            // members: column 4 becomes index 1 in the base, and column 5 runs past the end and
            // returns false.
            signature = null;
            iIndex = -1;
            ISignature signatureCurrent = null;
            if (iSignatureIndex < _signaturesUserDefType.Count)
            {
                signatureCurrent = _signaturesUserDefType[iSignatureIndex];
            }
            if (null != signatureCurrent)
            {
                int iMemberCount = (signatureCurrent.All != null) ? signatureCurrent.All.Length : 0;
                if (iColumnIndex < iMemberCount) // belongs to current?
                {
                    signature = signatureCurrent;
                    iIndex = iColumnIndex;
                    return true;

                }
                else // is in base type!
                {
                    iColumnIndex -= iMemberCount;
                    ++iSignatureIndex;
                    return FindSignatureAndIndex(iSignatureIndex, iColumnIndex, out signature, out iIndex);

                }
            }
            return false;
        }

       

        #endregion
    }
}
