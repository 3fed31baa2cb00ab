namespace PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Wizard
{
	/// <summary>
	/// Implemented by the view for the AlarmClassWizard to receive events from the model
	/// </summary>
	interface IAlarmClassWizardViewListener
	{
		/// <summary>
		/// Initializes the model
		/// </summary>
		void Initialize();

		/// <summary>
		/// Updates the user inputs for all inputs which are specific for a certain AlarmClassTemplate
		/// </summary>
		/// <param name="alarmClassTemplateObject">The selected AlarmClassTemplateObject</param>
		void TemplateChanged(IAlarmClassTemplateObject alarmClassTemplateObject);

		/// <summary>
		/// The currently selected AlarmClassTemplateObject
		/// </summary>
		IAlarmClassTemplateObject AlarmClassTemplate
		{
			// Read-only for the model. A new selection is reported through TemplateChanged.
			get;
		}
	}
}
