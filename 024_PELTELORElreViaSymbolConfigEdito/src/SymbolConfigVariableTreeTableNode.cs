/*
 * Models one variable of a POU in the symbol configuration tree and merges two sources for it. The
 * compiler signature supplies existence, maximal access, type, attribute export and comment; the
 * configuration object supplies the access currently chosen. An update calls PrepareForUpdate for
 * one source, then UpdateSig for each variable that source still contains, then AfterSigUpdate,
 * which recomputes check state, color and type details. The chosen access lives in CurrentValue.
 * Check box changes and SetAccessState apply a new access through SetAccessStateReplay, and
 * WriteToIfConfigured writes every non-hidden variable out to a signature.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.SymbolConfigObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    internal class SymbolConfigVariableTreeTableNode : AbstractSymbolConfigLeafTreeTableNode
    {
        internal string TypeId { get; private set; }
        internal string FullQualifiedBaseType { get; private set; }
        internal Operator _variableType;
        internal string _stComment;
        internal bool TypeHasDetails { get; private set; }

        /// <summary>
        /// The access chosen in the configuration. Hide means the variable is not exported; any
        /// other value makes the node checked.
        /// </summary>
        internal SymbolAccess CurrentValue = SymbolAccess.Hide;

        /// <summary>
        /// Each source value has an Old copy filled by PrepareForUpdate, and UpdateSig compares
        /// against that copy to report a change. A null value means the source has not reported
        /// this variable since the last PrepareForUpdate.
        /// </summary>
        internal SymbolAccess? FromCompiler = null;
        internal SymbolAccess? FromCompilerOld = null;

        internal SymbolAccess? MaximalAccess = null;
        internal SymbolAccess? MaximalAccessOld = null;

        internal SymbolAccess? FromObject = null;
        internal SymbolAccess? FromObjectOld = null;

        internal bool ExportedViaAttribute = false;
        internal bool ExportedViaAttributeOld = false;
        /// <summary>
        /// Meaningful only while ExportedViaAttribute is true; otherwise UpdateSig resets it to
        /// Hide.
        /// </summary>
        internal SymbolAccess AttributeAccess = SymbolAccess.Hide;
        internal SymbolAccess AttributeAccessOld = SymbolAccess.Hide;
        internal readonly bool _bFromLibrary;

        internal SymbolConfigVariableTreeTableNode(SymbolConfigPouTreeTableNode parent, string stName) : base(parent, stName)
        {
            // True when the parent POU signature has a library id. IsVisible uses it to choose
            // which model filter applies.
            this._bFromLibrary = parent.Signature.LibraryId != null;
            this.TypeId = null;
            this.TypeHasDetails = false;
        }

        #region ITreeTableViewNode
        public override bool IsEditable(int nColumnIndex)
        {
            // Only the desired rights column can be edited; the maximal and attribute columns are
            // for display only.
            return (nColumnIndex == (int)icolVariable.RightsDesired);
        }
        public override object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case (int)icolVariable.Name:
                    return new SymbolConfigSymbolData(this);
                case (int)icolVariable.RightsDesired:
                    // With a known maximal access the value is editable and steps within that
                    // maximum; without one it is read-only.
                    if (this.MaximalAccess.HasValue)
                        return new SymbolAccessRightsData(this.CurrentValue, this.MaximalAccess.Value);
                    else
                        return new SymbolAccessRightsData(this.CurrentValue);
                case (int)icolVariable.RightsMaximal:
                    if (this.MaximalAccess.HasValue)
                        return new SymbolAccessRightsData(this.MaximalAccess.Value);
                    else
                        return "";
                case (int)icolVariable.RightsAttribute:
                    if (this.ExportedViaAttribute)
                        return new SymbolAccessRightsData(this.AttributeAccess);
                    else
                        return "";
                case (int)icolVariable.TypeName:
                    return this.TypeId ?? "";
                case (int)icolVariable.TypeInfo:
                    if (this.TypeHasDetails)
                        return this;
                    else
                        return "";
                case (int)icolVariable.Comment:
                    return this._stComment ?? "";
                default:
                    return "";
            }
        }
        public override void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex == (int)icolVariable.RightsDesired)
            {
                // Edits are dropped when the editor has no object to modify. Otherwise they go
                // through the undo-recording path in SetAccessStateOriginal.
                if (base.Model._symbolConfigEditor.GetObjectToModify() == null)
                    return;
                this.SetAccessStateOriginal((SymbolAccessRightsData)value);
            }
        }
        #endregion

        public override bool IsVisible
        {
            get
            {
                // Checked and red nodes are always shown. Every other node follows the model flag
                // for attribute exports, then the one for library variables, then the one for
                // project variables, in that order of precedence.
                if (this.CheckState == CheckState.Checked)
                    return true;
                if (this.Color == Color.Red)
                    return true;

                if (this.ExportedViaAttribute)
                    return base.Model.ShowAttributeExported;
                else if (this._bFromLibrary)
                    return base.Model.ShowUnusedFromLibs;
                else
                    return base.Model.ShowUnusedFromProject;
            }
        }

        internal bool UpdateSig(SignatureType sigType, ISymbolConfigVariable variable)
        {
            // Must follow PrepareForUpdate of the same type, because changes are found by
            // comparing with the Old fields that call fills. Returns whether anything differed and
            // raises NodeChanged once if so. Check state and color are left to AfterSigUpdate.
            bool bChanged = false;
            switch (sigType)
            {
                case SignatureType.FromCompiler:
                    // Comparing nullable values means a variable the compiler did not report last
                    // time, with an Old value of null, always counts as changed.
                    if (this.FromCompilerOld != variable.Access)
                        bChanged = true;
                    this.FromCompiler = variable.Access;
                    if (this.MaximalAccessOld != variable.MaximalAccess)
                        bChanged = true;
                    this.MaximalAccess = variable.MaximalAccess;
                    // PrepareForUpdate does not reset type or variable kind, so these are compared
                    // with the current values.
                    if (this.TypeId != variable.Type)
                    {
                        bChanged = true;
                        this.TypeId = variable.Type;
                    }
                    if (this._variableType != variable.VariableType)
                    {
                        bChanged = true;
                        this._variableType = variable.VariableType;
                    }

                    ISymbolConfigVariable2 myVar2 = variable as ISymbolConfigVariable2;
                    // Attribute export, comment and base type are read only through
                    // ISymbolConfigVariable2. A plain ISymbolConfigVariable clears the attribute
                    // export and leaves the comment and base type as they were.
                    if (myVar2 != null && myVar2.ExportedViaAttribute)
                    {
                        if (this.ExportedViaAttributeOld == false ||
                            this.AttributeAccessOld != myVar2.AttributeAccess)
                            bChanged = true;
                        this.ExportedViaAttribute = true;
                        this.AttributeAccess = myVar2.AttributeAccess;
                    }
                    else
                    {
                        if (this.ExportedViaAttributeOld)
                            bChanged = true;
                        this.ExportedViaAttribute = false;
                        this.AttributeAccess = SymbolAccess.Hide;
                    }

                    // The comparison uses the filtered comment, so differences that FilterComments
                    // removes do not count as changes.
                    if (myVar2 != null && Common.FilterComments(myVar2.Comment ?? "") != this._stComment)
                    {
                        bChanged = true;
                        this._stComment = Common.FilterComments(myVar2.Comment ?? "");
                    }
                    if (myVar2 != null && myVar2.FullQualifiedBaseType != this.FullQualifiedBaseType)
                    {
                        this.FullQualifiedBaseType = myVar2.FullQualifiedBaseType;
                        bChanged = true;
                    }

                    break;
                case SignatureType.FromObject:
                    if (this.FromObjectOld != variable.Access)
                        bChanged = true;
                    this.FromObject = variable.Access;
                    // PrepareForUpdate reset CurrentValue to Hide, so any non-Hide access from the
                    // object sets it again and reports a change.
                    if (this.CurrentValue != variable.Access)
                    {
                        bChanged = true;
                        this.CurrentValue = variable.Access;
                    }
                    // The object's type fills in only when the compiler gave none and never
                    // overrides a compiler type. TypeHasDetails stays false until AfterSigUpdate
                    // checks again.
                    if (this.TypeId == null &&
                        !string.IsNullOrEmpty(variable.Type))
                    {
                        bChanged = true;
                        this.TypeId = variable.Type;
                        this.TypeHasDetails = false;
                    }
                    if (this._variableType != variable.VariableType)
                    {
                        bChanged = true;
                        this._variableType = variable.VariableType;
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
            if (bChanged)
                this.RaiseNodeChanged();
            return bChanged;
        }

        internal bool AfterSigUpdate()
        {
            // Call after the UpdateSig passes. Returns true and raises NodeChanged when check
            // state, color or type details changed.
            CheckState oldState = this.CheckState;
            Color oldColor = this.Color;
            this.UpdateCheckStateAndColor();
            bool bOldTypeHasDetails = this.TypeHasDetails;

            // The type has details when the model finds a compiler type signature for TypeId and
            // the base type.
            this.TypeHasDetails = base.Model.GetTypeSignature(SignatureType.FromCompiler, this.TypeId, this.FullQualifiedBaseType) != null;

            // A variable the compiler knows about that is unchecked is marked as having hidden
            // children.
            this.HasHiddenExistingChildren = this.FromCompiler != null && this.CheckState == CheckState.Unchecked;

            if (oldState != this.CheckState ||
                bOldTypeHasDetails != this.TypeHasDetails ||
                oldColor != this.Color)
            {
                this.RaiseNodeChanged();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Checked exactly when CurrentValue is not Hide. The two red cases are tested first, then
        /// gray, then black. Example, with flags where ReadWrite covers Read and Write:
        /// CurrentValue ReadWrite against MaximalAccess Read gives ReadWrite &amp; Read = Read,
        /// which differs from ReadWrite, so the node turns red. Gray marks an attribute export that
        /// is not enabled.
        /// </summary>
        void UpdateCheckStateAndColor()
        {
            bool isEnabled = this.CurrentValue != SymbolAccess.Hide;
            if (isEnabled)
                this.CheckState = CheckState.Checked;
            else
                this.CheckState = CheckState.Unchecked;
            if (this.FromCompiler == null && isEnabled)
            {
                this.Color = Color.Red; //in Lib aber nicht vorhanden? also MUSS sei nicht sichtbar sein)
                return;
            }
            if (this.MaximalAccess != null && isEnabled && (this.CurrentValue & this.MaximalAccess.Value) != this.CurrentValue)
            {
                this.Color = Color.Red; //wir wollen mehr als vorhanden ist? also muss sei nicht sichtbar sein)
                return;
            }
            if (this.ExportedViaAttribute && !isEnabled)
            {
                this.Color = Color.Gray;
                return;
            }
            this.Color = Color.Black; //alles gl√ºck, sichtbar
        }
        internal void PrepareForUpdate(SignatureType type)
        {
            // Must precede UpdateSig of the same type. Each value is saved to its Old field and
            // then reset, so a variable the compiler no longer lists keeps FromCompiler null and
            // turns red in AfterSigUpdate if it is still enabled. For the compiler source,
            // AttributeAccess is reset to Error, not Hide.
            switch (type)
            {
                case SignatureType.FromCompiler:
                    this.FromCompilerOld = this.FromCompiler;
                    this.FromCompiler = null;
                    this.MaximalAccessOld = this.MaximalAccess;
                    this.MaximalAccess = null;
                    this.ExportedViaAttributeOld = this.ExportedViaAttribute;
                    this.ExportedViaAttribute = false;
                    this.AttributeAccessOld = this.AttributeAccess;
                    this.AttributeAccess = SymbolAccess.Error;
                    break;
                case SignatureType.FromObject:
                    this.FromObjectOld = this.FromObject;
                    this.FromObject = null;
                    this.CurrentValue = SymbolAccess.Hide;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        #region Callbacks
        internal override bool CheckBoxPresent
        {
            // Variable nodes always show an enabled check box.
            get { return true; }
        }
        internal override bool CheckBoxEnabled
        {
            get { return true; }
        }
        internal override System.Drawing.Icon Icon
        {
            get { return CommonIcons.SmallVarIcon; }
        }
        #endregion

        internal bool IsFromCompiler
        {
            get { return this.FromCompiler != null; }
        }
        internal override bool SetCheckStateRecursively(System.Windows.Forms.CheckState newState, ChildFirstUpdateSet notifiedParents, LList<SetCheckBoxBackup> oldStateBackup)
        {
            // Checking restores the object's access, else the maximal access, else the attribute
            // access, else ReadWrite; unchecking sets Hide. Returns false without recording
            // anything when neither the check state nor the access changes. Otherwise it logs old
            // and new access in oldStateBackup, applies the access and adds the parent to
            // notifiedParents.
            if (this.CheckState == newState)
                return false;
            SymbolAccess newAccess;
            if (newState == System.Windows.Forms.CheckState.Checked)
            {
                if (this.FromObject != null)
                    newAccess = this.FromObject.Value;
                else if (this.MaximalAccess != null)
                    newAccess = this.MaximalAccess.Value;
                else if (this.ExportedViaAttribute)
                    newAccess = this.AttributeAccess;
                else
                    newAccess = SymbolAccess.ReadWrite;
            }
            else
                newAccess = SymbolAccess.Hide;
            if (newAccess == this.CurrentValue)
                return false;
            oldStateBackup.Add(new SetCheckBoxBackup() { Node = this, OldAccess = this.CurrentValue, NewAccess = newAccess });
            this.SetAccessStateReplay(newAccess);
            notifiedParents.Add(this.InternalParent);
            return true;
        }
        internal void WriteToIfConfigured(IList<ISymbolConfigVariable> destList, ISymbolConfigSignature sig)
        {
            // Hidden variables are left out. Each other variable is created through sig with its
            // current access, and ReadWrite is used as the maximum when none is known.
            if (this.CurrentValue == SymbolAccess.Hide)
                return;
            ISymbolConfigVariable cloneVar = sig.CreateVariable(this.Name, this.TypeId, this.CurrentValue, this.MaximalAccess == null ? SymbolAccess.ReadWrite : this.MaximalAccess.Value, this._variableType);
            destList.Add(cloneVar);
        }
        internal void SetAccessState(SymbolAccess newAccess, LList<SetCheckBoxBackup> oldStateBackup)
        {
            // Like SetCheckStateRecursively, records old and new access before applying, but
            // without first checking that anything changes.
            oldStateBackup.Add(new SetCheckBoxBackup() { Node = this, OldAccess = this.CurrentValue, NewAccess = newAccess });
            SetAccessStateReplay(newAccess);
        }

        private void SetAccessStateOriginal(SymbolAccessRightsData symbolAccessRightsData)
        {
            // An unchanged access does nothing. Otherwise the change is wrapped in a
            // PerformSetAccessStateOperation, run through Redo and added to the model's undo
            // manager.
            if (this.CurrentValue == symbolAccessRightsData.Access)
                return;

            PerformSetAccessStateOperation op = new PerformSetAccessStateOperation(base.Model);
            op.PerformAndRecord(this, symbolAccessRightsData.Access);
            op.Redo();
            base.Model.UndoManager.AddAction(op);
        }

        internal void SetAccessStateReplay(SymbolAccess desiredAccessState)
        {
            // Sets the access without recording it, then recomputes check state and color and
            // raises NodeChanged.
            this.CurrentValue = desiredAccessState;
            UpdateCheckStateAndColor();
            RaiseNodeChanged();
        }
    }
}
