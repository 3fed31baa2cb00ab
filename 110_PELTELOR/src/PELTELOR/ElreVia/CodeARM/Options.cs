using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeARM
{
    /// <summary>
    /// Optionen (MakeFlags) für den ARM-Code-Gnerator
    /// </summary>
    public class Options : IRiscOptions
	{
		private bool m_bMotorolaByteOrder;
		private uint[] m_arReservedRegisters;

		#region IRiscOptions-Implementation
		
		/// <summary>
		/// Big-Endian-Byteorder
		/// </summary>
		public bool MotorolaByteOrder
		{
			get { return m_bMotorolaByteOrder; }
			set { m_bMotorolaByteOrder = value; }
		}
		
		/// <summary>
		/// Reservierte Register
		/// </summary>
		public uint[] ReservedRegisters
		{
			// Write-only; the array reference is kept as given, so later changes the caller makes
			// to it change what IsReservedRegister reports.
			set { m_arReservedRegisters = value; }
		}

		/// <summary>
		/// Ist das spezifizierte Register ein reserviertes?
		/// </summary>
		/// <param name="uiRegister">Zu prüfendes Register</param>
		/// <returns>ist ein reserviertes</returns>
		public bool IsReservedRegister(uint uiRegister)
		{
			// Null means no register is reserved; duplicate entries are harmless because the scan
			// stops at the first match.
			if(m_arReservedRegisters == null) return false;
			foreach(uint ui in m_arReservedRegisters)
				if(ui == uiRegister) return true;
			return false;
		}
		#endregion
	}
}
