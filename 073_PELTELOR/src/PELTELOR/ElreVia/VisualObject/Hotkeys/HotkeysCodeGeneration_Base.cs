using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor.Hotkeys;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using ILibraryIdentifiers = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// Generates controller code for the configured hotkeys. It collects the declared variables,
    /// builds one snippet per hotkey, groups the snippets by direction, key and modifiers, and
    /// emits one method for key down and one for key up. Subclasses supply the tables and the code
    /// format.
    /// </summary>
    internal abstract class HotkeysCodeGeneration_Base
    {
        private readonly IHotkeysConfiguration _hotkeys;
        private readonly IMetaObject _moProviding;
        private readonly List<string> _lstUsedVariables;                            // the variables which exists in the declaration part of the generated GVL

        protected readonly InputHandlingVariableDeclarationTable_Base _varDeclTable;
        protected readonly InputActionsCodeOncePerVisuTableBase _singletonCode;         // store code which shall be part of the element instance but not extra instanciated per element instance
        private readonly int _iMajorLanguageModelVersion;
        protected readonly ILibraryIdentifiers _idents;



        /// <summary>
        /// Creates a new instance of type HotkeysCodeGeneration_Base.
        /// </summary>
        /// <param name="configuration">The configuration defining the hotkeys.</param>
        /// <param name="moProviding">The visu editor object providing the code generation. Unfortunately needed to access the variable declarations of the ancestors objects.</param>
        /// <param name="optSingletonCode"> may also be null,
        /// if a productes elem instance based input handling is part of the visualisation, its declaration must be generated additionally for the visualisation group 
        /// makes an cross reference on a mininmizing the declaration, 
        /// </param>
        /// <param name="optVisuItfVariables">variable names/type sneeded for the editor interface, if the visualisation group has no own interface, may be null</param>
        /// <param name="lstUsedVariables">list variables will normalte added,to determine automatic declaration.</param>
        internal HotkeysCodeGeneration_Base(IHotkeysConfiguration configuration, IMetaObject moProviding, InputActionsCodeOncePerVisuTableBase optSingletonCode, IEnumerable<VarInfo> optVisuItfVariables, List<string> lstUsedVariables, int iMajorLanguageModelVersion, ILibraryIdentifiers idents)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            if (moProviding == null)
                throw new ArgumentNullException("moProviding");
            if (lstUsedVariables == null)
                throw new ArgumentNullException("lstUsedVariables");
            if (idents == null)
                throw new ArgumentNullException("idents");
            // A null interface list becomes an empty array, so the table factory always receives a
            // non-null sequence.
            if (optVisuItfVariables == null)
                optVisuItfVariables = new VarInfo[0];
            _hotkeys = configuration;
            _moProviding = moProviding;
            _lstUsedVariables = lstUsedVariables;  
            // This virtual call runs before _iMajorLanguageModelVersion and _idents are set and
            // before any derived constructor body. Overrides must not rely on those fields or on
            // their own fields.
            _varDeclTable  = CreateInputVariableDeclarationTable(optVisuItfVariables);
            _iMajorLanguageModelVersion = iMajorLanguageModelVersion;
            _idents = idents;
      
            if(optSingletonCode != null)
            {
                _singletonCode = optSingletonCode;
            }
            else
            {
                // This virtual call also runs before the derived constructor body. A table passed
                // in is shared with the caller, so code inserted during generation lands in the
                // caller's table.
                _singletonCode = CreateSingletonTable();
            }
        }


       
       /// <summary>
       /// util methode for implementator to init the table instance. is called after ctor.
       /// </summary>
        /// <param name="optVisuItfVariables">variables as well maybe null or empty.</param>
        /// <returns>created the instance for the table</returns>
        protected abstract InputHandlingVariableDeclarationTable_Base CreateInputVariableDeclarationTable(IEnumerable<VarInfo> optVisuItfVariables);

        protected abstract InputActionsCodeOncePerVisuTableBase CreateSingletonTable();


        protected abstract InputActionCodeGenerationDataBase  CreateInputActionData(int projectHandle, Guid objectGuid, long basePos, IVisualElem elem, IHotkey hotkey, IInputAction inputAction, int lmVersion);

        protected abstract void GenerateCodeForHotkey(IHotkeyInput hotkey, List<HotkeyCode_Base> lstSnippets, VisualElementForHotkeysFinder finder);

        protected abstract void GenerateHotkeyMethodCode(ICollection<SameKeyGroup> lstKeyInputs, bool bReactToKeyDown);


        /// <summary>
        /// Generates the code 
        /// </summary>
        /// <remarks>
        /// in case of an exception, remaining helpObjects will be removed.
        /// </remarks>
        internal void GenerateCode()
        {
            // Helpers are attached before any collection or generation step and detached in
            // finally, so an exception never leaves them on the configured actions.
            try
            {
                AssignHelperObjects();

                _varDeclTable.CollectFromHotkeys(_hotkeys, _moProviding); //store variables which will be declared in a GVL
                // sort the hotkeys for generating the if...then construction
    
                VisualElementForHotkeysFinder visuElemHotkeysFinder = new VisualElementForHotkeysFinder(_moProviding);
                List<HotkeyCode_Base> lstSnippets = new List<HotkeyCode_Base>();
                // Snippets are produced in ConfiguredHotkeys order, and that order is kept inside
                // each key and modifier group.
                foreach (IHotkeyInput hotkey in _hotkeys.ConfiguredHotkeys)
                {
                    GenerateCodeForHotkey(hotkey, lstSnippets, visuElemHotkeysFinder);
                }

                ICollection<SameKeyGroup> lstOnDown;
                ICollection<SameKeyGroup> lstOnUp;
                GenerateSortedHotkeys(lstSnippets, out lstOnDown, out lstOnUp);
                // Each call receives groups sorted by canonical key name; the key-down method is
                // generated first.
                GenerateHotkeyMethodCode(lstOnDown, true);
                GenerateHotkeyMethodCode(lstOnUp, false);
            }
            finally
            {
                RemoveHelperObjects();
            }
        }

        /// <summary>
        /// Only actions of the concrete type ExecuteMouseInputAction get a helper; other
        /// IExecuteMouseAction implementations do not.
        /// </summary>
        private void AssignHelperObjects()
        {
            foreach(IHotkeyInput input in _hotkeys.ConfiguredHotkeys)
            {
                ExecuteMouseInputAction concreteAction = input.InputAction as ExecuteMouseInputAction;
                if(concreteAction != null)
                {
                    concreteAction.CodeGenerationHelp = new ExecuteMouseEventsDummyInputAction(_idents);
                }
            }
        }

        private void RemoveHelperObjects()
        {
            foreach(IHotkeyInput input in _hotkeys.ConfiguredHotkeys)
            {
                ExecuteMouseInputAction concreteAction = input.InputAction as ExecuteMouseInputAction;
                if(concreteAction != null)
                {
                    concreteAction.CodeGenerationHelp = null;
                }
            }
        }

        /// <summary>
        /// Sorts the input into pressed and released keys and sorts these two groups by their keys
        /// </summary>
        /// <param name="lstCodeSnippets">code section s to be sorted</param>
        /// <param name="lstOnDown">sorted list for key down events</param>
        /// <param name="lstOnUp">sorted list for key up events</param>
        private void GenerateSortedHotkeys(List<HotkeyCode_Base> lstCodeSnippets, out ICollection<SameKeyGroup> lstOnDown, out ICollection<SameKeyGroup> lstOnUp)
        {
            // Snippets are split by ReactToKeyDown, then by CanonicalKeyName (ordinal,
            // case-sensitive dictionary keys), then by modifiers. Example: A (F1, Ctrl, down), B
            // (F1, Shift, down) and C (F1, up) give one down group "F1" with A's Id and two
            // modifier subgroups, plus one up group "F1" holding C.
            Dictionary<string, SameKeyGroup> onUpKeyGroups = new Dictionary<string, SameKeyGroup>();
            Dictionary<string, SameKeyGroup> onDownKeyGroups = new Dictionary<string, SameKeyGroup>();
            foreach (HotkeyCode_Base hotkeyCodeSnippet in lstCodeSnippets)
            {
                Dictionary<string, SameKeyGroup> keyGroup = hotkeyCodeSnippet.Key.ReactToKeyDown ? onDownKeyGroups : onUpKeyGroups;
                SameKeyGroup actKey;
                if (keyGroup.TryGetValue(hotkeyCodeSnippet.Key.CanonicalKeyName, out actKey))
                {
                    actKey.AddHotkeyCode(hotkeyCodeSnippet);
                    // The access rights of all snippets sharing a key are merged into one list;
                    // duplicate group ids are kept.
                    actKey.AddGroupsForAccessRights(hotkeyCodeSnippet.AccessRights);
                  }
                else
                {
                    actKey = new SameKeyGroup(hotkeyCodeSnippet.Key.CanonicalKeyName, hotkeyCodeSnippet.Id);
                    actKey.AddHotkeyCode(hotkeyCodeSnippet);
                    actKey.AddGroupsForAccessRights(hotkeyCodeSnippet.AccessRights);
                     keyGroup.Add(actKey.CanonicalKeyName, actKey);
                }
            }

            List<SameKeyGroup> onDown = new List<SameKeyGroup>();
            onDown.AddRange(onDownKeyGroups.Values);
            // The sort uses SameKeyGroup.CompareTo, which is a culture-sensitive compare of the
            // key names.
            onDown.Sort();
            lstOnDown = onDown;
            List<SameKeyGroup> onUp = new List<SameKeyGroup>();
            onUp.AddRange(onUpKeyGroups.Values);
            onUp.Sort();
            lstOnUp = onUp;
        }

        /// <summary>
        /// Determines is several visu element instances are relevant.
        /// </summary>
        /// <param name="hotkeyInput">generated hotkeyinput</param>
        /// <param name="finder">cache needed object instances</param>
        /// <param name="optErrorMessage"> returns error, if no element instance.</param>
        /// <param name="bElementRequired">if input action necessary element instance.</param>
        /// <returns>the computed cached visu element instance.</returns>
        protected IVisualElem DetermineElementInstanceOrAddError(IHotkeyInput hotkeyInput, VisualElementForHotkeysFinder finder, out bool bElementRequired, out string optErrorMessage)
        {
            // Returns null with no error when the hotkey has no action. Mouse actions always need
            // an element. Standard actions need one unless they implement IInputAction2 with
            // RequiresElementInstance false. Other action types need none. The element is looked
            // up and returned even when it is not required.
            Debug.Assert(hotkeyInput != null);
            Debug.Assert(finder != null);

             bElementRequired = false;

            optErrorMessage = null;
            if (hotkeyInput.InputAction == null)
            {
                return null;
            }
            IExecuteMouseAction concreteMouseAction = hotkeyInput.InputAction as IExecuteMouseAction;
            IExecuteStandardAction concreteStandardAction = hotkeyInput.InputAction as IExecuteStandardAction;
            string stActionName = string.Empty;
            if (concreteMouseAction != null)
            {
                 bElementRequired = true;
                stActionName = Strings.MouseAction_Name;

            }
            else if (concreteStandardAction != null && concreteStandardAction.InputAction != null)
            {
                 IInputAction2 inputAction2 = concreteStandardAction.InputAction as IInputAction2;
                 bElementRequired = inputAction2 == null ? true : inputAction2.RequiresElementInstance; // the check for the complete element instance list is executed inside these function.
                 stActionName = inputAction2 == null ? concreteStandardAction.InputAction.GetType().Name : inputAction2.LocalizedName;
             }

            IVisualElem  elementCached = finder.GetOptionalVisualElement(hotkeyInput.ElementId);
   
            if (bElementRequired && elementCached == null)
            {
                stActionName = stActionName.Replace('\'',' ');
                // A negative ElementId means no element was selected; otherwise an element was
                // selected but the finder did not find it.
                if (hotkeyInput.ElementId < 0)
                {
                    optErrorMessage = string.Format(Strings.Hotkey_NoElementSelected_Error, stActionName);
                }
                else
                {
                    optErrorMessage = string.Format(Strings.Hotkey_ElementNotAvailable_Error, stActionName);
                }
            }
            return elementCached;
        }

        protected string GenerateStandardActionCodeSnippet(IHotkeyInput hotkeyInput, VisualElementForHotkeysFinder finder, IInputAction inputAction, long lPosBase)
        {
             Debug.Assert(hotkeyInput != null);
            Debug.Assert(inputAction != null);
            // Shared per-visualisation code is registered even when the element is missing and no
            // action code is emitted.
            _singletonCode.InsertCodeIfNeeded(inputAction);
            StringBuilder sbSnippet = new StringBuilder();
            bool bElementRequired;
            string optErrorMessage;

            IVisualElem elementCached = DetermineElementInstanceOrAddError(hotkeyInput, finder, out bElementRequired, out optErrorMessage);
            if (optErrorMessage != null)
            {
                sbSnippet.AppendLine(ErrorMsgAsPragmastatement(optErrorMessage));
            }
            if (bElementRequired == false || elementCached != null)
            {
                string stActionCode = inputAction.GenerateSTCode(CreateInputActionData(_moProviding.ProjectHandle,
                                                                                      _moProviding.ObjectGuid,
                                                                                      lPosBase, elementCached,
                                                                                      hotkeyInput.Hotkey, inputAction,
                                                                                      _iMajorLanguageModelVersion));
                // Variables referenced by the generated code are appended for automatic
                // declaration. The list is not deduplicated here, so several hotkeys may add the
                // same name.
                if (string.IsNullOrEmpty(stActionCode) == false)
                {
                    var exprColl = new VariableExpressionCollector(stActionCode, false);
                    exprColl.Collect();
                    _lstUsedVariables.AddRange(exprColl.CollectedExpressions);
                }
                sbSnippet.Append(stActionCode);
            }

            return sbSnippet.ToString();
        }

        protected string ErrorMsgAsPragmastatement(string msg)
        {
            Debug.Assert(msg != null, "msg != null");
            // The doubled braces are format escapes; msg "x" yields {error 'x' show_compile}.
            return string.Format("{{error '{0}' show_compile}}", msg);
        }


        #region helper class
        /// <summary>
        /// Holds every snippet with one canonical key and one direction (down or up), subdivided by
        /// modifiers. FirstKeyId is the Id of the first snippet added.
        /// </summary>
        protected class SameKeyGroup : IComparable<SameKeyGroup>
        {
            string _stCanonicalKeyName;
            long _lFirstKeyId;
            Dictionary<HotkeyModifiers, SameKeyModifiersGroup> _dictSameModifiers = new Dictionary<HotkeyModifiers, SameKeyModifiersGroup>();
            List<int> _lstOperableGroups = new List<int>(); // List may stay empty if there is no restriction specified

            public SameKeyGroup(string stCanonicalKeyName, long lFirstKeyId)
            {
                _stCanonicalKeyName = stCanonicalKeyName;
                _lFirstKeyId = lFirstKeyId;
            }

            public string CanonicalKeyName
            {
                get { return _stCanonicalKeyName; }
            }

            /// <summary>
            /// Executed operable group ids for register operable groups
            /// </summary>
            public List<int> OperableGroupIds
            {
                get { return _lstOperableGroups; }
            }

            public long FirstKeyId
            {
                get
                {
                    return _lFirstKeyId;
                }
            }
            /// <summary>
            /// Each call builds a new list sorted by modifier value, so changes to it do not affect
            /// the group.
            /// </summary>
            public ICollection<SameKeyModifiersGroup> SameModifierHotkeyInputs
            {
                get
                {
                    List<SameKeyModifiersGroup> lstSameModifiers = new List<SameKeyModifiersGroup>();
                    lstSameModifiers.AddRange(_dictSameModifiers.Values);
                    lstSameModifiers.Sort();
                    return lstSameModifiers;
                }
            }

            #region IComparable<SameKeyGroup> Member

            public int CompareTo(SameKeyGroup other)
            {
                if (other == null)
                    return 1;
                // A null other sorts first; otherwise the order is a culture-sensitive compare of
                // the canonical key names.
                return System.String.Compare(_stCanonicalKeyName, other._stCanonicalKeyName);
            }

            /// <summary>
            /// Add current code snippet.
            /// </summary>
            /// <param name="hotkeyCode">current code snippet.</param>
            public void AddHotkeyCode(HotkeyCode_Base hotkeyCode)
            {
                Debug.Assert(hotkeyCode.Key.CanonicalKeyName == _stCanonicalKeyName);
                SameKeyModifiersGroup actModifierGroup;
                // Snippets with equal modifier values share one subgroup, in insertion order.
                if(_dictSameModifiers.TryGetValue(hotkeyCode.Key.Modifiers, out actModifierGroup))
                {
                    actModifierGroup.AddHotkeyCode(hotkeyCode);
                 }
                else
                {
                    actModifierGroup = new SameKeyModifiersGroup(hotkeyCode.Key.Modifiers);
                    actModifierGroup.AddHotkeyCode(hotkeyCode);
                    _dictSameModifiers.Add(hotkeyCode.Key.Modifiers, actModifierGroup);
                }
             }

            /// <summary>
            /// Will add the group IDs for access rights for the current hotkey entry.
            /// </summary>
            /// <param name="AccessRights">List of access rights for the current hotkey entry</param>
            /// <remarks>
            /// If the list of access rights ( <paramref name="AccessRights"/>) is null or empty, nothing happens, but that means the
            /// operable List of IDs stays empty.
            /// </remarks>
            public void AddGroupsForAccessRights(List<IVisuAccessRightHotkeyInfo> AccessRights)
            {
                // A null list is ignored, and only operable entries add ids. An empty result means
                // no restriction, as noted for _lstOperableGroups.
                if (AccessRights == null)
                    return;


                //Fill list of hotkey entries with user input and user check.
                foreach (IVisuAccessRightHotkeyInfo AccessRight in AccessRights)
                {
                    if (AccessRight.IsOperable)
                        _lstOperableGroups.Add(AccessRight.GroupId);


                }

            }



            #endregion
        }

        protected class SameKeyModifiersGroup : IComparable<SameKeyModifiersGroup>
        {
            HotkeyModifiers _modifier;

            List<HotkeyCode_Base> _lstCodeSnippets = new List<HotkeyCode_Base>();


            public SameKeyModifiersGroup(HotkeyModifiers modifier)
            {
                _modifier = modifier;
            }

            /// <summary>
            /// Add code snippet to the modifier sorted list.
            /// </summary>
            /// <param name="hotkeyCode">hotkey code to add.</param>
            internal void AddHotkeyCode(HotkeyCode_Base hotkeyCode)
            {
                Debug.Assert(hotkeyCode.Key.Modifiers == _modifier);
                _lstCodeSnippets.Add(hotkeyCode);
            }

            /// <summary>
            /// Returns the live list, not a copy.
            /// </summary>
            public ICollection<HotkeyCode_Base> CodeSnippets
            {
                get
                {
                    return _lstCodeSnippets;
                }
            }
            public HotkeyModifiers Modifier
            {
                get { return _modifier; }
            }
            #region IComparable<SameKeyModifiersGroup> Member

            public int CompareTo(SameKeyModifiersGroup other)
            {
                if (other == null)
                    return 1;
                // Orders by ascending numeric modifier value; for example, 1 - 4 = -3 puts
                // modifier 1 before 4.
                return (int)_modifier - (int)other._modifier;
            }

            #endregion
        }

        /// <summary>
        /// One generated hotkey snippet with its key, id and access rights. The access rights are
        /// not checked and may be null, which AddGroupsForAccessRights ignores.
        /// </summary>
        protected abstract class HotkeyCode_Base
        {
            private IHotkey _key;
            private long _lHotkeyId;
            private List<IVisuAccessRightHotkeyInfo> _accessRights;
            protected HotkeyCode_Base(IHotkey hotkey, long lId, List<IVisuAccessRightHotkeyInfo> AccessRights)
            {
                if (hotkey == null)
                    throw new ArgumentNullException("hotkey");
                _key = hotkey;
                _lHotkeyId = lId;
                _accessRights = AccessRights;
            }
            public long Id
            {
                get
                {
                    return _lHotkeyId;
                }
            }
            public IHotkey Key
            {
                get
                {
                    return _key;
                }
            }
            /// <summary>
            /// List of access rights, those visibility is the affected by the current hotkey command
            /// </summary>
            public List<IVisuAccessRightHotkeyInfo> AccessRights
            {
                get { return _accessRights; }

            }

        }


        #endregion
    }

}
