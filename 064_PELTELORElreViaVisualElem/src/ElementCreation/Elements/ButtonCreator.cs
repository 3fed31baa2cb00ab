using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	// The creator of the button element ("VisuFbElemButton"), which the factory maps but the source
	// lacked. A button is a text element with a static position; the helpers write the members.
	internal sealed class ButtonCreator : TextElementCreator, IRectangularElementCreator
	{
		private RectangularElementCreatorHelper _rectangularElementCreatorHelper = new RectangularElementCreatorHelper();

		public Rectangle Position
		{
			get { return _rectangularElementCreatorHelper.Position; }
			set { _rectangularElementCreatorHelper.Position = value; }
		}

		protected override string TypeName
		{
			get { return "VisuFbElemButton"; }
		}

		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			base.SetVisualElementMembers(genericVisualElem);
			_rectangularElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
		}

		protected override IEnumerable<Object> GetUnderlyingCreators()
		{
			return new Object[] { _rectangularElementCreatorHelper };
		}
	}
}
