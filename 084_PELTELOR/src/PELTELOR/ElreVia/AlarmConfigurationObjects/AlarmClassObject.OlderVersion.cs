/*
 * Gives an alarm class object its typed property set and produces its language-model code. The
 * constructor routes property-change notifications from the private AlarmClassProperties instance
 * to a handler. Both code-generation entry points go through MakeTextCode. MakeTextCode first
 * refreshes the language-model GUIDs when they are still default, then hands this object to an
 * AlarmClassCodeGenerator. The same AlarmClassLanguageModelData instance is exposed through
 * LanguageModelData and renewed in place by UpdateGuids.
 */
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibraryManager;
using PELTELOR.ElreVia.UtilitiesCommon;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PropertySupport;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[TypeGuid(Guids.ALARM_CLASS_OBJECT)]
	[StorageVersion(CurrentVersionInformation.ALARM_CONFIGURATION_OBJECTS_PLUGIN_VERSION)]
	[PropertyPage(typeof(PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Properties.AlarmClassNameControl),
		PropertyPageOrder.Default, Constants.ALARM_CLASS_PROPERTY_PAGE)]
	[PropertyPage(typeof(PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmGroup.Properties.AlarmGroupPropertyControl),
		PropertyPageOrder.Last, Constants.ALARM_GROUP_PROPERTY_PAGE,
		typeof(PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Properties.AlarmClassNameControl))]
	public partial class AlarmClassObject : AlarmConfigurationChildObject, IAlarmClassObject, IUpdateableGuids
	{
		/// <summary>
		/// Holds the GUID data used in generated code. UpdateGuids and MakeTextCode renew it in
		/// place instead of assigning a new instance.
		/// </summary>
		private AlarmClassLanguageModelData _alarmClassLanguageModelData = new AlarmClassLanguageModelData();
		private AlarmClassProperties _alarmClassProperties = new AlarmClassProperties();

		public AlarmClassObject()
		{
			// Because the subscription is made here, every property change on the class reaches
			// AlarmClassProperties_PropertyChanged for the whole life of the object.
			_alarmClassProperties.PropertyChanged += new PropertyChangedEventHandler(AlarmClassProperties_PropertyChanged);
		}

		#region IAlarmClassObject メンバ

		public IAlarmClassProperties AlarmClassProperties
		{
			get { return _alarmClassProperties as IAlarmClassProperties; }
		}

		#endregion

		#region involved in code generation
		[ReadsLibraryDependency]
		internal string LanguageModelContributionDetailedConfigurationCodeTables(string stPrefix, string stAppPath)
		{
			// Variant with code tables. It passes the prefix and application path through to the
			// generator unchanged.
			return MakeTextCode(true, stPrefix, stAppPath);
		}

		[ReadsLibraryDependency]
		internal string LanguageModelContributionTextCode()
		{
			// Plain-text variant: no code tables, and a null prefix and path.
			return MakeTextCode(false, null, null);
		}

		[ReadsLibraryDependency]
		private string MakeTextCode(bool bIncludeCodeTables, string stPrefix, string stAppPath)
		{
			// If the data object is still default, its GUIDs are generated on the first code
			// generation, so generation never runs with default GUID data.
			if (_alarmClassLanguageModelData != null && _alarmClassLanguageModelData.IsDefault)
			{
				_alarmClassLanguageModelData.UpdateGuids();
			}
			// The acknowledgement mode is read from the library manager's current target settings
			// on each call, so the same object can produce different code for different targets.
			AlarmClassCodeGenerator acCodeGenerator = new AlarmClassCodeGenerator(this,
				LibraryManagerHelper.LibraryManager.GetTargetSettings().AlarmManagerSupportedAcknowledgementMode,
				stPrefix, stAppPath);
			string stCode = acCodeGenerator.GetLanguageModel(bIncludeCodeTables);
		
			return stCode;
		}

		#endregion

		#region IUpdateableGuids メンバ

		public void UpdateGuids()
		{
			_alarmClassLanguageModelData.UpdateGuids();
		}

		#endregion

		internal AlarmClassLanguageModelData LanguageModelData
		{
			get { return _alarmClassLanguageModelData; }
		}
	}
}
