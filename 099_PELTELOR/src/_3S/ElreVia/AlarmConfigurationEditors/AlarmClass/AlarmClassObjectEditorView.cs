using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
	/// <summary>
	/// Implements a document view providing the UI to edit alarm configurations based on alarm classes.
	/// </summary>
	[TypeGuid("{3923C179-F614-4096-A4B6-C2862E94B49E}")]
	internal sealed class AlarmClassObjectEditorView : AbstractAlarmClassObjectEditorView
	{
		/// <summary>
		/// Gets the name of the small icon.
		/// </summary>
		/// <returns>
		/// The name of the small icon.
		/// </returns>
		protected override string SmallIconName
		{
			get
			{
				// Full manifest resource name of the icon, namespace prefix included; it has to
				// match the embedded resource name exactly.
				return "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmClassSmall.ico";
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AlarmClassObjectEditorView()
		{
		}
	} // AlarmClassObjectEditorView

	/// <summary>
	/// Implements a document view providing the UI to edit alarm configurations based on alarm classes.
	/// </summary>
	[TypeGuid("{40E02212-B5C1-4E84-AE72-2A2EAF814BA3}")]
	internal sealed class AlarmClassTemplateObjectEditorView : AbstractAlarmClassObjectEditorView
	{
		/// <summary>
		/// Gets the name of the small icon.
		/// </summary>
		/// <returns>
		/// The name of the small icon.
		/// </returns>
		protected override string SmallIconName
		{
			get
			{
				// Uses the same resource naming as the alarm class view. The small icon is the
				// only thing that differs between the two view classes.
				return "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmClassTemplateSmall.ico";
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AlarmClassTemplateObjectEditorView()
		{
		}
	} // AlarmClassTemplateObjectEditorView
}
