/*
 * Describes alarm group objects to the object system: their namespace GUID, localized name and
 * description from the Strings resources, a small icon, the base name "AlarmGroup", and creation
 * of new AlarmGroupObject instances.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>
	/// Defines the object factory for alarm group objects.
	/// </summary>
	[TypeGuid("{060F8799-F661-4043-8D59-FE05CD42AB6A}")]
	internal sealed class AlarmGroupObjectFactory :
		AlarmConfigurationChildObjectFactory,
		IObjectFactory
	{
		#region IObjectFactory Members

		public Guid Namespace
		{
			get { return Guids.ALARM_GROUP_NAMESPACE; }
		}

		public string Name
		{
			get { return Strings.AlarmGroupObjectName; }
		}

		public string Description
		{
			get { return Strings.AlarmGroupObjectDescription; }
		}

		public override Icon SmallIcon
		{
			// Looks up the icon through the engine's resource manager, passing this factory's type
			// and the full embedded resource name.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmGroupSmall.ico"); }
		}

		public string ObjectBaseName
		{
			get { return "AlarmGroup"; }
		}

		public override IObject Create()
		{
			return new AlarmGroupObject();
		}

		/// <summary>
		/// Names the same class that Create instantiates; keep the two in step.
		/// </summary>
		public Type ObjectType
		{
			get { return typeof(AlarmGroupObject); }
		}
		#endregion
	}
}
