/*
 * Emits 32-bit PowerPC machine words for one operator applied to registers, choosing the encoding
 * from the operator and the operand's type class. Each instruction is built field by field with
 * InsertBits into a uint and then handed to AppendInstruction. Composite operations (Mod, Ror,
 * TestAndSet, IncrementPointer, 64-bit logic) are expressed as several instructions or as
 * recursive calls to CodeOperator. String and 64-bit comparisons, Sel and string Min/Max are
 * passed to FrontEnd, and real types on an APU go to CodeAPUFloatOperator. Some paths leave the
 * result in Reg1 or replace RegDest through the ref parameter, and scratch registers are allocated
 * and freed within the call.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.CodePPC
{
  public partial class PPC : IRiscBackEnd6
	{
    #region IRiscBackEnd Members
    
    /// <summary>
    /// Reg1 and Reg2 carry the operands and RegDest the result; RegDest is passed by ref because
    /// the real-comparison path frees it and hands back a different register. The InsertBits calls
    /// follow PowerPC bit numbering, counted from the most significant bit: primary opcode at 0
    /// with width 6, RT/RS at 6, RA at 11, RB at 16, and the extended opcode at 21 or 22.
    /// </summary>
    public void CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
    {
      uint code = 0;
      // Only the comparison operators set this; when true, the condition-register image is
      // complemented before the chosen bit is extracted.
      bool bInvert = false;
      if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.ReadTimeBase)
      {
        // The mftb time-base register number is stored with its two 5-bit halves swapped: 268 is
        // 8*32+12, so 12 goes into bits 11-15 and 8 into bits 16-20.
        code = InsertBits(0, 31, 0, 6);
        code = InsertBits(code, RegDest.Num, 6, 5);
        code = InsertBits(code, 371, 21, 10);        //mftb  x,TBL
        code = InsertBits(code, 268 & 0x1F, 11, 5);
        code = InsertBits(code, 268 >> 5, 16, 5);
        AppendInstruction(code);

        // The upper time-base word goes into the partner register, matching the register-pair
        // layout used for 64-bit values elsewhere here: low word in RegDest, high word in
        // PartnerReg.
        code = InsertBits(0, 31, 0, 6);
        code = InsertBits(code, RegDest.PartnerReg.Num, 6, 5);
        code = InsertBits(code, 371, 21, 10);        //mftb  x,TBU
        code = InsertBits(code, 269 & 0x1F, 11, 5);
        code = InsertBits(code, 269 >> 5, 16, 5);
        AppendInstruction(code);
      }
      else if (Adapter.IsReal(tc) && AnyAPU)
      {
        // When an APU is present, every real-typed operator goes through the APU encoder instead
        // of the switch below.
        CodeAPUFloatOperator(op, tc, Reg1, Reg2, ref RegDest);
      }
      else
        switch (op)
        {
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.TestAndSet:
            {
              // Both scratch registers are freed after the final Or, so neither outlives this
              // case.
              IRegister cmp = AllocateRegister(TypeClass.DWord);
              IRegister addr = AllocateRegister(TypeClass.DWord);
              // lwarx with RA field 0 uses a zero base, so the load address is Reg1 alone; the
              // instruction also sets the reservation that stwcx. checks later.
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, 20, 21, 10);      //lwarx Rd,Ra,Rb Rd=Cmp, Ra=0, Rb=Addr
              code = InsertBits(code, cmp.Num, 6, 5);
              code = InsertBits(code, Reg1.Num, 16, 5);              //Reg2 = Addr
              AppendInstruction(code);
              CodeMove(cmp, addr);
              string sJmpLabel = Adapter.MakeUniqueLabel("Test__and__set_1");
              // CodeJump on cmp decides whether the load of constant 1 into addr is skipped; both
              // paths meet at the label before the conditional store.
              CodeJump(cmp, sJmpLabel, false);
              CodeLoadConstant(1, addr, false, 0);
              DefineLabel(sJmpLabel);
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, 150, 21, 10);      //stwcx Rs,Ra,Rb Rs=Addr, Ra=0, Rb=Addr
              // With the record bit set, stwcx. sets CR0 EQ only when the reservation still held
              // and the store was performed.
              code = InsertBits(code, 1, 31, 1);            //set record bit
              code = InsertBits(code, addr.Num, 6, 5);
              code = InsertBits(code, Reg1.Num, 16, 5);              //Reg2 = Addr
              AppendInstruction(code);
              // mfcr copies the whole condition register into addr so the EQ bit can be isolated.
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, addr.Num, 6, 5);
              code = InsertBits(code, 19, 21, 10);      //mfcr Rd
              AppendInstruction(code);
              // A nand of addr with itself is a bitwise NOT, so the EQ bit becomes 1 exactly when
              // the conditional store failed.
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, addr.Num, 6, 5);
              code = InsertBits(code, addr.Num, 11, 5);
              code = InsertBits(code, addr.Num, 16, 5);
              code = InsertBits(code, 476, 21, 10);      //nand Rd
              AppendInstruction(code);
              // rlwinm with SH=3 and MB=ME=31 rotates left by 3 and keeps only bit 31, which moves
              // CR bit 2 (CR0 EQ) into the least significant bit, giving 0 or 1.
              code = InsertBits(0, 21, 0, 6);
              code = InsertBits(code, addr.Num, 6, 5);
              code = InsertBits(code, addr.Num, 11, 5);
              code = InsertBits(code, 3, 16, 5);
              code = InsertBits(code, 31, 21, 5);      //Right bound = EQ
              code = InsertBits(code, 31, 26, 5);      //Left bound = EQ
              AppendInstruction(code);
              // RegDest is the loaded word ORed with the failure flag: old value 0 with a
              // successful store gives 0, while a nonzero old value or a lost reservation gives
              // nonzero.
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Or, TypeClass.DWord, cmp, addr, ref RegDest);
              FreeRegister(addr);
              FreeRegister(cmp);
              break;
            }
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Add:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Mul:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.AddAssign:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.MulAssign:
            switch (tc)
            {
              case TypeClass.Real:
              case TypeClass.LReal:
                // Real selects primary opcode 59 (single precision) and LReal opcode 63 (double
                // precision), each guarded by an FPU assertion.
                Assert(FPUAny, "No FPU");
                if (tc == TypeClass.Real)
                  code = InsertBits(0, 59, 0, 6);
                else
                {
                  Assert(FPU64, "No 64 bit FPU");
                  code = InsertBits(0, 63, 0, 6);
                }
                if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.Mul || op == PELTELOR.ElreVia.Core.LanguageModel.Operator.MulAssign)
                {
                  // Multiply takes its second operand from the FRC field at bits 21-25, not FRB,
                  // so Reg2 goes to 21 here and to 16 for add; the value 25 in a 10-bit field at
                  // 21 lands in bits 26-30 because it is below 32.
                  code = InsertBits(code, 25, 21, 10);
                  code = InsertBits(code, RegDest.Num, 6, 5);
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 21, 5);
                }
                else
                {
                  code = InsertBits(code, 21, 21, 10);
                  code = InsertBits(code, RegDest.Num, 6, 5);
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                }
                AppendInstruction(code);
                break;
              // These 64-bit types live in a register pair, low word in the register and high word
              // in PartnerReg.
              case TypeClass.LInt:
              case TypeClass.LWord:
              case TypeClass.ULInt:
              case TypeClass.LTime:
                if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.Add || op == PELTELOR.ElreVia.Core.LanguageModel.Operator.AddAssign)
                {
                  // addc records the carry of the low-word add in CA and adde adds it into the
                  // high words, so the two must stay adjacent; for example, low words 0xFFFFFFFF +
                  // 1 give 0 with CA=1, and the high words receive an extra 1.
                  code = InsertBits(0, 31, 0, 6);
                  code = InsertBits(code, 10, 22, 9);		//addc
                  code = InsertBits(code, RegDest.Num, 6, 5);
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                  AppendInstruction(code);

                  code = InsertBits(0, 31, 0, 6);
                  code = InsertBits(code, 138, 22, 9);		//adde
                  code = InsertBits(code, RegDest.PartnerReg.Num, 6, 5);
                  code = InsertBits(code, Reg1.PartnerReg.Num, 11, 5);
                  code = InsertBits(code, Reg2.PartnerReg.Num, 16, 5);
                  AppendInstruction(code);
                  break;
                }
                // Only addition is encoded for 64-bit types; multiplication ends in this
                // assertion.
                Assert(false, "Operator not defined");
                break;
              default:
                // The 9-bit extended opcode at bit 22 leaves the OE bit 21 clear, so overflow is
                // not recorded; mullw keeps only the low 32 bits of the product.
                code = InsertBits(0, 31, 0, 6);
                if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.Mul || op == PELTELOR.ElreVia.Core.LanguageModel.Operator.MulAssign)
                  code = InsertBits(code, 235, 22, 9);      //mullw  Rd,Ra,Rb
                else
                  code = InsertBits(code, 266, 22, 9);      //add  Rd,Ra,Rb
                code = InsertBits(code, RegDest.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                AppendInstruction(code);
                break;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.SubtractAssign:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Subtract:
            switch (tc)
            {
              case TypeClass.Real:
              case TypeClass.LReal:  
                Assert(FPUAny, "No FPU");
                if (tc == TypeClass.Real)
                  code = InsertBits(0, 59, 0, 6);
                else
                {
                  Assert(FPU64, "No 64 bit FPU");
                  code = InsertBits(0, 63, 0, 6);
                }
                // fsub computes FRA minus FRB, that is Reg1 minus Reg2.
                code = InsertBits(code, RegDest.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                code = InsertBits(code, 20, 26, 5);      //fsub
                AppendInstruction(code);
                break;

              default:
                // subf computes RB minus RA, so putting Reg2 in RA and Reg1 in RB yields Reg1 -
                // Reg2; for example, 10 and 3 give 7.
                code = InsertBits(0, 31, 0, 6);
                code = InsertBits(code, RegDest.Num, 6, 5);   //subf Rd,Ra,Rb
                code = InsertBits(code, Reg2.Num, 11, 5);
                code = InsertBits(code, Reg1.Num, 16, 5);
                code = InsertBits(code, 40, 22, 9);
                AppendInstruction(code);
                break;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.DivAssign:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Div:
            switch (tc)
            {
              case TypeClass.LReal:
              case TypeClass.Real:
                Assert(FPUAny, "No FPU");
                // Inline fdiv is only allowed while m_bFDIVExternal is false.
                Assert(!m_bFDIVExternal, "Division must be resolved external!");
                if (tc == TypeClass.Real)
                  code = InsertBits(0, 59, 0, 6);
                else
                {
                  Assert(FPU64, "No 64 bit FPU");
                  code = InsertBits(0, 63, 0, 6);
                }
                code = InsertBits(code, RegDest.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                code = InsertBits(code, 18, 26, 5);      //fdiv
                AppendInstruction(code);
                break;
              default:
                // The signedness of tc chooses divw or divwu, and both truncate toward zero:
                // 0xFFFFFFFF / 2 is 0 as signed (-1 / 2) but 0x7FFFFFFF as unsigned.
                if (this.Adapter.IsSigned(tc))
                {
                  code = InsertBits(0, 31, 0, 6);
                  code = InsertBits(code, RegDest.Num, 6, 5);   //divw Rd,Ra,Rb
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                  code = InsertBits(code, 491, 22, 9);
                  AppendInstruction(code);
                }
                else
                {
                  code = InsertBits(0, 31, 0, 6);
                  code = InsertBits(code, RegDest.Num, 6, 5);   //divwu Rd,Ra,Rb
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                  code = InsertBits(code, 459, 22, 9);
                  AppendInstruction(code);
                }
                break;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Mod:
            {
              // tempReg first receives the quotient and then the quotient times the divisor.
              IRegister tempReg = AllocateRegister(tc);
              // cmpwi with BF 0 and immediate 0 sets CR0 from comparing Reg2 with zero for the
              // branch that follows.
              code = InsertBits(0, 11, 0, 6);          //cmpwi Reg2,0
              code = InsertBits(code, Reg2.Num, 11, 5);
              AppendInstruction(code);
              string sZeroLabel = Adapter.MakeUniqueLabel("__MODZERO_LABEL_");
              CodeJump(Reg2, sZeroLabel, true);
              // The remainder is a - (a / b) * b: 7 and 3 give 2, then 6, then 1; signed -7 and 3
              // give -2, then -6, then -1, so the result takes the dividend's sign.
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Div, tc, Reg1, Reg2, ref tempReg);
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Mul, tc, tempReg, Reg2, ref tempReg);
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Subtract, tc, Reg1, tempReg, ref RegDest);
              string sEndLabel = Adapter.MakeUniqueLabel("__MOD_LABEL_END");
              // Successful division jumps over the zero-divisor path.
              CodeJump(sEndLabel);
              // The zero-divisor path never executes a divide, whose PowerPC result is undefined
              // for a zero divisor, and instead uses CodeMove with Reg2 and RegDest.
              DefineLabel(sZeroLabel);
              CodeMove(Reg2, RegDest);
              DefineLabel(sEndLabel);
              FreeRegister(tempReg);
              break;
            }
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Rol:
            // The operand width in bits, for example 8 for a one-byte type, controls both the
            // replication steps and the final mask.
            int nBits1 = Adapter.GetTypeSize(tc) * 8;
            IRegister helpReg = null;

            // For 8- and 16-bit types, the value is replicated across all 32 bits so that a full
            // 32-bit rotate acts as a narrow rotate; helpReg is only needed then, and Reg1 is
            // overwritten by the replication.
            if (nBits1 <= 16)
            {
              helpReg = AllocateRegister(tc);
            }
            if (nBits1 <= 8)
            {
              // rlwinm with SH=8, MB=16 and ME=23 puts the low byte into bits 16-23 of helpReg,
              // and the following or (XO 444) folds it into Reg1, so 0xAB becomes 0xABAB.
              code = InsertBits(0, 21, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, helpReg.Num, 11, 5);
              code = InsertBits(code, 8, 16, 5);
              code = InsertBits(code, 16, 21, 5);
              code = InsertBits(code, 23, 26, 5);
              AppendInstruction(code);

              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, helpReg.Num, 6, 5);
              code = InsertBits(code, Reg1.Num, 11, 5);
              code = InsertBits(code, Reg1.Num, 16, 5);
              code = InsertBits(code, 444, 21, 10);
              AppendInstruction(code);
            }
            if (nBits1 <= 16)
            {
              // Byte types fall through into this step as well, since both tests use <=; rlwinm
              // with SH=16, MB=0 and ME=15 copies the low halfword into the upper half, turning
              // 0xABAB into 0xABABABAB, or a 16-bit 0x1234 into 0x12341234.
              code = InsertBits(0, 21, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, helpReg.Num, 11, 5);
              code = InsertBits(code, 16, 16, 5);
              code = InsertBits(code, 0, 21, 5);
              code = InsertBits(code, 15, 26, 5);
              AppendInstruction(code);
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, helpReg.Num, 6, 5);
              code = InsertBits(code, Reg1.Num, 11, 5);
              code = InsertBits(code, Reg1.Num, 16, 5);
              code = InsertBits(code, 444, 21, 10);
              AppendInstruction(code);
            }
            if (helpReg != null)
            {
              FreeRegister(helpReg);
            }
            // rlwnm (opcode 23) rotates Reg1 left by the low five bits of Reg2 and masks bits
            // 32-nBits1 through 31 into RegDest; a 32-bit type gives MB=0, which keeps all bits.
            code = InsertBits(0, 23, 0, 6);

            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, RegDest.Num, 11, 5);
            code = InsertBits(code, Reg2.Num, 16, 5);
            // Example for 8 bits: 0x81 rotated left by 1 is 0x81818181 rotated to 0x03030303, and
            // MB=24 leaves 0x03; because the pattern repeats every nBits1 bits, a count of 9 on a
            // byte gives the same result as 1.
            code = InsertBits(code, (uint)(32 - nBits1), 21, 5);
            code = InsertBits(code, 31, 26, 5);
            AppendInstruction(code);
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Ror:
            // A right rotate by n is a left rotate by 32-n, and subfic overwrites Reg2 with that
            // count: for 8 bits, ror 3 becomes rol 29, and on the replicated pattern 29 acts as 29
            // mod 8 = 5, which is 8-3; a count of 0 becomes 32, whose low five bits are 0.
            code = InsertBits(0, 8, 0, 6);             //subfic Reg2,Reg2,32
            code = InsertBits(code, Reg2.Num, 6, 5);
            code = InsertBits(code, Reg2.Num, 11, 5);
            code = InsertBits(code, 32, 16, 16);
            AppendInstruction(code);
            CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Rol, tc, Reg1, Reg2, ref RegDest);
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Shl:
            // slw takes its count from the low six bits of Reg2, so counts from 32 to 63 produce
            // 0; Int and SInt are sign-extended afterward so the 32-bit register again matches the
            // narrow value's new sign bit.
            code = InsertBits(0, 31, 0, 6);
            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, RegDest.Num, 11, 5);
            code = InsertBits(code, Reg2.Num, 16, 5);
            code = InsertBits(code, 24, 21, 10);
            AppendInstruction(code);
            if (tc == TypeClass.Int || tc == TypeClass.SInt)
              CodeSignExtend(RegDest, tc);
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Shr:
            // sraw fills vacated bits with the sign bit, so -8 shifted right by 1 gives -4, while
            // srw fills with zeros.
            if (this.Adapter.IsSigned(tc))  //signed
            {
              code = InsertBits(0, 31, 0, 6);   //sraw
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, Reg2.Num, 16, 5);
              code = InsertBits(code, 792, 21, 10);
              AppendInstruction(code);
            }
            else
            {
              code = InsertBits(0, 31, 0, 6);   //srw
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, Reg2.Num, 16, 5);
              code = InsertBits(code, 536, 21, 10);
              AppendInstruction(code);
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Or:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.OrAssign:
            // In these X-form logical instructions, the destination sits in the RA field at bit 11
            // and the first source in RS at bit 6.
            code = InsertBits(0, 31, 0, 6);
            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, RegDest.Num, 11, 5);
            code = InsertBits(code, Reg2.Num, 16, 5);
            code = InsertBits(code, 444, 21, 10);
            AppendInstruction(code);
            // The low words are combined first; the high words are then handled by a recursive
            // DWord call, and its ref result is written back to RegDest.PartnerReg so the pair
            // stays linked.
            if (Adapter.IsLInteger(tc))
            {
              IRegister NewDest = RegDest.PartnerReg;
              CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2.PartnerReg, ref NewDest);
              RegDest.PartnerReg = NewDest;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.And:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.AndAssign:
            code = InsertBits(0, 31, 0, 6);
            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, RegDest.Num, 11, 5);
            code = InsertBits(code, Reg2.Num, 16, 5);
            // Extended opcode 28 is and; the 64-bit handling below mirrors the Or case.
            code = InsertBits(code, 28, 21, 10);
            AppendInstruction(code);
            if (Adapter.IsLInteger(tc))
            {
              IRegister NewDest = RegDest.PartnerReg;
              CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2.PartnerReg, ref NewDest);
              RegDest.PartnerReg = NewDest;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.XorAssign:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Xor:
            code = InsertBits(0, 31, 0, 6);
            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, RegDest.Num, 11, 5);
            code = InsertBits(code, Reg2.Num, 16, 5);
            // Extended opcode 316 is xor; the 64-bit handling below mirrors the Or case.
            code = InsertBits(code, 316, 21, 10);
            AppendInstruction(code);
            if (Adapter.IsLInteger(tc))
            {
              IRegister NewDest = RegDest.PartnerReg;
              CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2.PartnerReg, ref NewDest);
              RegDest.PartnerReg = NewDest;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Not:
            // For 64-bit types, the high word is complemented through a DWord recursion that
            // reaches the final nand branch, and the low word then reaches the same branch below,
            // because LInteger types match none of the narrow cases.
            if (Adapter.IsLInteger(tc))
            {
              IRegister NewDest = RegDest.PartnerReg;
              CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, null, ref NewDest);
              RegDest.PartnerReg = NewDest;
            }
            if (tc == TypeClass.Bool || tc == TypeClass.Bit)
            {
              // xori with 1 flips only bit 0, so a Bool 1 becomes 0 and 0 becomes 1.
              code = InsertBits(0, 26, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, 1, 16, 16);
              AppendInstruction(code);
            }
            else if (tc == TypeClass.Byte || tc == TypeClass.USInt || tc == TypeClass.SInt)
            {
              // xori with 0xFF complements only the low byte and leaves the bits above as they
              // were, so 0x0F becomes 0xF0. Signed values are then sign-extended again.
              code = InsertBits(0, 26, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, 0xFF, 16, 16);
              AppendInstruction(code);
              if (tc == TypeClass.SInt)
                CodeSignExtend(RegDest, tc);
            }

            else if (tc == TypeClass.Word || tc == TypeClass.UInt || tc == TypeClass.Int)
            {
              // xori with 0xFFFF complements only the low 16 bits, so 0x00FF becomes 0xFF00; Int
              // is then sign-extended again.
              code = InsertBits(0, 26, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, 0xFFFF, 16, 16);
              AppendInstruction(code);
              if (tc == TypeClass.Int)
                CodeSignExtend(RegDest, tc);
            }
            else
            {
              // A nand of Reg1 with itself complements all 32 bits.
              code = InsertBits(0, 31, 0, 6);
              code = InsertBits(code, Reg1.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, Reg1.Num, 16, 5);
              code = InsertBits(code, 476, 21, 10);
              AppendInstruction(code);
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Trunc:
            if (AnyAPU)
            {
              // On an APU, truncation is always encoded as an LReal operation, whatever tc is.
              CodeAPUFloatOperator(op, TypeClass.LReal, Reg1, Reg2, ref RegDest);
              break;
            }
            Assert(FPUAny, "No FPU");
            // fctiwz converts Reg1 in place to a 32-bit integer rounded toward zero, so 2.7 gives
            // 2 and -2.7 gives -2; Reg1 no longer holds the floating value afterward.
            code = InsertBits(0, 63, 0, 6);
            code = InsertBits(code, Reg1.Num, 6, 5);
            code = InsertBits(code, Reg1.Num, 16, 5);
            code = InsertBits(code, 15, 21, 10);      //fctiwz
            AppendInstruction(code);
            // The integer reaches a general register through memory: Reg1 is pushed, and the
            // tracked stack offset is changed by 4 before the pop, so the 32-bit pop reads at an
            // offset 4 bytes away from where the push began.
            CodePush(Reg1);
            m_nStackPtrCurrent -= 4;
            CodePop(RegDest);
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Abs:
            switch (tc)
            {
              case TypeClass.Real:
              case TypeClass.LReal:
                // fabs works in place on Reg1; RegDest is not written on this path.
                code = InsertBits(0, 63, 0, 6);
                code = InsertBits(code, Reg1.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 16, 5);
                code = InsertBits(code, 264, 21, 10);      //fabs
                AppendInstruction(code);
                break;
              default:
                // or. of Reg1 with itself leaves the value unchanged, but the record bit sets CR0
                // by its sign; the branch skips neg only for values greater than zero, so -5
                // becomes 5 and 0 stays 0.
                code = InsertBits(0, 31, 0, 6);
                code = InsertBits(code, Reg1.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg1.Num, 16, 5);
                code = InsertBits(code, 444, 21, 10);      //or.
                code = InsertBits(code, 1, 31, 1);
                AppendInstruction(code);
                code = InsertBits(0, 16, 0, 6);            //bc 12,gt,+8
                code = InsertBits(code, PPC_BRANCH_IF_TRUE, 6, 5);
                code = InsertBits(code, PPC_COND_GT, 11, 5);
                code = InsertBits(code, 8, 16, 16);
                AppendInstruction(code);
                code = InsertBits(0, 31, 0, 6);
                code = InsertBits(code, Reg1.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, 104, 22, 9);       //neg
                AppendInstruction(code);
                break;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Min:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Max:
            switch (tc)
            {
              case TypeClass.Real:
              case TypeClass.LReal:
                // fcmpo writes CR0, and the branch skips fmr when Reg1 already wins (greater for
                // Max, less for Min); otherwise Reg2 is copied into Reg1, so the result is left in
                // Reg1. For example, Max(3,5) is not GT, so Reg1 becomes 5; equal inputs copy the
                // same value.
                code = InsertBits(0, 63, 0, 6);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                code = InsertBits(code, 32, 21, 10);       //fcmpo
                AppendInstruction(code);
                code = InsertBits(0, 16, 0, 6);
                code = InsertBits(code, PPC_BRANCH_IF_TRUE, 6, 5);
                if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.Max)
                  code = InsertBits(code, PPC_COND_GT, 11, 5);
                else
                  code = InsertBits(code, PPC_COND_LT, 11, 5);
                code = InsertBits(code, 8, 16, 16);
                AppendInstruction(code);
                code = InsertBits(0, 63, 0, 6);
                code = InsertBits(code, Reg1.Num, 6, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                code = InsertBits(code, 72, 21, 10);       //fmr
                AppendInstruction(code);
                break;
              case TypeClass.String:
              case TypeClass.WString:
                // FrontEnd.CodeMinMax gets no destination register, which is why the destination
                // must be the same register as Reg1.
                Assert(Reg1 == RegDest, "Wrong destination register");
                FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
                break;
              default:
                // The comparison kind changes which operand wins: 0xFFFFFFFF against 1 is -1 < 1
                // with cmpw, but larger with cmplw (extended opcode 32).
                if (Adapter.IsSigned(tc))
                {
                  code = InsertBits(0, 31, 0, 6);          //cmpw
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                  AppendInstruction(code);
                }
                else
                {
                  code = InsertBits(0, 31, 0, 6);          //cmplw
                  code = InsertBits(code, Reg1.Num, 11, 5);
                  code = InsertBits(code, Reg2.Num, 16, 5);
                  code = InsertBits(code, 32, 21, 10);
                  AppendInstruction(code);
                }
                code = InsertBits(0, 16, 0, 6);
                code = InsertBits(code, PPC_BRANCH_IF_TRUE, 6, 5);
                if (op == PELTELOR.ElreVia.Core.LanguageModel.Operator.Max)
                  code = InsertBits(code, PPC_COND_GT, 11, 5);
                else
                  code = InsertBits(code, PPC_COND_LT, 11, 5);
                code = InsertBits(code, 8, 16, 16);
                AppendInstruction(code);
                // mr is encoded as or with Reg2 in both source fields and Reg1 in RA.
                code = InsertBits(0, 31, 0, 6);            //mr Reg1,Reg2
                code = InsertBits(code, Reg2.Num, 6, 5);
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                code = InsertBits(code, 444, 21, 10);
                AppendInstruction(code);
                break;
            }
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Sel:
            FrontEnd.CodeSel(tc, Reg1, Reg2, RegDest);
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Sqrt:
            Assert(false, "Operator SQRT needs external function call");
            break;
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.IncrementPointer:
            {
              // The pointer is held as two 16-bit halves, high at Reg1+2 and low at Reg1+6; they
              // are joined into one 32-bit value, Reg2 is added, and the value is split back. For
              // example, 0x0001 and 0xFFFE plus 4 give 0x00020002, so the carry crosses into the
              // high half.
              IRegister highReg = AllocateRegister(TypeClass.DInt);
              IRegister lowReg = AllocateRegister(TypeClass.DInt);
              CodeLoad(TypeClass.Word, Reg1, null, 2, highReg, -1);
              // Int64Union carries the shift count 16 as the long value that CodeOperatorConst
              // expects.
              Int64Union shift = Int64Union.Empty();
              shift.m_ulong = 16;
              CodeOperatorConst(PELTELOR.ElreVia.Core.LanguageModel.Operator.Shl, TypeClass.DWord, highReg, shift.m_long, ref highReg, false);
              CodeLoad(TypeClass.Word, Reg1, null, 6, lowReg, -1);
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Or, TypeClass.DWord, highReg, lowReg, ref highReg);
              CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.Add, TypeClass.DInt, Reg2, highReg, ref highReg);
              // The low half is stored before the right shift, because the shift discards the low
              // 16 bits in highReg.
              CodeStore(TypeClass.Word, Reg1, null, 6, highReg, -1);
              CodeOperatorConst(PELTELOR.ElreVia.Core.LanguageModel.Operator.Shr, TypeClass.DWord, highReg, shift.m_long, ref highReg, false);
              CodeStore(TypeClass.Word, Reg1, null, 2, highReg, -1);
              FreeRegister(highReg);
              FreeRegister(lowReg);
              break;
            }
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Lt:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Le:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Gt:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Ge:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Eq:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.Ne:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareLt:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareLe:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareGt:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareGe:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareEq:
          case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareNe:
            // nWhich is the rotate amount that brings one CR0 bit into bit 31: 1 selects LT (bit
            // 0), 2 selects GT (bit 1), and 3 selects EQ (bit 2). Ge, Le and Ne use the complement
            // of LT, GT and EQ.
            bInvert = false;
            {
              uint nWhich = 1;
              switch (op)
              {
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Lt:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareLt:
                  nWhich = 1;
                  break;
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Ge:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareGe:
                  nWhich = 1;
                  bInvert = true;
                  break;
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Gt:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareGt:
                  nWhich = 2;
                  break;
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Le:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareLe:
                  nWhich = 2;
                  bInvert = true;
                  break;
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Eq:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareEq:
                  nWhich = 3;
                  break;
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.Ne:
                case PELTELOR.ElreVia.Core.LanguageModel.Operator.CompareNe:
                  nWhich = 3;
                  bInvert = true;
                  break;
              }
              // String and 64-bit integer comparisons are completed by FrontEnd and return at
              // once, skipping the condition-register extraction below.
              if (Adapter.IsString(tc))
              {
                this.FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
                return;
              }
              else if (Adapter.IsLInteger(tc))
              {
                this.FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
                return;
              }
              else
              {
                if (Adapter.IsReal(tc))
                {
                  // Reals use fcmpu (opcode 63, extended opcode 0). Because mfcr writes a general
                  // register, RegDest is freed and replaced with a fresh Bool register that the
                  // caller receives through ref.
                  code = InsertBits(0, 63, 0, 6); //fcmpu cr=cr.0
                  FreeRegister(RegDest);
                  RegDest = AllocateRegister(TypeClass.Bool);
                }
                else
                {
                  code = InsertBits(0, 31, 0, 6);
                  // must do compares in condition-register (CR) and then copy
                  // CR bit into register (cmpw CR0,Reg1,Reg2)
                }
                code = InsertBits(code, Reg1.Num, 11, 5);
                code = InsertBits(code, Reg2.Num, 16, 5);
                // Opcode 31 with extended opcode 0 is cmpw; adding extended opcode 32 makes it the
                // unsigned cmplw.
                if (!Adapter.IsSigned(tc))
                  code = InsertBits(code, 32, 21, 10); //cmplw
                AppendInstruction(code);
              }
              // mfcr (extended opcode 19) copies the full condition register into RegDest.
              code = InsertBits(0, 31, 0, 6); // Condition-Flag nach Register "schaufeln"
              code = InsertBits(code, RegDest.Num, 6, 5);
              code = InsertBits(code, 19, 21, 10); // OE + XO			
              AppendInstruction(code);
              // The nand complements every bit, including the one about to be extracted.
              if (bInvert)
              {
                code = InsertBits(0, 31, 0, 6);
                code = InsertBits(code, RegDest.Num, 6, 5);
                code = InsertBits(code, RegDest.Num, 11, 5);
                code = InsertBits(code, RegDest.Num, 16, 5);
                code = InsertBits(code, 476, 21, 10);
                AppendInstruction(code);
              }
              // rlwinm rotates left by nWhich and keeps only bit 31, giving 0 or 1; for example,
              // Ge on 2 and 5 sets LT, the nand clears it, and rotating by 1 leaves 0, which is
              // false.
              code = InsertBits(0, 21, 0, 6);
              code = InsertBits(code, RegDest.Num, 6, 5);
              code = InsertBits(code, RegDest.Num, 11, 5);
              code = InsertBits(code, nWhich, 16, 5); // Which Bool
              code = InsertBits(code, 31, 21, 5);
              code = InsertBits(code, 31, 26, 5);
              AppendInstruction(code);
            }
            break;
          default:
            // Any operator without a case above ends here.
            Assert(false, "Operator not defined");
            break;
        }
    }
    #endregion
	}
}
