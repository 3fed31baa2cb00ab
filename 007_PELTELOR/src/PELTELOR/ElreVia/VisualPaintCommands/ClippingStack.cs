using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Clipping helper.
	/// 
	/// Supports clipping to multiple rectangles. Use .NET Regions object to
	/// create clipping regions and manage stack of such.
	/// </summary>
	internal class ClippingStack
	{
		/// <summary>
		/// Push new clipping region on the stack.
		/// </summary>
		/// <param name="reg">new clipping region</param>
		public void Push(Region reg)
		{
			if (reg == null)
			{
				throw new ArgumentNullException("reg");
			}

			_innerStack.Push(reg.Clone());
		}

		/// <summary>
		/// Remove clipping and restore previous clipping region.
		/// </summary>
		/// <returns>The clipping region removed.</returns>
		public Region Pop()
		{
			if (_innerStack.Count == 0) 
			{
				// allways create new instance
				Region reg = new Region();
				reg.MakeInfinite();
				return reg;
			}
			return _innerStack.Pop();
		}

		/// <summary>
		/// Internal storage for clipping stack.
		/// </summary>
		private Stack<Region> _innerStack = new Stack<Region>();
	}
}
