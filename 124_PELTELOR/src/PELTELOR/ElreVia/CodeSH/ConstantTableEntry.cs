/*
 * Holds one pool constant: its width, value, relocation data (area or call signature id), a
 * single-use flag and a reference count starting at 1. ConstantTable uses the count to share,
 * recycle and size entries. BranchInstruction zeroes it when its slot is no longer needed.
 */
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	public class ConstantTableEntry
	{
		private SHConstantType 	m_ct;
		private uint			m_uiConstant;
		private bool			m_bRelocate;
		private bool			m_bSingleUsage;
		private int 			m_iArea = -1;
		private int   			m_nRefCount = 1;
		private int				m_nSignatureId = -1;


		public ConstantTableEntry(SHConstantType ct, uint uiConstant, bool bRelocate, int iArea, bool bSingleUsage)
		{
			m_ct		  = ct;
			m_uiConstant  = uiConstant;
			m_bRelocate	  = bRelocate;
			m_iArea		  = iArea;
			m_bSingleUsage= bSingleUsage;
		}

		public ConstantTableEntry(SHConstantType ct, uint uiConstant, bool bRelocate, int iArea, bool bSingleUsage, int nSignatureId)
		{
			m_ct		  = ct;
			m_uiConstant  = uiConstant;
			m_bRelocate	  = bRelocate;
			m_iArea		  = iArea;
			m_bSingleUsage= bSingleUsage;
			m_nSignatureId= nSignatureId;
		}
		public SHConstantType ConstantType
		{
			get
			{
				return m_ct;
			}
			set
			{
				m_ct = value;
			}
		}

		public uint Constant
		{
			get
			{
				return m_uiConstant;
			}
			set
			{
				m_uiConstant = value;
			}
		}

		/// <summary>
		/// The type's numeric value is the width in bytes. A 16-bit entry always keeps its width,
		/// so recycling it leaves later offsets unchanged; an unreferenced 32-bit entry takes 0
		/// bytes.
		/// </summary>
		public byte Size
		{
			get
			{
				if(m_bRelocate || m_iArea >= 0)
					Debug.Assert(m_nRefCount > 0, "Reference count == 0");
				if(m_nRefCount > 0 || ConstantType == SHConstantType.SH_16Bit)
					return (byte)m_ct;
				return 0;
			}
		}

		
		public int SpecialRelocSignatureId
		{
			get
			{
				return m_nSignatureId;
			}
			set
			{
				m_nSignatureId = value;
			}
		}
		public bool Relocate 
		{
			get
			{
				return m_bRelocate;
			}
			set
			{
				m_bRelocate = value;
			}
		}
		public int Area 
		{
			get
			{
				return m_iArea;
			}
			set
			{
				m_iArea = value;
			}
		}

		public int ReferenceCount
		{
			get
			{
				return m_nRefCount;
			}
			set
			{
				m_nRefCount = value;
			}
		}

		public bool SingleEntry
		{
			get
			{
				return m_bSingleUsage;
			}
		}

		/// <summary>
		/// Compares value, relocation flag, signature id, area and width; single-use and reference
		/// count are not compared, so callers check SingleEntry themselves.
		/// </summary>
		public bool IsEqual(ConstantTableEntry cte)
		{
			if(	cte.Constant == Constant 				&&
			   	cte.Relocate == Relocate 				&&
				cte.SpecialRelocSignatureId == SpecialRelocSignatureId &&
				cte.Area == Area 						&& 
				cte.ConstantType == ConstantType)
				return true;
			return false;
		}

		/// <summary>
		/// Prints address, hex and decimal value; an unreferenced 32-bit entry prints nothing, just
		/// as it is not written.
		/// </summary>
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			switch(m_ct)
			{
				case SHConstantType.SH_16Bit:
					sb.AppendFormat("{0:X8}    {1:X4}:\t{2}\r\n", uiStartAddress, Constant, Constant.ToString());
					break;
				case SHConstantType.SH_32Bit:
					if(m_nRefCount > 0)
						sb.AppendFormat("{0:X8}    {1:X8}:\t{2}\r\n", uiStartAddress, Constant, Constant.ToString());
					break;
				default:
					BackEnd.Assert(false,"Unknown constant");
					break;

			}
			return true;
		}
	}
}
