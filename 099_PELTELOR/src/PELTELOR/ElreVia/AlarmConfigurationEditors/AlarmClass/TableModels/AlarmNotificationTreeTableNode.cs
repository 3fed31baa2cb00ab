namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels	{
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable;
using PELTELOR.ElreVia.Controls.Controls;

/// <summary>
/// TreeTableModel for the alarm communication part within an alarm class
/// </summary>
internal sealed class AlarmNotificationTreeTableNode : AlarmObjectTreeTableNode, ITreeTableNode	{

	#region Data members

	private AlarmNotificationTableColumns				_alarmNotificationTableColumns;

    /// <summary>
    /// The actual action displayed by this tree table row or <c ref="false">null</c> if this row represents an empty action
    /// </summary>
    private IAlarmNotificationAction					_alarmNotificationAction;

	private AlarmNotificationTreeTableModel				_owningModel;

    /// <summary>
    /// The cached alarm state transitions per notification action
    /// </summary>
    private AlarmStateTransitionWrapper[]				_alarmStateTransitionsWrappers;

	private IAlarmClassObjectEditorModelListener		_alarmClassObjectEditorModelListener;

	#endregion

	#region Construction and initialization

	internal AlarmNotificationTreeTableNode( AlarmNotificationTreeTableModel owningModel,
											 IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener )
	{
		Initialize( null, owningModel, alarmClassObjectEditorModelListener );
	}

	internal IAlarmNotificationAction AlarmNotificationAction
	{
		get { return _alarmNotificationAction; }
		set { _alarmNotificationAction = value; }
	}

	internal AlarmStateTransitionWrapper[] AlarmStateTransitionWrappers
	{
		get { return _alarmStateTransitionsWrappers; }
	}

	/// <summary>
	/// Resolves the marker COLIDX_DEACTIVATE (-1) to the runtime deactivate column. Markers other
	/// than action and deactivate always yield false.
	/// </summary>
	internal bool IsColumnIndex( int nColumnIndex,
								 int iColumnToCheck )
	{
		bool bIsCol = false;

		switch ( iColumnToCheck )
		{
			case AlarmNotificationTableColumns.COLIDX_ACTION	:
				bIsCol = ( (int) AlarmNotificationTableColumns.COLIDX_ACTION == nColumnIndex );
				break;
			case AlarmNotificationTableColumns.COLIDX_DEACTIVATE:
				bIsCol = ( ColDeactivate == nColumnIndex );
				break;
			default:
				break;
		}

		return bIsCol;
	}

	internal AlarmNotificationTreeTableNode( IAlarmNotificationAction alarmNotificationAction,
											 AlarmNotificationTreeTableModel owningModel,
                                             IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener )
	{
		Initialize( alarmNotificationAction, owningModel, alarmClassObjectEditorModelListener );
	}

	private void Initialize( IAlarmNotificationAction alarmNotificationAction,
							 AlarmNotificationTreeTableModel owningModel,
							 IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener )
	{
		_alarmNotificationAction = alarmNotificationAction;

		_owningModel = owningModel;

		_alarmClassObjectEditorModelListener = alarmClassObjectEditorModelListener;

		// The owning model must already hold its transitions, because their count fixes this row's
		// column layout.
		AlarmStateTransition[] alarmStateTransitions = owningModel.AlarmStateTransitions;

		int iAlarmStateTransitions = alarmStateTransitions.Length;

		_alarmNotificationTableColumns = new AlarmNotificationTableColumns();
		// With N transitions the columns are 0 action, 1..N transitions, N+1 details and N+2
		// deactivate. For 3 transitions that gives details 4 and deactivate 5.
		_alarmNotificationTableColumns.Initialize( iAlarmStateTransitions );

		// All AlarmStateTransitions to AlarmStateTransitionWrappers
		_alarmStateTransitionsWrappers = new AlarmStateTransitionWrapper[ iAlarmStateTransitions ];

		// There is one wrapper per transition, in model order, so wrapper i backs column i + 1.
		for ( int i = 0; i < iAlarmStateTransitions; i++ )
		{
			_alarmStateTransitionsWrappers[ i ] = new AlarmStateTransitionWrapper( alarmStateTransitions[ i ] );

			// On an empty row Selected keeps its default of false.
			if ( null != alarmNotificationAction )
			{
				_alarmStateTransitionsWrappers[ i ].Selected = alarmNotificationAction.IsRelevantTransition( alarmStateTransitions[ i ] );
			}
		}
    }
	#endregion

	#region Public methods

	internal bool IsEmpty
	{
		get { return ( null == _alarmNotificationAction ); }
	}

	#endregion

	#region Implementation of ITreeTableNode

	public int GetIndex( ITreeTableNode node )
	{
		return _owningModel.Sentinel.GetIndex( node );
	}

	/// <summary>
	/// An empty row returns an empty string for every column. Transition columns read wrapper
	/// nColumnIndex - 1, so column 1 reads wrapper 0.
	/// </summary>
	public object GetValue( int nColumnIndex )
	{
		object oRtnVal = string.Empty;

		if ( null != _alarmNotificationAction )
		{
			if ( nColumnIndex == AlarmNotificationTableColumns.COLIDX_ACTION )
			{
				oRtnVal = _alarmNotificationAction.Executable;
			}
			else if ( ColDeactivate == nColumnIndex )
			{
				oRtnVal = _alarmNotificationAction.Deactivation;

				// A missing deactivation is shown as an empty string instead of null.
				if ( null == oRtnVal )
				{
					oRtnVal = string.Empty;
				}
			}
			else if ( ColDetails == nColumnIndex )
			{
				// The details cell gets an adapter built from the executable, not the executable
				// itself.
				oRtnVal = DefaultDetailAdapter.CreateInstance( _alarmNotificationAction.Executable );
			}
			else
			{
				// All other columns show the relevant flags, read relevant flags from list
				// of wrappers
				oRtnVal = _alarmStateTransitionsWrappers[ nColumnIndex - 1 ].Selected;
			}
		}

		return oRtnVal;
	}

	/// <summary>
	/// A filled row accepts edits in every column.
	/// </summary>
	public bool IsEditable( int nColumnIndex )
	{
		// In an empty row only the action column and the details column are editable.
        return ( IsEmpty ? ( nColumnIndex == AlarmNotificationTableColumns.COLIDX_ACTION ||
                             nColumnIndex == ColDetails
                           )
                         : true
        );        
	}

	public void SetValue( int nColumnIndex, object value )
	{
		// The row index is taken once, so the add, change and focus steps all address the same
		// row.
		int iRowIndex = GetIndex( this );

		// Editing an empty row creates its action, and afterwards focus is moved to the edited
		// cell on the primary thread.
		if ( IsEmpty )
		{
            // In case of setting the details, the whole notifiable must
            // be set a priori. In all other cases, simply adding the method
            // call with the desired parameters is sufficient.
            // Constructing the add and change requests needs to occur separately
            // one after the other.

			if ( nColumnIndex == ColDetails )
			{
                // A details edit on an empty row first adds a new variable notifiable in the
                // action column. The details are then raised as a change, so the add must come
                // before the change.
                IAlarmNotifiable alarmNotifiable = ChangeAlarmNotificationDetailTreeTableNodeAction.VariableNotifiable.NewInstance;

                _owningModel.RaiseNotificationActionAdded(
                    this,
				    iRowIndex,
                    _alarmNotificationTableColumns.GetColumnIndex(AlarmNotificationActionProperty.Notifiable),
				    alarmNotifiable
			    );

                _owningModel.RaiseNotificationActionChanged( this, iRowIndex, nColumnIndex, value );
			} 
            else
			{
                // Any other edit on an empty row is raised as an add carrying the edited column
                // and value.
                _owningModel.RaiseNotificationActionAdded( this, iRowIndex, nColumnIndex, value );
			}

            // Jump into the physical table which contains this logical
            // node and set the focus onto this cell
            SystemInstances.Engine.InvokeInPrimaryThread(
                new SetFocusInPrimaryDelegate( SetFocusInPrimary    ),
                new object[] { iRowIndex, nColumnIndex              },
                true
                );
			
		}
		else
		{
			// The node never writes to the action itself; the model's listeners receive the
			// change.
			_owningModel.RaiseNotificationActionChanged( this, iRowIndex, nColumnIndex, value );
		}
	}

    // Setting the focus in the primary thread
    private delegate void SetFocusInPrimaryDelegate(
                                    int iRowIndex,
                                    int iColIndex
    );
    private void SetFocusInPrimary( int iRowIndex, int iColIndex )
    {
        _alarmClassObjectEditorModelListener.FocusCell( iRowIndex, iColIndex );
    }

    /// <summary>
    /// The deactivate and details indices depend on the transition count, so they come from the
    /// lookup rather than from constants.
    /// </summary>
    private int ColDeactivate
    {
        get { return _alarmNotificationTableColumns.GetColumnIndex( AlarmNotificationActionProperty.Deactivation ); }
    }

    internal int ColDetails
    {
        get { return _alarmNotificationTableColumns.GetColumnIndex( AlarmNotificationActionProperty.Details ); }
    }

#endregion
}



}
