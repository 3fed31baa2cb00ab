using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// The user declined to go on with a recipe operation (e.g. loading a file whose entries don't
	/// fit the recipe definition).
	/// </summary>
	public class RecipeOperationCanceledException : Exception
	{
		public RecipeOperationCanceledException()
		{
		}
	}
}
