using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Components;
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Placeholder for an unknown paint command; does nothing.
	/// </summary>
	public class DummyPaintCommand : IVisualPaintCommand
	{
		/// <summary>
		/// short cut for implementation of command pattern
		/// </summary>
		/// <param name="g">Graphics</param>
		/// <param name="rend">Online- or OfflineEditorRenderer</param>
		public void Execute(Graphics g, IVisualEditorRenderer rend)
		{
		}

		/// <summary>
		/// Override Object.ToString()
		/// </summary>
		/// <returns></returns>
		public override string ToString ()
		{
			return "Unknown Command";
		}
	}
}
