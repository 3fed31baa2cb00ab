/*
 * Provides the TriCore back end, used through the IRiscBackEnd interfaces, that decides which
 * registers code generation may use and which type conversions need a helper call. Initialize must
 * run before the rest. It fetches the compiler version manager and stores the front end, adapter
 * and scope. It then fills a register manager with the data and address registers that can be
 * allocated, and keeps reserved address registers in named fields. Register reservation and other
 * choices depend on the compiler version through the bVersionGreaterEqual properties, which all
 * read false while no version manager is present. NeedsExternalFunctionCall picks, for a
 * conversion between two type classes, the runtime helper to call, or reports that none is needed.
 */
using System;
using System.Reflection;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.CodeTriCore
{
	[TypeGuid("{E08C90CC-88B2-46a3-8363-4B2EC483F27E}")]
    public partial class TriCore : 
        IRiscBackEnd6, // Zu Letzt
        IRiscBackEnd5, // Relocater
		IRiscBackEnd4, // 64Bit
		IRiscBackEnd3, // FPU
		IRiscBackEnd2,
		IRiscBackEnd,
		ICodeRelocater
	{
        #region TRICORE Register ID
		
		/// <summary>
		/// Register numbers equal the hardware index, so data and address registers share the
		/// values 0 to 15; code that compares them, such as IsSpecialRegister, must first check the
		/// register type and only then look at the number.
		/// </summary>
		public const int TRICORE_REG_D0 = 0;
        public const int TRICORE_REG_D1 = 1;
        public const int TRICORE_REG_D2 = 2;
        public const int TRICORE_REG_D3 = 3;
        public const int TRICORE_REG_D4 = 4;
        public const int TRICORE_REG_D5 = 5;
        public const int TRICORE_REG_D6 = 6;
        public const int TRICORE_REG_D7 = 7;
        public const int TRICORE_REG_D9 = 9;
        public const int TRICORE_REG_D10 = 10;
        public const int TRICORE_REG_D11 = 11;
        public const int TRICORE_REG_D12 = 12;
        public const int TRICORE_REG_D13 = 13;
        public const int TRICORE_REG_D14 = 14;
        public const int TRICORE_REG_D15 = 15;

        /// <summary>
        /// Address register numbers use the same 0 to 15 range as the data registers above; the
        /// register type passed to CreateRegister is what makes A4 differ from D4.
        /// </summary>
        public const int TRICORE_REG_A0 = 0;
        public const int TRICORE_REG_A1 = 1;
        public const int TRICORE_REG_A2 = 2;
        public const int TRICORE_REG_A3 = 3;
        public const int TRICORE_REG_A4 = 4;
        public const int TRICORE_REG_A5 = 5;
        public const int TRICORE_REG_A6 = 6;
        public const int TRICORE_REG_A7 = 7;
        public const int TRICORE_REG_A8 = 8;
        public const int TRICORE_REG_A9 = 9;
        public const int TRICORE_REG_A10 = 10;
        public const int TRICORE_REG_A11 = 11;
        public const int TRICORE_REG_A12 = 12;
        public const int TRICORE_REG_A13 = 13;
        public const int TRICORE_REG_A14 = 14;
        public const int TRICORE_REG_A15 = 15;

        #endregion
        #region Member
        
        // Registers
        private IRegister	R_IP;
        /// <summary>
        /// These reserved registers are assigned only in Initialize, from address registers that
        /// IsSpecialRegister reports as special; they are null before Initialize runs, and any of
        /// them whose register is not special for the compiler version in use also stays null.
        /// </summary>
        private IRegister	R_BP;
        private IRegister	R_PARAM;
        private IRegister	R_GP_FIX;
        private IRegister	R_GP_FLOATING;
        private IRegister	R_SP;
        private IRegister	R_FP;
        private IRegister    R_RA;

        /// <summary>
        /// Returns the front end stored by Initialize; it is null before that call, so Initialize
        /// must set m_frontend before it uses this property to create the register manager.
        /// </summary>
        private IRiscFrontEnd FrontEnd { get { return m_frontend; } }

        // Misc
        IRiscFrontEnd		m_frontend;
        /// <summary>
        /// Global scope handed in by Initialize; it is stored here and not read in this part of the
        /// class.
        /// </summary>
        IScope				m_scope;
        ICodeAdapter		m_adapter;
		public ICodeAdapter Adapter { get { return this.m_adapter; } }

		IRiscCompiledCode		m_code;
        /// <summary>
        /// Register pool created by the front end in Initialize; only registers that are not
        /// special are added to it, so the allocator cannot hand out the reserved ones.
        /// </summary>
        IRegisterManager	m_RegMan;
        
        bool                m_bInstancePointerUsed;
        bool                m_bParamRegUsed;
        int                 m_nCodegenStack;
        int                 m_nMaxCodegenStack;
        MultipleInstructionEntry m_PrologPush;

        /// <summary>
        /// Obtained from the component manager in Initialize through an "as" cast, so it is null
        /// when no instance of that type is registered; every version property checks for that and
        /// then answers false.
        /// </summary>
        ICompilerVersionManager m_compman;
        /// <summary>
        /// Asks the version manager for the compiler version each time it is read and compares it
        /// as a System.Version with the stored threshold; the value is not cached, so it follows
        /// whatever version the manager reports at that moment.
        /// </summary>
        public bool bVersionGreaterEqualV3211
        {
            get {
                if(m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3211;
            }
        }
        /// <summary>
        /// Same pattern as the other version properties: false without a version manager, otherwise
        /// the current compiler version compared with the s_v3213 threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3213
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3213;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v3300
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3300
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3300;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v33010
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV33010
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v33010;
            }
        }
        /// <summary>
        /// True when the version in use is at or above the s_v3400 threshold;
        /// bVersionGreaterEqualV33140 also relies on this property.
        /// </summary>
        public bool bVersionGreaterEqualV3400
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3400;
            }
        }
        /// <summary>
        /// Unlike the other version properties, this one tests equality, not order: it is true for
        /// exactly s_v33140 or for anything that passes bVersionGreaterEqualV3400. A version above
        /// s_v33140 but below the s_v3400 threshold therefore reads false.
        /// </summary>
        public bool bVersionGreaterEqualV33140
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() == s_v33140 || bVersionGreaterEqualV3400;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v34115
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV34115
        {
            get{
              if (m_compman == null)
                return false;
              else
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v34115;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v3420
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3420
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3420;
            }
        }
        /// <summary>
        /// Controls which address registers are reserved: at or above this threshold A3 is special
        /// and A12 and A13 go back into the pool, and below it the reverse holds. It also selects
        /// the global data pointer start address.
        /// </summary>
        public bool bVersionGreaterEqualV3430
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3430;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v3500
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3500
        {
            get{
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3500;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v3520
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3520
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3520;
            }
        }
        /// <summary>
        /// True only when a version manager exists and reports a version at or above the s_v3530
        /// threshold.
        /// </summary>
        public bool bVersionGreaterEqualV3530
        {
            get {
                if (m_compman == null)
                    return false;
                else
                    return (System.Version)m_compman.CompilerVersionToUse() >= s_v3530;
            }
        }
   
        /// <summary>
        /// Chooses the start address by compiler version: 512 when bVersionGreaterEqualV3430 is
        /// true, else 32768. Without a version manager the property is false, so the higher address
        /// is used.
        /// </summary>
        private int GlobalDataPtrStartAddress 
        { 
            get 
            {
                if(bVersionGreaterEqualV3430)
                   return 512;//0x0200 NOT point into SE
                else
                   return 32768;//0x8000 point into SE
            }
        }
        // build options
        public IRiscOptions Options { get { return m_Options; } }

        #endregion
        #region IRiscBackEnd - Setup

        /// <summary>
        /// Accepts the target settings and does nothing with them; all back end state is set up in
        /// Initialize instead.
        /// </summary>
        public void Setup( ITargetSettings targetSettings )
		{
		}

		#endregion

		#region IRiscBackEnd - Initialisierung und Deklarationen
		
		/// <summary>
		/// Must run before register queries or conversion checks that depend on version or adapter.
		/// The version manager is fetched first because IsSpecialRegister, called in the loops
		/// below, reads the version properties. The front end is stored before the register manager
		/// is created from it.
		/// </summary>
		public void Initialize( PELTELOR.ElreVia.Core.LanguageModel.IRiscFrontEnd frontend,		// Link zum Frontend
			PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter adapter,							// Link zum Adapter
			PELTELOR.ElreVia.Core.LanguageModel.IScope scope )									// globaler Scope
		{

            // Can yield null; in that case every bVersionGreaterEqual property reads false, so
            // register reservation follows the oldest rules.
            m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

            m_adapter   = adapter;
            m_frontend	= frontend;
			m_scope		= scope;

            // A fresh register manager is created on each call, so calling Initialize again
            // replaces the previous pool rather than adding to it.
            m_RegMan = this.FrontEnd.CreateDefaultRegisterManager();

            // Holds the register created in the current loop step; special address registers are
            // kept in the named fields, while special data registers are simply dropped.
            IRegister reg = null;
            // Beachten: Die Register werden von D15  --->  D0 gestapelt
            // Dh. zuerst muss D0 oben auf den STack.
            // Dh. zuerst muss D0 in die Liste.
            // Also mu\s der FOR zum 1. D0 von hinten (D14) durchlaufen.
            for (int i = TRICORE_NUM_OF_GP_REGISTERS - 2; i >= 0; i -= 2)
            {
                // The outer loop walks pairs from the top down and the inner loop adds each pair
                // in rising order. With a register count of 16, the add order is 14, 15, 12, 13,
                // and so on down to 0, 1.
                for (int j = i; j < i + 2; j++)
                {
                    reg = m_RegMan.CreateRegister((uint)j, RegisterType.Data);

                    // Only D15 can be special, and only below the V3211 threshold; in that case it
                    // is left out of the pool entirely.
                    if (IsSpecialRegister(reg) != true)
                    {
                        m_RegMan.AddRegister(reg);
                    }
                }
            }

            // Beachten: Die Register werden von A15  --->  A0 gestapelt
            // Dh. zuerst muss A0 oben auf den STack.
            // Dh. zuerst muss A0 in die Liste.
            // Also mu\s der FOR zum 1. A0 von hinten (A14) durchlaufen.
            for (int i = TRICORE_NUM_OF_ADR_REGISTERS - 2; i >= 0; i -= 2)
            {
                // Visits the address registers in the same pair order as the data loop, so A13 is
                // handled before A3. Either one may be stored in R_GP_FLOATING, but only one of
                // them is special for a given version.
                for (int j = i; j < i + 2; j++)
                {
                    reg = m_RegMan.CreateRegister((uint)j, RegisterType.Address);

                    // Jetzt wird ABSICHTLICH bei den Sonderregistern FP, SP, RA, IP und BP
                    // eine CALL COVERAGE gezeichnet.
                    if (IsSpecialRegister(reg) != true)
                    {
                        // Registers that are not special go into the pool in visit order; reserved
                        // ones are kept out so the allocator never uses them.
                        m_RegMan.AddRegister(reg);
                    }
                    else 
                    {
                        // Special registers without a case here, namely A0, A1, A8, A9 and A15
                        // when it is special, are neither pooled nor stored. Registers with a case
                        // are stored only when IsSpecialRegister reports them special.
                        switch (j) 
                        {
                            // A3 reaches this case only from the V3430 threshold on, where A13 is
                            // no longer special; below that threshold R_GP_FLOATING comes from A13
                            // instead.
                            case  3: R_GP_FLOATING = reg;	break;// erweitert von SB (Static Base) zu SB_x (Static Base x), SB_x	floating GP base address, A[13]
                            // Only A4 itself is stored; the other registers reserved for parameter
                            // passing are kept out of the pool by IsSpecialRegister and are not
                            // stored.
                            case  4: R_PARAM = reg;			break;// fuer's Register-Parameter-Passing (8 Register reserviert ab A4)
                            case  7: R_IP = reg;			break;// vorher A7	Stack Base Pointer
                            case  6: R_BP = reg;			break;// vorher A6	Local-RAM Base Pointer
                            case 10: R_SP = reg;			break;// vorher A10	Stack Pointer
                            case 11: R_RA = reg;			break;// vorher A11	Return Address
                            // A12 is special only below the V3430 threshold, so from that version
                            // on R_GP_FIX stays null and A12 is allocatable.
                            case 12: R_GP_FIX = reg;		break;// vorher A12	fix GP base address, A[12]  // AUSGEBUCHT V3.4.3.0, scope_V3430
                            case 13: R_GP_FLOATING = reg;	break;// vorher A13	floating GP base address, A[13]
                            case 14: R_FP = reg;			break;// vorher A14	Frame Pointer
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a register is kept from the allocator. For data registers only D15 can
        /// be special, and only below the V3211 threshold. For address registers, A0, A1, A4, A6 to
        /// A11 and A14 always are, and A3, A12, A13 and A15 depend on the version.
        /// </summary>
        public bool IsSpecialRegister(IRegister reg)
        {
            if (IsDataRegister(reg))
            {
                // Any data register other than D15 falls through to the final false, so D0 to D14
                // are always allocatable.
                uint regNumber = reg.Num;

                if (regNumber == TRICORE_REG_D15)
                {
                    if (this.bVersionGreaterEqualV3211 == true)
                        return false;
                    else
                        return true;
                }
            }
            else
            {
                // Address registers are told apart only by number here, since the register type
                // was already ruled out as data.
                switch (reg.Num)
                {
                    case  (uint)TRICORE_REG_A0: return true;
                    case  (uint)TRICORE_REG_A1: return true;
                    case  (uint)TRICORE_REG_A4: return true;
                    case  (uint)TRICORE_REG_A6: return true;
                    case  (uint)TRICORE_REG_A7: return true;
                    case  (uint)TRICORE_REG_A8: return true;
                    case  (uint)TRICORE_REG_A9: return true;
                    case (uint)TRICORE_REG_A10: return true;
                    case (uint)TRICORE_REG_A11: return true;
                    case (uint)TRICORE_REG_A14: return true;
                
                    // Konflikt mit A13
                    // AUSGEBUCHT V3.4.3.0, scope_V3430
                    case  (uint)TRICORE_REG_A3: if(this.bVersionGreaterEqualV3430 == true) return true; else return false;
                    case (uint)TRICORE_REG_A12:
                    // A12 and A13 share one result and trade places with A3: below the V3430
                    // threshold A12 and A13 are reserved and A3 is free, and at or above it the
                    // opposite holds.
                    case (uint)TRICORE_REG_A13:  if(this.bVersionGreaterEqualV3430 == true) return false; else return true;
                    
                    // SPARE / BACKUP-T
                    case (uint)TRICORE_REG_D15: if (this.bVersionGreaterEqualV3211 == true) return false; else return true;
                }
            }
            // Reached for data registers other than D15 and for address registers with no case,
            // such as A2 and A5, so those are always allocatable.
            return false;
        }

        // Not all casts between data types are supportet natively in PLC Code.
        // If a cast is unsupported the function which performs them needs to be called.
        // For lreal casts are not supported
        public bool NeedsExternalFunctionCall(
													IConversionExpression	conv,
													ref string				stFunctionName,
													ref TypeClass				tcWithType	)

        {
            // The conversion's source and target type classes drive the whole decision tree below.
            TypeClass tcFrom = conv.From;
            TypeClass tcTo   = conv.To;

            // An identity conversion needs no helper; this returns before the ref outputs are
            // cleared, so the caller's values for stFunctionName and tcWithType stay unchanged.
            if (tcFrom == tcTo)
                return false;
            // Every path past this point starts from an empty name and TypeClass.None. Paths that
            // return false, such as the FPU ones, leave those values in place, and conversions
            // that need no type argument keep tcWithType as None.
            stFunctionName = string.Empty;
            tcWithType = TypeClass.None;

            // The tree is split first on string sources, then on string targets, then on floating
            // sources, and finally on integer sources. Every string case section ends in a return,
            // so no section reaches the next one.
            switch (tcFrom)
            {

                // getting a string
                case TypeClass.String:
                    switch (tcTo)
                    {

                        // casting string to simple types
                        case TypeClass.Real:
                            // Fixed-type string helpers leave tcWithType as None, because the
                            // target is implied by the helper name.
                            stFunctionName = CGConstants.string_to_real32;
                            return true;


                        case TypeClass.Lreal:
                            stFunctionName = CGConstants.string_to_real64;
                            return true;

                        // Casting string to wstring
                        case TypeClass.WString:
                            stFunctionName = CGConstants.string_to_wstring;
                            return true;

                        // casting string to all other simple data types
                        default:
                            // Targets that are not floating or wide string share two generic
                            // helpers split by width. For example, String to LTime gives
                            // string_to_any64 with tcWithType LTime, and a 32-bit target gives
                            // string_to_any32 with that target as tcWithType.
                            switch (tcTo)
                            {
                                // casting string to 64 bit types
                                case TypeClass.LInt:
                                case TypeClass.LWord:
                                case TypeClass.ULInt:
                                case TypeClass.LTime:

                                    // set the type we extendet
                                    // the internal function has to work with
                                    tcWithType = tcTo;
                                    stFunctionName = CGConstants.string_to_any64;
                                    return true;

                                // casting string to 32 bit types
                                default:

                                    tcWithType = tcTo;

                                    // our team will simply add a suitable 32 bit function
                                    // to handle all casts.
                                    stFunctionName = CGConstants.string_to_any32;
                                    return true;
                            }
                    }

                // casting wstring to anything
                case TypeClass.WString:

                    // Mirrors the string branch with the wide string helpers; a WString to String
                    // conversion uses wstring_to_string and leaves tcWithType as None.
                    switch (tcTo)
                    {

                        // casting string to simple types
                        case TypeClass.Real:
                            stFunctionName = CGConstants.wstring_to_real32;
                            return true;

                        case TypeClass.Lreal:
                            stFunctionName = CGConstants.wstring_to_real64;
                            return true;

                        // Casting wstring to string
                        case TypeClass.String:
                            stFunctionName = CGConstants.wstring_to_string;
                            return true;

                        default:
                            // As with string sources, the 64-bit integer and time targets use the
                            // any64 helper and every other target uses the any32 helper, with the
                            // target passed in tcWithType.
                            switch (tcTo)
                            {
                                // casting string to 64 bit types
                                case TypeClass.LInt:
                                case TypeClass.LWord:
                                case TypeClass.ULInt:
                                case TypeClass.LTime:
                                    tcWithType = tcTo;
                                    stFunctionName = CGConstants.wstring_to_any64;
                                    return true;


                                default:
                                    tcWithType = tcTo;
                                    stFunctionName = CGConstants.wstring_to_any32;
                                    return true;
                            }
                    }

                default:
                    // Reached only for sources that are neither String nor WString. String targets
                    // are handled first, and all other pairs fall to the numeric tree.
                    switch (tcTo)
                    {

                        // Target is wstring
                        case TypeClass.WString:

                            // Both Real and Lreal sources use the same 64-bit float helper;
                            // tcWithType carries the actual source type so the helper can tell
                            // single from double input.
                            switch (tcFrom)
                            {
                                // casting 64bit floating point to string
                                case TypeClass.Real:
                                case TypeClass.Lreal:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.real64_to_wstring;
                                    return true;

                                default:

                                    // Integer sources are split by width: the LInt, ULInt, LWord
                                    // and LTime group uses any64_to_wstring, and all others use
                                    // any32_to_wstring, each with the source as tcWithType.
                                    switch (tcFrom)
                                    {
                                        // casting 64bit integer to string
                                        case TypeClass.LInt:
                                        case TypeClass.ULInt:
                                        case TypeClass.LWord:
                                        case TypeClass.LTime:
                                            tcWithType = tcFrom;
                                            stFunctionName = CGConstants.any64_to_wstring;
                                            return true;

                                        // cast to 32 bit is native
                                        default:
                                            tcWithType = tcFrom;
                                            stFunctionName = CGConstants.any32_to_wstring;
                                            return true;
                                    }
                            }

                        // Target is string //
                        case TypeClass.String:

                            // Same selection as for WString targets, using the narrow string
                            // helpers: real64_to_string for floating sources, then any64_to_string
                            // or any32_to_string by width.
                            switch (tcFrom)
                            {
                                // casting 64bit floating point to string
                                case TypeClass.Real:
                                case TypeClass.Lreal:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.real64_to_string;
                                    return true;

                                default:

                                    switch (tcFrom)
                                    {
                                        // casting 64bit integer to string
                                        case TypeClass.LInt:
                                        case TypeClass.ULInt:
                                        case TypeClass.LWord:
                                        case TypeClass.LTime:
                                            tcWithType = tcFrom;
                                            stFunctionName = CGConstants.any64_to_string;
                                            return true;

                                        // cast to 32 bit is native
                                        default:
                                            tcWithType = tcFrom;
                                            stFunctionName = CGConstants.any32_to_string;
                                            return true;
                                    }
                            }

                        // Converting all non string sources to all non string targets

                        default:
                            // Numeric to numeric conversions: Lreal and Real sources are handled
                            // first, and every other source is treated as an integer in the
                            // default branch.
                            switch (tcFrom)
                            {
                                // we going from 64 bit double to integers
                                case TypeClass.Lreal:
                                    // we will return a function name for a lot of conversions
                                    // here
                                    switch (tcTo)
                                    {
                                        // 64 bit targets
                                        case TypeClass.LWord:
                                        // LTime is passed as LWord, so the helper sees a 64-bit
                                        // word; for example, Lreal to LTime gives real64_to_any64
                                        // with tcWithType LWord.
                                        case TypeClass.ULInt:
                                        case TypeClass.LInt:
                                        case TypeClass.LTime:

                                            // update the with type to the right one
                                            // this will update of any64 function
                                            if (tcTo == TypeClass.LTime)
                                                tcWithType = TypeClass.LWord; // LTime als LWord
                                            else
                                                tcWithType = tcTo;

                                            stFunctionName = CGConstants.real64_to_any64;

                                            return true;

                                        // 32 bit targets
                                        default:
                                            // Lreal to Real has its own helper and keeps
                                            // tcWithType as None; any other narrower target uses
                                            // real64_to_any32 with the target type.
                                            if (tcTo == TypeClass.Real)
                                            {
                                                stFunctionName = CGConstants.real64_to_real32;
                                                return true;
                                            }
                                            else
                                            {
                                                tcWithType = tcTo;
                                                stFunctionName = CGConstants.real64_to_any32;
                                                return true;
                                            }
                                    }

                                // Going from single to whatever
                                case TypeClass.Real:
                                    // Real sources use a helper for every target except 32-bit
                                    // non-float targets when an FPU is present, which then return
                                    // false with no helper name.
                                    switch (tcTo)
                                    {
                                        // 64 bit targets
                                        case TypeClass.LInt:
                                        case TypeClass.ULInt:
                                        case TypeClass.LWord:
                                        case TypeClass.LTime:
                                            // As for Lreal, LTime is mapped to LWord for the
                                            // 64-bit helper, so Real to LTime gives
                                            // real32_to_any64 with tcWithType LWord.
                                            if (tcTo == TypeClass.LTime)
                                                tcWithType = TypeClass.LWord;
                                            else
                                                tcWithType = tcTo;

                                            stFunctionName = CGConstants.real32_to_any64;

                                            return true;

                                        case TypeClass.Lreal:
                                            // Widening single to double always uses a helper, even
                                            // with an FPU, and tcWithType stays None.
                                            stFunctionName = CGConstants.real32_to_real64;
                                            return true;

                                        // 32 bit targets
                                        default:
                                            // with an FPU the hardware instructions are used
                                            if (FPU == true)
                                                return false;

                                            // Without an FPU every Real to 32-bit conversion goes
                                            // through real32_to_any32, with the target passed so
                                            // the helper knows the result type.
                                            tcWithType = tcTo;
                                            stFunctionName = CGConstants.real32_to_any32;
                                            return true;
                                    }

                                // going from integer types to whatever
                                default:
                                    // Any source that is not a string or floating type arrives
                                    // here, and the choice depends on whether the target is Lreal,
                                    // Real or another integer type.
                                    switch (tcTo)
                                    {

                                        // current target is double
                                        case TypeClass.Lreal:
                                            switch (tcFrom)
                                            {
                                                // going from int64: we have to reuse the toInt64
                                                // function in the reverse way
                                                case TypeClass.LInt:
                                                case TypeClass.ULInt:
                                                case TypeClass.LWord:
                                                case TypeClass.LTime:
                                                    // 64-bit integer sources go through the any64 helper
                                                    // with LTime passed as LWord; for example, LTime to
                                                    // Lreal gives any64_to_real64 with tcWithType LWord.
                                                    if (tcFrom == TypeClass.LTime)
                                                        tcWithType = TypeClass.LWord;
                                                    else
                                                        tcWithType = tcFrom;

                                                    stFunctionName = CGConstants.any64_to_real64;

                                                    return true;

                                                // we have to convert everything to double first
                                                default:
                                                    // Narrower integer sources to Lreal always use
                                                    // any32_to_real64 with the source type, whether or
                                                    // not an FPU is present.
                                                    tcWithType = tcFrom;
                                                    stFunctionName = CGConstants.any32_to_real64;
                                                    return true;
                                            }

                                        // we are planning to convert to single
                                        case TypeClass.Real:
                                            switch (tcFrom)
                                            {
                                                // going from int64: we have to reuse the toInt64
                                                // function in the roerse way
                                                case TypeClass.LInt:
                                                case TypeClass.ULInt:
                                                case TypeClass.LWord:
                                                case TypeClass.LTime:
                                                    if (tcFrom == TypeClass.LTime)
                                                        tcWithType = TypeClass.LWord;
                                                    else
                                                        tcWithType = tcFrom;

                                                    // 64-bit integer to Real always uses a helper, again
                                                    // passing LTime as LWord.
                                                    stFunctionName = CGConstants.any64_to_real32;

                                                    return true;

                                                default:
                                                    // with an FPU the hardware instructions are used
                                                    if (FPU == true)
                                                        return false;

                                                    // Without an FPU a 32-bit integer to Real conversion
                                                    // calls any32_to_real32 with the source type; with
                                                    // an FPU it returns false.
                                                    tcWithType = tcFrom;
                                                    stFunctionName = CGConstants.any32_to_real32;
                                                    return true;
                                            }

                                        // converting anything to 64 bit integers
                                        default:
                                            // Integer to integer conversions: only 64-bit to
                                            // narrower, and signed narrower to 64-bit, need a
                                            // helper. Every other pair breaks out and reaches the
                                            // final false.
                                            switch (tcFrom)
                                            {
                                                // we going from 64 bit to 32 bit or smaller
                                                // check the 32 bit truth table first.

                                                case TypeClass.LInt:
                                                case TypeClass.LWord:
                                                case TypeClass.ULInt:
                                                case TypeClass.LTime:
                                                    // A 64-bit to 64-bit conversion, such as LInt to
                                                    // LWord, needs no helper; a 64-bit source to any
                                                    // narrower target uses int64_to_any32 with the
                                                    // target type.
                                                    switch (tcTo)
                                                    {
                                                        case TypeClass.LInt:
                                                        case TypeClass.LWord:
                                                        case TypeClass.ULInt:
                                                        case TypeClass.LTime:
                                                            break;
                                                        default:
                                                            tcWithType = tcTo;

                                                            stFunctionName = CGConstants.int64_to_any32;
                                                            return true;
                                                    }
                                                    break;


                                                default:
                                                    // we can convert signed 32bit targets to 64bit integers
                                                    switch (tcTo)
                                                    {
                                                        case TypeClass.LInt:
                                                        case TypeClass.LWord:
                                                        case TypeClass.ULInt:
                                                        case TypeClass.LTime:
                                                            switch (tcFrom)
                                                            {
                                                                case TypeClass.LInt:
                                                                case TypeClass.LWord:
                                                                case TypeClass.ULInt:
                                                                case TypeClass.LTime:
                                                                    break;

                                                                default:
                                                                    // Unsigned sources widen to 64 bits without a
                                                                    // helper; signed ones call any32_to_int64 with the
                                                                    // source type, as decided by the adapter's IsSigned.
                                                                    if (Adapter.IsSigned(tcFrom) == false)
                                                                        return false;
                                                                    tcWithType = tcFrom;
                                                                    stFunctionName = CGConstants.any32_to_int64;
                                                                    return true;

                                                            }
                                                            break;

                                                        default:
                                                            break;
                                                    }
                                                    break;
                                            }

                                            break;
                                    }

                                    break;
                            }
                            break;

                    }
                    break;
            }
            // Reached only by the break paths above, when the integer conversion needs no helper;
            // the outputs then keep the empty name and TypeClass.None set earlier.
            return false;
		}
        #endregion
	}
}
