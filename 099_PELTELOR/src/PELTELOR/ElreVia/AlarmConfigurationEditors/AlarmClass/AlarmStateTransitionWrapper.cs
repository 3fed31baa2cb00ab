/*
 * Pairs an alarm state transition with a selection flag so the pair can be duplicated through
 * ICloneable. Clone builds a new wrapper and assigns both fields directly, without cloning the
 * transition itself.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass	{
using System;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;

/// <summary>
/// This wrapper is required to copy an alarm state transition during cloning alarm notification action
/// </summary>
internal sealed class AlarmStateTransitionWrapper : ICloneable
{
	#region Data members

	private AlarmStateTransition		_alarmStateTransition;

	/// <summary>
	/// The public constructor never sets this flag, so a newly wrapped transition starts unselected
	/// until Selected is assigned.
	/// </summary>
	private bool						_bSelected;
	#endregion

	#region Construction and Initialization

	/// <summary>
	/// Only Clone uses this constructor, and it fills both fields right after creating the
	/// instance.
	/// </summary>
	private AlarmStateTransitionWrapper()
	{
    
	}

	internal AlarmStateTransitionWrapper( AlarmStateTransition alarmStateTransition )
	{
		_alarmStateTransition = alarmStateTransition;
	}
	#endregion

	#region Internal methods

	internal AlarmStateTransition AlarmStateTransition
	{
		get { return _alarmStateTransition; }
		set { _alarmStateTransition = value; }
	}

	internal bool Selected
	{
		get { return _bSelected; }
		set { _bSelected = value; }
	}

	#endregion

	#region Implementation of ICloneable
	public object Clone()
	{
		AlarmStateTransitionWrapper wr = new AlarmStateTransitionWrapper();

		wr._alarmStateTransition = _alarmStateTransition;
		wr._bSelected = _bSelected;

		return wr;
	}
	#endregion
}



}
