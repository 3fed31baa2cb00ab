namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	using PELTELOR.ElreVia.DeviceObject;
	/// <summary>
	/// This static class provides helper methods for parameter sections
	/// </summary>
	public static class ParameterHelper
	{
		/// <summary>
		/// Finds a section given by name
		/// </summary>
		/// <param name="sections">The sections to search in</param>
		/// <param name="stName">The name of the searched section</param>
		/// <returns>The section found, null otherwise</returns>
		public static IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
		{
			// Returns the first section whose name matches exactly; the == comparison is
			// case-sensitive.
			foreach (IParameterSection2 paraSection in sections)
			{
				if (paraSection.Name == stName)
				{
					return paraSection;
				}
			}
			return null;
		}
        
		/// <summary>
		/// Searches for a parameter section by the given name and the given parameter set. If it doesn't exist, it's created
		/// </summary>
		/// <param name="param">The parameter set to search in</param>
		/// <param name="subsection">The subsection to search the parameter section in, or null, if the parameter section is a toplevel param secion</param>
		/// <param name="stName">The name of the parameter section</param>
		/// <returns>The section found or created</returns>
		public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
		{
			// The section gets an empty description when it has to be created.
			return GetOrCreateSection(param, subsection, stName, string.Empty);
		}

		/// <summary>
		/// Searches for a parameter section by the given name and the given parameter set. If it doesn't exist, it's created
		/// </summary>
		/// <param name="param">The parameter set to search in</param>
		/// <param name="subsection">The subsection to search the parameter section in, or null, if the parameter section is a toplevel param secion</param>
		/// <param name="stName">The name of the parameter section</param>
		/// <param name="stDescription">The description of the parameter section</param>
		/// <returns>The section found or created</returns>
		public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName, string stDescription)
		{
			IParameterSection2 paraSection;
			IParameterSection2[] sections;
			// A null subsection means the search and creation happen among the top-level sections.
			if (subsection == null)
			{
				sections = System.Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
			}
			else
			{
				sections = subsection.SubSections;
			}
			paraSection = FindSection(sections, stName);
			if (paraSection == null)
			{
				// Without a string table nothing is created and null is returned, so callers must
				// allow for a null result.
				if (param.StringTable != null)
				{
					IStringTable table = param.StringTable;
					if (subsection == null)
					{
						// Name and description are stored as string references in the parameter
						// set's string table.
						paraSection = (IParameterSection2)param.AddParameterSection(table.CreateStringRef(Strings.InternalResourceName, null, stName), table.CreateStringRef(Strings.InternalResourceName, null, stDescription), -1);
					}
					else
					{
						paraSection = subsection.AddSubSection(table.CreateStringRef(Strings.InternalResourceName, null, stName), table.CreateStringRef(Strings.InternalResourceName, null, stDescription), -1);
					}
				}
			}
            
			return paraSection;
		}
	}
}
