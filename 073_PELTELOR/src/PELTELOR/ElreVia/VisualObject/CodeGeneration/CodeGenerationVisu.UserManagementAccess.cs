using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VisualElem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    #region CodeGenerationVisu class
    /// <summary>
    /// Code Generation
    /// </summary>
    internal partial class CodeGenerationVisu
    {
         /// <summary>
         /// Out bGenerateCode becomes true once any element has an Input or Visibility right. Out
         /// bForHotkeys is true only when bCreateForHotkeys is set and HotkeyGroupIdAndName is
         /// non-empty. When neither access rights nor a hotkey request apply, the language models
         /// of all three methods are removed and then the methods themselves.
         /// </summary>
         private void GenerateUserManagementAccess(out bool bGenerateCode, out bool bForHotkeys,   bool bCreateForHotkeys ,List<GroupIdAndName> HotkeyGroupIdAndName)
        {
            bGenerateCode = false;
            bool bGenerateCodeGroupiD = false;

            //Find the Current Visu frame
            IMetaObjectStub oCurrentVisuObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
            _context.VisualObject.MetaObject.ProjectHandle,
            _context.VisualObject.MetaObject.ObjectGuid);
            if (oCurrentVisuObject.ParentObjectGuid == Guid.Empty)
            {
                bGenerateCodeGroupiD = true;
            }

            // Input and visibility entries pair a group id with an element index. The two id lists
            // hold each group id once per access kind. ListofUsergroupIDfromGroupIdAndName mirrors
            // the ids already in ListofGroupIdAndName, so each group enters that table only once.
            List<UserGroupandElement> ListofUserGroupandElementInputAccess = new List<UserGroupandElement>();
            List<UserGroupandElement> ListofUserGroupandElementVisibilityAccess = new List<UserGroupandElement>();
            List<int> ListofUserGroupIdInputAccess = new List<int>();
            List<int> ListofUserGroupIdVisibilityAccess = new List<int>();
            List<GroupIdAndName> ListofGroupIdAndName = new List<GroupIdAndName>();
            List<int> ListofUsergroupIDfromGroupIdAndName = new List<int>();
            List<GroupIdAndOffset> ListofLossConnectionElements = new List<GroupIdAndOffset>();

            // Starts empty and is filled only by FillGroupIDAndOffsetList. The loops below read it
            // as a map from element to int index and skip any element it lacks.
            Hashtable _hashVisualElemBuild8 = new Hashtable();
            Hashtable _hashVisualElemToIndex = new Hashtable();
            int i = 0;

            foreach (FlatVisualElementEntry item in _context.AllElementsFlat)
            {
                // The index is the element's position in AllElementsFlat; for example, the third
                // element maps to 2. Hashtable.Add throws ArgumentException if the same element
                // object appears twice.
                _hashVisualElemToIndex.Add(item.Element, (System.Int32)(i++)); //Add rest of the elements to hashtable
            }

            IVisualElemList _oVisualElemListWithoutStaticElements = StaticElementOptimizer.GetElementListWithoutStaticElements(_context.VisualObject.VisualElemList, _context.VisualObject.MetaObject.ProjectHandle, _context.VisualObject.MetaObject.ObjectGuid);    //Ticket 28199 :generate all visu elements and not static elements

            // This is the only step here that writes into _hashVisualElemBuild8 and
            // ListofLossConnectionElements. Which elements get access code, and which
            // loss-connection cases are generated, both depend on what it records from the list
            // without static elements.
            FillGroupIDAndOffsetList(ListofLossConnectionElements, _hashVisualElemToIndex, _hashVisualElemBuild8, _oVisualElemListWithoutStaticElements);//ticket 27252

            bool isHasInputAccess = false;
            bool isHasVisibilityAccess = false;
            int iMaximumGroupNumber = 0;

            // Stays -1 unless some access-right entry names a group "None" in any letter case. It
            // becomes the default return value of GetLocalUsergroup.
            int iNoneGroupId = -1;

            bForHotkeys = false;

            //Get all the available groups
            if (bCreateForHotkeys)
            {
                // This assigns the reference, not a copy, so the groups found on elements and
                // added below are appended to the caller's HotkeyGroupIdAndName list.
                ListofGroupIdAndName = HotkeyGroupIdAndName;
                // list of group ID's from the array of grouID and Group name listof Usergroup Name.
                foreach (GroupIdAndName item in HotkeyGroupIdAndName)
                {
                    ListofUsergroupIDfromGroupIdAndName.Add(item.GroupId);
                }
                if (HotkeyGroupIdAndName.Count > 0)
                {
                    bForHotkeys = true;
                }
            }

            // Ids already given to groups are not handed out to unassigned group names.
            List<int> ListofUsedGroupIds = new List<int>(ListofUsergroupIDfromGroupIdAndName);
            // The first pass reserves, together with the hotkey ids, every explicit group id
            // (anything other than -1) on elements present in _hashVisualElemBuild8. This keeps
            // the numbering in the second pass from colliding with an id that appears later in
            // element order.
            foreach (FlatVisualElementEntry visualElemEntry in _context.AllElementsFlat)
            {
                IVisualElem14 visElem = visualElemEntry.Element as IVisualElem14;
                if (visElem != null && _hashVisualElemBuild8[visElem] != null && visElem.UserManagementAccessRights != null)
                {
                    foreach (IVisuAccessRightInfo item in visElem.UserManagementAccessRights)
                    {
                        if (item.GroupId != -1)
                        {
                            ListofUsedGroupIds.Add(item.GroupId);
                        }
                    }
                }
            }

            // The second pass walks the same elements in the same order, and each element's
            // entries in list order. That order decides the ids given to unnumbered groups and the
            // order of ListofGroupIdAndName.
            foreach (FlatVisualElementEntry visualElemEntry in _context.AllElementsFlat)
            {
               
                    if (visualElemEntry.Element is IVisualElem14)
                    {
                        IVisualElem14 visElem = visualElemEntry.Element as IVisualElem14;
                        ArrayList userMgmtList = new ArrayList();
                        object result = _hashVisualElemBuild8[visElem];
                        if (result != null)
                        {
                            int index = (int)result;
                            userMgmtList = visElem.UserManagementAccessRights;
                            if (userMgmtList != null)
                            {
                                foreach (IVisuAccessRightInfo item in userMgmtList)
                                {
                                    //list the presence of all user groups in the visualization
                                    if (item.GroupId == -1)
                                    {
                                        // A GroupId of -1 is resolved by name against the groups
                                        // collected so far, and the result is written back into
                                        // the element's own access-right entry. Names are compared
                                        // case-sensitively. An unknown name gets the next number
                                        // from iMaximumGroupNumber that no group uses, starting at 0. Example:
                                        // unassigned entries "Op", "Svc", "Op" on three elements
                                        // get 0, 1, 0, because the first "Op" is already in
                                        // ListofGroupIdAndName when the third is checked.
                                        bool _isDuplicate = false;
                                        if (ListofGroupIdAndName.Count > 0)
                                        {
                                            foreach (GroupIdAndName _listItem in ListofGroupIdAndName)
                                            {
                                                if (_listItem.GroupName == item.GroupName)
                                                {
                                                    item.GroupId = _listItem.GroupId;
                                                    _isDuplicate = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!_isDuplicate)
                                        {
                                            // Skips ids reserved in the first pass. For example,
                                            // with used ids {0, 2}, the first new name gets 1 and
                                            // the second gets 3.
                                            while (ListofUsedGroupIds.Contains(iMaximumGroupNumber))
                                            {
                                                iMaximumGroupNumber++;
                                            }
                                            item.GroupId = (int)iMaximumGroupNumber;
                                            iMaximumGroupNumber++;
                                        }
                                    }

                                    // index is the element's int value from _hashVisualElemBuild8,
                                    // so each entry records which element the group's right
                                    // belongs to.
                                    UserGroupandElement _userMgmtObject = new UserGroupandElement(item.GroupId, index);
                                    GroupIdAndName _GroupIdAndNameObject = new GroupIdAndName(item.GroupId, item.GroupName);
                                    // If several entries are named None, the last one processed
                                    // sets the id.
                                    if (item.GroupName.Equals("None", StringComparison.OrdinalIgnoreCase))
                                    {
                                        iNoneGroupId = item.GroupId;
                                    }

                                    // Only the first name seen for an id is kept. A later entry
                                    // with the same id but another name is not added to the table.
                                    if (!ListofUsergroupIDfromGroupIdAndName.Contains(item.GroupId))
                                    {
                                        ListofGroupIdAndName.Add(_GroupIdAndNameObject);
                                        ListofUsergroupIDfromGroupIdAndName.Add(item.GroupId);
                                    }

                                    if (item.AccessRight == VisuAccessRightType.Input)                                      //ELREVIA-7467 enum export 
                                    {
                                        ListofUserGroupandElementInputAccess.Add(_userMgmtObject);
                                        if (!ListofUserGroupIdInputAccess.Contains(item.GroupId))
                                        {
                                            ListofUserGroupIdInputAccess.Add(item.GroupId);
                                        }

                                        // Any Input or Visibility entry turns on code generation.
                                        // Entries with another access-right value still enter the
                                        // group table but set no flag.
                                        bGenerateCode = true;
                                    }
                                    else if (item.AccessRight == VisuAccessRightType.Visibility)                              //ELREVIA-7467 enum export
                                    {
                                        ListofUserGroupandElementVisibilityAccess.Add(_userMgmtObject);
                                        // A visibility right also registers its group in the input
                                        // id list. HasInputAccess therefore gets a case for every
                                        // group with any right, while
                                        // ListofUserGroupandElementInputAccess receives only Input
                                        // entries.
                                        if (!ListofUserGroupIdInputAccess.Contains(item.GroupId))
                                        {
                                            ListofUserGroupIdInputAccess.Add(item.GroupId);
                                        }
                                        if (!ListofUserGroupIdVisibilityAccess.Contains(item.GroupId))
                                        {
                                            ListofUserGroupIdVisibilityAccess.Add(item.GroupId);
                                        }

                                        bGenerateCode = true;
                                    }
                                }
                            }
                        }
                    }
            }

            // Generation still happens when hotkeys were requested even though no element has
            // rights. In that case only GetLocalUsergroup can remain.
            if (bGenerateCode || bCreateForHotkeys)
            {
                if (bGenerateCode)
                {
                    //create the user_Mgmt variables
                    if (ListofUserGroupIdInputAccess.Count > 0)
                    {
                        // Because visibility groups also enter the input id list, this is true
                        // whenever any access right was found.
                        isHasInputAccess = true;
                    }
                    if (ListofUserGroupIdVisibilityAccess.Count > 0)
                    {
                        isHasVisibilityAccess = true;
                    }

                    // The case-list generators receive element entries ordered by GroupComparer
                    // and ids in ascending order; for example, ids found as 3, 0, 1 arrive as 0,
                    // 1, 3.
                    ListofUserGroupandElementVisibilityAccess.Sort(new GroupComparer());
                    ListofUserGroupandElementInputAccess.Sort(new GroupComparer());

                    ListofUserGroupIdVisibilityAccess.Sort();
                    ListofUserGroupIdInputAccess.Sort();

                    // Both methods must already exist on _visuFb. Debug.Assert checks this only in
                    // debug builds.
                    Method hasInputAccessMethod = _visuFb.GetMethod("HasInputAccess");
                    Debug.Assert(hasInputAccessMethod != null, "InputAccessMethod != null");
                    Method hasVisibilityAccessMethod = _visuFb.GetMethod("HasVisibilityAccess");
                    Debug.Assert(hasVisibilityAccessMethod != null, "VisibilityAccessMethod != null");

                    // _dwLocalUserGroup is the selector of both access CASE statements. The hotkey
                    // branch below declares it only when this branch did not run, so it is
                    // declared once.
                    _visuFb.DeclareVariable(VarInfo.Create("_dwLocalUserGroup", "DWORD"));
                    IExpression localUsrgrpExpression = LMHelp.CreateVarExpr("_dwLocalUserGroup");

                    // Argument 0 is the selector of the loss-connection CASE, and argument 1 is
                    // handed to the case-list generators.
                    IExpression inputArgumentExpression = GetNthInputArgument(hasInputAccessMethod, 0);
                    IExpression inputArgumentExpressionNew = GetNthInputArgument(hasInputAccessMethod, 1);

                    IExpression visibilityArgumentExpression = GetNthInputArgument(hasVisibilityAccessMethod, 0);
                    IExpression visibilityArgumentExpressionNew = GetNthInputArgument(hasVisibilityAccessMethod, 1);

                    ISequenceStatement inputSequence = hasInputAccessMethod.AssureImplementation(LMBuilder);
                    ISequenceStatement visibilitySequence = hasVisibilityAccessMethod.AssureImplementation(LMBuilder);

                    //Generate case list for groups which all have loss connection indication(ticket 27252)
                    if (ListofLossConnectionElements.Count > 0)
                    {
                        // Each method gets a loss-connection CASE on its first argument only when
                        // it also has group cases of its own access kind.
                        if (isHasInputAccess)
                        {
                            IExpression inputExpressionForGroupId = GetNthInputArgument(hasInputAccessMethod, 0);
                            List<ICase> inputGroupIdLossConnectionCases = new List<ICase>();
                            GenerateCaseListForGroupOffset(inputGroupIdLossConnectionCases, ListofLossConnectionElements, inputExpressionForGroupId, inputArgumentExpressionNew);
                            ICaseStatement inputGroupHasLossConnectionCaseStatement = LMBuilder.CreateCaseStatement(null, inputExpressionForGroupId, inputGroupIdLossConnectionCases, null);
                            inputSequence.AddStatement(inputGroupHasLossConnectionCaseStatement);
                        }

                        if (isHasVisibilityAccess)
                        {
                            IExpression visibilityExpressionForGroupId = GetNthInputArgument(hasVisibilityAccessMethod, 0);
                            List<ICase> VisibilityGroupIdLossConnectionCases = new List<ICase>();
                            GenerateCaseListForGroupOffset(VisibilityGroupIdLossConnectionCases, ListofLossConnectionElements, visibilityExpressionForGroupId, visibilityArgumentExpressionNew);
                            ICaseStatement visibilityGroupHasLossConnectionCaseStatement = LMBuilder.CreateCaseStatement(null, visibilityExpressionForGroupId, VisibilityGroupIdLossConnectionCases, null);
                            visibilitySequence.AddStatement(visibilityGroupHasLossConnectionCaseStatement);
                        }
                    }

                    IExpression inputExpression = LMHelp.CreateVarExpr("HasInputAccess");
                    bool IsHasInputAccessTrue = true;
                    IStatement inputResultAssignmentStatement = LMBuilder.CreateAssignmentStatement(null, inputExpression, LMBuilder.CreateLiteralExpression(null, IsHasInputAccessTrue));
                    inputSequence.AddStatement(inputResultAssignmentStatement);
                    IExpression inputConstantDefinedExpression = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("Visu__VisualManager__GVL__3"), LMHelp.CreateVarExpr("__VisuUserMgmt_Exist"));
                    IDefinedExpression inputisConstantExists = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, inputConstantDefinedExpression));

                    if (isHasInputAccess)
                    {
                        List<ICase> inputGroupCases = new List<ICase>();

                        // Each generator receives both element-entry lists, visibility and input
                        // alike.
                        GenerateCaseListForHasInputAccess(ListofUserGroupIdInputAccess, inputGroupCases, inputArgumentExpressionNew, inputExpression, ListofUserGroupandElementVisibilityAccess, ListofUserGroupandElementInputAccess);

                        // The cases select on _dwLocalUserGroup, not on a method argument.
                        ICaseStatement inputResultCaseStatement = LMBuilder.CreateCaseStatement(null, localUsrgrpExpression, inputGroupCases, null);
                        inputSequence.AddStatement(LMBuilder.CreatePragmaIfStatement(null, inputisConstantExists, LMHelp.CreateSequenceStatement(inputResultCaseStatement), null));
                    }

                    IExpression visibilityExpression = LMHelp.CreateVarExpr("HasVisibilityAccess");
                    bool IsHasVisibilityAccessTrue = true;
                    // Same default as for input: TRUE, replaced only by the guarded visibility
                    // CASE.
                    IStatement visibilityResultAssignmentStatement = LMBuilder.CreateAssignmentStatement(null, visibilityExpression, LMBuilder.CreateLiteralExpression(null, IsHasVisibilityAccessTrue));
                    visibilitySequence.AddStatement(visibilityResultAssignmentStatement);
                    if (isHasVisibilityAccess)
                    {
                        List<ICase> visibilityGroupCases = new List<ICase>();

                        GenerateCaseListForHasVisibilityAccess(ListofUserGroupIdVisibilityAccess, visibilityGroupCases, visibilityArgumentExpressionNew, visibilityExpression, ListofUserGroupandElementVisibilityAccess, ListofUserGroupandElementInputAccess);

                        ICaseStatement visibilityResultCaseStatement = LMBuilder.CreateCaseStatement(null, localUsrgrpExpression, visibilityGroupCases, null);
                        visibilitySequence.AddStatement(LMBuilder.CreatePragmaIfStatement(null, LMHelp.Duplicate(inputisConstantExists), LMHelp.CreateSequenceStatement(visibilityResultCaseStatement), null));
                    }
                }

                else
                {
                    // Reached only when hotkeys were requested but no Input or Visibility right
                    // was found. The two access methods are dropped, and GetLocalUsergroup is
                    // handled below.
                    _visuFb.RemoveMethod("HasInputAccess");
                    _visuFb.RemoveMethod("HasVisibilityAccess");
                }

                //Generate for Hotkey access
                if (ListofGroupIdAndName.Count > 0)
                {
                    if (!bGenerateCode)
                    {
                        _visuFb.DeclareVariable(VarInfo.Create("_dwLocalUserGroup", "DWORD"));
                    }
                    // The generated GetLocalUsergroup maps the id in its first argument to the id
                    // of the local group with the same name. It falls back to the None group id.
                    Method localUserGroup = _visuFb.GetMethod("GetLocalUsergroup");
                    Debug.Assert(localUserGroup != null, "GetLocalUserGroup != null");
                    ISequenceStatement sequence = localUserGroup.AssureImplementation(LMBuilder);
                    IExpression localUserGrpExpression = GetNthInputArgument(localUserGroup, 0);
                    localUserGroup.DeclareVariable(VarInfo.Create(LOOP_VAR, "INT"));

                    string arrayName = string.Empty;
                    string arrayValue = string.Empty;
                    string grpName = "[";
                    string grpId = "[";
                    // The upper bound is Count-1, which is valid because this branch needs at
                    // least one group. For example, groups (0,"Op") and (3,"Svc") give ARRAY
                    // [0..1] OF WSTRING initialized ["Op","Svc"] and ARRAY [0..1] OF DWORD
                    // initialized [0,3].
                    arrayName += string.Format("ARRAY [0..{0}] OF WSTRING", ListofGroupIdAndName.Count - 1);
                    arrayValue += string.Format("ARRAY [0..{0}] OF DWORD", ListofGroupIdAndName.Count - 1);

                    // Every entry except the last gets a trailing comma, and the last is appended
                    // after the loop, so a single group yields ["Op"] and [0]. Names are inserted
                    // verbatim between double quotes.
                    for (int iCount = 0; iCount < ListofGroupIdAndName.Count - 1; iCount++)
                    {
                        grpName += string.Format("\"{0}\",", ListofGroupIdAndName[iCount].GroupName);
                        grpId += string.Format("{0},", ListofGroupIdAndName[iCount].GroupId);
                    }
                    grpName += string.Format("\"{0}\"", ListofGroupIdAndName[ListofGroupIdAndName.Count - 1].GroupName);
                    grpName += "]";
                    grpId += string.Format("{0}", ListofGroupIdAndName[ListofGroupIdAndName.Count - 1].GroupId);
                    grpId += "]";
                    VarInfo arrayGroupName = VarInfo.Create("ArrayGroupName", arrayName, grpName);
                    localUserGroup.DeclareVariable(arrayGroupName);
                    LMHelp.CreateVarExpr("ArrayGroupName");

                    VarInfo arrayGroupvalue = VarInfo.Create("ArrayGroupId", arrayValue, grpId);
                    localUserGroup.DeclareVariable(arrayGroupvalue);
                    LMHelp.CreateVarExpr("ArrayGroupId");

                    IExpression result = LMHelp.CreateVarExpr("GetLocalUsergroup");
                    // The result defaults to the None group id, which is -1 when no group named
                    // None was seen.
                    IStatement resultExpression = LMBuilder.CreateAssignmentStatement(null, result, LMBuilder.CreateLiteralExpression(null, (long)iNoneGroupId));
                    sequence.AddStatement(resultExpression);

                    ISequenceStatement2 Forloopsequence = LMHelp.CreateSequenceStatement();
                    if (bGenerateCodeGroupiD)
                    {
                        for (int j = 0; j < ListofGroupIdAndName.Count; j++)
                        {
                            string objectname = _visuFb.Name;
                            // Drops the last five characters of the function block name for the
                            // message text. A name shorter than five characters makes
                            // String.Remove throw ArgumentOutOfRangeException.
                            objectname = objectname.Remove((objectname.Length - 5), 5);
                            IStatement lossConnectionMessageStatement = LMHelp.CreateMessageStatement(string.Format(Strings.VisuUserMgmt_Error_Groupname, ListofGroupIdAndName[j].GroupName, objectname), Severity.Warning, true);

                            StringBuilder builder = new StringBuilder();
                            // ASCII letters, digits and underscore are kept, and any other UTF-16
                            // char becomes its decimal code. For example, "Op-1" gives "Op451"
                            // and, after ToLowerInvariant, the constant __VisuUserMgmt_op451.
                            foreach (char groupIDenum in ListofGroupIdAndName[j].GroupName)
                            {
                                if ((groupIDenum >= '0' && groupIDenum <= '9') || (groupIDenum >= 'A' && groupIDenum <= 'Z') || (groupIDenum >= 'a' && groupIDenum <= 'z') || groupIDenum == '_')
                                {
                                    builder.Append(groupIDenum);
                                }
                                else
                                {
                                    builder.Append(Convert.ToUInt16(groupIDenum));
                                }
                            }
                            string usrMgmt_GroupName = builder.ToString();
                            IExpression access_constantExistence_activecondition = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("Visu__VisualManager__GVL__3"), LMHelp.CreateVarExpr(string.Format("__VisuUserMgmt_{0}", usrMgmt_GroupName.ToLowerInvariant())));
                            IExpression pragmaOperatorstatement_groupNames = LMBuilder.CreatePragmaOperatorExpression(null, Operator.ConditionalCompilation, LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, access_constantExistence_activecondition)), null);
                            // When that group's constant is defined, the compiled method emits the
                            // warning with the group name and the shortened object name.
                            IStatement pragmaStatement_instance_lossConnection = LMBuilder.CreatePragmaIfStatement(null, pragmaOperatorstatement_groupNames, LMHelp.CreateSequenceStatement(lossConnectionMessageStatement), null);
                            ((ISequenceStatement)(Forloopsequence)).AddStatement(pragmaStatement_instance_lossConnection);
                        }
                    }
                    localUserGroup.DeclareVariable(VarInfo.Create("stGlobalGroupName", "WSTRING"));
                    IExpression stGlobalGroupNameExpressionVariable = LMHelp.CreateVarExpr("stGlobalGroupName");
                    // The lookup runs in the generated code. The global user-management instance
                    // returns the name for the id passed in, and the loop below searches
                    // ArrayGroupName for that name.
                    IExpression expressionVariablefunctionCall = LMHelp.CreateFunctionCallExpression("Visu__VisualManager__GVL__2" + ".g_VisuUserMgmt_inst.GetGroupNameFromID", localUserGrpExpression);
                    IStatement resultVariablefunctionCall = LMBuilder.CreateAssignmentStatement(null, stGlobalGroupNameExpressionVariable, expressionVariablefunctionCall);
                    ((ISequenceStatement)(Forloopsequence)).AddStatement(resultVariablefunctionCall);

                    IExpression assignGrpIDExpression = LMHelp.CreateVariableArrayAccess("ArrayGroupName", LOOP_VAR);
                    IExpression compareExpression = LMBuilder.CreateOperatorExpression(null, Operator.Equal, assignGrpIDExpression, stGlobalGroupNameExpressionVariable);
                    // On the first match the result takes the id at the same array position, and
                    // EXIT leaves the loop, so a name listed twice resolves to its first position.
                    IStatement forLoopassignment = LMBuilder.CreateAssignmentStatement(null, result, LMHelp.CreateVariableArrayAccess("ArrayGroupId", LOOP_VAR));
                    IStatement foorLoopExitStatement = LMBuilder.CreateExitStatement(null);
                    List<IStatement> iSequenceStatementForLoop = new List<IStatement>();
                    iSequenceStatementForLoop.Add(forLoopassignment);
                    iSequenceStatementForLoop.Add(foorLoopExitStatement);
                    IStatement forLoopIfStatement = LMBuilder.CreateIfStatement(null, compareExpression, LMBuilder.CreateSequenceStatement(null, iSequenceStatementForLoop));

                    ((ISequenceStatement)(Forloopsequence)).AddStatement(CreateRangeElementLoop(forLoopIfStatement, 0, ListofGroupIdAndName.Count - 1));

                    IExpression constantDefinedExpression = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("Visu__VisualManager__GVL__3"), LMHelp.CreateVarExpr("__VisuUserMgmt_Exist"));
                    IDefinedExpression isConstantExists = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, constantDefinedExpression));
                    IStatement pragmaStatement = LMBuilder.CreatePragmaIfStatement(null, LMHelp.Duplicate(isConstantExists), Forloopsequence, null);
                    sequence.AddStatement(pragmaStatement);
                }
                else
                {
                    // No group was found on any element, and none came from the hotkey list.
                    _visuFb.RemoveMethod("GetLocalUsergroup");
                }
            }
            else
            {
                //For Online change
                ILanguageModelManager5 langMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager5;
                // ILanguageModelManager5 is called with false as the third argument; otherwise the
                // base manager's two-argument call is used.
                if (langMgr != null)
                {
                    // The language-model GUIDs are read through GetMethod before the methods are
                    // removed below.
                    langMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("GetLocalUsergroup").LanguageModelGuid, false);
                    langMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("HasInputAccess").LanguageModelGuid, false);
                    langMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("HasVisibilityAccess").LanguageModelGuid, false);
                }
                else
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("GetLocalUsergroup").LanguageModelGuid);
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("HasInputAccess").LanguageModelGuid);
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_context.VisualObject.MetaObject.ProjectHandle, _visuFb.GetMethod("HasVisibilityAccess").LanguageModelGuid);
                }
                // All three methods are removed, since there is neither an access right nor a
                // hotkey request.
                _visuFb.RemoveMethod("GetLocalUsergroup");
                _visuFb.RemoveMethod("HasInputAccess");
                _visuFb.RemoveMethod("HasVisibilityAccess");
            }
        }

    }
    #endregion
}
