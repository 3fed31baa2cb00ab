/*
 * Registers the alarm configuration object type with the object framework and creates instances of
 * it. One wizard page is made when the factory is constructed and is returned on every read, so
 * ObjectNameControl is always available. Parent acceptance is delegated to
 * AlarmConfigurationCommon, the same rule the object applies itself, so the factory and the object
 * accept the same parents.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [TypeGuid("{9648A4D4-B4EA-4911-BF8B-CB330FFEE21B}")]
    public sealed class AlarmConfigurationObjectFactory : IObjectFactory
	{
		private AlarmConfigurationWizardPage _wizard = new AlarmConfigurationWizardPage();

		#region IObjectFactory メンバ

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		public String Name
		{
			get { return Strings.AlarmConfigurationObjectName; }
		}

		public String Description
		{
			get { return Strings.AlarmConfigurationObjectDescription; }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmConfigurationSmall.ico"); }
		}

		public Icon LargeIcon
		{
			// The small icon is also used as the large one.
			get { return SmallIcon; }
		}

		public Control WizardPage
		{
			get { return _wizard; }
		}

		public Control ObjectNameControl
		{
			get { return _wizard.ObjectNameControl; }
		}

		public String ObjectBaseName
		{
			get { return "Alarm Configuration"; }
		}

		public IObject Create()
		{
			return new AlarmConfigurationObject();
		}

		public void ObjectCreated(Int32 nProjectHandle, Guid guidObject)
		{
		}

		/// <summary>
		/// Batch arguments are ignored; batch creation gives the same blank object as Create().
		/// </summary>
		public IObject Create(String[] stBatchArguments)
		{
			return Create();
		}

		public Type ObjectType
		{
			get { return typeof(AlarmConfigurationObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

		public Boolean AcceptsParentObject(IObject parentObject)
		{
			return AlarmConfigurationCommon.AcceptsParentObject(parentObject);
		}
		#endregion
	}
}
