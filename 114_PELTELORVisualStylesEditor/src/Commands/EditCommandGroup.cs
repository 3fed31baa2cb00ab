using PELTELOR.VisualStylesEditor.Properties;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides the "Edit" command group of our main menu - mostly to get the group ordinal value.
    /// </summary>
    public class EditCommandGroup : ICommandGroup
    {
        /// <summary>
        /// Provides a singleton instance of EditCommandGroup - EditCommandGroup is stateless.
        /// </summary>
        public static readonly ICommandGroup Singleton = new EditCommandGroup ();

        /// <summary>
        /// Provides the group name according to ICommandGroup.
        /// </summary>
        public string Name
        {
            get
            {
                return Resources.Edit;
            }
        }

        /// <summary>
        /// Provides the group order according to ICommandGroup. The value is the important one.
        /// </summary>
        public int Ordinal
        {
            get
            {
                // Larger than the File group's 1000; the two groups must keep distinct values.
                return 2000;
            }
        }
    }
}
