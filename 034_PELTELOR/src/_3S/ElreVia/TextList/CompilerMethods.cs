/*
 * Groups three method-name string constants in an abstract class that cannot be instantiated.
 */
namespace PELTELOR.ElreVia.TextList
{
	abstract internal class CompilerMethods
	{
		public const string Init = "FB_Init";
		public const string Exit = "FB_Exit";
		public const string Reinit = "FB_Reinit";
	}
}
