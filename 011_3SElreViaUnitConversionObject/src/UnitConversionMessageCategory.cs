/*
 * Describes the unit conversion category in the message view; one shared instance is used, and its
 * icon and text are fetched on each read.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// For Message View
    /// </summary>
	[TypeGuid("{C742F80E-C663-4CF2-936B-978666811DD7}")]
	public class UnitConversionMessageCategory : IMessageCategory
	{
		/// <summary>
		/// value
		/// </summary>
		public static readonly IMessageCategory Singleton = new UnitConversionMessageCategory();

		#region IMessageCategory Members

		public Icon Icon
		{
			get 
			{
				string resourceName = "PELTELOR.ElreVia.UnitConversionObject.Resources.UnitConversion_Editor.ico";
				// Loads the icon anew on every read through the engine's resource manager, using
				// the same resource name as the factory's small icon.
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), resourceName); 
			}
		}

		public string Text
		{
			get{ return (Strings.UnitConversion); }
		}

		#endregion
	}
}
