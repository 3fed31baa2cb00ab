// Part of the stand-in for the platform: the command category of the application composer, the menu
// of its commands (Read Module Declarations, Generate).
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A70}")]
    public class ComposerCommandCategory : ICommandCategory
    {
        public string Text
        {
            get { return "Composer"; }
        }

        public string Description
        {
            get { return "The application composer: module declarations, generate"; }
        }
    }
}
