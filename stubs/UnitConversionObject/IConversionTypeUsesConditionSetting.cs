// Part of the stand-in for the platform: a kind of unit conversion that gives whole method bodies by a condition (switchable).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeUsesConditionSetting
    {
        string GetConversionMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages, out List<string> lstConditionVariableForAssignment);

        string GetRevertMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages);

        string GetOldConditionValueOfSelection(Control control);

        List<string> GetConditionValue();

        void UpdateConditionValue(List<string> lstUpdatedValues);
    }
}
