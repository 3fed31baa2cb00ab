using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// A language in a combo box: shows the factory's name and is found by the factory's TypeGuid.
	/// </summary>
	class ImplObjectFactoryEntry
	{
		IImplementationObjectFactory _factory;

		public ImplObjectFactoryEntry(IImplementationObjectFactory factory)
		{
			_factory = factory;
		}

		public IImplementationObjectFactory Factory
		{ get { return _factory; } }

		public override string ToString()
		{
			return _factory.Name;
		}

		/// <summary>
		/// Guid.ToString() form (lower case, no braces), as the options store it.
		/// </summary>
		public string TypeGuidString
		{
			get { return TypeGuid(_factory.GetType()).ToString(); }
		}

		/// <summary>
		/// -1 for a null Guid string, an empty list or no match.
		/// </summary>
		public static int FindLanguage(ComboBox combo, string stLanguageGuid)
		{
			if (stLanguageGuid != null && combo.Items.Count > 0)
			{
				for (int i = 0; i < combo.Items.Count; ++i)
				{
					ImplObjectFactoryEntry entry = combo.Items[i] as ImplObjectFactoryEntry;
					if (entry != null && entry.TypeGuidString == stLanguageGuid)
						return i;
				}
			}
			return -1;
		}

		public static Guid TypeGuid(Type type)
		{
			TypeGuidAttribute[] attr = type.GetCustomAttributes(typeof(TypeGuidAttribute), false) as TypeGuidAttribute[];
			if (attr != null && attr.Length > 0)
				return attr[0].Guid;
			return Guid.Empty;
		}
	}
}
