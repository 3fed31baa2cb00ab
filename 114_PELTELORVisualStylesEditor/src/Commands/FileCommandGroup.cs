using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides the "File" command group of our main menu - mostly to get the group ordinal value.
    /// </summary>
    public class FileCommandGroup : ICommandGroup
    {
        /// <summary>
        /// Provides a singleton instance of FileCommandGroup - FileCommandGroup is stateless.
        /// </summary>
        public static readonly ICommandGroup Singleton = new FileCommandGroup ();

        /// <summary>
        /// Provides the group name according to ICommandGroup.
        /// </summary>
        public string Name
        {
            get
            {
                return Resources.File;
            }
        }

        /// <summary>
        /// Provides the group order according to ICommandGroup. The value is the important one.
        /// </summary>
        public int Ordinal
        {
            get
            {
                // Smaller than the Edit group's 2000; the two groups must keep distinct values.
                return 1000;
            }
        }
    }
}
