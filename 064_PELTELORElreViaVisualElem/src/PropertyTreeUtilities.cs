using System;
using System.Collections.Generic;
using System.Windows;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisualElem
{
	internal static class PropertyTreeUtilities
	{
		/// <summary>
		/// Category strings are "|"-separated. Each segment is collected on its own, and the
		/// dictionary serves as a set whose values are unused.
		/// </summary>
		private static void CollectCategoriesRecursive(IPropertyViewNode2 node, Dictionary<string, object> dictCategories)
		{
			System.Diagnostics.Debug.Assert(node != null);
			System.Diagnostics.Debug.Assert(dictCategories != null);

			if (!string.IsNullOrEmpty(node.Item.Category))
			{
				string[] categories = node.Item.Category.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string stCategory in categories)
				{
					dictCategories[stCategory] = null;
				}
			}

			for (int i = 0; i < node.ChildCount; ++i)
			{
				CollectCategoriesRecursive((IPropertyViewNode2)(node.GetChild(i)), dictCategories);
			}
		}

		/// <summary>
		/// Get the concatenated category name of all children (grandchildren) of a tree.
		/// </summary>
		/// <remarks>
		/// As iteration through all nodes is required this method is expensive (and no optimisation is atm implemented)
		/// and shound be used with care.
		/// </remarks>
		public static string GetCategoryCombinationOfAllChildren(IPropertyViewNode2 node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			Dictionary<string, object> dictCategories = new Dictionary<string, object>();
			CollectCategoriesRecursive(node, dictCategories);

			List<string> categories = new List<string>(dictCategories.Count);
			categories.AddRange(dictCategories.Keys);
			// Sorting makes the result independent of tree order. For example, children with "B|A"
			// and "A" give "A|B", and a tree without categories gives "".
			categories.Sort();

			return string.Join("|", categories.ToArray());
		}

		/// <summary>
		/// Assigns the specified category to the node and all its (grand)children.
		/// </summary>
		internal static void AssignCategoryRecursively(IPropertyViewNode2 node, string stCategory)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (stCategory == null)
			{
				throw new ArgumentNullException("stCategory");
			}
			// Overwrites the category of the given node itself as well as every descendant.
			node.Item.Category = stCategory;
			for (int i = 0; i < node.ChildCount; ++i)
			{
				AssignCategoryRecursively((IPropertyViewNode2)(node.GetChild(i)), stCategory);
			}
		}
	}
}
