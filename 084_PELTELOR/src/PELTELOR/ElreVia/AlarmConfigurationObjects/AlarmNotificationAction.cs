/*
 * Builds alarm notification actions and holds their data. The factory makes a state graph for the
 * chosen acknowledge method with AlarmStateGraphFactory. When given an AlarmNotificationAction
 * template, it copies the template's executable and deactivation text and keeps only those
 * template transitions that also exist in the new graph. The action links an executable notifiable
 * to that graph and keeps its relevant transitions in a Hashtable used as a set. Replace sends
 * text edits either to the deactivation string or to the executable.
 */
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [Core.Components.TypeGuid("{A8EA5042-02A0-4953-8709-91E7BF1B297E}")]
    internal sealed class AlarmNotificationActionFactory : IAlarmNotificationActionFactory
    {
        /// <summary>
        /// A single graph factory serves every CreateInstance call on this factory.
        /// </summary>
        AlarmStateGraphFactory _alarmStateGraphFactory = new AlarmStateGraphFactory();

        #region IAlarmNotificationActionFactory Members

        public IAlarmNotificationAction CreateInstance(AcknowledgeMethod acknowledgeMethod)
        {
            return CreateInstance(acknowledgeMethod, null);
        }

        /// <summary>
        /// Without a usable template, the result has no executable, no deactivation text and no
        /// relevant transitions. With a template, each transition of the new graph is kept only if
        /// the template marks it relevant. If none qualify, ManualReset is added whether or not the
        /// graph contains it. Example: when the template's transitions are all missing from the new
        /// graph, the result holds just ManualReset.
        /// </summary>
        public IAlarmNotificationAction CreateInstance(AcknowledgeMethod acknowledgeMethod, IAlarmNotificationAction template)
        {
            IAlarmStateGraph alarmStateGraph = _alarmStateGraphFactory.CreateInstance(acknowledgeMethod);

            AlarmNotificationAction result = new AlarmNotificationAction(alarmStateGraph);

            // The type test already rules out null, and it makes templates of any other
            // IAlarmNotificationAction type be ignored.
            if (template != null && template is AlarmNotificationAction)
            {
                bool foundRelevantTransition = false;

                AlarmNotificationAction aTemplate = (AlarmNotificationAction)template;
                // The template's executable object itself is assigned, not a copy, so changes to
                // it show up in both actions.
                result.Executable = aTemplate.Executable;
                result.Deactivation = aTemplate.Deactivation;

                if (alarmStateGraph != null)
                {

                    AlarmStateTransition[] transitions = alarmStateGraph.Transitions;
                    if (transitions != null)
                        for (int index = 0; index < transitions.Length; ++index)
                        {
                            if (aTemplate.IsRelevantTransition(transitions[index]))
                            {
                                foundRelevantTransition = true;
                                result.AddRelevantTransition(transitions[index]);
                            }
                        }
                }
                if (!foundRelevantTransition)
                    result.AddRelevantTransition(AlarmStateTransition.ManualReset);
            }

            return result;
        }

        #endregion
    }


    [StorageVersion("3.4.3.0")]
    [Core.Components.TypeGuid("{1AA8B1D5-5E2A-4113-936F-DE0EC0B5C6F0}")]
    internal sealed class AlarmNotificationAction : GenericObject2, IAlarmNotificationAction, IUpdateableGuids
    {
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference), DefaultSerialization("Notifiable")]
        IAlarmNotifiable _executable = null;

        /// <summary>
        /// Not duplicated. The parameterless constructor leaves this null, and only the internal
        /// constructor sets it.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("StateGraph")]
        IAlarmStateGraph _stateGraph = null;

        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("Deactivation")]
        string _stDeactivation;

        /// <summary>
        /// Each transition is stored as both key and value, so the table acts as a set of
        /// transitions.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference), DefaultSerialization("RelevantTransitions")]
        Hashtable _relevantTransitions = new Hashtable();

        public AlarmNotificationAction()
        {
        }

        internal AlarmNotificationAction(IAlarmStateGraph stateGraph)
        {
            _stateGraph = stateGraph;
        }

        #region IAlarmNotificationAction Members

        public IAlarmNotifiable Executable
        {
            get
            {
                return _executable;
            }
            set
            {
                _executable = value;
            }
        }

        public IAlarmStateGraph StateGraph
        {
            get
            {
                return _stateGraph;
            }
        }

        /// <summary>
        /// ContainsKey is checked first because Hashtable.Add throws on a duplicate key, so adding
        /// a transition twice is harmless.
        /// </summary>
        public void AddRelevantTransition(AlarmStateTransition alarmStateTransition)
        {
            if (!_relevantTransitions.ContainsKey(alarmStateTransition))
                _relevantTransitions.Add(alarmStateTransition, alarmStateTransition);
        }
        public void RemoveRelevantTransition(AlarmStateTransition alarmStateTransition)
        {
            if (_relevantTransitions.ContainsKey(alarmStateTransition))
                _relevantTransitions.Remove(alarmStateTransition);
        }
        public bool IsRelevantTransition(AlarmStateTransition alarmStateTransition)
        {
            return _relevantTransitions.ContainsKey(alarmStateTransition);
        }

        public string Deactivation
        {
            get
            {
                return _stDeactivation;
            }
            set
            {
                _stDeactivation = value;
            }
        }

        /// <summary>
        /// For Deactivation, the text is edited in place through AlarmCommon.Replace using the
        /// offset and length, position is ignored, and null is returned. For Executable, the edit
        /// and position are passed on and the executable's message is returned, or null if no
        /// executable is set. Any other property leaves everything unchanged and returns null.
        /// </summary>
        public IMessage Replace(AlarmNotificationActionProperty prop, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            IMessage result = null;
            switch (prop)
            {
                case AlarmNotificationActionProperty.Deactivation:
                    AlarmCommon.Replace(ref _stDeactivation, nPositionOffset, nLength, stReplacement);
                    break;
                case AlarmNotificationActionProperty.Executable:
                    if (_executable != null)
                        result = _executable.Replace(position, nPositionOffset, nLength, stReplacement);
                    break;
            }
            return result;
        }

        #endregion

        #region IUpdateableGuids Members

        /// <summary>
        /// Only an executable that implements IUpdateableGuids is updated. Because executables can
        /// be shared by reference with copies made from a template, this also affects every action
        /// that shares the same executable.
        /// </summary>
        public void UpdateGuids()
        {
            if (_executable != null && _executable is IUpdateableGuids)
            {
                ((IUpdateableGuids)_executable).UpdateGuids();
            }
        }

        #endregion
    }
}
