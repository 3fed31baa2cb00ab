/*
 * Holds the input setup of a visual element. InputEvent pairs a non-null array of input actions
 * with a method name and an optional event name. InputConfigurationImpl gathers complex inputs and
 * such events into arrays that are never null, and sorts both in place by name when
 * CompilerVersions.GE_V35_1 holds. Its standard input handling flag is either fixed at
 * construction or, for instances built by GetButNotYetDecidedAboutStdHandling, worked out from the
 * type node tree on first read and then cached.
 */
using System;

using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Instance of a specific input action event
    /// </summary>
    class InputEvent : IInputEvent
    {
        private IInputAction[] _actions;
        private String _stMethod;
        private String _stEventName;

        public InputEvent(IInputAction[] actions, String stMethod)
        {
            // Only actions is checked; MethodName later calls IndexOf on stMethod, so a null
            // method name makes that getter throw.
            if (actions == null)
            {
                throw new ArgumentNullException("actions");
            }
            _actions = actions;
            _stMethod = stMethod;
        }

        public InputEvent(IInputAction[] actions, String stMethod, String stEventName)
            : this(actions, stMethod)
        {
            _stEventName = stEventName;
        }

        public IInputAction[] Actions
        {
            get { return _actions; }
        }

        public string EventName
        {
            get
            {
                // An explicit event name wins. Otherwise the name comes from MethodName:
                // "EXECUTEOnClick" gives "OnClick", while "OnClick" is returned as is.
                if (_stEventName != null) return _stEventName;
                if(MethodName.StartsWith("EXECUTE") == true)
                { 
                    // Lese-Zugriffe kommen u.U. auch aus alten Bibliotheken, die noch EXECUTE<EVENT-NAME> zurueckliefern
                    return MethodName.Remove(0, "EXECUTE".Length);
                }
                return MethodName;
            }
        }

        public string MethodName
        { get
          { int i;
                // Everything after the first dot is kept, so "Prg.OnMouseDown" gives "OnMouseDown"
                // and "A.B.C" gives "B.C". A name without a dot is returned unchanged.
                if ((i=_stMethod.IndexOf("."))!=-1)
                    return _stMethod.Remove(0, i+1);
                else
                    return _stMethod;
          }
        }

    }

    /// <summary>
    /// Collection of configured input actions and methods
    /// </summary>
    class InputConfigurationImpl : IInputConfiguration
    {
        public InputConfigurationImpl(IComplexInput[] comp, IInputEvent[] events)
        {
            if (comp != null)
            {
                // The caller's array is sorted in place and then stored without a copy, so the
                // caller sees the new order and any later changes show through here.
                if (CompilerVersions.GE_V35_1)
                {
                    
                    Array.Sort(comp, delegate(IComplexInput lhs, IComplexInput rhs)
                     {
                         // String.CompareTo compares by culture, so the order can differ from an
                         // ordinal sort.
                         return lhs.ImplementationName.CompareTo(rhs.ImplementationName); ;
                     });
                }
                _complInputs = comp;
            }
            else
            {
                // A null argument becomes an empty array, so ComplexInputs and InputEvents never
                // return null.
                _complInputs = new IComplexInput[0];
            }
            if (events != null)
            {
                if (CompilerVersions.GE_V35_1)
                {
                    Array.Sort(events, delegate(IInputEvent lhs, IInputEvent rhs)
                    {
                        return lhs.MethodName.CompareTo(rhs.MethodName);
                    });
                }
                _eventInputs = events;
            }
            else
            {
                _eventInputs = new IInputEvent[0];
            }
        }

        /// <summary>
        /// Chains with no inputs, so both arrays are empty and only the flag is set.
        /// </summary>
        public InputConfigurationImpl(bool bStdHandling)
            : this(null, null)
        { _stdHandling = bStdHandling; }

        public static InputConfigurationImpl GetButNotYetDecidedAboutStdHandling(ITypeNodeTree tnt)
        {
            // The object initializer runs after the constructor, so the stored false only stands
            // until StandardInputhandling first searches the tree.
            return new InputConfigurationImpl(false) { _bToDecideAboutStdHandling = true, _tnt = tnt };
        }

        #region IInputConfiguration Members

        public IComplexInput[] ComplexInputs
        { get { return _complInputs; } }

        public IInputEvent[] InputEvents
        { get { return _eventInputs; } }

        /// <summary>
        /// default: returns false
        /// In case this object was created by GetButNotYetDecidedAboutStdHandling() the type node tree is searched for an element with a non-empty "TriggerStandardInput" attribute, returns true if one exists
        /// </summary>
        public bool StandardInputhandling
        {
            get
            {
                if (_bToDecideAboutStdHandling == false)
                {
                    return _stdHandling;
                }
                // The pending flag is cleared before the search, so the search runs at most once
                // and later reads return the cached _stdHandling.
                _bToDecideAboutStdHandling = false;

                ITypeNode[] tnNodes;

                // The version passed in is Common's packed language model version, which is 0 when
                // there is no primary project or no version info.
                tnNodes = Utilities.FindTypeNodesByCommonAttribute(_tnt, CommonAttributes.TriggerStandardInput, Common.CurrentLanguageModelVersionOr0, "TriggerStandardInput");
                
                foreach (ITypeNode tn in tnNodes)
                {
                    if (tn is IBasicTypeNode)
                    {
                        IBasicTypeNode tnBasic = (IBasicTypeNode)tn;
                        // Only basic type nodes count, and only when the string form of their
                        // value is non-empty. The first such node sets true and ends the loop;
                        // with no match the flag stays false.
                        if (tnBasic.Value != null && tnBasic.Value.ToString().Length > 0)
                        {
                            _stdHandling = true;
                            break;
                        }
                    }
                }
                return _stdHandling;
            }
        }
        #endregion

        #region helper variables
        private IComplexInput[] _complInputs;
        private IInputEvent[] _eventInputs;
        private bool _stdHandling;
        /// <summary>
        /// This flag is true only between GetButNotYetDecidedAboutStdHandling and the first read of
        /// StandardInputhandling. _tnt is used only by that deferred search.
        /// </summary>
        private bool _bToDecideAboutStdHandling;
        private ITypeNodeTree _tnt;
        #endregion
    }
}
