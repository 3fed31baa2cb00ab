using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// A recipe file could not be read or written; the message tells why.
	/// </summary>
	public class RecipesFileException : Exception
	{
		public RecipesFileException(string stMessage)
			: base(stMessage)
		{
		}

		public RecipesFileException(string stMessage, Exception innerException)
			: base(stMessage, innerException)
		{
		}
	}
}
