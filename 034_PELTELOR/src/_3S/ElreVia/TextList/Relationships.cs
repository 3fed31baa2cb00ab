using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
    /// <summary>
    /// Defines the relationships for <see cref="TextListObject"/> objects.
    /// </summary>
    internal abstract class Relationships
    {
        /// <summary>
        /// Defines if the TextList accepts all types of Childobjects.
        /// </summary>
        /// <param name="childObjectType">retrieved ChildObjectType</param>
        /// <returns> <c>true</c> if the TextList accepts the given ChildObject, else <c>false</c>. </returns>
        public static bool AcceptsChildObject(System.Type childObjectType)
        {
            // Accepts any child type, whereas GlobalTextListObject refuses all children.
            return true;	// yes, accept all child objects.
        }

        /// <summary>
        /// Defines if the given parent is accepted: null, an ApplicationObject or an AlarmConfigurationObject.
        /// </summary>
		public static bool AcceptsParentObject(IObject parentObject)
        {
            // Same rules as TextListObjectFactory.AcceptsParentObject, but without the
            // feature-setting check.
            if (parentObject == null)
            {
                return true;
            }
            if (!Utilities.SupportsTextListByDevice(parentObject.MetaObject))
            {
                return false;
            }
            return ReflectionHelper.CheckImplementsInterface(parentObject, typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).FullName) ||
                ReflectionHelper.CheckImplementsInterface(parentObject, "PELTELOR.ElreVia.AlarmConfigurationObjects.IAlarmConfigurationObject");
        }

		/// <summary>
		/// Checks the relationship of a TextList to its parent.
		/// </summary>
		/// <param name="parentObject"></param>
		/// <param name="childObjects"></param>
		/// <param name="objectType"></param>
		/// <returns>0 if the parent of a TextList is an ApplicationObject, else -1.</returns>
		public static int CheckRelationships(IObject parentObject, IObject[] childObjects, System.Type objectType)
		{
			// for global textLists, the parent has to be an AppplicationObject
            if (parentObject != null && ReflectionHelper.CheckImplementsInterface(objectType, typeof(ITextListObject).FullName))
            {
                // Returns 0 only when the parent is non-null and implements IApplicationObject and
                // objectType implements ITextListObject. A null parent, an alarm configuration
                // parent or any other objectType gives -1.
                if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).FullName))
                    // if the parent is not an applicationobject return -1
                    return -1;
                return 0;
            }
			return -1;
		}

	}
}
