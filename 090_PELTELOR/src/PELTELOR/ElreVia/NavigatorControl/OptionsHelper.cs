/*
 * Two static helpers read and write the navigators' options in the option storage, one under the
 * user root and one under the user-project root, using the same sub key name. Each access fetches
 * the key again. Without an option storage, reads give their default (false or null) and writes
 * are dropped. Expanded objects are kept per navigator as one ';'-joined string of guids.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// The navigators' user options.
	/// </summary>
	internal static class OptionsHelper
	{
		private static readonly string SUB_KEY = "{37311807-6228-42fd-8258-23B4C2669F54}";
		private static readonly string TRACK_ACTIVE_EDITOR = "TrackActiveEditor";

		/// <summary>
		/// Whether the navigators select the object of the active editor. Off until set.
		/// </summary>
		public static bool TrackActiveEditor
		{
			get
			{
				IOptionKey key = OptionKey;
				// A value stored under another type counts as unset, so it reads as false.
				if (key != null && key.HasValue(TRACK_ACTIVE_EDITOR, typeof(bool)))
					return (bool)key[TRACK_ACTIVE_EDITOR];
				return false;
			}
			set
			{
				IOptionKey key = OptionKey;
				if (key != null)
					key[TRACK_ACTIVE_EDITOR] = value;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				IOptionStorage storage = SystemInstances.OptionStorage;
				return storage == null ? null : storage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
			}
		}
	}

	/// <summary>
	/// The navigators' options of the user for the open project: the expanded objects of each
	/// navigator, by its persistence guid.
	/// </summary>
	internal static class ProjectOptionsHelper
	{
		private static readonly string SUB_KEY = "{37311807-6228-42fd-8258-23B4C2669F54}";

		public static Guid[] GetExpandedObjects(Guid persistenceGuid)
		{
			IOptionKey key = OptionKey;
			string stValue = persistenceGuid.ToString();
			if (key != null && key.HasValue(stValue, typeof(string)))
			{
				string stGuids = (string)key[stValue];
				// SetExpandedObjects writes an empty string for a null or empty array, so that
				// reads back as an empty array. Null means nothing was stored for this navigator.
				if (stGuids.Length == 0)
					return new Guid[0];
				string[] astGuids = stGuids.Split(';');
				Guid[] guids = new Guid[astGuids.Length];
				for (int i = 0; i < astGuids.Length; i++)
					guids[i] = new Guid(astGuids[i]);
				return guids;
			}
			return null;
		}

		public static void SetExpandedObjects(Guid persistenceGuid, Guid[] expandedObjects)
		{
			IOptionKey key = OptionKey;
			if (key == null)
				return;
			// A null array gives a zero-length array, so the stored value becomes the empty
			// string.
			string[] astGuids = new string[expandedObjects == null ? 0 : expandedObjects.Length];
			for (int i = 0; i < astGuids.Length; i++)
				astGuids[i] = expandedObjects[i].ToString();
			// For example, two guids are stored as "g1;g2" under the persistence guid's string.
			key[persistenceGuid.ToString()] = string.Join(";", astGuids);
		}

		private static IOptionKey OptionKey
		{
			get
			{
				IOptionStorage storage = SystemInstances.OptionStorage;
				return storage == null ? null : storage.GetRootKey(OptionRoot.UserProject).CreateSubKey(SUB_KEY);
			}
		}
	}
}
