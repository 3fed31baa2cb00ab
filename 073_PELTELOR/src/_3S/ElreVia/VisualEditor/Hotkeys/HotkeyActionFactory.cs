/*
 * Creates the two hotkey action kinds: a mouse action that takes no arguments, and a standard
 * action that wraps the given input action and throws ArgumentNullException when that action is
 * null.
 */
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    /// Implementation of the hotkey action factory.
    /// </summary>
    public class HotkeyActionFactory : IHotkeyActionFactory
    {
        /// <inheritdoc/>
        public IExecuteMouseAction CreateMouseAction()
        {
            return new ExecuteMouseInputAction();
        }

        /// <inheritdoc/>
        public IExecuteStandardAction CreateStandardAction(PELTELOR.ElreVia.VisualElem.IInputAction inputAction)
        {
            return new ExecuteStandardInputAction(inputAction);
        }
    }
}
