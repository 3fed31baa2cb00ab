// Part of the stand-in for the platform: the Help command category, the menu of the help commands,
// the About box and the web commands.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
    [TypeGuid("{AB91AD5B-A221-457b-B0A7-04DEC62342CB}")]
    public class HelpCommandCategory : ICommandCategory
    {
        public static readonly Guid Guid = new Guid("{AB91AD5B-A221-457b-B0A7-04DEC62342CB}");

        public string Text
        {
            get { return "Help"; }
        }

        public string Description
        {
            get { return "Help, information about the program"; }
        }
    }
}
