/*
 * Gives typed access to the find and replace texts: each static property looks up the resource key
 * that matches its own name, through one ResourceManager shared by all of them, using the current
 * UI culture.
 */
namespace PELTELOR.ElreVia.FindReplace
{
	using System;

	/// <summary>
	/// The strings of find and replace: the type key of ResourceManager.GetString and the texts of
	/// the progress and information messages.
	/// </summary>
	internal class Strings
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal Strings()
		{
		}

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Created on first access from the named resource in this assembly and reused by
				// every later lookup.
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.FindReplace.Strings", typeof(Strings).Assembly);
				return resourceMan;
			}
		}

		internal static string ReplaceCancelled
		{
			// GetString returns null where the key is absent from the resources.
			get { return ResourceManager.GetString("ReplaceCancelled"); }
		}

		internal static string SearchCancelled
		{
			get { return ResourceManager.GetString("SearchCancelled"); }
		}

		internal static string Searching
		{
			get { return ResourceManager.GetString("Searching"); }
		}

		internal static string SearchReachedInitialPosition
		{
			get { return ResourceManager.GetString("SearchReachedInitialPosition"); }
		}

		internal static string SelectionOnlyNotSupported
		{
			get { return ResourceManager.GetString("SelectionOnlyNotSupported"); }
		}

		internal static string StoringReplacements
		{
			get { return ResourceManager.GetString("StoringReplacements"); }
		}
	}
}
