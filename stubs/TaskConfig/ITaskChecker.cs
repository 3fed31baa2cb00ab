// Part of the stand-in for the platform: the checks of a task's settings (TaskConfig), given by the
// task configuration (part 146).
namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ITaskChecker
    {
        bool CheckTaskName(string stName);

        bool CheckPOUName(string stName);

        bool CheckPriority(string stPriority, int nMin, int nMax);

        bool CheckEvent(string stEvent);

        bool CheckSensitivity(string stSensitivity);

        bool CheckInterval(string stInterval, string stIntervalUnit);

        /// <summary>The interval (value and unit) lies within min and max microseconds and fits the modulo.</summary>
        bool CheckInterval(string stInterval, string stIntervalUnit, uint nMinInterval, uint uiMaxInterval, uint uiModuloInterval);

        bool CheckSystemTick(string stInterval, string stIntervalUnit, uint uiSystemTickUs);
    }

    public interface ITaskChecker2 : ITaskChecker
    {
    }

    public interface ITaskChecker3 : ITaskChecker2
    {
        /// <summary>Reads an IEC duration (e.g. "t#1ms") in microseconds.</summary>
        bool ScanDurationUs(string st, out uint uiDuration);
    }
}
