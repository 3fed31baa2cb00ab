// Part of the stand-in for the platform: the frame's stored configuration of menus, toolbars,
// shortcuts and the views opened at start, per profile (and call data); read and written by the
// package engine's frame configuration items (part 063).
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IFrameConfiguration
    {
        IMenuConfiguration LoadMenuConfiguration(string stProfile, string stCallData);
        void SaveMenuConfiguration(string stProfile, string stCallData, IMenuConfiguration configuration);
        IToolbarConfiguration LoadToolbarConfiguration(string stProfile, string stCallData);
        void SaveToolbarConfiguration(string stProfile, string stCallData, IToolbarConfiguration configuration);
        IShortcutConfiguration LoadShortcutConfiguration(string stProfile, string stCallData);
        void SaveShortcutConfiguration(string stProfile, string stCallData, IShortcutConfiguration configuration);
        IViewStartupConfiguration LoadViewStartupConfiguration(string stProfile);
        void SaveViewStartupConfiguration(string stProfile, IViewStartupConfiguration configuration);
    }

    public interface IFrameConfiguration2 : IFrameConfiguration
    {
        string GetMenuConfigurationFilePath(string stProfile, string stCallData);
        string GetToolbarConfigurationFilePath(string stProfile, string stCallData);
        string GetKeyboardConfigurationFilePath(string stProfile, string stCallData);
    }
}
