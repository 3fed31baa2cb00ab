/*
 * Provides the single message category under which alarm-management messages are grouped, with
 * localized text from Strings.AlarmManagement and no icon.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  [TypeGuid("{41DB65B7-AAA7-484F-BB34-E7631996A6BB}")]
  internal class AlarmManagementMessageCategory: IMessageCategory
  {
    /// <summary>
    /// Created once when the type initializes; Singleton hands out this same instance every time.
    /// </summary>
    static private AlarmManagementMessageCategory s_singleton = new AlarmManagementMessageCategory();

    internal static IMessageCategory Singleton
    {
      get { return s_singleton; }
    }

    #region IMessageCategory Members

    // IMessageCategory
    public string Text
    {
      get { return Strings.AlarmManagement; }
    }

    // IMessageCategory
    public Icon Icon
    {
      get { return null; }
    }

    #endregion
  }
}
