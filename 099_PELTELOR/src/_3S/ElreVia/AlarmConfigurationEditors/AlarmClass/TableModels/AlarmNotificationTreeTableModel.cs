using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Renderer;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels
{
	/// <summary>
	/// Model for data contained in notification sub tables.
	/// </summary>
	public sealed class AlarmNotificationTreeTableModel : AbstractTreeTableModel
	{
		#region Data types
		/// <summary>
		/// Signature shared by the added and changed events: the node, its row and column, and the
		/// new cell value.
		/// </summary>
		internal delegate void AlarmNotificationEventHandler(AlarmNotificationTreeTableNode node, int iRow, int iCol, object value);
		#endregion

		#region Static helper fields

		/// <summary>
		/// Maps IAlarmNotifiable types to Icon objects.
		/// </summary>
		private static Dictionary<Type,string> s_MapIAlarmNotifiableToIconName;

		#endregion

		#region Data

		/// <summary>
		/// The number of contained rows.
		/// </summary>
		private int _iRowCount;

		/// <summary>
		/// The acknowledge method.
		/// </summary>
		private AcknowledgeMethod _acknowledgeMethod;

		/// <summary>
		/// The array of std::AlarmStateTransition objects paired with the instance's parent AlarmClassModel.
		/// </summary>
		private AlarmStateTransition[] _transitions;

		/// <summary>
		/// Represents the least-common-anscestor of all objects holding a reference to myself.
		/// </summary>
		private IAlarmClassObjectEditorModelListener _alarmClassObjectEditorModelListener;

		/// <summary>
		/// Holds the evet handler invoked whenever an alarm notification action is added.
		/// </summary>
		internal event AlarmNotificationEventHandler AlarmNotificationAdded;
		
		/// <summary>
		/// Holds the evet handler invoked whenever an alarm notification action is changed.
		/// </summary>
		internal event AlarmNotificationEventHandler AlarmNotificationChanged;

		#endregion

		#region Construction and termination

		/// <summary>
		/// Static constructor initializing the map of notifiable types to icon names.
		/// </summary>
		static AlarmNotificationTreeTableModel()
		{
			// Keys are interfaces, not concrete types, which is why DetermineIcon tests
			// assignability instead of looking up the runtime type.
			s_MapIAlarmNotifiableToIconName = new Dictionary<Type, string>();
			s_MapIAlarmNotifiableToIconName.Add(typeof(IVariableNotifiable), "NotifiableVariableSmall.ico");
			s_MapIAlarmNotifiableToIconName.Add(typeof(IMessageNotifiable), "NotifiableMessageSmall.ico");
			s_MapIAlarmNotifiableToIconName.Add(typeof(IExecuteNotifiable), "NotifiableExecuteSmall.ico");
			s_MapIAlarmNotifiableToIconName.Add(typeof(ICallNotifiable), "NotifiableCallSmall.ico");
		} // AlarmNotificationTreeTableModel()

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="alarmClassObjectEditorModelListener">
		/// The alarm class object editor model.
		/// </param>
		/// <param name="possibleNotifiables">
		/// The notifiables the user may choose from.
		/// </param>
		/// <param name="acknowledgeMethod">
		/// The acknoweldge method.
		/// </param>
		/// <param name="notificationActions">
		/// The alarm notification actions.
		/// </param>
		/// <param name="iProjectHandle">
		/// The handle of the project to which the editor objects to be used by input assistant belongs.
		/// </param>
		/// <param name="applObjectGuid">
		/// The ID of the application object to which the editor objects to be used by input assistant belongs.
		/// </param>
		/// <param name="inputAssistantCategoriesDeactivation">
		/// Array of categories for the input assistant to be used in the deactivate column of rows containing notifiables.
		/// </param>
		/// <param name="intelliSenseCategoriesDeactivation">
		/// Array of categories for IntelliSense to be used in the deactivate column of rows containing notifiables.
		/// </param>
		/// <param name="inputAssistantCategoriesDetail">
		/// Array of categories for the input assistant to be used in the detail column of rows containing notifiables.
		/// </param>
		/// <param name="intelliSenseCategoriesDetail">
		/// Array of categories for IntelliSense to be used in the detail column of rows containing notifiables.
		/// </param>
		internal AlarmNotificationTreeTableModel(
			IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener,
			IAlarmNotifiable[] possibleNotifiables,
			AcknowledgeMethod acknowledgeMethod,
			IAlarmNotificationAction[] notificationActions,
			int iProjectHandle,
			Guid applObjectGuid,
			IInputAssistantCategory[] inputAssistantCategoriesDeactivation,
			IInputAssistantCategory[] intelliSenseCategoriesDeactivation,
			IInputAssistantCategory[] inputAssistantCategoriesDetail,
			IInputAssistantCategory[] intelliSenseCategoriesDetail)
		{		
			// Initialize the helpers
			_alarmClassObjectEditorModelListener = alarmClassObjectEditorModelListener;

			// Get the related acknowledge method polymorphic helper.
			_acknowledgeMethod = acknowledgeMethod;


			// Notifiable...
			List<IconComboBoxItem> comboBoxItems = new List<IconComboBoxItem>();
			// Each combo item carries the notifiable itself, with its name as text and its type
			// icon. The editor later matches the current value by that name.
			for (int i = 0; i < possibleNotifiables.Length; i++)
			{
				comboBoxItems.Add(new PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem(((IConfigurable) possibleNotifiables[i]).Name, DetermineIcon(possibleNotifiables[i]), possibleNotifiables[i]));
				
			}
		
			// This column is added first and therefore has index 0. IsNotEmpty and the renderer's
			// fallback width of 100 rely on that.
			UnderlyingModel.AddColumn(
				// Localized column name
				Strings.NotificationTableAction_Label,
			
				// Horizontal alignment to use
				HorizontalAlignment.Left,

				// Become owner of passed renderer
				new AlarmNotifiableTreeTableViewRenderer(100),

				// Become owner of passed editor
				new AlarmNotifiableIconComboBoxTreeTableViewEditor(comboBoxItems),

				// IsEditable
				true
			);
			
			// Transitions...
			IAlarmStateGraph alarmStateGraph = AlarmConfigurationEditors.Common.Utils.AlarmStateGraphFactory.CreateInstance(acknowledgeMethod);
			// One checkbox column is added per transition. Their number depends on the acknowledge
			// method, so the Details and Deactivate columns have no fixed index.
			_transitions = alarmStateGraph.Transitions;
			for (int i = 0; i < _transitions.Length; i++)
			{
				UnderlyingModel.AddColumn(
					// Localized column name
					AlarmConfigurationEditors.Common.Utils.GetAlarmStateTransitionName((AlarmStateTransition) _transitions[i]),
			
					// Horizontal alignment to use
					HorizontalAlignment.Left,

					CheckBoxTreeTableViewRenderer.CheckBox,

					CheckBoxTreeTableViewEditor.CheckBox,

					// IsEditable
					true
				);
			}
			
			// Detail...
			SingleLineIECTextEditorControlTreeTableViewEditor editor = new SingleLineIECTextEditorControlTreeTableViewEditor(
				iProjectHandle,
				applObjectGuid,
				inputAssistantCategoriesDetail,
				intelliSenseCategoriesDetail,
				180,
				IsNotEmpty
			);
			// Renderer and editor of the Details column share the width 180.
			UnderlyingModel.AddColumn(
				// Localized column name
				Strings.NotificationTableDetails_Label,
			
				// Horizontal alignment to use
				HorizontalAlignment.Left,

				// Become owner of passed renderer
				new DetailTreeTableViewRenderer(180, false, Strings.AddNewNotificationActionHint_Text),

				// Become owner of passed editor
				editor,

				// IsEditable
				true
			);
			
			// Deactivated by...
			SingleLineIECTextEditorControlTreeTableViewEditor deactivatedEditor = new SingleLineIECTextEditorControlTreeTableViewEditor(
				iProjectHandle,
				applObjectGuid,
				inputAssistantCategoriesDeactivation,
				intelliSenseCategoriesDeactivation,
				175,
				IsNotEmpty
			);
			// The same object serves as both renderer and editor of the deactivation column.
			UnderlyingModel.AddColumn(
				// Localized column name
				Strings.NotificationTableDeactivate_Label,
			
				// Horizontal alignment to use
				HorizontalAlignment.Left,

				// Hand over owner ship
				deactivatedEditor,

				// Hand over owner ship
				deactivatedEditor,

				// IsEditable
				true
			);


			// Note that notificationActions might as well be null if we
			// have to construct an empty struct!
			_iRowCount = 0;

			// A null or empty action array yields a table holding only the trailing empty row.
			if (null != notificationActions && 0 < notificationActions.Length)
			{
				for (int i = 0; i < notificationActions.Length; i++)
				{
					AlarmNotificationTreeTableNode node = new AlarmNotificationTreeTableNode(notificationActions[i], this, _alarmClassObjectEditorModelListener);
					UnderlyingModel.AddRootNode(node);
					_iRowCount++;
				}
			}

			// Called last so that the table always ends with an empty row for adding a new action.
			EnsureEmptyNode();
		} // AlarmNotificationTreeTableModel()
		#endregion
		

		#region Static helper functions

		/// <summary>
		/// Determines the icon associated with an alarm notifiable instance.
		/// </summary>
		/// <param name="alarmNotifiable">
		/// The alarm notifiable whose icon for display purposes ist to be determined.
		/// </param>
		/// <returns>
		/// The icon or null if none available.
		/// </returns>
		internal static Icon DetermineIcon(IAlarmNotifiable alarmNotifiable)
		{
			Icon icon = null;

			string stIconName = null;

			// The runtime type is tested for assignability against each interface key, and the
			// first match wins.
			ICollection<Type> types = s_MapIAlarmNotifiableToIconName.Keys;
			foreach(Type type in types)
			{
				// A notifiable implementing none of the mapped interfaces gets no icon, and the
				// renderer then draws the name alone.
				if (null != type && type.IsAssignableFrom(alarmNotifiable.GetType()))
				{
					stIconName = s_MapIAlarmNotifiableToIconName[type];
					break;
				}
			}

			if (null != stIconName)
			{
				// Icon names in the map are relative; the resource namespace prefix is added here.
				icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof (AlarmNotificationTreeTableModel), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources." + stIconName);
			}

			return icon;
		} // DetermineIcon()
		#endregion


		#region IFactory6AlarmNotification - related methods

		/// <summary>
		/// Gets the acknowledge method held by the underlying AlarmClassModel.
		/// </summary>
		internal AcknowledgeMethod AcknowledgeMethod
		{
			get
			{
				return _acknowledgeMethod;
			}
		}

		/// <summary>
		/// Gets the alarm state transitions belonging to the acknowledge method.
		/// </summary>
		internal AlarmStateTransition[] AlarmStateTransitions
		{
			get
			{
				return _transitions;
			}
		} // AlarmStateTransitions
		#endregion

		#region Row operations

		/// <summary>
		/// Ensures that an empty row is present right after the last present and non-empty row.
		/// </summary>
		internal void EnsureEmptyNode()
		{
			// With no rows at all, an empty row is always added.
			bool bEmptyNodeRequired = true;
							
			ITreeTableNode sentinel = Sentinel;
			int iChildCount = sentinel.ChildCount;
			if (0 < iChildCount)
			{
				// Test last node in list
				AlarmNotificationTreeTableNode node = sentinel.GetChild(iChildCount - 1) as AlarmNotificationTreeTableNode;
				// Only the last row is tested. An empty row is added when the table ends with a
				// filled row; empty rows elsewhere do not count.
				bEmptyNodeRequired = !node.IsEmpty;
			}

			if (bEmptyNodeRequired)
			{
				AlarmNotificationTreeTableNode node = new AlarmNotificationTreeTableNode(this, _alarmClassObjectEditorModelListener);
				UnderlyingModel.AddRootNode(node);
				_iRowCount++;
			}
        }


		/// <summary>
		/// Deletes an alarm notification action in row iIndex.
		/// </summary>
		/// <param name="iIndex">
		/// Which alarm notification action should be deleted.
		/// </param>
		internal void DeleteRow(int iIndex)
		{
			UnderlyingModel.RemoveRootNode(iIndex);
			_iRowCount--;
		} // DeleteRow()
		

		/// <summary>
		/// Inserts a new entry in the position of row.
		/// </summary>
		/// <param name="node">
		/// The node to be inserted.
		/// </param>
		/// <param name="iIndex">
		/// Which alarm notification action should be inserted.
		/// </param>
		internal void InsertRow(AlarmNotificationTreeTableNode node, int iIndex)
		{	
			// An index inside the current rows inserts before that row, and an index equal to the
			// count appends. Any other index is ignored, and the count stays unchanged.
			if (0 <= iIndex && iIndex < _iRowCount)
			{
				UnderlyingModel.InsertRootNode(iIndex, node);
				_iRowCount++;
			}
			else if (iIndex == _iRowCount)
			{
				UnderlyingModel.AddRootNode(node);
				_iRowCount++;
			}
		} // InsertRow()

		
		/// <summary>
		/// Gets the the number of rows.
		/// </summary>
		/// <value>
		/// The number of rows.
		/// </value>
		internal int RowCount
		{
			get
			{
				// Counts the sentinel's children, which includes the trailing empty row.
				return UnderlyingModel.Sentinel.ChildCount;
			}
		}

		#endregion

		#region Copy operations

		/// <summary>
		/// Merges an array of IAlarmNotificationAction objects with the entries held by this table model.
		/// </summary>
		/// <param name="other">
		/// The other array to be merged with the contents of this table model.
		/// </param>
		internal void Merge(AlarmNotificationTreeTableModel other)
		{
			AlarmNotificationTreeTableNode[] nodes = other.Nodes;
			if (null != nodes)
			{
				for (int i = 0; i < nodes.Length; i++)
				{
					// Rows without an action, such as the trailing empty row, are skipped.
					if (null != nodes[i].AlarmNotificationAction)
					{
						// Insert a copy of the given IAlarmNotificationAction object...
						IAlarmNotificationAction notificationAction = AlarmConfigurationEditors.Common.Utils.AlarmNotificationActionFactory.CreateInstance(_acknowledgeMethod, nodes[i].AlarmNotificationAction);
						// The action is recreated for this table's acknowledge method rather than
						// shared with the other model.
						AlarmNotificationTreeTableNode node = new AlarmNotificationTreeTableNode(notificationAction, this, _alarmClassObjectEditorModelListener);
						// Each copy is placed at the row index its source row had in the other
						// table.
						InsertRow(node, i);
					}
				}
			}
		}  // Merge()


		/// <summary>
		/// Gets an array of <see cref="AlarmNotificationTreeTableNode"/> objects.
		/// </summary>
		internal AlarmNotificationTreeTableNode[] Nodes
		{
			get
			{
				int iChildCount = UnderlyingModel.Sentinel.ChildCount;
				AlarmNotificationTreeTableNode[] nodes = new AlarmNotificationTreeTableNode[iChildCount];
				for (int i = 0; i < iChildCount; i++)
				{
					// The cast assumes every root node is an AlarmNotificationTreeTableNode; any
					// other node type throws InvalidCastException.
					nodes[i] = (AlarmNotificationTreeTableNode) UnderlyingModel.Sentinel.GetChild(i);
				}
				return nodes;
			}
		} // Nodes

		#endregion

		#region Event management

		/// <summary>
		/// This method is exposed internally.
		/// </summary>
		/// <param name="node">
		/// The node whose data has been changed.
		/// </param>
		internal void RaiseChanged(AlarmNotificationTreeTableNode node)
		{
			// The row index is looked up from the sentinel when the event is raised, so it
			// reflects the node's current position.
			RaiseChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(node), node));
		} // RaiseChanged()
		
		/// <summary>
		/// Raises the <see cref="AlarmNotificationAdded"/> event.
		/// </summary>
		/// <param name="node">
		/// The node which to which the event is related.
		/// </param>
		/// <param name="iRow">
		/// Row of changed IAlarmNotificationAction object.
		/// </param>
		/// <param name="iCol">
		/// Column of changed callback.
		/// </param>
		/// <param name="value">
		/// The new 'value'.
		/// </param>
		internal void RaiseNotificationActionAdded(AlarmNotificationTreeTableNode node, int iRow, int iCol, object value)
		{
			if (null != AlarmNotificationAdded)
			{
				AlarmNotificationAdded(node, iRow, iCol, value);
			}
			// After an add, a new empty row is appended if the filled row was last, whether or not
			// anyone handles the event.
			EnsureEmptyNode();
		} // RaiseNotificationActionAdded()

		/// <summary>
		/// Raises the <see cref="AlarmNotificationChanged"/> event.
		/// </summary>
		/// <param name="node">
		/// The node which to which the event is related.
		/// </param>
		/// <param name="iRow">
		/// Row of changed IAlarmNotificationAction object.
		/// </param>
		/// <param name="iCol">
		/// Column of changed callback.
		/// </param>
		/// <param name="value">
		/// The new 'value'.
		/// </param>
		internal void RaiseNotificationActionChanged(AlarmNotificationTreeTableNode node, int iRow, int iCol, object value)
		{
			if (null != AlarmNotificationChanged)
			{
				AlarmNotificationChanged(node, iRow, iCol, value);
			}
		} // RaiseNotificationActionChanged()
		
		#endregion
		
		#region Customized tree table view editor

		/// <summary>
		/// Tree table view editor allowing to select from list of alarm notifiables.
		/// </summary>
		/// <remarks>
		/// Specialization of <see cref="IconComboBoxTreeTableViewEditor"/> which is aware of already selected items.
		/// </remarks>
		private class AlarmNotifiableIconComboBoxTreeTableViewEditor : IconComboBoxTreeTableViewEditor
		{
			private string[] _stComboItems;
			
			
			internal AlarmNotifiableIconComboBoxTreeTableViewEditor(List<IconComboBoxItem> comboBoxItems)
			: base (comboBoxItems)
			{
				// The item texts are copied once at construction; GetIndexToSelect only consults
				// this copy.
				_stComboItems = new string[comboBoxItems.Count];
				for (int i = 0; i < comboBoxItems.Count; i++)
				{
					_stComboItems[i] = comboBoxItems[i].Text;
				}
			} // AlarmNotifiableIconComboBoxTreeTableViewEditor()
			
			#region IconComboBoxTreeTableViewEditor overrides
			
			/// <summary>
			/// Given the assigned <paramref name="value"/> determines the index to select in <see cref="TableEditControl.Items"/>.
			/// </summary>
			/// <param name="value">The value determining the result.</param>
			/// <returns>The item's index to select or null if no item is to be selected. .</returns>
			public override int GetIndexToSelect(object value)
			{
				// -1 means no item is selected. The first item whose text equals the notifiable's
				// name (ordinal, case-sensitive) is chosen, so of two equal names the first wins.
				int iIndexToSelect = -1;

				if (null != value && value is IAlarmNotifiable)
				{
					// Retrieve own text...
					int i = 0;
					bool bFound = false;
					string stOwnTextKey = ((IAlarmNotifiable) value).Name;
					while (i < _stComboItems.Length && !bFound)
					{
						if (stOwnTextKey.Equals(_stComboItems[i]))
						{
							bFound = true;
							iIndexToSelect = i;
						}
						else
						{
							i++;
						}
					}
				}
				return iIndexToSelect;
			} // GetIndexToSelect()

			#endregion
		} // AlarmNotifiableIconComboBoxTreeTableViewEditor

		#endregion
		
		#region Model event listeners
		
		private bool IsNotEmpty(TreeTableViewNode node)
		{
			// Examine the type of the cell value...
			bool bIsNotEmpty = true;
			// A row without cell values counts as not empty. Otherwise column 0 has to hold a
			// notifiable. This method is passed to both text editors.
			if (0 < node.CellValues.Count)
			{
				bIsNotEmpty = node.CellValues[0] is IAlarmNotifiable;
			}
			return bIsNotEmpty;
		}

		#endregion

	} // AlarmNotificationTreeTableModel
}
