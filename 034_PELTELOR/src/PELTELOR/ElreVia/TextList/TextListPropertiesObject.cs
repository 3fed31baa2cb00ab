/*
 * Holds one persisted setting of a text list, whether it is downloaded for visualization, as a
 * property object attached to the list's meta object. The field starts at DownloadForVisuDefault,
 * which is true. It is serialized and duplicated by value through its attributes.
 */
#region

using System;
using System.Reflection;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

#endregion

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Properties-Klasse für Textlisten-Attribute und -Einstellungen.
	/// </summary>
	[StorageVersion("3.4.3.0")]
	[TypeGuid("{9DB18249-9FCF-4264-A9DE-410A659A36B3}")]
	public class TextListPropertiesObject : GenericObject2, ITextListObjectProperty2
	{
		#region Fields

		[StorageVersion("3.4.3.0")]
		[DefaultSerialization("DownloadForVisu"), DefaultDuplication(DuplicationMethod.Value)]
		bool _bDownloadForVisu = DownloadForVisuDefault;

		#endregion
		#region Public Properties

		public const bool DownloadForVisuDefault = true;
		public static Guid TypeGuid
		{
			get
			{
				// Reads the class's own TypeGuid attribute through reflection on every access.
				// Callers use the result as the key for finding this property on a meta object.
				object[] attributes = typeof(TextListPropertiesObject).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				if (attributes != null && attributes.Length > 0)
					return ((TypeGuidAttribute)attributes[0]).Guid;
				return Guid.Empty;
			}
		}

		public bool DownloadForVisu
		{
			get { return _bDownloadForVisu; }
			// The setter is internal, so code outside the assembly changes the value through
			// SetDownloadForVisu.
			internal set { _bDownloadForVisu = value; }
		}

		public void SetDownloadForVisu(bool bDownloadForVisu)
		{
			_bDownloadForVisu = bDownloadForVisu;
		}
		#endregion
	}
}
