// Part of the stand-in for the platform: the watchdog of a task (TaskConfig).
namespace PELTELOR.ElreVia.TaskConfig
{
    public interface IWatchdog
    {
        bool Enabled { get; set; }

        string Time { get; set; }

        string TimeUnit { get; set; }

        string Sensitivity { get; set; }
    }
}
