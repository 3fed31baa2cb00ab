using System;

using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.InputAssistant
{
	/// <summary>
	/// Provides input assistant category for r-values of variable notifiables.
	/// </summary>
	/// <remarks>
	/// Indented to be instantiated once per alarm class object editor.
	/// </remarks>
	internal sealed class VariableNotifiableRValueCategory : IInputAssistantCategory
	{
		/// <summary>
		/// The model is kept rather than a snapshot of its selection, because the selected
		/// notifiable is read anew on every GetItems call.
		/// </summary>
		private IAlarmClassObjectModel _alarmClassObjectModel;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="alarmClassObjectModel">
		/// The alarm class object model to be used later to determine the selected variable notifiable.
		/// </param>
		internal VariableNotifiableRValueCategory(IAlarmClassObjectModel alarmClassObjectModel)
		{
			_alarmClassObjectModel = alarmClassObjectModel;
		} // VariableNotifiableRValueCategory()
		
		/// <summary>
		/// Gets or sets the name of the category.
		/// </summary>
		/// <value>
		/// The name of the category, e.g. &quot;All&quot;.
		/// </value>
		public string Name
		{
			get
			{
				return Strings.PlaceholderCategory_Name;
			}
			// The name always comes from the localized string, so any assigned value is dropped.
			set
			{
				// Ignore that
			}
		} // Name
		
		/// <summary>
		/// Gets a value indicating weather this category enables the structured view.
		/// </summary>
		/// <returns>
		/// If <b>true</b>, the input assistant gets switched into structured view whenever this category gets selected.
		/// </returns>
		public bool EnableStructuredView
		{
			get
			{
				// This category never switches the input assistant into structured view.
				return false;
			}
		} // EnableStructuredView

		/// <summary>
		/// Whether the category has no items for the object (no placeholders to offer).
		/// </summary>
		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
			return null == items || 0 == items.Length;
		}

		/// <summary>
		/// The placeholders are offered in their own order.
		/// </summary>
		public bool Sorted
		{
			get { return false; }
		}
		
		/// <summary>
		/// Gets some items according to a specified  selection in tree view.
		/// </summary>
		/// <param name="bStructuredView"><b>True</b>, if the fist level should show only structured variables, global items and global constants.</param>
		/// <param name="nProjectHandle">Handle to the project to which the caret of the editor control belongs.</param>
		/// <param name="objectGuid">GUID of the object to which the caret of the editor control belongs.</param>
		/// <returns>The delivered Items</returns>
		public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			IInputAssistantItem[] result = null;
			
			// Placeholders are offered only when the selected notifiable is a variable notifiable
			// with a non-empty l-value. In every other case the result stays null.
			if (null != _alarmClassObjectModel.SelectedAlarmNotifiable)
			{
				// Check if we are editing a variable notifiable's r-value
				IVariableNotifiable variableNotifiable = _alarmClassObjectModel.SelectedAlarmNotifiable as IVariableNotifiable;
				if (null != variableNotifiable)
				{
					// Finally, check if we are editing the r-value not the l-value
					string stLValue = variableNotifiable.LValue;
					// A non-empty l-value is taken to mean the l-value is already set, so the
					// current edit targets the r-value.
					if (!String.IsNullOrEmpty(stLValue))
					{
						result = new IInputAssistantItem[]
						{
							new PlaceholderInputAssistantItem("STATE", Strings.PlaceholderStateDocumentation_Text),
							new PlaceholderInputAssistantItem("ALARM", Strings.PlaceholderAlarmDocumentation_Text)
						};
					}
				}
			}
			
			// Returns null, not an empty array, when no placeholders apply.
			return result;
		} // GetItems()
	} // VariableNotifiableRValueCategory
}
