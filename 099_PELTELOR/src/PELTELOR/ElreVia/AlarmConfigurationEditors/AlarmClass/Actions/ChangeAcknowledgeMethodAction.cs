/*
 * Records a switch of an alarm class's acknowledge method as one undoable step. On undo or redo it
 * swaps three things together: the acknowledge method itself, the pair of notification and
 * display-option table models, and the class's per-state display options and notification actions.
 * The constructor takes all snapshots up front. It merges the new table models with the old ones,
 * keeps the display options of every state in the old method's state graph, and carries over to
 * the new side only the states both graphs share. It then collects the new notification actions
 * from the merged notification table. Undo and Redo run the same sequence with old and new
 * swapped, and both return the notification properties position.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions
{
    internal sealed class ChangeAcknowledgeMethodAction : AbstractAction, IUndoableAction
    {
        #region Member Attributes

        // Input attributes
        private AcknowledgeMethod _oldAcknowledgeMethod;
        private AcknowledgeMethod _newAcknowledgeMethod;
        /// <summary>
        /// Both table model pairs are kept so Undo and Redo can hand the matching pair to the
        /// listener and to the object model; the constructor merges each new model with its old
        /// counterpart.
        /// </summary>
        private AlarmNotificationTreeTableModel _oldAlarmNotificationTableModel = null;
        private AlarmNotificationTreeTableModel _newAlarmNotificationTableModel = null;
        private DisplayOptionsTreeTableModel _oldDisplayOptionsTableModel = null;
        private DisplayOptionsTreeTableModel _newDisplayOptionsTableModel = null;

        // Private attributes
        private Dictionary<AlarmState, IDisplayOptions> _oldDisplayOptions = new Dictionary<AlarmState, IDisplayOptions>();
        /// <summary>
        /// Display options keyed by alarm state; the new map only ever holds entries copied from
        /// the old map, limited to states that the new acknowledge method's graph also contains.
        /// </summary>
        private Dictionary<AlarmState, IDisplayOptions> _newDisplayOptions = new Dictionary<AlarmState, IDisplayOptions>();
        /// <summary>
        /// Notification actions before the change, as the object's NotificationActions property
        /// returned them, and after it, as collected from the merged notification table.
        /// </summary>
        private IAlarmNotificationAction[] _oldAlarmNotificationActions;
        private IAlarmNotificationAction[] _newAlarmNotificationActions;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeAcknowledgeMethodAction(
            AcknowledgeMethod oldAcknowledgeMethod,
            AcknowledgeMethod newAcknowledgeMethod,
            AlarmNotificationTreeTableModel oldAlarmNotificationTableModel,
            AlarmNotificationTreeTableModel newAlarmNotificationTableModel,
            DisplayOptionsTreeTableModel oldDisplayOptionsTableModel,
            DisplayOptionsTreeTableModel newDisplayOptionsTableModel,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _oldAcknowledgeMethod = oldAcknowledgeMethod;
            _newAcknowledgeMethod = newAcknowledgeMethod;

            _oldAlarmNotificationTableModel = oldAlarmNotificationTableModel;
            _newAlarmNotificationTableModel = newAlarmNotificationTableModel;

            _oldDisplayOptionsTableModel = oldDisplayOptionsTableModel;
            _newDisplayOptionsTableModel = newDisplayOptionsTableModel;

            // The merge runs before the nodes are read further down, so the new notification
            // actions are taken from the merged model.
            _newDisplayOptionsTableModel.Merge(_oldDisplayOptionsTableModel);
            _newAlarmNotificationTableModel.Merge(_oldAlarmNotificationTableModel);

            // Snapshot the current display options for every state of the old method's graph;
            // Dictionary.Add throws if the graph yields the same state twice.
            IAlarmStateGraph asg = AlarmStateGraphFactory.CreateInstance(oldAcknowledgeMethod);
            foreach (AlarmState oldAlarmState in asg.States)
            {
                _oldDisplayOptions.Add(oldAlarmState, alarmClassObjectModel.AlarmClassObjectToModify.GetDisplayOptions(oldAlarmState));
            }
            // Only states found in both graphs keep their options. Example: old states {A, B, C}
            // and new states {A, D} give a new map holding only A with A's old options, while D
            // gets no entry.
            asg = AlarmStateGraphFactory.CreateInstance(newAcknowledgeMethod);
            foreach (AlarmState newAlarmState in asg.States)
            {
                IDisplayOptions displayOptions = null;
                if (_oldDisplayOptions.TryGetValue(newAlarmState, out displayOptions))
                {
                    _newDisplayOptions.Add(newAlarmState, displayOptions);
                }
            }

            _oldAlarmNotificationActions = alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions;
            // Actions are gathered in node order, skipping nodes without an action; a null node
            // array leaves the list empty, so the stored array is empty rather than null.
            AlarmNotificationTreeTableNode[] nodes = _newAlarmNotificationTableModel.Nodes;
            List<IAlarmNotificationAction> actions = new List<IAlarmNotificationAction>();
            if (null != nodes)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    if (null != nodes[i].AlarmNotificationAction)
                    {
                        actions.Add(nodes[i].AlarmNotificationAction);
                    }
                }
            }
            _newAlarmNotificationActions = actions.ToArray();
        }

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeAcknowledgeMethodAction_Description, _oldAcknowledgeMethod, _newAcknowledgeMethod);
            }
        }

        public Object Undo()
        {
            _alarmClassObjectModel.AlarmClassObjectToModify.AcknowledgeMethod = _oldAcknowledgeMethod;
            _alarmClassObjectEditorModelListener.AcknowledgeMethodChanged(_oldAcknowledgeMethod);

            _alarmClassObjectEditorModelListener.SetTableModel(_oldAlarmNotificationTableModel);
            _alarmClassObjectEditorModelListener.SetTableModel(_oldDisplayOptionsTableModel);
            _alarmClassObjectModel.SetTableModels(_oldAlarmNotificationTableModel, _oldDisplayOptionsTableModel);

            // Clear the options of the new states before writing the old ones back; states present
            // in both maps end with their old options because the set loop runs last.
            foreach (AlarmState newAlarmState in _newDisplayOptions.Keys)
            {
                _alarmClassObjectModel.AlarmClassObjectToModify.RemoveDisplayOptions(newAlarmState);
            }
            foreach (KeyValuePair<AlarmState, IDisplayOptions> pair in _oldDisplayOptions)
            {
                _alarmClassObjectModel.AlarmClassObjectToModify.SetDisplayOptions(pair.Key, pair.Value);
            }

			if (_newAlarmNotificationActions != null)
			{
            	int iLength = _newAlarmNotificationActions.Length;
            	if (0 < iLength)
            	{
                	// Removing from the highest index down to zero keeps every index still to be
                	// removed valid while the list shrinks; as many positions are removed as there
                	// are new actions.
                	for (int i = iLength-1; i >= 0; i--)
                	{
                    	_alarmClassObjectModel.AlarmClassObjectToModify.RemoveNotificationActionAt(i);
                	}
            	}
			}

			if (_oldAlarmNotificationActions != null)
			{
            	int iLength = _oldAlarmNotificationActions.Length;
            	if (0 < iLength)
            	{
                	// The old actions are appended back in their original order.
                	for (int i = 0; i < iLength; i++)
                	{
                    	_alarmClassObjectModel.AlarmClassObjectToModify.AddNotificationAction(_oldAlarmNotificationActions[i]);
                	}
            	}
			}

            return EditorPosition.AlarmNotificationProperties;
        }

        /// <summary>
        /// Mirror of Undo: installs the new method and table models, replaces the old states'
        /// display options with the new map, so states only the old graph has are removed and not
        /// written back, then swaps the old notification actions for the new ones.
        /// </summary>
        public Object Redo()
        {
            _alarmClassObjectModel.AlarmClassObjectToModify.AcknowledgeMethod = _newAcknowledgeMethod;
            _alarmClassObjectEditorModelListener.AcknowledgeMethodChanged(_newAcknowledgeMethod);

            _alarmClassObjectEditorModelListener.SetTableModel(_newAlarmNotificationTableModel);
            _alarmClassObjectEditorModelListener.SetTableModel(_newDisplayOptionsTableModel);
            _alarmClassObjectModel.SetTableModels(_newAlarmNotificationTableModel, _newDisplayOptionsTableModel);

            foreach (AlarmState oldAlarmState in _oldDisplayOptions.Keys)
            {
                _alarmClassObjectModel.AlarmClassObjectToModify.RemoveDisplayOptions(oldAlarmState);
            }
            foreach (KeyValuePair<AlarmState, IDisplayOptions> pair in _newDisplayOptions)
            {
                _alarmClassObjectModel.AlarmClassObjectToModify.SetDisplayOptions(pair.Key, pair.Value);
            }

			if (_oldAlarmNotificationActions != null)
			{
            	int iLength = _oldAlarmNotificationActions.Length;
            	if (0 < iLength)
            	{
                	// Same high-to-low removal as in Undo, this time sized by the old action
                	// count.
                	for (int i = iLength-1; i >= 0; i--)
                	{
                    	_alarmClassObjectModel.AlarmClassObjectToModify.RemoveNotificationActionAt(i);
                	}
            	}
			}

			if (_newAlarmNotificationActions != null)
			{
            	int iLength = _newAlarmNotificationActions.Length;
            	if (0 < iLength)
            	{
                	for (int i = 0; i < iLength; i++)
                	{
                    	_alarmClassObjectModel.AlarmClassObjectToModify.AddNotificationAction(_newAlarmNotificationActions[i]);
                	}
            	}
			}

            return EditorPosition.AlarmNotificationProperties;
        }

        #endregion
    }
}
