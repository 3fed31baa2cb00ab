using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TransitionObject
{
	[TypeGuid("{EC161988-CEC3-44dc-B054-21BCE119889A}")]
    public class TransitionObjectComparer : IObjectComparer
    {
        #region IObjectComparer Members

        /// <summary>
        /// Determines if this IObjectComparer implemenattion can compare two IObjects of
        /// the given type, i.e. if it can determine if and where two IObjects of the given type
        /// differ.
        /// </summary>
        /// <param name="objectType">System.Type specification of the type of IObjects to compare.</param>
        /// <param name="embeddedObjectTypes">array of System.Type specifications of embedded IObject types which can be ignored
        /// as these objects do not contain any information but are only need for implementation</param>
        /// <returns>true if this factory implementation can handle objects of the given type, false otherwise</returns>
        public bool AcceptsObjectType(Type objectType, System.Type[] embeddedObjectTypes)
        {
            // Tested against the ITransitionObject interface, so any implementing type qualifies.
            // The embedded object types are not inspected here.
            return ((objectType != null) && typeof(ITransitionObject).IsAssignableFrom(objectType));
        }

        /// <summary>
        /// Verifies if two IObjects are equal.
        /// The ignore flags indicate that ceratin parts of an object should be ignored for
        /// the test.
        /// </summary>
        /// <param name="leftObject">the first IObject to compare</param>
        /// <param name="rightObject">the second IObject to compare</param>
        /// <param name="bIgnoreWhitespace">flag to ignore whitespace difference during comparison</param>
        /// <param name="bIgnoreComments">flag to ignore comments during comparison</param>
        /// <param name="bIgnoreProperties">flag to ignore properties during comparison</param>
        /// <returns>true if the IObjects are considered equal, false if they are different</returns>
        public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // All equality work, including the whitespace, comment and property ignore flags, is
            // delegated to the shared generic embedded object comparer.
            return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
        }

        #endregion

        #region internals

        readonly static Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
        /// <summary>
        /// Created once, on first use of this class, through the component manager. If creation or
        /// the cast fails, the static initializer throws and every later use of the type fails with
        /// TypeInitializationException.
        /// </summary>
        readonly static IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);

        #endregion
    }
}
