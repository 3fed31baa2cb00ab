/*
 * Decides whether a variable is hidden from a given part of the UI. The language model manager
 * decides when it supports the check; otherwise the hide attribute is used.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.SFCObject
{
    static internal class VisibilityUtil
    {

        internal static bool IsHiddenVariable(IVariable var, GUIHidingFlags flags)
        {
            ILanguageModelManager15 languageModelMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager15;
            if (languageModelMgr != null)
            {
                return languageModelMgr.IsHiddenVariable(var, flags);
            }
            // In the fallback, a null variable counts as hidden and the flags are ignored, so a
            // hide attribute hides the variable everywhere.
            if (var == null)
            {
                return true;
            }
            return var.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE);
        }
    }
}
