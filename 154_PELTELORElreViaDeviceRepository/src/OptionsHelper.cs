using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>The user options of the device repository.</summary>
	internal static class OptionsHelper
	{
		private static readonly string SUB_KEY = "{07710466-08C3-40fb-9676-E4A3AEF77B77}";
		private static readonly string REPOSITORIES = "Repositories";
		private static readonly string DIALOG_LOCATION = "DeviceRepositoryDialogWindowLocation";
		private static readonly string DIALOG_SIZE = "DeviceRepositoryDialogWindowSize";
		private static readonly string SELECTED_VENDOR = "SelectedVendor";

		private static IOptionKey OptionKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
		}

		/// <summary>The repository locations the user set, empty where none are set.</summary>
		internal static LList<IRepositorySource> Repositories
		{
			get
			{
				LList<IRepositorySource> result = new LList<IRepositorySource>();
				if (OptionKey.HasValue(REPOSITORIES, typeof(RepositorySource[])))
					result.AddRange((RepositorySource[])OptionKey[REPOSITORIES]);
				return result;
			}
			set
			{
				RepositorySource[] sources = new RepositorySource[value.Count];
				for (int i = 0; i < value.Count; i++)
					sources[i] = (RepositorySource)value[i];
				OptionKey[REPOSITORIES] = sources;
			}
		}

		/// <summary>The last location of the dialog (kept as text: an archive holds no drawing types); the default location where none is stored.</summary>
		internal static Point DeviceRepositoryDialogWindowLocation
		{
			get { return OptionKey.HasValue(DIALOG_LOCATION, typeof(string)) ? (Point)new PointConverter().ConvertFromInvariantString((string)OptionKey[DIALOG_LOCATION]) : new Point(100, 100); }
			set { OptionKey[DIALOG_LOCATION] = new PointConverter().ConvertToInvariantString(value); }
		}

		/// <summary>The last size of the dialog (kept as text); the size of its design where none is stored.</summary>
		internal static Size DeviceRepositoryDialogWindowSize
		{
			get { return OptionKey.HasValue(DIALOG_SIZE, typeof(string)) ? (Size)new SizeConverter().ConvertFromInvariantString((string)OptionKey[DIALOG_SIZE]) : new Size(640, 480); }
			set { OptionKey[DIALOG_SIZE] = new SizeConverter().ConvertToInvariantString(value); }
		}

		/// <summary>The vendor chosen last in the catalogue, null for all vendors.</summary>
		internal static string SelectedVendor
		{
			get { return OptionKey.HasValue(SELECTED_VENDOR, typeof(string)) ? (string)OptionKey[SELECTED_VENDOR] : null; }
			set
			{
				if (value == null)
				{
					if (OptionKey.HasValue(SELECTED_VENDOR, typeof(string)))
						OptionKey.DeleteValue(SELECTED_VENDOR);
				}
				else
				{
					OptionKey[SELECTED_VENDOR] = value;
				}
			}
		}
	}
}
