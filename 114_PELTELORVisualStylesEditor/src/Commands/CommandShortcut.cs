using System.Windows.Forms;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides an implementation of a command shortcut for Visual Styles Editor commands.
    /// </summary>
    public class CommandShortcut : ICommandShortcut
    {
        /// <summary>
        /// Fixed at construction; the commands build a new instance on every OptionalShortcut read.
        /// </summary>
        private Shortcut _shortcut;

        /// <summary>
        /// Constructs an instance of "CommandShortcut"
        /// </summary>
        /// <param name="shortcut">A shortcut to a menu command.</param>
        public CommandShortcut(Shortcut shortcut)
        {
            _shortcut = shortcut;
        }

        /// <summary>
        /// Provides a shortcut to a menu command.
        /// </summary>
        public Shortcut Shortcut
        {
            get
            {
                return _shortcut;
            }
        }
    }
}
