using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// A recipe could not be read from or written to the controller; the message tells why.
	/// </summary>
	public class RecipesOnlineException : Exception
	{
		public RecipesOnlineException(string stMessage)
			: base(stMessage)
		{
		}

		public RecipesOnlineException(string stMessage, Exception innerException)
			: base(stMessage, innerException)
		{
		}
	}
}
