namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;
  using System.Collections.Generic;

  using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.ObjectManagerUtilities;

  /// <summary>
  /// Implements <see cref="IAlarmManagerToolkit"/>.
  /// </summary>
  [TypeGuid("{D533FF5C-8CCA-4962-8368-B37DFDA6E111}")]
  public class AlarmManagerToolkit : IAlarmManagerToolkit2
  {
    /// <summary>
    /// String constant defining the value to select/use all Alarm Groups/Classes of an application.
    /// </summary>
    private const string ALL_VALUE = "__All";

    /// <summary>
    /// ObjectManagerUtilities Guid.
    /// </summary>
    private static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

    /// <summary>
    /// Determines the selected Alarm Groups for the specified application.
    /// </summary>
    /// <param name="stConfigurationValue">The string value (view manage property AlarmGroupFilter) from which to determine the Alarm Groups.</param>
    /// <param name="mosAppl">The <see cref="IMetaObjectStub"/> of the application the value stConfigurationValue corresponds to.</param>
    /// <param name="alarmGroups">Alarm Groups of the alarm configuration from which the specified value is retrieved.</param>
    /// <param name="bAllSelected">If true, all Alarm Groups have to be used. The alarmGroups array is empty then.</param>
    /// <returns>Alarm Groups determined from <paramref name="stConfigurationValue"/> or null if there were no configuration sources defined.</returns>
    public string DetermineAlarmGroups(string stConfigurationValue, IMetaObjectStub mosAppl, out IAlarmGroupObject[] alarmGroups, out bool bAllSelected)
    {
      // Both outputs start as null and false, so every error return leaves alarmGroups null. A
      // successful call always yields an array, which may be empty.
      alarmGroups = null;
      bAllSelected = false;
      string stResult = null;

      // [construction pattern]
      // AlarmGroupFilter="a,b" -> Alarm Groups of the application
      // AlarmGroupFilter="-"   -> No Alarm Groups there
      // AlarmGroupFilter="__All" -> All Alarm Groups
      if (string.IsNullOrEmpty(stConfigurationValue))
      {
        // A null or empty filter is an error. No lookup happens, and alarmGroups stays null.
        stResult = Strings.NoAlarmGroupsSelected_Error;
      }
      else
      {
        // If the utilities service is not available as IObjectManagerUtilities2, the method
        // returns an error string instead of throwing.
        IObjectManagerUtilities2 objectManagerUtilities = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities2;
        if (null == objectManagerUtilities)
        {
          stResult = Strings.NoIObjectManagerUtilities2_Error;
        }
        else
        {
          int iCount = 0;
          Dictionary<string, object> dictSelectedAlarmGroupNames = new Dictionary<string, object>();
          // Only the exact, case-sensitive value "__All" selects everything. Values like "__all"
          // or " __All" are treated as ordinary names.
          if (ALL_VALUE.Equals(stConfigurationValue))
          {
            bAllSelected = true;
          }
          else
          {
            // Names are split on commas and trimmed, and duplicates collapse into one key: "a,
            // b,a" gives {"a","b"}. A value like "-" is just another name, so it selects nothing
            // unless a group bears that name.
            string[] alarmGroupNames = stConfigurationValue.Split(new char[] { ',' });
            for (iCount = 0; iCount < alarmGroupNames.Length; iCount++)
            {
              string stAlarmGroupName = alarmGroupNames[iCount].Trim();
              if (!dictSelectedAlarmGroupNames.ContainsKey(stAlarmGroupName))
              {
                dictSelectedAlarmGroupNames.Add(stAlarmGroupName, null);
              }
            }
          }

          // All groups of the project are fetched and then narrowed to those below mosAppl, so
          // groups of other applications in the same project are never returned.
          List<IObject> projectAlarmGroups = objectManagerUtilities.GetAllObjects(mosAppl.ProjectHandle, typeof(IAlarmGroupObject));
          List<IObject> fullyQualifiedList = new List<IObject>();
          foreach (IObject alarmGroup in projectAlarmGroups)
          {
            if (objectManagerUtilities.HasParent(alarmGroup.MetaObject, mosAppl))
            {
              fullyQualifiedList.Add(alarmGroup);
            }
          }

          List<IObject> selectedAlarmGroups = new List<IObject>();
          foreach (IObject alarmGroup in fullyQualifiedList)
          {
            // Matching uses the default dictionary comparer, so it is exact and case-sensitive.
            // The result order follows the project listing, not the filter order.
            if (bAllSelected || dictSelectedAlarmGroupNames.ContainsKey(alarmGroup.MetaObject.Name))
            {
              selectedAlarmGroups.Add(alarmGroup);
            }
          }

          // If no name matches, the result is a zero-length array with a null return value, not an
          // error.
          alarmGroups = new IAlarmGroupObject[selectedAlarmGroups.Count];
          iCount = 0;
          foreach (IObject amg in selectedAlarmGroups)
          {
            alarmGroups[iCount] = (IAlarmGroupObject)amg.MetaObject.Object;
            iCount++;
          }
        }
      }

      return stResult;
    }

    /// <summary>
    /// Determines the selected Alarm Classes for the specified application.
    /// </summary>
    /// <param name="stConfigurationValue">The string value (view manage property AlarmClassFilter) from which to determine the Alarm Classes.</param>
    /// <param name="mosAppl">The <see cref="IMetaObjectStub"/> of the application the value corresponds to.</param>
    /// <param name="alarmClasses">Alarm Classes of the alarm configuration from which the specified value is retrieved.</param>
    /// <param name="bAllSelected">If true, all Alarm Classes have to be used. The alarmClasses array is empty then.</param>
    /// <returns>Alarm Classes determined from <paramref name="stConfigurationValue"/> or null if there were no configuration sources defined.</returns>
    public string DetermineAlarmClasses(string stConfigurationValue, IMetaObjectStub mosAppl, out IAlarmClassObject[] alarmClasses, out bool bAllSelected)
    {
      // Same rules as DetermineAlarmGroups: both outputs stay at null and false on any error
      // return.
      alarmClasses = null;
      bAllSelected = false;
      string stResult = null;

      // [construction pattern]
      // AlarmClassFilter="a,b" -> Alarm Classes of the application
      // AlarmClassFilter="-"   -> No Alarm Classes there
      // AlarmClassFilter="__All" -> All Alarm Classes (IAlarmClassObject)
      if (string.IsNullOrEmpty(stConfigurationValue))
      {
        stResult = Strings.NoAlarmClassesSelected_Error;
      }
      else
      {
        IObjectManagerUtilities2 objectManagerUtilities = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities2;
        if (null == objectManagerUtilities)
        {
          stResult = Strings.NoIObjectManagerUtilities2_Error;
        }
        else
        {
          int iCount = 0;
          Dictionary<string, object> dictSelectedAlarmClassNames = new Dictionary<string, object>();
          // Only the exact, case-sensitive "__All" selects all classes.
          if (ALL_VALUE.Equals(stConfigurationValue))
          {
            bAllSelected = true;
          }
          else
          {
            // Names are split on commas, trimmed and de-duplicated. Matching against class names
            // is case-sensitive.
            string[] alarmClassNames = stConfigurationValue.Split(new char[] { ',' });
            for (iCount = 0; iCount < alarmClassNames.Length; iCount++)
            {
              string stAlarmClassName = alarmClassNames[iCount].Trim();
              if (!dictSelectedAlarmClassNames.ContainsKey(stAlarmClassName))
              {
                dictSelectedAlarmClassNames.Add(stAlarmClassName, null);
              }
            }
          }

          // Only classes below mosAppl are kept, so classes of other applications in the project
          // are excluded.
          List<IObject> projectAlarmClasses = objectManagerUtilities.GetAllObjects(mosAppl.ProjectHandle, typeof(IAlarmClassObject));
          List<IObject> fullyQualifiedList = new List<IObject>();
          foreach (IObject alarmClass in projectAlarmClasses)
          {
            if (objectManagerUtilities.HasParent(alarmClass.MetaObject, mosAppl))
            {
              fullyQualifiedList.Add(alarmClass);
            }
          }

          List<IObject> selectedAlarmClasses = new List<IObject>();
          foreach (IObject alarmClass in fullyQualifiedList)
          {
            if (bAllSelected || dictSelectedAlarmClassNames.ContainsKey(alarmClass.MetaObject.Name))
            {
              selectedAlarmClasses.Add(alarmClass);
            }
          }

          // A filter that matches nothing yields an empty array and a null return value.
          alarmClasses = new IAlarmClassObject[selectedAlarmClasses.Count];
          iCount = 0;
          foreach (IObject amc in selectedAlarmClasses)
          {
            alarmClasses[iCount] = (IAlarmClassObject)amc.MetaObject.Object;
            iCount++;
          }
        }
      }

      return stResult;
    }

    /// <summary>
    /// Returns the the name of the generated array, which holds all configured alarms of a specific Alarm Group.
    /// </summary>
    /// <param name="alarmGroup">The Alarm Group for which array name is queried.</param>
    /// <returns>The name of the generated array, which holds all configured alarms of a specific Alarm Group.</returns>
    public string GetGeneratedArrayName(IAlarmGroupObject alarmGroup)
    {
      // This overload always uses the default generated GVL name.
      return GetGeneratedArrayName(alarmGroup, AlarmConfigurationSTCodeGenerator.AlarmConfigurationGvlName);
    }

    /// <summary>
    /// Returns the the name of the generated array, which holds all configured alarms of a specific Alarm Group.
    /// </summary>
    /// <param name="alarmGroup">The Alarm Group for which array name is queried.</param>
    /// <param name="stGeneratedAlarmGVL">The name of the generated alarm GVL.</param>
    /// <returns>The name of the generated array, which holds all configured alarms of a specific Alarm Group.</returns>
    public string GetGeneratedArrayName(IAlarmGroupObject alarmGroup, string stGeneratedAlarmGVL)
    {
      // For GVL "GVL", global instance "inst" and group "Warnings", this gives
      // "GVL.inst.gen_ArrWarnings". The group name is appended as is.
      return string.Format(
        "{0}.{1}.{2}{3}",
        stGeneratedAlarmGVL,
        AlarmConfigurationSTCodeGenerator.AlarmConfigurationGlobalInstance,
        "gen_Arr",
        alarmGroup.MetaObject.Name);
    }

    /// <summary>
    /// Returns the array name prefix and suffix of alarm and event arrays for generated alarm arrays.
    /// </summary>
    /// <param name="stArrayPrefix">The array name prefix of the generated arrays.</param>
    /// <param name="stArraySuffixAlarms">The array suffix of the generated alarm arrays</param>
    /// <param name="stArraySuffixEvents">The array suffix of the generated event arrays</param>
    public void GetGeneratedArraySubstrings(out string stArrayPrefix, out string stArraySuffixAlarms, out string stArraySuffixEvents)
    {
      // The caller places a group name between the prefix and a suffix, for example
      // "<gvl>.<inst>.gen_Inst_Warnings_AlarmGroup.gen_ArrAllAlarms". The prefix always uses the
      // default GVL name.
      stArrayPrefix = string.Format(
          "{0}.{1}.gen_Inst_",
          AlarmConfigurationSTCodeGenerator.AlarmConfigurationGvlName,
          AlarmConfigurationSTCodeGenerator.AlarmConfigurationGlobalInstance);

      stArraySuffixAlarms = "_AlarmGroup.gen_ArrAllAlarms";

      stArraySuffixEvents = "_AlarmGroup.gen_ArrAllEvents";
    }
  }
}
