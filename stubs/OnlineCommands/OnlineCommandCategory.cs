// Part of the stand-in for the platform: the command category of the online commands, the Online menu.
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineCommands
{
    [TypeGuid("{8DDBE3C7-5966-4A0B-8F5C-2B0B0B0B3E51}")]
    public class OnlineCommandCategory : ICommandCategory
    {
        public string Text
        {
            get { return "Online"; }
        }

        public string Description
        {
            get { return "Login, download and the online state of the applications"; }
        }
    }
}
