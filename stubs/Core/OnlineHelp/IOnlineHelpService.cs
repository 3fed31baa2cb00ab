// Part of the stand-in for the platform: the online help service (implemented by OnlineHelpService of
// part 088, created by its TypeGuid {EF0330CE-5108-4f66-BA7A-100F9D4AF87D}).
using System.Globalization;

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    public interface IOnlineHelpService
    {
        void ShowIndex();

        void ShowContents();

        void ShowSearch();

        void ShowHomepage();

        void ShowTopic(string stUrl);

        /// <summary>Whether the object (a control, a command, ...) has its own help topic; with
        /// bConsiderDefault, a default topic counts as well.</summary>
        bool HasContextSensitiveHelp(object obj, bool bConsiderDefault);

        void ShowContextSensitiveHelp(object obj);

        void ShowIndexResult(string stKeyword);
    }

    public interface IOnlineHelpService2 : IOnlineHelpService
    {
        /// <summary>Shows the first of the topics that exists.</summary>
        void ShowTopic2(string[] urls);

        CultureInfo[] GetAvailableCultures();

        CultureInfo ActiveCulture { get; set; }
    }
}
