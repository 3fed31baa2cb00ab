/*
 * Finds parameter sections by name and creates them, either at the top level of a parameter set or
 * under a given parent section. New sections get their name and description as string references
 * created in the set's string table. When the set has no string table, nothing is created and null
 * is returned. GetOrCreateSection reuses an existing section with the same name, whereas
 * CreateSection always adds a new one.
 */
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
	public static class ParameterHelper
	{
		/// <summary>
		/// Returns the first section whose name matches exactly and case-sensitively, or null.
		/// </summary>
		public static IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
		{
			foreach (IParameterSection2 section in sections)
			{
                if (section.Name == stName)
				{
					return section;
				}
			}
			return null;
		}

		public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
		{
			return ParameterHelper.GetOrCreateSection(param, subsection, stName, string.Empty);
		}

        public static IParameterSection2 CreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
        {
            return ParameterHelper.CreateSection(param, subsection, stName, string.Empty);
        }

        /// <summary>
        /// A null subsection means the new section is added at the top level of the set. Existing
        /// sections with the same name are not checked, so calling this twice creates two sections
        /// with that name.
        /// </summary>
        public static IParameterSection2 CreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName, string stDescription)
        {
            IParameterSection2 newSection = null;
            if (subsection == null)
            {
                IParameterSection2[] topLevelSections = System.Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
            }
            else
            {
                IParameterSection2[] subSections = subsection.SubSections;
            }
            if (param.StringTable != null)
            {
                IStringTable owner = param.StringTable;
                if (subsection == null)
                {
                    newSection = (IParameterSection2)param.AddParameterSection(owner.CreateStringRef("", "", stName), owner.CreateStringRef("", "", stDescription), -1);

                }
                else
                {
                    newSection = subsection.AddSubSection(owner.CreateStringRef("", "", stName), owner.CreateStringRef("", "", stDescription), -1);

                }
            }
            return newSection;
        }

        public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName, string stDescription)
		{
			// Only the chosen level is searched, so a same-named section in another branch is not
			// reused.
			IParameterSection2 section;
			IParameterSection2[] sections = null;
			if (subsection == null)
			{
				sections = System.Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
			}
			else
			{
				sections = subsection.SubSections;
			}
			section = ParameterHelper.FindSection(sections, stName);
			if (section == null)
			{
				if(param.StringTable != null)
                {
					IStringTable stringTable = param.StringTable;
					if(subsection == null)
					{
                        section = (IParameterSection2)param.AddParameterSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", stDescription), -1);
					}
					else
					{
						section = subsection.AddSubSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", stDescription), -1);
					}
				}
			}
			return section;
		}
	}
}
