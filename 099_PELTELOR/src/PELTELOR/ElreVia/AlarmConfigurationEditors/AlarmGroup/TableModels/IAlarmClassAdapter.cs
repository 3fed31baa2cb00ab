/*
 * Describes an alarm class for the table by its name, availability and icon.
 */
using System.Drawing;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels
{
    public interface IAlarmClassAdapter
    {
        string Name { get; }
        bool Available { get; }
        Icon Icon { get; }
    }
}
