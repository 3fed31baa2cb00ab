/*
 * Creates alarm class objects for the object framework, either blank or from a template chosen on
 * the wizard page. A new wizard page is built every time WizardPage is read. ObjectNameControl and
 * Create both use that page, so WizardPage must be read first; until then _wizard is null.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [TypeGuid("{F479A5CE-C1B3-42c5-8B3A-2248ABFBED0E}")]
	internal class AlarmClassObjectFactory : AlarmConfigurationChildObjectFactory, IObjectFactory
	{
		private AlarmClass.Wizard.AlarmClassWizardPage _wizard;

		#region IObjectFactory メンバ

		public override Control WizardPage
		{
			get 
			{
				_wizard = new AlarmClass.Wizard.AlarmClassWizardPage();
				return _wizard;
			}
		}

		public override Control ObjectNameControl
		{
			get { return _wizard.ObjectNameControl; }
		}

		public Guid Namespace
		{
			get { return Guids.ALARM_CLASS_NAMESPACE; }
		}

		public String Name
		{
			get { return Strings.AlarmClassObjectName; }
		}

		public String Description
		{
			get { return Strings.AlarmClassObjectDescription; }
		}

		public override Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmClassSmall.ico"); }
		}

		public String ObjectBaseName
		{
			get { return "AlarmClass"; }
		}

		public override IObject Create()
		{
			// If no template was picked on the page, a plain AlarmClassObject is returned;
			// otherwise the chosen template builds the object.
			if (_wizard.AlarmClassTemplate == null)
			{
				return new AlarmClassObject();
			}
			return _wizard.AlarmClassTemplate.CreateAlarmClass();
		}

		public Type ObjectType
		{
			get { return typeof(AlarmClassObject); }
		}
		#endregion
	}
}
