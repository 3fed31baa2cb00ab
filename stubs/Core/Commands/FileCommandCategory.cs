// Part of the stand-in for the platform: the File command category, the menu of the commands on
// projects and files (parts 014, 054, 056, 059, 093 put their commands into it by its GUID).
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
    [TypeGuid("{933FD0D8-81EA-4955-B480-24146F7DDD40}")]
    public class FileCommandCategory : ICommandCategory
    {
        public string Text
        {
            get { return "File"; }
        }

        public string Description
        {
            get { return "Commands on projects and files"; }
        }
    }
}
