/*
 * Extends SymbolTypeItem with three integers taken from a PropertyInformation: an area code and
 * the getter and setter offsets. When CompilerVersions.GE_V34_1 is true, it reports a different
 * variable type name. Also in that case, after the base class has written its own initialization,
 * it assigns the three values into the variable's _info component. The obsolete text generator and
 * the language-model generator emit the same three assignments in the same order.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;

namespace PELTELOR.ElreVia.DataSourceObject
{
    [TypeGuid("{3ED34E0C-32AC-4ded-9AAA-A5B5BF8E0206}")]
    [StorageVersion("3.4.1.0")]
    public class PropertySymbolTypeItem : SymbolTypeItem
    {
        #region Properties

        /// <summary>
        /// All three fields start at -1. That value remains when the parameterless constructor is
        /// used, and all three carry DuplicationMethod.Reset for duplication.
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Reset)]
        [DefaultSerialization("CodeArea")]
        int _iAreaCode = -1;

        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Reset)]
        [DefaultSerialization("SetterOffset")]
        int _iOffsetSetter = -1;

        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Reset)]
        [DefaultSerialization("GetterOffset")]
        int _iOffsetGetter = -1;

        #endregion

        #region Constructors

        public PropertySymbolTypeItem()
        {
        }

        public PropertySymbolTypeItem(PropertyInformation propertyInformation)
        {
            // Rejects null up front, then copies the three values as they are, with no range
            // check.
            if (propertyInformation == null)
                throw new ArgumentNullException("propertyInformation");

            _iAreaCode = propertyInformation.AreaCode;
            _iOffsetGetter = propertyInformation.OffsetGetter;
            _iOffsetSetter = propertyInformation.OffsetSetter;
        }

        #endregion

        #region Inherited SymbolTypeItem

        protected override string GetVariableType()
        {
            if (CompilerVersions.GE_V34_1)
                return "Data_Server.SymbolicVarsBase.TypeDesc_Property_Remote";

            // Until that version flag is set, the base type name is used unchanged.
            return base.GetVariableType();
        }

        /// <summary>
        ///  Do not use ! Use FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp, string dataSourceName) instead
        /// </summary>
        [Obsolete("Textual language model is no longer up to date. Use FillInitCode instead")]
        public override void AddInitcode(StringBuilder sb, IScope scope, string stDataSourceName)
        {
            // The base initialization is written first, so the three _info lines come after it.
            base.AddInitcode(sb, scope, stDataSourceName);

            if (CompilerVersions.GE_V34_1)
            {
                sb.AppendLine(string.Format("\t{0}._info.AreaCode := {1};", VariableName, _iAreaCode));
                // Offsets are written in hex with the 16# prefix, so 255 becomes 16#FF and an
                // unset -1 becomes 16#FFFFFFFF. AreaCode is written in decimal and prints as -1.
                sb.AppendLine(string.Format("\t{0}._info.OffsetGet := 16#{1:X};", VariableName, _iOffsetGetter));
                sb.AppendLine(string.Format("\t{0}._info.OffsetSet := 16#{1:X};", VariableName, _iOffsetSetter));
            }
        }

        internal override void FillInitCode(ISequenceStatement2 result, LanguageModelHelper lmHelp, string dataSourceName)
        {
            base.FillInitCode(result, lmHelp, dataSourceName);

            if (!CompilerVersions.GE_V34_1)
                return;

            // A single component access expression on _info is built and reused as the target of
            // all three assignments.
            IExpression compoAccess = lmHelp.CreateCompoAccess(lmHelp.CreateVarExpr(VariableName), "_info");
            result.AddStatement(lmHelp.CreateAssignToCompo(compoAccess, "AreaCode", lmHelp.LIT(_iAreaCode)));
            result.AddStatement(lmHelp.CreateAssignToCompo(compoAccess, "OffsetGet", lmHelp.LIT(_iOffsetGetter)));
            result.AddStatement(lmHelp.CreateAssignToCompo(compoAccess, "OffsetSet", lmHelp.LIT(_iOffsetSetter)));
        }

        #endregion
    }
}
