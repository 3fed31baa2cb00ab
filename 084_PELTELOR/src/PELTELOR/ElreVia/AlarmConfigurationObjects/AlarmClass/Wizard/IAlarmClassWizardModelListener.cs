using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Wizard
{
	/// <summary>
	/// Implemented by the model for the AlarmClassWizard to receive events from the view
	/// </summary>
	interface IAlarmClassWizardModelListener
	{
		/// <summary>
		/// Sets the AlarmClassTemplate instances which will be used to initialize the view of the wizard
		/// </summary>
		/// <param name="templates">A list of AlarmClassTemplateObjects</param>
		void SetAlarmClassTemplateInstances(ICollection<IAlarmClassTemplateObject> templates);
	}
}
