/*
 * Registers the offset-and-factor conversion type with the editor. It supplies the display name,
 * an icon from an embedded resource and new TypeOffsetAndFactorObject instances, which start with
 * factor "1" and offset "0".
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
	[TypeGuid("{5E5CCBE6-FCC9-45B8-A3B8-292606D1AB3D}")]
	public class TypeOffsetAndFactorFactory : IConversionTypeFactory
	{
		#region IConversionTypeFactory Members

		public int Index
		{
			get { return 30; }
		}

		public string Name
		{
			get { return Strings.OffsetAndFactor; }
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.OffsetAndFactor.ico");
			}
		}

		public IConversionType CreateConversionType()
		{
			return new TypeOffsetAndFactorObject();
		}
		#endregion
	}
}
