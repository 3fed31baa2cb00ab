using System.Drawing;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Adapter
{
	/// <summary>
	/// Adapter class implementing the interface IAlarmClassAdapter for not found values
	/// </summary>
    internal sealed class NotFoundAlarmClassAdapter : IAlarmClassAdapter
	{
		/// <summary>
		/// The not found alarm class name used for presentation (Strings.NoFound_Text)
		/// </summary>
		public string Name
		{
			get
			{
				return Strings.NoFound_Text;
			}
		}

		/// <summary>
		/// True if alarm class and class definition are available, false otherwise
		/// </summary>
		public bool Available
		{
			get
			{
				// Always unavailable, so the alarm class renderer flags the cell as a problem and
				// draws no icon.
				return false;
			}
		}

		/// <summary>
		/// Gets null
		/// </summary>
		public Icon Icon
		{
			get
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Adapter class implementing the interface IAlarmClassAdapter for not available values (used for TargetSettings and no-GlobalConfigurable-TextList)
	/// </summary>
	internal sealed class NotAvailableAlarmClassAdapter : IAlarmClassAdapter
	{
		/// <summary>
		/// The not available alarm class name used for presentation (Strings.NotAvailable_Text)
		/// </summary>
		public string Name
		{
			get
			{
				return Strings.NotAvailable_Text;
			}
		}

		/// <summary>
		/// True if alarm class and class definition are available, false otherwise
		/// </summary>
		public bool Available
		{
			get
			{
				// Also flagged as a problem; only the shown name differs from the not-found case.
				return false;
			}
		}

		/// <summary>
		/// Gets null
		/// </summary>
		public Icon Icon
		{
			get
			{
				return null;
			}
		}
    }

	/// <summary>
	/// Adapter class implementing the interface IAlarmClassAdapter for values that are not selected yet
	/// </summary>
	internal sealed class NotSelectedAlarmClassAdapter : IAlarmClassAdapter
	{
		/// <summary>
		/// The not selected alarm class name used for presentation (Strings.PleaseSelect_Text)
		/// </summary>
		public string Name
		{
			get
			{
				return Strings.PleaseSelect_Text;
			}
		}

		/// <summary>
		/// True if alarm class and class definition are available, false otherwise
		/// </summary>
		public bool Available
		{
			get
			{
				// A value that is not selected counts as a problem until a class is chosen.
				return false;
			}
		}

		/// <summary>
		/// Gets null
		/// </summary>
		public Icon Icon
		{
			get
			{
				return null;
			}
		}
    }
}
