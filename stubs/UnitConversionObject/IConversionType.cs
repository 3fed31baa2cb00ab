// Part of the stand-in for the platform: the kinds of a unit conversion (factor, offset, ...; part
// 049) and what they can do: give ST code, name error positions, use a condition, replace their
// settings, take standard commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionType : IGenericObject
    {
        Control CreateControl(IConversionTypeControlHost Hosteditor);

        string Name { get; }

        Icon SmallIcon { get; }

        /// <summary>A short text of the settings, shown in the conversion table.</summary>
        string TypeSettingsInfo();

        void Load(Control control, int nProjectHandle, Guid gdOwningObject, IUnitConversionBase conversion);

        void Save(Control control);

        void Update(Control control, IConversionType typeValues);
    }

    public interface IConversionTypeGeneratesSTCode
    {
        string GetConversionExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message, out List<string> lstVariableForAssignment);

        string GetRevertExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message);
    }

    public interface IConversionTypeUsesErrorPosition
    {
        string GetPositionText(int iPosition);

        string GetContentString(int iPosition, int nLength, bool bWord);

        void Select(Control control, int iPosition);

        int GetSelection(Control control);
    }

    public interface IConversionTypeUsesConditionSetting
    {
        string GetConversionMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages, out List<string> lstConditionVariableForAssignment);

        string GetRevertMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages);

        string GetOldConditionValueOfSelection(Control control);

        List<string> GetConditionValue();

        void UpdateConditionValue(List<string> lstUpdatedValues);
    }

    /// <summary>A kind whose settings can be read and replaced as a list of values.</summary>
    public interface IConversionTypeReplacer
    {
        List<string> GetTypeSetting();

        void UpdateTypeSetting(List<string> lstUpdatedValues);
    }

    /// <summary>A kind that takes the settings of the older (V2) conversions.</summary>
    public interface IImportV2TypeSettings
    {
    }

    public interface IConversionTypeStandardCommand
    {
        bool CanExecuteStandardCommand(Guid commandGuid, Control control);

        void ExecuteEditDelete(Control control);

        void ExecuteCopyToClipboard(Control control);

        void ExecuteCutToClipboard(Control control);

        void ExecutePasteFromClipboard(Control control);
    }

    /// <summary>Creates a kind of conversion; the editor offers each loaded factory, ordered by Index.</summary>
    public interface IConversionTypeFactory
    {
        int Index { get; }

        string Name { get; }

        Icon SmallIcon { get; }

        IConversionType CreateConversionType();
    }

    /// <summary>The editor that hosts a kind's control; the control's changes go through its undo manager.</summary>
    public interface IConversionTypeControlHost
    {
        void ExecuteUndoAction(IUndoableAction action);

        void ExecuteCompoundUndoAction(IUndoableAction[] actions);
    }

    /// <summary>An entry of a switchable conversion: the conversion it refers to and the value that selects it.</summary>
    public interface ISwitchableTypeEntry : IGenericObject
    {
        int EntryId { get; set; }

        string RefConversionName { get; set; }

        string SwitchConditionValue { get; set; }
    }

    /// <summary>A position in a unit conversion object: the conversion id, a type or condition flag and the kind's entry.</summary>
    public interface IUnitConversionSourcePosition
    {
        long SetConversionTypePos(int ConversionId, int TypeInfo);

        long SetConditionSettingPos(int ConversionId, int ConditionInfo);

        long Position { get; set; }

        int ConversionId { get; set; }

        int InfoEntry { get; set; }

        bool ConversionType { get; set; }

        bool ConditionSetting { get; set; }
    }
}
