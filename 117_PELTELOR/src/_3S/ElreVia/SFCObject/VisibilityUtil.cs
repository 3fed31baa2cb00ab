using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.LanguageModel;

namespace _3S.ElreVia.SFCObject
{
    static internal class VisibilityUtil
    {

        /// <summary>
        /// Delegates to the language model when it implements ILanguageModelManager15. Otherwise a
        /// null variable counts as hidden, and the hide attribute decides for any other variable.
        /// </summary>
        internal static bool IsHiddenVariable(IVariable var, GUIHidingFlags flags)
        {
            ILanguageModelManager15 languageModelMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager15;
            if (languageModelMgr != null)
            {
                return languageModelMgr.IsHiddenVariable(var, flags);
            }
            if (var == null)
            {
                return true;
            }
            return var.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE);
        }
    }
}
