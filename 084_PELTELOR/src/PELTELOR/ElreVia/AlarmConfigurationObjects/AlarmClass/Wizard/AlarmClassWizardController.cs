/*
 * Acts as the controller between the alarm class wizard's view and its model. Initialize gathers
 * the alarm class template objects of the primary project and hands them to the model listener.
 * TemplateChanged records the template the view reports so that AlarmClassTemplate can return it.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Wizard
{
	/// <summary>
	/// This class implements the MVC Pattern as Controller for the AlarmClassWizard.
	/// It manages the user inputs to the data model.
	/// </summary>
	internal sealed class AlarmClassWizardController : IAlarmClassWizardViewListener
	{
		#region Fields
		private IAlarmClassWizardModelListener _alarmClassWizardModelListener;
		private IAlarmClassTemplateObject _alarmClassTemplateObject;
		#endregion

		#region Ctor
		internal AlarmClassWizardController(IAlarmClassWizardModelListener alarmClassWizardModelListener)
		{
			_alarmClassWizardModelListener = alarmClassWizardModelListener;
		}
		#endregion

		#region IAlarmClassWizardViewListener Members

		public void Initialize()
		{
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			// The objects are queried by the template interface type, so each one is cast straight
			// to IAlarmClassTemplateObject below.
			List<IObject> objects = AlarmCommon.ObjectManagerUtilities.GetAllObjects(nProjectHandle, typeof(IAlarmClassTemplateObject));
			List<IAlarmClassTemplateObject> typedObjects = new List<IAlarmClassTemplateObject>();
			
			foreach (IObject objAlarmClassTempl in objects)
			{
				typedObjects.Add((IAlarmClassTemplateObject)objAlarmClassTempl);
			}

			_alarmClassWizardModelListener.SetAlarmClassTemplateInstances(typedObjects);
		}

		public void TemplateChanged(IAlarmClassTemplateObject alarmClassTemplateObject)
		{
			_alarmClassTemplateObject = alarmClassTemplateObject;
		}

		/// <summary>
		/// Holds null until TemplateChanged is first called, and afterwards whatever value the view
		/// last passed, including null.
		/// </summary>
		public IAlarmClassTemplateObject AlarmClassTemplate
		{
			get { return _alarmClassTemplateObject; }
		}
		#endregion
	}
}
