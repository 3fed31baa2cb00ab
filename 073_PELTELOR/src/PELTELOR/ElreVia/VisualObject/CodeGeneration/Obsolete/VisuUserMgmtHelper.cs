/*
 * Produces the language model XML for a user-management function block. The block declares two
 * arrays sized by the group count and marks its locals no_copy. Its FB_Init method fills one array
 * slot per group, registers the global user-management instance and calls its Initialize for a
 * local or remote setup. GUIDs come from the GenericFbDescription, which this call also renames
 * and may extend, and the finished block is serialised to a string.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    using System;
    using System.IO;
    using System.Xml;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// Creates the behaviour to do online change for user management.
    /// It only generates the pou which will be inserted into the apps array.
    /// </summary>
    internal class VisuUserMgmtHelper
    {
        /// <summary>
        /// Creates the behaviour for user management as a function block which will later be inserted into the apps array.
        /// </summary>
        /// <param name="fbDesc">The fb description.</param>
        /// <param name="stPouName">Name of the pou (with extensions!).</param>
        /// <param name="iCountGroups">count of groups.</param>
        /// <param name="Groups">user groups.</param>
        /// <returns>the language model xml snippet.</returns>
        public static String GenerateLanguageModelSnippet(GenericFbDescription fbDesc, String stPouName, Int32 iCountGroups, IVisuGroupList Groups, Boolean bLocalUserMgmt, String stRemotePath, Boolean bIsVisualizationUsedInInternalMode)
        {
            // The description is renamed too, and AdaptFbToDescription later copies this name onto
            // the block.
            fbDesc.FbName = stPouName;
            FbHelper fb = new FbHelper(stPouName, true);
            // Bounds run to iCountGroups - 1, so 3 groups give ARRAY[0..2]. Both arrays share that
            // size, so index i addresses the same group in each.
            fb.Declaration.AddVariable(Operator.None, String.Format("ARRAY[0..{0}] OF VisuUserManagement.VUM_UserGroup", (iCountGroups - 1)), "UserGroups");
            fb.Declaration.AddVariable(Operator.None, String.Format("ARRAY[0..{0}] OF DWORD", (iCountGroups - 1)), "UserGroupsTextIds");

            // Every local declared above gets the no-copy attribute.
            foreach (VarInfo info in fb.Declaration.GetLocalVars())
            {
                info.AddAttribute(CompileAttributes.ATTRIBUTE_NO_COPY);
            }

            MethodHelper method = new MethodHelper("FB_Init", "BOOL");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInitRetains");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInCopyCode");

            StatementList stats = new StatementList();
            // Initialize the usergroups
            String stGroupInit = String.Empty;
            // Array index of the next group. It follows the enumeration order of Groups, while the
            // bounds come from iCountGroups, so the two need to agree.
            Int32 i = 0;
            Int32 logOffTime = 0;

            foreach (IVisuGroup group in Groups)
            {
                // The cases differ only in the unit of the TIME literal: H, S, M or D.
                switch (group.LogOffTimeUnit)
                {
                    case TimeUnit.Hour:
                        // For example, index 0, Id 5, name Admin and 10 minutes yield lines such
                        // as UserGroups[0].dwID := 5; and UserGroups[0].tAutoLogout := T#10M;. The
                        // name is wrapped in double quotes, and the flag line stays empty when
                        // RightToChangeUser is false.
                        stGroupInit = String.Format("UserGroups[{0}].dwID := {1};\r\nUserGroups[{0}].wstGroupName := {2};\r\nUserGroups[{0}].xAutoLogout := {3};\r\nUserGroups[{0}].tAutoLogout := T#{4}H;\r\nUserGroups[{0}].dwFlags := 0;\r\n{5}\r\nUserGroupsTextIds[{0}] := {6};", i, group.Id, "\"" + group.Name + "\"", group.AutoLogOff, group.LogOffTimeValue, group.RightToChangeUser ? String.Format("UserGroups[{0}].dwFlags := UserGroups[{0}].dwFlags OR VisuUserManagement.VUM_GVL_Constant.USERGROUPFLAG_RIGHT_TO_CHANGE_USER;", i) : String.Empty, group.GroupNameIndex);
                        break;
                    case TimeUnit.Seconds:
                        stGroupInit = String.Format("UserGroups[{0}].dwID := {1};\r\nUserGroups[{0}].wstGroupName := {2};\r\nUserGroups[{0}].xAutoLogout := {3};\r\nUserGroups[{0}].tAutoLogout := T#{4}S;\r\nUserGroups[{0}].dwFlags := 0;\r\n{5}\r\nUserGroupsTextIds[{0}] := {6};", i, group.Id, "\"" + group.Name + "\"", group.AutoLogOff, group.LogOffTimeValue, group.RightToChangeUser ? String.Format("UserGroups[{0}].dwFlags := UserGroups[{0}].dwFlags OR VisuUserManagement.VUM_GVL_Constant.USERGROUPFLAG_RIGHT_TO_CHANGE_USER;", i) : String.Empty, group.GroupNameIndex);
                        break;
                    case TimeUnit.Minutes:
                        stGroupInit = String.Format("UserGroups[{0}].dwID := {1};\r\nUserGroups[{0}].wstGroupName := {2};\r\nUserGroups[{0}].xAutoLogout := {3};\r\nUserGroups[{0}].tAutoLogout := T#{4}M;\r\nUserGroups[{0}].dwFlags := 0;\r\n{5}\r\nUserGroupsTextIds[{0}] := {6};", i, group.Id, "\"" + group.Name + "\"", group.AutoLogOff, group.LogOffTimeValue, group.RightToChangeUser ? String.Format("UserGroups[{0}].dwFlags := UserGroups[{0}].dwFlags OR VisuUserManagement.VUM_GVL_Constant.USERGROUPFLAG_RIGHT_TO_CHANGE_USER;", i) : String.Empty, group.GroupNameIndex);
                        break;
                    case TimeUnit.Day:
                        stGroupInit = String.Format("UserGroups[{0}].dwID := {1};\r\nUserGroups[{0}].wstGroupName := {2};\r\nUserGroups[{0}].xAutoLogout := {3};\r\nUserGroups[{0}].tAutoLogout := T#{4}D;\r\nUserGroups[{0}].dwFlags := 0;\r\n{5}\r\nUserGroupsTextIds[{0}] := {6};", i, group.Id, "\"" + group.Name + "\"", group.AutoLogOff, group.LogOffTimeValue, group.RightToChangeUser ? String.Format("UserGroups[{0}].dwFlags := UserGroups[{0}].dwFlags OR VisuUserManagement.VUM_GVL_Constant.USERGROUPFLAG_RIGHT_TO_CHANGE_USER;", i) : String.Empty, group.GroupNameIndex);
                        break;
                }
                stats.AddStatement(stGroupInit);

                i++;
            }

            // The cyclic-call hook is assigned only outside internal mode.
            if (!bIsVisualizationUsedInInternalMode)
            {
                stats.AddStatement("VisuElems.g_itfUserMgmtCyclicCall := g_VisuUserMgmtCyclicCall;");
            }
            // The global reference is set to the instance before Initialize is called on it.
            stats.AddStatement("VisuUserManagement.VUM_GVL.g_VisuUserMgmt := g_VisuUserMgmt_Inst;");
            // Remote mode passes stRemotePath, in single quotes, as the first argument. For
            // example, path P with 3 groups gives g_VisuUserMgmt_Inst.Initialize('P',
            // ADR(UserGroups), ADR(UserGroupsTextIds), 3);
            if (bLocalUserMgmt)
            {
                stGroupInit = String.Format("g_VisuUserMgmt_Inst.Initialize(ADR(UserGroups), ADR(UserGroupsTextIds), {0});", iCountGroups);
            }
            else
            {
                stGroupInit = String.Format("g_VisuUserMgmt_Inst.Initialize('{0}', ADR(UserGroups), ADR(UserGroupsTextIds), {1});", stRemotePath, iCountGroups);
            }
            stats.AddStatement(stGroupInit);

            method.Statements = stats;

            fb.AddMethod(method);
            // Runs after FB_Init is added, so that method also takes its GUID from fbDesc or has
            // it recorded there.
            GenericFbGenerator.AdaptFbToDescription(fb, fbDesc);

            StringWriter sw = new StringWriter();
            XmlWriter writer = null;
            // The writer is closed in finally, which flushes its output into sw before the text is
            // read.
            try
            {
                writer = new XmlTextWriter(sw);
                LanguageModelGenerator gen = new LanguageModelGenerator(writer);
                fb.Generate(gen);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return sw.ToString();
        }
    }
}
