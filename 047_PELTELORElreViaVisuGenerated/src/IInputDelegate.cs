using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// This interface implements the generated delegate for <see cref="IVisuFbInputBase2"/>. 
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._1900)]
	public interface IInputDelegate {

		/// <summary>
		/// Execute a MouseUp() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseUp(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr);

		/// <summary>
		/// Execute a MouseDblClick() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseDblClick(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr);

		/// <summary>
		/// Execute a DialogClosed() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteDialogClosed(int diElemNr);

		/// <summary>
		/// Execute a MouseClick() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseClick(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr);

		/// <summary>
		/// Execute a MouseDown() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseDown(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr);

		/// <summary>
		/// Execute a LooseCapture() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteLooseCapture(int diElemNr);

		/// <summary>
		/// Execute a MouseMove() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseMove(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr);

		/// <summary>
		/// Execute a MouseEnter() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseEnter(IVisuStructClientData pClientData, int diElemNr);

		/// <summary>
		/// Execute a MouseLeave() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		void ExecuteMouseLeave(IVisuStructClientData pClientData, int diElemNr);

		/// <summary>
		/// Execute a GetElementInfo() event of <see cref="IVisuFbInputBase2"/>.
		/// </summary>
		long GetElementInfo(IVisuStructClientData pClientData, int diElemNr);
	}
}
