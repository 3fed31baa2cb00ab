/*
 * Typed access to localized strings. Each property passes its own name through nameof as the
 * resource key to the engine's resource manager, so renaming a property also changes which
 * resource it loads.
 */
namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Wrapper class for the string resources
	/// </summary>
	internal class Strings
	{
		internal static string PromptCloseProject { get { return Get(nameof(PromptCloseProject)); } }

		internal static string ProjectClosingCancelled { get { return Get(nameof(ProjectClosingCancelled)); } }

		internal static string PromptRenameApplication { get { return Get(nameof(PromptRenameApplication)); } }

		internal static string ErrorRenameApplicationNotAllowed { get { return Get(nameof(ErrorRenameApplicationNotAllowed)); } }

		internal static string ReferencedGVLNotFound { get { return Get(nameof(ReferencedGVLNotFound)); } }

		private static string Get(string stName)
		{
			return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stName);
		}
	}
}
