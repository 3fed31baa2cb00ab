namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels	{

using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

/// <summary>
/// TableModel for notification modes tab of alarm class objects
/// </summary>
[TypeGuid( "{E7BE8F18-120D-4370-A6EA-F8D10E8AA4A3}" )]
internal sealed class AlarmNotificationTableColumns : IAlarmNotificationActionColumnLookup
{
	#region Data members

	internal const int COLIDX_ACTION							= 0;
	/// <summary>
	/// This is a marker, not a real column, since -1 is never a valid index. The real deactivate
	/// index comes from GetColumnIndex(Deactivation).
	/// </summary>
	internal const int COLIDX_DEACTIVATE						= -1;
	// Set dynamically at runtime, depends on the number of state transitions
	private		int _iColDeactivate;
	// Set dynamically at runtime, depends on the number of state transitions
	private		int _iColDetails;

	// Is set to true when the internal framework method Initialize - vital for correct
	// behaviour of this implementation of IAlarmNotificationActionColumnLookup - has been called
	private		bool _bInitialized								= false;
	#endregion
	
	#region Implementation of IAlarmNotificationColumnLookup

	/// <summary>
	/// This must run before either lookup, which otherwise throw InvalidOperationException. With 3
	/// transitions, details becomes 4 and deactivate 5, leaving columns 1 to 3 for the transitions.
	/// </summary>
	public void Initialize( int iCountAlarmStateTransitions )
	{
		_iColDetails		= iCountAlarmStateTransitions + 1;
		_iColDeactivate		= iCountAlarmStateTransitions + 2;

		_bInitialized		= true;
	}

	public int GetColumnIndex( AlarmNotificationActionProperty prop )
	{
		if ( ! _bInitialized )
		{
			throw new System.InvalidOperationException( "IAlarmNotificationActionColumnLookup: Call method Initialize before calling method GetColumnIndex" );
		}
		
		int iCol = 0;

		switch ( prop )
		{
			case AlarmNotificationActionProperty.Notifiable:
				iCol = COLIDX_ACTION;
				break;
			case AlarmNotificationActionProperty.Details:
				iCol = _iColDetails;
				break;
			case AlarmNotificationActionProperty.Deactivation:
				iCol = _iColDeactivate;
				break;
			default:
				// Unknown properties map to -1.
				iCol = -1;
				break;
		}

		return iCol;
	}

	public AlarmNotificationActionProperty GetProperty( int iColumnIndex )
	{
		if ( ! _bInitialized )
		{
			throw new System.InvalidOperationException( "IAlarmNotificationActionColumnLookup: Call method Initialize before calling method GetProperty" );
		}

		// Transition columns and unknown indices fall through and return
		// default(AlarmNotificationActionProperty).
		AlarmNotificationActionProperty prop = default( AlarmNotificationActionProperty );

		if ( iColumnIndex == COLIDX_ACTION )
		{
			prop = AlarmNotificationActionProperty.Notifiable;
		} 
		else if ( iColumnIndex == _iColDetails )
		{
			prop = AlarmNotificationActionProperty.Details;
		}
		else if ( iColumnIndex == _iColDeactivate )
		{
			prop = AlarmNotificationActionProperty.Deactivation;
		}

		return prop;
	}
	#endregion
}



}
