using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;


namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Collects plugin version requirements. Only one constraint per plugin GUID is kept, the one
    /// with the highest minimum version seen.
    /// </summary>
    public class PluginConstraintHelper
    {
        #region public interface
        /// <summary>
        /// Builds a new array on each call. Its order follows dictionary enumeration, which is not
        /// guaranteed.
        /// </summary>
        public PluginVersionConstraint[] ResultingConstraints
        {
            get
            {
                PluginVersionConstraint[] arr = new PluginVersionConstraint[m_dictPluginGuidToAtLeastVersion.Values.Count];
                m_dictPluginGuidToAtLeastVersion.Values.CopyTo(arr, 0);
                return arr;
            }
        }

        /// <summary>
        /// Null or empty input adds nothing. For other input, entries parsed before a failing one
        /// stay added. A trailing ';' yields an empty entry, which fails the two-part check and
        /// throws.
        /// </summary>
        public void AddConstraintsFromAttribute(string stAttr)
        {
            if (String.IsNullOrEmpty(stAttr))
            {
                return;
            }
            String[] arrList = stAttr.Split(new char[] { ';' });
            foreach (String stCurConstraint in arrList)
            {
                // the entry is composed like GUID:VERSION
                String[] arr = stCurConstraint.Split(new char[] { ':' });
                if (arr.Length != 2)
                {
                    // Also thrown for more than two parts, e.g. "a:b:c", despite the message.
                    throw new InvalidPluginVersionConstraintException(Strings.TooFewParameters);
                }
                try
                {
                    // try to create a new constraint.
                    // throws exception if guid or paramters invalid
                    AddConstraint(new PluginVersionConstraint(new Guid(arr[0]), new Version(arr[1])));
                }
                catch (Exception e)
                {
                    // Wraps Guid and Version parsing errors so callers see a single exception
                    // type.
                    throw new InvalidPluginVersionConstraintException(e);
                }
            }
        }
        #endregion

        #region internal helpers
        /// <summary>
        /// Equal versions keep the existing entry. Example: adding 1.2 then 1.5 keeps 1.5, and
        /// adding 1.5 then 1.2 also keeps 1.5.
        /// </summary>
        private void AddConstraint(PluginVersionConstraint constraint)
        {
            System.Diagnostics.Debug.Assert(constraint != null);
            // search through the dictionary
            PluginVersionConstraint existingConstraint;     // this is already here
            // if a constraint for the given plugin exists, obtain its minimum version
            // otherwise the constraint is always added
            if (m_dictPluginGuidToAtLeastVersion.TryGetValue(constraint.PluginGuid, out existingConstraint))
            {
                // compare to given constraint's minimum version
                if (constraint.MinimumVersion > existingConstraint.MinimumVersion)
                {
                    // the given constraint specifies a higher version:
                    // we take it over.
                    m_dictPluginGuidToAtLeastVersion[constraint.PluginGuid] = constraint;
                }
            }
            else
            {
                // the required plugin was not yet added to the dictionary: add it now
                m_dictPluginGuidToAtLeastVersion.Add(constraint.PluginGuid, constraint);
            }
        }
        #endregion

        private Dictionary<Guid, PluginVersionConstraint> m_dictPluginGuidToAtLeastVersion = new Dictionary<Guid, PluginVersionConstraint>();
    }

}
