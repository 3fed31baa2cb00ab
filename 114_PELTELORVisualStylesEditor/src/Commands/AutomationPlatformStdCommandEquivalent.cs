using System;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a base class for standard commands identified by the GUID of an equivalent standard command.
    /// </summary>
    public abstract class AutomationPlatformStdCommandEquivalent : StdCommand
    {
        /// <summary>
        /// Provides the equivalent standard command GUID. Overriden by the standard commands.
        /// </summary>
        protected abstract Guid EquivalentStdCommandGuid { get; }

        /// <summary>
        /// Provides the GUID associated to this standard command, which is the equivalent standard command GUID.
        /// </summary>
        protected override Guid CommandTypeGuid
        {
            get
            {
                // This replaces the attribute lookup, so the style model receives the equivalent
                // GUID and never the class's own TypeGuid.
                return EquivalentStdCommandGuid;
            }
        }
    }
}
