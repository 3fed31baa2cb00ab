/*
 * Caches the specific and neutral language names of the component manager's effective culture.
 * Both are read lazily. The first access fills them and subscribes to culture changes once, and
 * each change refreshes both names.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualStyles
{
	internal static class LocalizationLanguages
	{
		/// <summary>
		/// Set only after the first fill and the subscription, so later reads skip both steps.
		/// </summary>
		private static bool s_attached = false;

		private static string s_stSpecificLanguage;
		private static string s_stNeutralLanguage;

		internal static string SpecificLanguage
		{
			get
			{
				Initialize();
				return s_stSpecificLanguage;
			}
		}

		internal static string NeutralLanguage
		{
			get
			{
				Initialize();
				return s_stNeutralLanguage;
			}
		}

		/// <summary>
		/// Initialize the member fields
		/// </summary>
		private static void Initialize()
		{
			if (s_attached)
			{
				return;
			}

			// The names are filled before the handler is attached, so the first read never returns
			// null.
			AssignLanguageNames();

			ComponentManager manager = ComponentManager.Singleton;
			manager.EffectiveCultureChanged += new EventHandler(EffectiveCultureChanged);

			s_attached = true;
		}

		/// <summary>
		/// Assigns the names of the current culture
		/// </summary>
		private static void AssignLanguageNames()
		{
			s_stSpecificLanguage = ComponentManager.Singleton.EffectiveCulture.Name;
			// For a culture such as "de-DE", the specific name is "de-DE" and the neutral name is
			// "de".
			s_stNeutralLanguage = ComponentManager.Singleton.EffectiveCulture.TwoLetterISOLanguageName;
		}

		/// <summary>
		/// Event Handler when culture has changed
		/// </summary>
		private static void EffectiveCultureChanged(object sender, EventArgs e)
		{
			AssignLanguageNames();
		}
	}
}
