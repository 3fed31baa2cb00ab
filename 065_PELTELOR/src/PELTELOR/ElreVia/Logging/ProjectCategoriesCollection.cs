/*
 * Serializable container of log categories. The array constructor copies a non-null array into an
 * ArrayList that is saved under the name Categories and deep-duplicated; the parameterless
 * constructor leaves it empty. Categories returns a new array copy, so callers never modify the
 * stored list.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Logging
{
	[TypeGuid("{426762B5-D352-4b9f-880F-4DF0E0D915E0}"), StorageVersion("3.3.0.0")]
	public class ProjectCategoriesCollection : GenericObject2
	{
		[DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("Categories"), StorageVersion("3.3.0.0")]
		private System.Collections.ArrayList _categories = new System.Collections.ArrayList();

		public ProjectCategoriesCollection(ILogCategory[] categories)
		{
			if (categories == null) {
				throw new System.ArgumentNullException("categories");
			}
			_categories.AddRange(categories);
		}

		public ProjectCategoriesCollection()
		{
		}

		public ILogCategory[] Categories
		{
			get {
				ILogCategory[] cats  = new ILogCategory[_categories.Count];
				_categories.CopyTo(cats);
				return cats;
			}
		}
	}
}
