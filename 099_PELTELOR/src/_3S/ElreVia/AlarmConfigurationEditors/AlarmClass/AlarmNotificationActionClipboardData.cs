using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
	/// <summary>
	/// Provides storage for <see cref="IAlarmNotificationAction"/> objects.
	/// </summary>
	[TypeGuid("{427D62A5-53A5-4564-A612-22229BD81784}")]
	[StorageVersion("3.4.3.0")]
	public class AlarmNotificationActionClipboardData : GenericObject2, IClipboardData
	{
		#region Data

		/// <summary>
		/// The arrary of alarm notification action objects.
		/// </summary>
		private IAlarmNotificationAction[] _alarmNotificationActions;

		#endregion

		#region Construction

		/// <summary>
		/// Parameterless constructor required for archiving.
		/// </summary>
		public AlarmNotificationActionClipboardData()
		{
		} // AlarmNotificationActionClipboardData()

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="alarmNotificationActions">
		/// The array of alarm notification action to be contained.
		/// </param>
		internal AlarmNotificationActionClipboardData(IAlarmNotificationAction[] alarmNotificationActions)
		{
			// The array reference is stored as passed, not copied, so later changes made by the
			// caller to its elements show through.
			_alarmNotificationActions = alarmNotificationActions;
		} // AlarmNotificationActionClipboardData()

		#endregion

		#region Properties

		/// <summary>
		/// Gets the array of <see cref="IAlarmNotificationAction"/> objects contained in this clipboard data.
		/// </summary>
		/// <value>
		/// The array of <see cref="IAlarmNotificationAction"/> objects contained in this clipboard data.
		/// </value>
		internal IAlarmNotificationAction[] AlarmNotificationActions
		{
			get
			{
				return _alarmNotificationActions;
			}
		} // AlarmNotificationActions
		#endregion

		/// <summary>
		/// Gets or sets the array of <see cref="IAlarmNotificationAction"/>. object contained in this clipboard data.
		/// </summary>
		/// <value>
		/// The array of <see cref="IAlarmNotificationAction"/> objects.
		/// </value>
		[DefaultSerialization(KEYWORD)]
		[StorageVersion("3.4.3.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private object[] AlarmNotificationActionsToStore
		{
			get
			{
				// Serialization handles the value as object[], so the typed array is copied
				// element by element into an untyped one. The setter performs the reverse copy.
				object[] result = new object[_alarmNotificationActions.Length];
				Array.Copy(_alarmNotificationActions, result, _alarmNotificationActions.Length);
				return result;
			} // get
			set
			{
				// Array.Copy throws if a stored element does not implement
				// IAlarmNotificationAction.
				_alarmNotificationActions = new IAlarmNotificationAction[value.Length];
				
				Array.Copy(value, _alarmNotificationActions, value.Length);
			} // set
		} // AlarmNotificationActionsToStore

		#region IClipboardData implementation

		#region Constants
		/// <summary>
		/// The keyword identifying the attribute holding the array during serialization.
		/// </summary>
		public const string KEYWORD = "AlarmNotificationActions";
		#endregion

		/// <summary>
		/// Gets the format of the data.
		/// </summary>
		/// <value>
		/// A text denoting the format of the data instance.
		/// </value>
		public string Format
		{
			get
			{
				// The format equals the serialization keyword, so the clipboard format and the
				// stored attribute name change together.
				return KEYWORD;
			}
		} // Format

		#endregion
	} // AlarmNotificationActionClipboardData

}
