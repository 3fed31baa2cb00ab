/*
 * Gives the sequence editor's user-visible texts as static properties, each of which looks up an
 * entry by its own name through the engine's resource manager when read. The class is abstract and
 * holds only static members, so it is never instantiated, and its type serves only as the key that
 * picks this set of resources. Nothing is cached, so every read makes a fresh lookup and reflects
 * the resource manager's state at that moment.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// The texts of the sequence editor (MSEStrings.resx).
    /// </summary>
    abstract class MSEStrings
    {
        /// <summary>
        /// Every property funnels through here, so the resource set is chosen in one place:
        /// typeof(MSEStrings) names the set and id names the entry within it.
        /// SystemInstances.Engine must be set up before the first property is read, because the
        /// lookup goes through it.
        /// </summary>
        static string Get(string id)
        {
            return SystemInstances.Engine.ResourceManager.GetString(typeof(MSEStrings), id);
        }

        /// <summary>
        /// Each property passes a literal equal to its own name. The literal, not the property
        /// name, must match the resource entry, so renaming a property alone leaves the lookup
        /// unchanged, while editing the literal alone points it at a different entry.
        /// </summary>
        public static string Cell_Comment { get { return Get("Cell_Comment"); } }
        public static string Cmd_AddAfter { get { return Get("Cmd_AddAfter"); } }
        public static string Cmd_AddAfterClose { get { return Get("Cmd_AddAfterClose"); } }
        public static string Cmd_AddAfterClose_Desc { get { return Get("Cmd_AddAfterClose_Desc"); } }
        /// <summary>
        /// Entries are listed in ordinal order of their ids, which puts Cmd_AddAfter_Desc after
        /// Cmd_AddAfterClose_Desc. The order has no effect on lookup.
        /// </summary>
        public static string Cmd_AddAfter_Desc { get { return Get("Cmd_AddAfter_Desc"); } }
        public static string Cmd_AddComment { get { return Get("Cmd_AddComment"); } }
        public static string Cmd_AddComment_Desc { get { return Get("Cmd_AddComment_Desc"); } }
        public static string Cmd_AddComment_NewComment { get { return Get("Cmd_AddComment_NewComment"); } }
        public static string Cmd_Online_JumpToBrk { get { return Get("Cmd_Online_JumpToBrk"); } }
        public static string Cmd_Online_JumpToBrk_Desc { get { return Get("Cmd_Online_JumpToBrk_Desc"); } }
        public static string Cmd_Online_MoveBrk { get { return Get("Cmd_Online_MoveBrk"); } }
        public static string Cmd_Online_MoveBrk_Desc { get { return Get("Cmd_Online_MoveBrk_Desc"); } }
        public static string Cmd_Online_SetBrk { get { return Get("Cmd_Online_SetBrk"); } }
        public static string Cmd_Online_SetBrk_Desc { get { return Get("Cmd_Online_SetBrk_Desc"); } }
        public static string Cmd_SetJumpRef { get { return Get("Cmd_SetJumpRef"); } }
        public static string Cmd_SetJumpRef_Desc { get { return Get("Cmd_SetJumpRef_Desc"); } }
        public static string Cmd_SetRef { get { return Get("Cmd_SetRef"); } }
        public static string Cmd_SetRef_Desc { get { return Get("Cmd_SetRef_Desc"); } }
        public static string Cmd_ShowAllRef { get { return Get("Cmd_ShowAllRef"); } }
        public static string Cmd_ShowAllRef_Desc { get { return Get("Cmd_ShowAllRef_Desc"); } }
        public static string Err_Prs_UnexpectedInput_1 { get { return Get("Err_Prs_UnexpectedInput_1"); } }
        public static string Err_Prs_UnexpectedTok_2 { get { return Get("Err_Prs_UnexpectedTok_2"); } }
        public static string MI_IoMissing_Display { get { return Get("MI_IoMissing_Display"); } }
        public static string MSpec_Type_MSEList { get { return Get("MSpec_Type_MSEList"); } }
        public static string Msg_FontToBig { get { return Get("Msg_FontToBig"); } }
        public static string Msg_MSECat { get { return Get("Msg_MSECat"); } }
        public static string Msg_VSpaceToBig { get { return Get("Msg_VSpaceToBig"); } }
        public static string Msg_WidthToBig { get { return Get("Msg_WidthToBig"); } }
        public static string OptEd_Name { get { return Get("OptEd_Name"); } }
        public static string OptEd_Name_Desc { get { return Get("OptEd_Name_Desc"); } }
        public static string Prs_Prod_EnumValues_1 { get { return Get("Prs_Prod_EnumValues_1"); } }
        public static string Prs_Prod_FlagValues_1 { get { return Get("Prs_Prod_FlagValues_1"); } }
        public static string Prs_Prod_IntLit { get { return Get("Prs_Prod_IntLit"); } }
        public static string Prs_Prod_Keyword_1 { get { return Get("Prs_Prod_Keyword_1"); } }
        public static string Prs_Prod_Lit { get { return Get("Prs_Prod_Lit"); } }
        public static string Prs_Prod_Operator_1 { get { return Get("Prs_Prod_Operator_1"); } }
        public static string Prs_Prod_StringLit { get { return Get("Prs_Prod_StringLit"); } }
        public static string Prs_Prod_UntypedNumericLiteral { get { return Get("Prs_Prod_UntypedNumericLiteral"); } }
        public static string Prs_Prod_Val { get { return Get("Prs_Prod_Val"); } }
        public static string StdExt_DefIONotExist { get { return Get("StdExt_DefIONotExist"); } }
        public static string StdExt_DefMustBeDifferent { get { return Get("StdExt_DefMustBeDifferent"); } }
        public static string StdExt_DefMustBeSet { get { return Get("StdExt_DefMustBeSet"); } }
        public static string StdExt_DefParamNotExist { get { return Get("StdExt_DefParamNotExist"); } }
        public static string StdExt_DefRefNotExist { get { return Get("StdExt_DefRefNotExist"); } }
        public static string StdExt_OnlBrkNeedsOnlBrkAct { get { return Get("StdExt_OnlBrkNeedsOnlBrkAct"); } }
        public static string StdExt_RelatedMsg { get { return Get("StdExt_RelatedMsg"); } }
        public static string StdExt_VarNotFoundInFB_1 { get { return Get("StdExt_VarNotFoundInFB_1"); } }
        public static string SubEd_MSE_DisplayName { get { return Get("SubEd_MSE_DisplayName"); } }
        /// <summary>
        /// Like the others, this returns whatever text the lookup yields for its id, and any
        /// formatting of that text is left to the caller.
        /// </summary>
        public static string SubEd_Param_Err_InvVal_2 { get { return Get("SubEd_Param_Err_InvVal_2"); } }
    }
}
