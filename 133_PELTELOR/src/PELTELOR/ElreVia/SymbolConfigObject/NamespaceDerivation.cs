/*
 * Picks at construction either the hierarchy-based builder or the older project-scanning builder,
 * depending on the compiler version flag, and forwards every namespace lookup to it.
 */
using System;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SymbolConfigObject;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    public class NamespaceDerivation : INamespaceDerivation2
    {
        INamespaceBuilder _nsBuilder;

		public NamespaceDerivation(Guid gdApplication)
		{
			if (CompilerVersions.GE_V35_1)
			{
		        _nsBuilder = new NamespaceBuilder(gdApplication);
			}
			else
            {
                _nsBuilder = new NamespaceBuilder_Before351(gdApplication);
            }
		}

		/// <summary>
		/// Defaults to a version-checked lookup.
		/// </summary>
		public string[] GetNamespace(string stLibId)
		{
            return GetNamespace(stLibId, /*bCheckVersion=*/true);
        }

        public string[] GetNamespace(string stLibId, bool bCheckVersion)
		{
			// A null or empty id maps to an empty namespace (root level) instead of reaching the
			// builder, which would throw for it.
			if (string.IsNullOrEmpty(stLibId))
			{
				return new string[0];
			}
			
			return _nsBuilder.GetNamespaceFromLibraryIdAsArray(stLibId, /*bCheckVersion=*/bCheckVersion);
		}

	}
}
