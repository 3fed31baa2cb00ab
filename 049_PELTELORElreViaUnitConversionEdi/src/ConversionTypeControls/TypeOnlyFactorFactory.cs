/*
 * Registers the factor-only conversion type with the editor. It supplies the display name, an icon
 * from an embedded resource and new TypeOnlyFactorObject instances whose factor starts as "1",
 * with index 20 where the offset-and-factor type uses 30.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
	[TypeGuid("{82104351-b081-4d9f-b695-7d634fd0f70f}")]
	public class TypeOnlyFactorFactory : IConversionTypeFactory
	{
		#region IConversionTypeFactory Members

		public int Index
		{
			get { return 20; }
		}

		public string Name
		{
			get { return Strings.OnlyFactor; }
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Scaling.ico");
			}
		}

		public IConversionType CreateConversionType()
		{
			return new TypeOnlyFactorObject();
		}
		#endregion
	}
}
