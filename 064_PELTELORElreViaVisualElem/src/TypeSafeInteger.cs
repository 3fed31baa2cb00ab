/*
 * Performs +, -, * and / between a boxed integer of one of the eight .NET integer types and a
 * second boxed value that may be any of those integers, a float or a double, and writes converted
 * integers back into an IBasicTypeNode or IVisualElemMember. Each operator and Assign picks a
 * branch by comparing the exact runtime type of each boxed operand. The branch computes with
 * whatever promotion C# gives that pair, then narrows with explicit casts to the left operand's
 * (or the destination's) type. In C#'s default unchecked context, integer overflow therefore keeps
 * the low-order bits, and float or double results are rounded before the final cast. An instance
 * wraps either a node or member, whose Value is read into m_Value at construction, or a bare boxed
 * integer, and only the first kind may call Assign, which rewrites both the target's Value and
 * m_Value. The operators only return new boxed values and write no field, while AsInt, AsUInt and
 * AsByte read m_Value back as a concrete type.
 */
using System;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// This class hides some typecasts and value updates which are needed during visualization runtime.
    /// It may only used for integer types.
    /// The result of an arithmetic binary operation always has the type of 'Operand1' (this).
    /// Floating point intermediate results are rounded half away from zero.
    ///  
    /// byte operant1 = 3;          
    /// object operand2 = 4;       // the byte (==4) is stored in a operand2 of type object
    /// object result = operand1+operand2;
    /// 
    /// Operand1 * Operand2 (e.g. 'byte' * ulong) is a call to TypeSafeInteger operator*(TypeSafeInteger operand1, object operand2)
    ///  * = operator '-','+','*','/'
    ///  Comparisons and bit operations are not supported.
    ///  
    /// When we are using an assignment 'Operant1' is the dest. parameter and "Operand2" is the source parameter.
    /// When we are using arthmetic operations (e.g. addtion operator {+}) 'Operant1' is the first and "Operand2" is the second source parameter.
    /// 
    /// </summary>
    internal class TypeSafeInteger
    {
 

        #region members
        //Two ways to use TypeSafeInteger:
        //1) First create IBasicTypeNode or IVisualElemMember, then create the actual TypeSafeInteger object.
        //2) Create an arbitrary TypeSafeInteger object and use it for calculations without an assignment.
        IBasicTypeNode m_Node; //This is only != null if we have an assignment case.
        /// <summary>
        /// Set only by the IVisualElemMember constructor, just as m_Node is set only by the
        /// IBasicTypeNode constructor, so at most one of the two is non-null. Assign reads its
        /// destination type from whichever one is set and writes the converted value back to that
        /// same target.
        /// </summary>
        IVisualElemMember m_Member; //This is only != null if we have an assignment case.
        /// <summary>
        /// Snapshot of the operand value, taken from the target's Value at construction and
        /// replaced only by Assign. The operators and As properties read this field, not the node
        /// or member, so a change made to the target elsewhere is seen only by a new instance or
        /// after Assign. For a node that had no content yet it stays null until Assign runs, and
        /// the operators and As properties fail on it.
        /// </summary>
        object m_Value; //In both cases we assign an accessible object of substantiated type.
        #endregion
        #region constructurs
        /// <Summary>
        ///  Standard constructor for 1) (assignment only).
        /// </Summary>
        public TypeSafeInteger(IBasicTypeNode btn)
        {
            // Checked only in debug builds. In a release build a null node is not caught here, but
            // the m_Node.Value read two lines below throws NullReferenceException, so no instance
            // with a null node is ever completed.
            System.Diagnostics.Debug.Assert(btn != null);
            m_Node = btn;
            // May capture null when the node has no value content yet. Assign can cope with that
            // because it creates the content on demand, but operator +, -, *, / and the As
            // properties need a non-null value here.
            m_Value = m_Node.Value;
        }
        /// <Summary>
        ///  Standard constructor for 1) (assignment only).
        /// </Summary>
        public TypeSafeInteger(IVisualElemMember vem)
        {
            // Same debug-only check as the node constructor. m_Node stays null here, which is how
            // Assign later tells the member case apart from the node case.
            System.Diagnostics.Debug.Assert(vem != null);
            m_Member = vem ;
            // Unlike the node case, there is no later step that creates a missing member value.
            // Assign only asserts that the member's Value is non-null and then needs its runtime
            // type, so the member must already hold a value.
            m_Value = m_Member.Value;
        }

        /// <Summary>
        ///  Checks whether the object is a boxed integer.
        /// </Summary>
        public static bool IsNumeric(object objValue)
        {

            // Null has no runtime type to test, so it is rejected first. The object constructor
            // therefore refuses null with the same InvalidOperationException it uses for other
            // non-integers.
            if (objValue == null)
                return false;

            // Exact type comparison, not an "is" test, so only the eight primitive integer types
            // pass. Float, double, decimal, char, bool and boxed enums all return false, because a
            // boxed enum reports the enum type rather than its underlying integer: IsNumeric(5)
            // and IsNumeric(5L) are true, IsNumeric(5.0) is false.
            if ((objValue.GetType() == typeof(System.Byte)) ||
                (objValue.GetType() == typeof(sbyte)) ||
                (objValue.GetType() == typeof(System.UInt16)) ||
                (objValue.GetType() == typeof(System.Int16)) ||
                (objValue.GetType() == typeof(System.UInt32)) ||
                (objValue.GetType() == typeof(System.Int32)) ||
                (objValue.GetType() == typeof(System.UInt64)) ||
                (objValue.GetType() == typeof(System.Int64)))
                return true;

            // Reached for every non-null object that is not one of the eight integers, including
            // another TypeSafeInteger.
            return false;
        }
        /// <Summary>
        ///  Standard constructor for 2).
        /// </Summary>
        public TypeSafeInteger(object objValue)
        {
            // Floats are refused here even though the operators accept them as the right operand.
            // That keeps the left value of a calculation on this path inside the eight integer
            // types that the outer branches of each operator test.
            if (!IsNumeric(objValue))
                throw new System.InvalidOperationException("TypeSafeIntegers may only be instantiated with integer types");
            
            // No node or member is kept, which makes Assign throw for this instance. The boxed
            // value is stored as given, and its type decides the type of every operator result
            // computed from it.
            m_Value = objValue;
        }
        #endregion
        #region Arithmetic Operators
        /// <Summary>
        ///  Arithmetic + operator. (Operan2-> object cause a indirect boxing implicit operator from .NET compiler,not our class!).
        /// </Summary>
        public static object operator + (TypeSafeInteger operand1, object operand2)
        {
            // Checked only in debug builds. In a release build a null operand1 throws
            // NullReferenceException at the m_Value read, and a null captured value or null
            // operand2 throws at the first GetType call below.
            System.Diagnostics.Debug.Assert(operand1 != null && operand1.m_Value != null && operand2 != null);

            // Stays null when operand2 matches none of the ten supported right-hand types. The
            // check after the branches uses that to report a right operand such as decimal, char,
            // a string or another TypeSafeInteger.
            object result = null;
            // The outer branches test this left type and the inner branches test operand2's type.
            // A TypeSafeInteger must stand on the left, because only the (TypeSafeInteger, object)
            // signature is declared, so an expression like 5 + x with x a TypeSafeInteger does not
            // bind to this operator.
            object operandValue1 = operand1.m_Value;
            if (operandValue1.GetType() == typeof(System.Byte))
            {//prio1
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // byte + byte is computed as int, so the sum can exceed 255 before the cast.
                    // With unchecked arithmetic 200 + 100 = 300 becomes (byte)300 = 44, keeping
                    // the low eight bits.
                    byte res = (byte)((byte)operandValue1 + (byte)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {
                    // The int sum is narrowed to sbyte and then to byte, which leaves the same low
                    // eight bits as a direct byte cast would. For example, 3 + (-5) = -2 becomes
                    // sbyte -2 and then byte 254.
                    sbyte res = (sbyte)((byte)operandValue1 + (sbyte)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // The int sum passes through UInt16 on its way to byte, and only the low byte
                    // survives: 10 + 300 = 310 stays 310 as UInt16 and becomes byte 54.
                    System.UInt16 res = (System.UInt16)((byte)operandValue1 + (System.UInt16)operand2);
                    result = (byte)res; //due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // byte plus Int16 is int, and a negative short can push the sum below zero: 5
                    // + (-10) = -5 becomes short -5, then byte 251.
                    short res = (short)((byte)operandValue1 + (short)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // byte converts implicitly to UInt32, so the addition runs in UInt32 and wraps
                    // at 2^32 before the byte cast keeps only the low eight bits.
                    System.UInt32 res = (byte)operandValue1 + (System.UInt32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int arithmetic, then the low byte: 250 + 10 = 260 gives 4.
                    System.Int32 res = (byte)operandValue1 + (System.Int32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // byte widens implicitly to UInt64, so the sum is formed in UInt64, and only
                    // its lowest byte is returned.
                    System.UInt64 res = (byte)operandValue1 + (System.UInt64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic. A negative right operand gives a negative sum whose low
                    // byte is returned, e.g. 1 + (-2L) = -1 gives 255.
                    System.Int64 res = (byte)operandValue1 + (System.Int64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // The sum is formed in float, and f + 0.5 or f - 0.5 is a double, so rounding
                    // works by moving half a unit away from zero and letting the cast truncate
                    // toward zero. For example, 3 + 1.5f = 4.5 becomes 5.0 and byte 5, while 3 +
                    // 1.4f = 4.4 becomes about 4.9 and byte 4.
                    float f = (float)(byte)operandValue1 + (float)operand2;
                    result = (byte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Same rounding in double. A zero sum takes the d - 0.5 path and -0.5
                    // truncates back to 0. A sum such as 3 + (-10.0) = -7.0 becomes -7.5, outside
                    // byte's range, where C# does not define the value of an unchecked cast from a
                    // floating value.
                    double d = (double)(byte)operandValue1 + (double)operand2;
                    result = (byte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(sbyte))
            {
                // Same inner branches for an sbyte left value; each result is cast back to sbyte,
                // so only the low eight bits read as signed remain.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // sbyte + byte is int. Narrowing to byte and then reading that byte as sbyte
                    // keeps the low eight bits as a signed value: -1 + 0 gives byte 255 and sbyte
                    // -1, and 100 + 100 = 200 gives sbyte -56.
                    byte res = (byte)((sbyte)operandValue1 + (byte)operand2);
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // Both operands are promoted to int, so -100 + (-100) = -200 is formed exactly
                    // and then wraps to sbyte 56.
                    sbyte res = (sbyte)((sbyte)operandValue1 + (sbyte)operand2);
                    result = res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // A negative sbyte plus a UInt16 gives an int that may be negative, and the
                    // UInt16 cast wraps it. For example, -5 + 2 = -3 becomes 65533, whose low byte
                    // read as sbyte is -3 again.
                    System.UInt16 res = (System.UInt16)((sbyte)operandValue1 + (System.UInt16)operand2);
                    result = (sbyte)res; //due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // The int sum is narrowed to short and then to sbyte: 127 + 1 = 128 stays 128
                    // as short and becomes sbyte -128.
                    short res = (short)((sbyte)operandValue1 + (short)operand2);
                    result = (sbyte)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The explicit cast makes the addition run in UInt32, where sbyte + UInt32
                    // would otherwise promote to Int64. The cast sign-extends, so -1 becomes
                    // 4294967295, and adding 2 wraps to 1, giving sbyte 1.
                    System.UInt32 res = (System.UInt32)(sbyte)operandValue1 + (System.UInt32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int arithmetic, then the low byte read as signed: -3 + 1000 = 997 gives
                    // sbyte -27.
                    System.Int32 res = (sbyte)operandValue1 + (System.Int32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // C# does not allow an sbyte and a UInt64 in one binary operation, so the left
                    // value is converted to UInt64 first, sign-extending. Then -1 becomes
                    // 18446744073709551615, and the sum wraps modulo 2^64 before the low byte is
                    // taken.
                    System.UInt64 res = (System.UInt64)(sbyte)operandValue1 + (System.UInt64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic with the low byte read as signed: -100 + (-100L) = -200
                    // gives 56.
                    System.Int64 res = (sbyte)operandValue1 + (System.Int64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Every sbyte converts to float exactly, and the rounding keeps the sign: -2 +
                    // (-0.5f) = -2.5 becomes -3.0 and sbyte -3.
                    float f = (sbyte)operandValue1 + (float)operand2;
                    result = (sbyte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Same rounding in double: -2 + 0.4 = -1.6 becomes -2.1 and truncates to sbyte
                    // -2.
                    double d = (sbyte)operandValue1 + (double)operand2;
                    result = (sbyte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // UInt16 + byte is computed in int and wraps at 65536 through the UInt16 cast,
                    // so 65535 + 1 gives 0. The second UInt16 cast on the next line only restates
                    // the type.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 + (byte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // int arithmetic with a possibly negative sbyte: 0 + (-1) = -1 becomes 65535.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 + (sbyte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // Both operands are promoted to int, so 40000 + 40000 = 80000 is formed
                    // exactly and then wraps to 14464.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 + (System.UInt16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio3
                    // The int sum is narrowed to Int16 and read back as UInt16, which keeps the
                    // same 16 bits. For example, 40000 + (-1) = 39999 becomes short -25537 and
                    // then UInt16 39999 again.
                    System.Int16 res = (System.Int16)((System.UInt16)operandValue1 + (System.Int16)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 arithmetic, then the low 16 bits: 1 + 65536u = 65537 gives 1.
                    System.UInt32 res = (System.UInt16)operandValue1 + (System.UInt32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int arithmetic: 100 + (-200) = -100 gives 65436.
                    System.Int32 res = (System.UInt16)operandValue1 + (System.Int32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt16 converts implicitly to UInt64, so the sum is UInt64 throughout and
                    // the extra UInt64 cast does not change the value.
                    System.UInt64 res = (System.UInt64)((System.UInt16)operandValue1 + (System.UInt64)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic, and the low 16 bits are returned, so a negative sum such
                    // as 1 + (-2L) gives 65535.
                    System.Int64 res = (System.UInt16)operandValue1 + (System.Int64)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // The float sum is rounded away from zero before the UInt16 cast: 10 + 2.5f =
                    // 12.5 gives 13.
                    float f = (System.UInt16)operandValue1 + (float)operand2;
                    result = (System.UInt16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // The double sum is rounded the same way. Sums of 65535.5 or more, or of -0.5
                    // or less, fall outside UInt16's range before the cast.
                    double d = (System.UInt16)operandValue1 + (double)operand2;
                    result = (System.UInt16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Int16 + byte is computed in int, and the Int16 cast wraps: 32767 + 1 = 32768
                    // gives -32768.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 + (byte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // int arithmetic with an sbyte: -32768 + (-1) = -32769 wraps to 32767.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 + (sbyte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // The int sum goes through UInt16, whose 16 bits read back as Int16 match a
                    // direct wrap. For example, -1 + 0 = -1 becomes 65535 and then -1.
                    System.UInt16 res = (System.UInt16)((System.Int16)operandValue1 + (System.UInt16)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Both operands are promoted to int, so a sum beyond the Int16 range is formed
                    // exactly and wraps only at the cast: 20000 + 20000 = 40000 gives -25536.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 + (System.Int16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The explicit UInt32 cast sign-extends the Int16, so -1 becomes 4294967295
                    // and the addition runs in UInt32. Its low 16 bits are returned as Int16, so
                    // -1 + 3u gives 2.
                    System.UInt32 res = (System.UInt32)(System.Int16)operandValue1 + (System.UInt32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int arithmetic, then the low 16 bits: 100 + 70000 = 70100 gives 4564.
                    System.Int32 res = (System.Int16)operandValue1 + (System.Int32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int16 is widened to UInt64 with sign extension, because C# rejects a
                    // signed type mixed with UInt64: -2 + 5UL wraps to 3.
                    System.UInt64 res = (System.UInt64)(System.Int16)operandValue1 + (System.UInt64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic, and the low 16 bits are returned as signed.
                    System.Int64 res = (System.Int16)operandValue1 + (System.Int64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float rounding away from zero: -7 + 0.5f = -6.5 becomes -7.0, giving Int16
                    // -7.
                    float f = (System.Int16)operandValue1 + (float)operand2;
                    result = (System.Int16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double rounding: a sum of exactly 0.5 becomes 1.0 and gives 1, while 0.4
                    // becomes 0.9 and gives 0.
                    double d = (System.Int16)operandValue1 + (double)operand2;
                    result = (System.Int16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt32))
            {
                // Branches for a UInt32 left value. Pairing it with a signed type smaller than
                // Int64 makes C# promote both to Int64, which is why several branches below
                // compute in long before the UInt32 cast.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt32 + byte runs in UInt32 and wraps at 2^32: 4294967295 + 1 gives 0.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 + (byte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // UInt32 and sbyte promote to Int64, so 0 + (-1) is -1 as a long, and the
                    // UInt32 cast wraps it to 4294967295.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 + (sbyte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt16 converts to UInt32, and the addition stays in UInt32.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 + (System.UInt16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Also promoted to Int64 because Int16 is signed: 5 + (-10) = -5 becomes
                    // 4294967291.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 + (System.Int16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // Both operands are UInt32, so the sum wraps at 2^32: 3000000000 + 3000000000
                    // gives 1705032704.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 + (System.UInt32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The left value is first read as int, so values above int.MaxValue become
                    // negative (3000000000 becomes -1294967296). Under unchecked arithmetic,
                    // reading the int sum back as UInt32 yields the same 32 bits as unsigned
                    // addition.
                    System.Int32 res = (System.Int32)(System.UInt32)operandValue1 + (System.Int32)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 arithmetic, and the low 32 bits are returned.
                    System.UInt64 res = (System.UInt64)((System.UInt32)operandValue1 + (System.UInt64)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic. A negative Int64 can make the sum negative, e.g. 1 + (-2L)
                    // = -1 gives 4294967295.
                    System.Int64 res = (System.UInt32)operandValue1 + (System.Int64)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // A float keeps 24 significant bits, so a UInt32 above 16777216 may already
                    // lose its lowest bits when it is converted for this sum, before any rounding.
                    float f = (System.UInt32)operandValue1 + (float)operand2;
                    result = (System.UInt32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // A double represents every UInt32 exactly, so only the fraction contributed
                    // by operand2 is rounded: 7 + 0.5 gives 8.
                    double d = (System.UInt32)operandValue1 + (double)operand2;
                    result = (System.UInt32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // int arithmetic. Under unchecked arithmetic, int.MaxValue + 1 wraps to
                    // int.MinValue.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 + (byte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // int arithmetic with the sbyte sign-extended, so adding -1 subtracts one.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 + (sbyte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int arithmetic. Every UInt16 fits in int, so only the sum itself can wrap.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 + (System.UInt16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int arithmetic with the Int16 sign-extended.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 + (System.Int16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The int is read as UInt32 (-1 becomes 4294967295) and added in UInt32.
                    // Reading the 32-bit result back as int gives the signed sum, so -1 + 3u gives
                    // 2.
                    System.UInt32 res = (System.UInt32)(System.Int32)operandValue1 + (System.UInt32)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int + int. The outer cast does not change the value, and overflow wraps
                    // under unchecked arithmetic.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 + (System.Int32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The int is sign-extended to UInt64 because C# rejects int mixed with UInt64.
                    // The low 32 bits of the wrapped sum are returned as int, so -10 + 4UL gives
                    // -6.
                    System.UInt64 res = (System.UInt64)(System.Int32)operandValue1 + (System.UInt64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 arithmetic, then the low 32 bits: 2147483647 + 1L = 2147483648 gives
                    // int -2147483648.
                    System.Int64 res = (System.Int32)operandValue1 + (System.Int64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // A float holds integers exactly only up to 2^24, so large left values are
                    // approximated before the sum is rounded.
                    float f = (System.Int32)operandValue1 + (float)operand2;
                    result = (System.Int32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // A double represents every int exactly: -4 + 1.5 = -2.5 becomes -3.0, giving
                    // -3.
                    double d = (System.Int32)operandValue1 + (double)operand2;
                    result = (System.Int32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt64))
            {
                // Branches for a UInt64 left value. C# forbids UInt64 mixed with a signed integer
                // in one operation, so every signed right operand is cast explicitly first.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt64 + byte is computed in UInt64, wrapping at 2^64.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 + (byte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended to UInt64, so -1 becomes 2^64 - 1, and adding it
                    // wraps to the left value minus one: 10 + (-1) gives 9.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 + (System.UInt64)(sbyte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt16 widens implicitly, so this is pure UInt64 arithmetic.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 + (System.UInt16)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Same sign-extending cast for Int16: 10 + (-3) gives 7 through the modular
                    // wrap.
                    System.UInt64 res = (System.UInt64)operandValue1 + (System.UInt64)(System.Int16)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens implicitly to UInt64.
                    System.UInt64 res = (System.UInt64)operandValue1 + (System.UInt32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The int is sign-extended to UInt64: 0 + (-1) gives 18446744073709551615.
                    System.UInt64 res = (System.UInt64)operandValue1 + (System.UInt64)(System.Int32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // Both operands are UInt64, so the sum wraps at 2^64.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 + (System.UInt64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // The left value is read as Int64, so values at or above 2^63 become negative,
                    // and it is added in Int64. Under unchecked arithmetic, the cast back to
                    // UInt64 yields the same 64 bits as unsigned addition.
                    System.Int64 res = (System.Int64)(System.UInt64)operandValue1 + (System.Int64)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // A float keeps 24 significant bits, so large UInt64 values lose low bits:
                    // 16777217 converts to 16777216f, so 16777217 + 0.0f gives 16777216.
                    float f = (System.UInt64)operandValue1 + (float)operand2;
                    result = (System.UInt64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // A double keeps 53 significant bits, so UInt64 values above 2^53 are rounded
                    // to a nearby double before the sum. A result of 2^64 or more is outside
                    // UInt64's range.
                    double d = (System.UInt64)operandValue1 + (double)operand2;
                    result = (System.UInt64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Int64 arithmetic. Under unchecked arithmetic, long.MaxValue + 1 wraps to
                    // long.MinValue.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 + (byte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended to Int64, so adding -1 subtracts one.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 + (sbyte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 + (System.UInt16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 + (System.Int16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 converts implicitly to Int64, so no explicit cast is needed and the
                    // sum is signed.
                    System.Int64 res = (System.Int64)operandValue1 + (System.UInt32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // Int64 arithmetic with the int sign-extended.
                    System.Int64 res = (System.Int64)operandValue1 + (System.Int32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int64 is read as UInt64 (-1 becomes 2^64 - 1), the sum wraps modulo
                    // 2^64, and the bits are read back as Int64, so -1 + 3UL gives 2.
                    System.UInt64 res = (System.UInt64)(System.Int64)operandValue1 + (System.UInt64)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 + (System.Int64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float rounding for an Int64 left value. Values beyond 2^24 lose precision
                    // when converted to float.
                    float f = (System.Int64)operandValue1 + (float)operand2;
                    result = (System.Int64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double rounding. Int64 values beyond 2^53 are approximated before the sum.
                    double d = (System.Int64)operandValue1 + (double)operand2;
                    result = (System.Int64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else
            {
                // Reached when the left value is none of the eight integers. That can happen for
                // instances built from a node or member whose Value was, for example, a float, but
                // not for those from the object constructor.
                throw new InvalidCastException("TypeSafeInteger: Could not cast destination object to some IntegerArithmetic type");
            }
            // Reached when the left type matched but operand2 is not one of the eight integers,
            // float or double. Checking once here means no inner branch chain needs a final else.
            if (result == null)
                throw new InvalidCastException("TypeSafeInteger: Could not cast source object to some Arithmetic type");

            // The boxed result always has one of the eight integer types, so it can be wrapped by
            // the object constructor to continue a calculation. A result cannot be used directly
            // as the left operand of another operator, because it is typed object.
            return result;
        }//op+
        /// <Summary>
        ///  Arithmetic -  operator.
        /// </Summary>
        public static object operator - (TypeSafeInteger operand1, object operand2)
        {
            // Same debug-only guard as for operator +; a null operand or null captured value fails
            // with NullReferenceException in a release build.
            System.Diagnostics.Debug.Assert(operand1 != null && operand1.m_Value != null && operand2 != null);

            // Null until a right-hand branch matches, which drives the unsupported-type check at
            // the end.
            object result = null;
            object operandValue1 = operand1.m_Value;
            // Same two-level branching on left and right types as operator +; only the arithmetic
            // operator differs.
            if (operandValue1.GetType() == typeof(System.Byte))
            {//prio1
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Computed as int: 3 - 5 = -2, which the byte cast wraps to 254.
                    byte res = (byte)((byte)operandValue1 - (byte)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {
                    // The int difference is narrowed via sbyte: 3 - (-5) = 8 stays 8, and 200 -
                    // (-100) = 300 becomes sbyte 44 and byte 44.
                    sbyte res = (sbyte)((byte)operandValue1 - (sbyte)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // 3 - 5 as int is -2. Through UInt16 it becomes 65534, whose low byte is 254.
                    System.UInt16 res = (System.UInt16)((byte)operandValue1 - (System.UInt16)operand2);
                    result = (byte)res; //due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int difference: 0 - (-300) = 300 stays 300 as short and becomes byte 44.
                    short res = (short)((byte)operandValue1 - (short)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // byte widens to UInt32, and the subtraction wraps: 3 - 5u = 4294967294, whose
                    // low byte is 254.
                    System.UInt32 res = (byte)operandValue1 - (System.UInt32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int difference, then the low byte: 10 - 1000 = -990 gives 34.
                    System.Int32 res = (byte)operandValue1 - (System.Int32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 subtraction wraps at 2^64 and then the low byte is kept, so 3 - 5UL
                    // also gives 254.
                    System.UInt64 res = (byte)operandValue1 - (System.UInt64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference: 0 - 1L = -1 gives 255.
                    System.Int64 res = (byte)operandValue1 - (System.Int64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference rounded away from zero: 10 - 2.5f = 7.5 gives 8.
                    float f = (float)(byte)operandValue1 - (float)operand2;
                    result = (byte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference: 10 - 12.0 = -2.0 becomes -2.5 before the cast, which is
                    // outside byte's range.
                    double d = (double)(byte)operandValue1 - (double)operand2;
                    result = (byte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(sbyte))
            {
                // Branches for an sbyte left value; each is cast back to sbyte.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // The int difference goes through byte to sbyte: -128 - 1 = -129 becomes byte
                    // 127 and sbyte 127.
                    byte res = (byte)((sbyte)operandValue1 - (byte)operand2);
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // -100 - 100 = -200 in int, wrapped to sbyte 56.
                    sbyte res = (sbyte)((sbyte)operandValue1 - (sbyte)operand2);
                    result = res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // 5 - 10 = -5 becomes UInt16 65531, whose low byte read as sbyte is -5.
                    System.UInt16 res = (System.UInt16)((sbyte)operandValue1 - (System.UInt16)operand2);
                    result = (sbyte)res; //due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // The int difference is narrowed to short, then to sbyte: 0 - 200 = -200 gives
                    // 56.
                    short res = (short)((sbyte)operandValue1 - (short)operand2);
                    result = (sbyte)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The sign-extended left value is subtracted in UInt32: -1 - 1u = 4294967294,
                    // whose low byte read as sbyte is -2.
                    System.UInt32 res = (System.UInt32)(sbyte)operandValue1 - (System.UInt32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int difference, low byte as signed: 0 - 129 = -129 gives 127.
                    System.Int32 res = (sbyte)operandValue1 - (System.Int32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The left value is sign-extended to UInt64, then subtracted modulo 2^64: -1 -
                    // 1UL wraps to 2^64 - 2, whose low byte read as sbyte is -2.
                    System.UInt64 res = (System.UInt64)(sbyte)operandValue1 - (System.UInt64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference, with the low byte read as signed.
                    System.Int64 res = (sbyte)operandValue1 - (System.Int64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference rounded: 1 - 3.5f = -2.5 becomes -3.0 and sbyte -3.
                    float f = (sbyte)operandValue1 - (float)operand2;
                    result = (sbyte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference rounded: 1 - 0.4 = 0.6 becomes 1.1 and truncates to 1.
                    double d = (sbyte)operandValue1 - (double)operand2;
                    result = (sbyte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int difference wrapped by the UInt16 cast: 0 - 1 gives 65535.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 - (byte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // Subtracting a negative sbyte adds: 65535 - (-1) = 65536 in int, wrapped to
                    // 0.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 - (sbyte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // Both operands are promoted to int, so 1 - 2 = -1 is formed and wraps to
                    // 65535.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 - (System.UInt16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio3
                    // The int difference is narrowed to Int16 and read back as UInt16: 0 - 1
                    // becomes -1 and then 65535.
                    System.Int16 res = (System.Int16)((System.UInt16)operandValue1 - (System.Int16)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 subtraction wraps at 2^32 before the low 16 bits are kept: 1 - 2u
                    // gives 4294967295 and then 65535.
                    System.UInt32 res = (System.UInt16)operandValue1 - (System.UInt32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int difference: 5 - 70000 = -69995 gives 61077.
                    System.Int32 res = (System.UInt16)operandValue1 - (System.Int32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 subtraction, keeping the low 16 bits.
                    System.UInt64 res = (System.UInt64)((System.UInt16)operandValue1 - (System.UInt64)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference, keeping the low 16 bits.
                    System.Int64 res = (System.UInt16)operandValue1 - (System.Int64)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference rounded: 10 - 0.5f = 9.5 gives 10.
                    float f = (System.UInt16)operandValue1 - (float)operand2;
                    result = (System.UInt16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference rounded before the UInt16 cast: 10 - 0.4 = 9.6 becomes
                    // 10.1 and gives 10.
                    double d = (System.UInt16)operandValue1 - (double)operand2;
                    result = (System.UInt16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int difference: -32768 - 1 = -32769 wraps to 32767.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 - (byte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // 32767 - (-1) = 32768 in int, wrapped to -32768.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 - (sbyte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int difference via UInt16: 0 - 40000 = -40000 gives UInt16 25536 and Int16
                    // 25536.
                    System.UInt16 res = (System.UInt16)((System.Int16)operandValue1 - (System.UInt16)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Formed in int and wrapped only by the Int16 cast.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 - (System.Int16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The Int16 is sign-extended to UInt32 and subtracted there: -1 - 1u =
                    // 4294967294, whose low 16 bits read as Int16 are -2.
                    System.UInt32 res = (System.UInt32)(System.Int16)operandValue1 - (System.UInt32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int difference, low 16 bits as signed: 0 - 40000 gives 25536.
                    System.Int32 res = (System.Int16)operandValue1 - (System.Int32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int16 is sign-extended to UInt64: 0 - 1UL gives 2^64 - 1 and Int16 -1.
                    System.UInt64 res = (System.UInt64)(System.Int16)operandValue1 - (System.UInt64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference, keeping the low 16 bits as signed.
                    System.Int64 res = (System.Int16)operandValue1 - (System.Int64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference rounded: -1 - 1.5f = -2.5 gives -3.
                    float f = (System.Int16)operandValue1 - (float)operand2;
                    result = (System.Int16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference rounded away from zero before the Int16 cast.
                    double d = (System.Int16)operandValue1 - (double)operand2;
                    result = (System.Int16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt32 minus byte stays in UInt32: 0 - 1 gives 4294967295.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 - (byte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // Both operands are promoted to Int64: 0 - (-1) = 1 gives 1, and 0 - 1 gives
                    // long -1 and then 4294967295.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 - (sbyte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt32 arithmetic after UInt16 widens implicitly.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 - (System.UInt16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Int64 arithmetic because Int16 is signed: 5 - 10 = -5 gives 4294967291.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 - (System.Int16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // Both operands are UInt32: 1 - 2 wraps to 4294967295.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 - (System.UInt32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The left value is read as int, the difference is formed in int, and the bits
                    // are read back as UInt32: 0 - 1 gives -1 and then 4294967295.
                    System.Int32 res = (System.Int32)(System.UInt32)operandValue1 - (System.Int32)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 subtraction, keeping the low 32 bits.
                    System.UInt64 res = (System.UInt64)((System.UInt32)operandValue1 - (System.UInt64)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference: 0 - 1L = -1 gives 4294967295.
                    System.Int64 res = (System.UInt32)operandValue1 - (System.Int64)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference, rounded. Large left values lose precision in float.
                    float f = (System.UInt32)operandValue1 - (float)operand2;
                    result = (System.UInt32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference, rounded: 5 - 0.5 = 4.5 gives 5.
                    double d = (System.UInt32)operandValue1 - (double)operand2;
                    result = (System.UInt32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // int difference. Under unchecked arithmetic, int.MinValue - 1 wraps to
                    // int.MaxValue.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 - (byte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // int difference with the sbyte sign-extended, so subtracting -1 adds one.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 - (sbyte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int difference; every UInt16 fits in int.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 - (System.UInt16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int difference with the Int16 sign-extended.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 - (System.Int16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The int is read as UInt32 and subtracted there: 1 - 2u = 4294967295, read
                    // back as -1.
                    System.UInt32 res = (System.UInt32)(System.Int32)operandValue1 - (System.UInt32)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int minus int; overflow wraps under unchecked arithmetic.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 - (System.Int32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The int is sign-extended to UInt64: 1 - 2UL wraps to 2^64 - 1, whose low 32
                    // bits read as int are -1.
                    System.UInt64 res = (System.UInt64)(System.Int32)operandValue1 - (System.UInt64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 difference: 0 - 2147483648L = -2147483648 fits int exactly.
                    System.Int64 res = (System.Int32)operandValue1 - (System.Int64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference, rounded. Large ints are approximated in float.
                    float f = (System.Int32)operandValue1 - (float)operand2;
                    result = (System.Int32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference: 0 - 2.5 = -2.5 becomes -3.0 and gives -3.
                    double d = (System.Int32)operandValue1 - (double)operand2;
                    result = (System.Int32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt64 minus byte wraps at 2^64: 0 - 1 gives 18446744073709551615.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 - (byte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended to UInt64, so subtracting -1 subtracts 2^64 - 1,
                    // which wraps to adding one: 10 - (-1) gives 11.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 - (System.UInt64)(sbyte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt16 widens implicitly, so the subtraction is pure UInt64.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 - (System.UInt16)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Same sign-extending cast for Int16: 10 - (-3) gives 13.
                    System.UInt64 res = (System.UInt64)operandValue1 - (System.UInt64)(System.Int16)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens implicitly, so the subtraction is in UInt64.
                    System.UInt64 res = (System.UInt64)operandValue1 - (System.UInt32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The int is sign-extended to UInt64 before the modular subtraction.
                    System.UInt64 res = (System.UInt64)operandValue1 - (System.UInt64)(System.Int32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // Both operands are UInt64: 1 - 2 wraps to 18446744073709551615.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 - (System.UInt64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // The left value is read as Int64, the difference is formed in Int64, and the
                    // bits are read back as UInt64.
                    System.Int64 res = (System.Int64)(System.UInt64)operandValue1 - (System.Int64)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference: 0 - 0.5f = -0.5 becomes -1.0, which is outside UInt64's
                    // range.
                    float f = (System.UInt64)operandValue1 - (float)operand2;
                    result = (System.UInt64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference, rounded before the UInt64 cast.
                    double d = (System.UInt64)operandValue1 - (double)operand2;
                    result = (System.UInt64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Int64 difference. Under unchecked arithmetic, long.MinValue - 1 wraps to
                    // long.MaxValue.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 - (byte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended, so subtracting -1 adds one.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 - (sbyte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 - (System.UInt16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 - (System.Int16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens to Int64, so 0 - 4294967295u = -4294967295 is exact.
                    System.Int64 res = (System.Int64)operandValue1 - (System.UInt32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int64 res = (System.Int64)operandValue1 - (System.Int32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int64 is read as UInt64: 0 - 1UL wraps to 2^64 - 1 and is read back as
                    // -1.
                    System.UInt64 res = (System.UInt64)(System.Int64)operandValue1 - (System.UInt64)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 - (System.Int64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float difference, rounded. Int64 values beyond 2^24 are approximated.
                    float f = (System.Int64)operandValue1 - (float)operand2;
                    result = (System.Int64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double difference, rounded. Int64 values beyond 2^53 are approximated.
                    double d = (System.Int64)operandValue1 - (double)operand2;
                    result = (System.Int64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else
            {
                // Left value outside the eight integer types; only possible for node- or
                // member-based instances.
                throw new InvalidCastException("TypeSafeInteger: Could not cast destination object to some IntegerArithmetic type");
            }
            // Right operand outside the ten supported types.
            if (result == null)
                throw new InvalidCastException("TypeSafeInteger: Could not cast source object to some Arithmetic type");

            // The result has the left operand's type. Neither operand is changed.
            return result;
        }//op-
        /// <Summary>
        ///  Arithmetic * operator.
        /// </Summary>
        public static object operator * (TypeSafeInteger operand1, object operand2)
        {
            // Same debug-only guard and branching. Multiplication leaves the target range far
            // sooner than addition, so the narrowing casts drop high bits more often here.
            System.Diagnostics.Debug.Assert(operand1 != null && operand1.m_Value != null && operand2 != null);

            object result = null;
            object operandValue1 = operand1.m_Value;
            if (operandValue1.GetType() == typeof(System.Byte))
            {//prio1
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // byte * byte is int: 16 * 16 = 256 gives byte 0.
                    byte res = (byte)((byte)operandValue1 * (byte)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {
                    // int product via sbyte: 3 * (-2) = -6 becomes sbyte -6 and byte 250.
                    sbyte res = (sbyte)((byte)operandValue1 * (sbyte)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int product via UInt16: 2 * 300 = 600 stays 600 as UInt16 and becomes byte
                    // 88.
                    System.UInt16 res = (System.UInt16)((byte)operandValue1 * (System.UInt16)operand2);
                    result = (byte)res; //due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int product via short: 10 * (-1) = -10 gives byte 246.
                    short res = (short)((byte)operandValue1 * (short)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 product wraps at 2^32, and only the low byte is kept.
                    System.UInt32 res = (byte)operandValue1 * (System.UInt32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int product: 200 * 2 = 400 gives 144.
                    System.Int32 res = (byte)operandValue1 * (System.Int32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 product, keeping the low byte.
                    System.UInt64 res = (byte)operandValue1 * (System.UInt64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product: 255 * (-1L) = -255 gives 1.
                    System.Int64 res = (byte)operandValue1 * (System.Int64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product rounded: 3 * 0.5f = 1.5 gives 2.
                    float f = (float)(byte)operandValue1 * (float)operand2;
                    result = (byte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded: 7 * 0.5 = 3.5 gives 4.
                    double d = (double)(byte)operandValue1 * (double)operand2;
                    result = (byte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(sbyte))
            {
                // Branches for an sbyte left value; each is cast back to sbyte.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // The int product goes through byte to sbyte: -2 * 100 = -200 gives byte 56
                    // and sbyte 56.
                    byte res = (byte)((sbyte)operandValue1 * (byte)operand2);
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // -128 * -1 = 128 in int wraps to sbyte -128.
                    sbyte res = (sbyte)((sbyte)operandValue1 * (sbyte)operand2);
                    result = res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // -3 * 2 = -6 gives UInt16 65530 and sbyte -6.
                    System.UInt16 res = (System.UInt16)((sbyte)operandValue1 * (System.UInt16)operand2);
                    result = (sbyte)res; //due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int product via short: 64 * 2 = 128 gives -128.
                    short res = (short)((sbyte)operandValue1 * (short)operand2);
                    result = (sbyte)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The sign-extended left value is multiplied in UInt32: -1 * 3u wraps to
                    // 4294967293, whose low byte read as sbyte is -3.
                    System.UInt32 res = (System.UInt32)(sbyte)operandValue1 * (System.UInt32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int product, low byte as signed: 100 * 3 = 300 gives 44.
                    System.Int32 res = (sbyte)operandValue1 * (System.Int32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 product after sign extension: -2 * 3UL gives 2^64 - 6 and sbyte -6.
                    System.UInt64 res = (System.UInt64)(sbyte)operandValue1 * (System.UInt64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product, with the low byte read as signed.
                    System.Int64 res = (sbyte)operandValue1 * (System.Int64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product rounded: -3 * 0.5f = -1.5 gives -2.
                    float f = (sbyte)operandValue1 * (float)operand2;
                    result = (sbyte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded away from zero before the sbyte cast.
                    double d = (sbyte)operandValue1 * (double)operand2;
                    result = (sbyte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int product: 256 * 256 = 65536 gives 0.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 * (byte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // int product with a signed sbyte: 1 * (-1) = -1 gives 65535.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 * (sbyte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // Both operands are promoted to int, so 300 * 300 = 90000 is exact before the
                    // UInt16 cast gives 24464.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 * (System.UInt16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio3
                    // int product through Int16: 2 * (-1) = -2 gives 65534.
                    System.Int16 res = (System.Int16)((System.UInt16)operandValue1 * (System.Int16)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 product, keeping the low 16 bits.
                    System.UInt32 res = (System.UInt16)operandValue1 * (System.UInt32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int product: 2 * 40000 = 80000 gives 14464.
                    System.Int32 res = (System.UInt16)operandValue1 * (System.Int32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 product, keeping the low 16 bits.
                    System.UInt64 res = (System.UInt64)((System.UInt16)operandValue1 * (System.UInt64)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product, keeping the low 16 bits.
                    System.Int64 res = (System.UInt16)operandValue1 * (System.Int64)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product rounded: 3 * 0.5f = 1.5 gives 2.
                    float f = (System.UInt16)operandValue1 * (float)operand2;
                    result = (System.UInt16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded before the UInt16 cast.
                    double d = (System.UInt16)operandValue1 * (double)operand2;
                    result = (System.UInt16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int product: 200 * 200 = 40000 gives -25536.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 * (byte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // -32768 * -1 = 32768 in int wraps to -32768.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 * (sbyte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int product through UInt16: -2 * 3 = -6 gives 65530 and then -6.
                    System.UInt16 res = (System.UInt16)((System.Int16)operandValue1 * (System.UInt16)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Formed in int: 256 * 256 = 65536 gives 0.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 * (System.Int16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The Int16 is sign-extended to UInt32: -2 * 3u wraps to 4294967290, whose low
                    // 16 bits are -6.
                    System.UInt32 res = (System.UInt32)(System.Int16)operandValue1 * (System.UInt32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int product, keeping the low 16 bits.
                    System.Int32 res = (System.Int16)operandValue1 * (System.Int32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int16 is sign-extended to UInt64 and multiplied modulo 2^64.
                    System.UInt64 res = (System.UInt64)(System.Int16)operandValue1 * (System.UInt64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product, keeping the low 16 bits as signed.
                    System.Int64 res = (System.Int16)operandValue1 * (System.Int64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product: -5 * 0.5f = -2.5 gives -3.
                    float f = (System.Int16)operandValue1 * (float)operand2;
                    result = (System.Int16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded away from zero before the Int16 cast.
                    double d = (System.Int16)operandValue1 * (double)operand2;
                    result = (System.Int16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt32 product wrapping at 2^32: 2147483648 * 2 gives 0.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 * (byte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // Int64 product because sbyte is signed: 5 * (-1) = -5 gives 4294967291.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 * (sbyte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt32 product after UInt16 widens.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 * (System.UInt16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Int64 product: 2 * (-3) = -6 gives 4294967290.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 * (System.Int16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // Both operands are UInt32: 65536 * 65536 wraps to 0.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 * (System.UInt32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The left value is read as int and multiplied in int. Under unchecked
                    // arithmetic, the low 32 bits match those of an unsigned product.
                    System.Int32 res = (System.Int32)(System.UInt32)operandValue1 * (System.Int32)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 product, keeping the low 32 bits.
                    System.UInt64 res = (System.UInt64)((System.UInt32)operandValue1 * (System.UInt64)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product: 4294967295 * (-1L) = -4294967295 gives 1.
                    System.Int64 res = (System.UInt32)operandValue1 * (System.Int64)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product. Float's 24 significant bits limit the precision of large left
                    // values.
                    float f = (System.UInt32)operandValue1 * (float)operand2;
                    result = (System.UInt32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded away from zero before the UInt32 cast.
                    double d = (System.UInt32)operandValue1 * (double)operand2;
                    result = (System.UInt32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // int product. Under unchecked arithmetic, int.MaxValue * 2 wraps to -2.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 * (byte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 * (sbyte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 * (System.UInt16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 * (System.Int16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The int is read as UInt32: -2 * 3u = 4294967290, read back as -6.
                    System.UInt32 res = (System.UInt32)(System.Int32)operandValue1 * (System.UInt32)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int times int: 65536 * 65536 wraps to 0.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 * (System.Int32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The int is sign-extended to UInt64: -2 * 3UL gives 2^64 - 6, whose low 32
                    // bits read as int are -6.
                    System.UInt64 res = (System.UInt64)(System.Int32)operandValue1 * (System.UInt64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 product: 65536 * 65536L = 4294967296 gives int 0.
                    System.Int64 res = (System.Int32)operandValue1 * (System.Int64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product, rounded away from zero.
                    float f = (System.Int32)operandValue1 * (float)operand2;
                    result = (System.Int32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product: 3 * -0.5 = -1.5 gives -2.
                    double d = (System.Int32)operandValue1 * (double)operand2;
                    result = (System.Int32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt64 product wrapping at 2^64: 2^63 * 2 gives 0.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 * (byte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended: 5 * (-1) multiplies by 2^64 - 1, which wraps to
                    // 2^64 - 5.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 * (System.UInt64)(sbyte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 * (System.UInt16)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // The Int16 is sign-extended to UInt64 the same way.
                    System.UInt64 res = (System.UInt64)operandValue1 * (System.UInt64)(System.Int16)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens implicitly to UInt64.
                    System.UInt64 res = (System.UInt64)operandValue1 * (System.UInt32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The int is sign-extended to UInt64.
                    System.UInt64 res = (System.UInt64)operandValue1 * (System.UInt64)(System.Int32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 * (System.UInt64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // The left value is read as Int64 and multiplied there, and the bits are read
                    // back as UInt64.
                    System.Int64 res = (System.Int64)(System.UInt64)operandValue1 * (System.Int64)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product rounded. Large UInt64 values are approximated in float.
                    float f = (System.UInt64)operandValue1 * (float)operand2;
                    result = (System.UInt64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product rounded. Values above 2^53 are approximated.
                    double d = (System.UInt64)operandValue1 * (double)operand2;
                    result = (System.UInt64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Int64 product. Under unchecked arithmetic, long.MaxValue * 2 wraps to -2.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 * (byte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 * (sbyte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 * (System.UInt16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 * (System.Int16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens to Int64, so the product is formed in Int64.
                    System.Int64 res = (System.Int64)operandValue1 * (System.UInt32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int64 res = (System.Int64)operandValue1 * (System.Int32)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int64 is read as UInt64: -1 * 2UL gives 2^64 - 2, read back as -2.
                    System.UInt64 res = (System.UInt64)(System.Int64)operandValue1 * (System.UInt64)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 * (System.Int64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float product, rounded away from zero.
                    float f = (System.Int64)operandValue1 * (float)operand2;
                    result = (System.Int64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double product, rounded away from zero.
                    double d = (System.Int64)operandValue1 * (double)operand2;
                    result = (System.Int64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else
            {
                // Left value outside the eight integer types.
                throw new InvalidCastException("TypeSafeInteger: Could not cast destination object to some IntegerArithmetic type");
            }
            // Right operand not one of the ten supported types.
            if (result == null)
                throw new InvalidCastException("TypeSafeInteger: Could not cast source object to some Arithmetic type");

            // Boxed product of the left operand's type.
            return result;
        }//op*
        /// <Summary>
        ///  Arithmetic / operator.
        /// </Summary>
        public static object operator / (TypeSafeInteger operand1, object operand2)
        {
            // Same guard and branching. Integer branches truncate toward zero and throw
            // DivideByZeroException when operand2 is zero, while float and double branches round
            // the quotient, so 7 / 2 gives 3 but 7 / 2.0 gives 4.
            System.Diagnostics.Debug.Assert(operand1 != null && operand1.m_Value != null && operand2 != null);

            object result = null;
            object operandValue1 = operand1.m_Value;
            if (operandValue1.GetType() == typeof(System.Byte))
            {//prio1
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // byte / byte is computed as int: 7 / 2 = 3, and the quotient never exceeds
                    // 255.
                    byte res = (byte)((byte)operandValue1 / (byte)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {
                    // int division with a negative divisor: 7 / -2 = -3 becomes sbyte -3 and byte
                    // 253.
                    sbyte res = (sbyte)((byte)operandValue1 / (sbyte)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int quotient via UInt16, never above 255.
                    System.UInt16 res = (System.UInt16)((byte)operandValue1 / (System.UInt16)operand2);
                    result = (byte)res; //due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int division: 10 / -3 = -3 gives byte 253.
                    short res = (short)((byte)operandValue1 / (short)operand2);
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 division.
                    System.UInt32 res = (byte)operandValue1 / (System.UInt32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int quotient: 255 / -1 = -255 gives 1.
                    System.Int32 res = (byte)operandValue1 / (System.Int32)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 division.
                    System.UInt64 res = (byte)operandValue1 / (System.UInt64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division: 10 / -2L = -5 gives byte 251.
                    System.Int64 res = (byte)operandValue1 / (System.Int64)operand2;
                    result = (byte)res;//due to ALL ends up with byte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient rounded: 7 / 2f = 3.5 gives 4. A zero float divisor gives
                    // infinity or NaN instead of an exception, and C# does not define an unchecked
                    // cast of those to an integer.
                    float f = (float)(byte)operandValue1 / (float)operand2;
                    result = (byte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient rounded: 1 / 3.0 is about 0.333 and gives 0.
                    double d = (double)(byte)operandValue1 / (double)operand2;
                    result = (byte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(sbyte))
            {
                // Branches for an sbyte left value. Where the divisor is unsigned and 32 or 64
                // bits wide, the dividend is converted to that unsigned type first.
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // int division: -128 / 1 = -128 gives byte 128 and sbyte -128, and -7 / 2
                    // gives -3.
                    byte res = (byte)((sbyte)operandValue1 / (byte)operand2);
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // -128 / -1 = 128 in int wraps to sbyte -128.
                    sbyte res = (sbyte)((sbyte)operandValue1 / (sbyte)operand2);
                    result = res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int quotient via UInt16: -7 / 2 = -3 gives 65533 and sbyte -3.
                    System.UInt16 res = (System.UInt16)((sbyte)operandValue1 / (System.UInt16)operand2);
                    result = (sbyte)res; //due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int quotient via short, with the low byte read as signed.
                    short res = (short)((sbyte)operandValue1 / (short)operand2);
                    result = (sbyte)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The left value is sign-extended to UInt32 before an unsigned division, so a
                    // negative dividend becomes a large number. For example, -6 / 2u is 4294967290
                    // / 2 = 2147483645, whose low byte read as sbyte is -3, and -6 / 3u is
                    // 1431655763, whose low byte is 83.
                    System.UInt32 res = (System.UInt32)(sbyte)operandValue1 / (System.UInt32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int division: -7 / 2 = -3.
                    System.Int32 res = (sbyte)operandValue1 / (System.Int32)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The sbyte goes through Int64 to UInt64 with sign extension, so -6 becomes
                    // 2^64 - 6 before the unsigned division.
                    System.UInt64 res = (System.UInt64)(long)(sbyte)operandValue1 / (System.UInt64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division, with the low byte read as signed.
                    System.Int64 res = (sbyte)operandValue1 / (System.Int64)operand2;
                    result = (sbyte)res;//due to ALL ends up with sbyte (=operant1)
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient rounded: -7 / 2f = -3.5 gives -4.
                    float f = (sbyte)operandValue1 / (float)operand2;
                    result = (sbyte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient rounded away from zero before the sbyte cast.
                    double d = (sbyte)operandValue1 / (double)operand2;
                    result = (sbyte)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int division: 65535 / 2 = 32767.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 / (byte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // Dividing by a negative sbyte gives a negative int that the UInt16 cast
                    // wraps: 10 / -2 = -5 gives 65531.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 / (sbyte)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // Both operands are promoted to int; the quotient never exceeds the dividend,
                    // so the cast never wraps.
                    System.UInt16 res = (System.UInt16)((System.UInt16)operandValue1 / (System.UInt16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio3
                    // int quotient through Int16: 40000 / 1 = 40000 becomes -25536 and then 40000
                    // again.
                    System.Int16 res = (System.Int16)((System.UInt16)operandValue1 / (System.Int16)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 division; the quotient is at most 65535, so the cast keeps it whole.
                    System.UInt32 res = (System.UInt16)operandValue1 / (System.UInt32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int division: 100 / -1 = -100 gives 65436.
                    System.Int32 res = (System.UInt16)operandValue1 / (System.Int32)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 division.
                    System.UInt64 res = (System.UInt64)((System.UInt16)operandValue1 / (System.UInt64)operand2);
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division. The explicit long cast gives the same value as the implicit
                    // widening.
                    System.Int64 res = (long)(System.UInt16)operandValue1 / (System.Int64)operand2;
                    result = (System.UInt16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient rounded: 5 / 2f = 2.5 gives 3.
                    float f = (System.UInt16)operandValue1 / (float)operand2;
                    result = (System.UInt16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient rounded away from zero before the UInt16 cast.
                    double d = (System.UInt16)operandValue1 / (double)operand2;
                    result = (System.UInt16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int16))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio2
                    // int division: -32768 / 1 = -32768.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 / (byte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio2
                    // -32768 / -1 = 32768 in int wraps to -32768.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 / (sbyte)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int quotient via UInt16: -10 / 3 = -3 gives 65533 and Int16 -3.
                    System.UInt16 res = (System.UInt16)((System.Int16)operandValue1 / (System.UInt16)operand2);
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Both operands are promoted to int, so -32768 / -1 is 32768 and wraps at the
                    // Int16 cast.
                    System.Int16 res = (System.Int16)((System.Int16)operandValue1 / (System.Int16)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The Int16 is sign-extended to UInt32 and divided unsigned: -6 / 2u gives
                    // 2147483645, whose low 16 bits read as Int16 are -3.
                    System.UInt32 res = (System.UInt32)(System.Int16)operandValue1 / (System.UInt32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int division, keeping the low 16 bits.
                    System.Int32 res = (System.Int16)operandValue1 / (System.Int32)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int16 is sign-extended through Int64 to UInt64 before the unsigned
                    // division.
                    System.UInt64 res = (System.UInt64)(long)(System.Int16)operandValue1 / (System.UInt64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division, keeping the low 16 bits.
                    System.Int64 res = (System.Int16)operandValue1 / (System.Int64)operand2;
                    result = (System.Int16)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient: -5 / 2f = -2.5 gives -3.
                    float f = (System.Int16)operandValue1 / (float)operand2;
                    result = (System.Int16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient rounded away from zero before the Int16 cast.
                    double d = (System.Int16)operandValue1 / (double)operand2;
                    result = (System.Int16)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt32 division.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 / (byte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // UInt32 and sbyte promote to Int64, so 10 / -2 = -5 in Int64, which the
                    // UInt32 cast makes 4294967291.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 / (sbyte)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt32 division after UInt16 widens.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 / (System.UInt16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Int64 division, as in the sbyte case.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 / (System.Int16)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 division.
                    System.UInt32 res = (System.UInt32)((System.UInt32)operandValue1 / (System.UInt32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // The left value is read as int before a signed division: 4294967295 becomes
                    // -1, so 4294967295 / 2 gives 0.
                    System.Int32 res = (System.Int32)(System.UInt32)operandValue1 / (System.Int32)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 division, keeping the low 32 bits.
                    System.UInt64 res = (System.UInt64)((System.UInt32)operandValue1 / (System.UInt64)operand2);
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division: 10 / -3L = -3 gives 4294967293.
                    System.Int64 res = (long)(System.UInt32)operandValue1 / (System.Int64)operand2;
                    result = (System.UInt32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient, rounded away from zero.
                    float f = (System.UInt32)operandValue1 / (float)operand2;
                    result = (System.UInt32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient, rounded away from zero.
                    double d = (System.UInt32)operandValue1 / (double)operand2;
                    result = (System.UInt32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int32))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // int division.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 / (byte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is promoted to int, so int.MinValue / -1 is computed in int, where
                    // the .NET runtime raises OverflowException.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 / (sbyte)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // int division.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 / (System.UInt16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // int division with the Int16 sign-extended.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 / (System.Int16)operand2);
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // The int is read as UInt32 before dividing: -6 / 2u gives 2147483645, read
                    // back as int 2147483645.
                    System.UInt32 res = (System.UInt32)(System.Int32)operandValue1 / (System.UInt32)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // int division.
                    System.Int32 res = (System.Int32)((System.Int32)operandValue1 / (System.Int32)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The int is sign-extended through Int64 to UInt64, then divided unsigned.
                    System.UInt64 res = (System.UInt64)(long)(System.Int32)operandValue1 / (System.UInt64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division: int.MinValue / -1L = 2147483648 fits in Int64 and wraps to
                    // int.MinValue at the cast.
                    System.Int64 res = (System.Int32)operandValue1 / (System.Int64)operand2;
                    result = (System.Int32)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient, rounded away from zero.
                    float f = (System.Int32)operandValue1 / (float)operand2;
                    result = (System.Int32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient, rounded away from zero.
                    double d = (System.Int32)operandValue1 / (double)operand2;
                    result = (System.Int32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.UInt64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // UInt64 division.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 / (byte)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The left value is read as Int64 and divided signed, unlike the sign-extended
                    // UInt64 operand used for +, - and *: 10 / -2 = -5 gives 18446744073709551611.
                    System.Int64 res = (long)(System.UInt64)operandValue1 / (sbyte)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    // UInt64 division after UInt16 widens.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 / (System.UInt16)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    // Signed Int64 division, as for sbyte.
                    System.Int64 res = (long)(System.UInt64)operandValue1 / (System.Int16)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt64 division after UInt32 widens.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 / (System.UInt32)operand2);
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    // Signed Int64 division, as for sbyte.
                    System.Int64 res = (long)(System.UInt64)operandValue1 / (System.Int32)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // UInt64 division.
                    System.UInt64 res = (System.UInt64)((System.UInt64)operandValue1 / (System.UInt64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Both operands are treated as Int64, so left values at or above 2^63 become
                    // negative before dividing.
                    System.Int64 res = (long)(System.UInt64)operandValue1 / (System.Int64)operand2;
                    result = (System.UInt64)res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient, rounded away from zero.
                    float f = (System.UInt64)operandValue1 / (float)operand2;
                    result = (System.UInt64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient, rounded away from zero.
                    double d = (System.UInt64)operandValue1 / (double)operand2;
                    result = (System.UInt64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (operandValue1.GetType() == typeof(System.Int64))
            {
                if (operand2.GetType() == typeof(System.Byte))
                {//prio1
                    // Int64 division.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (byte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(sbyte))
                {//prio1
                    // The sbyte is sign-extended to Int64, so long.MinValue / -1 has no Int64
                    // result, and the runtime raises OverflowException.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (sbyte)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (System.UInt16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (System.Int16)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt32))
                {//prio3
                    // UInt32 widens to Int64, so the division is signed.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (System.UInt32)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (System.Int32)operand2);
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.UInt64))
                {//prio4
                    // The Int64 is read as UInt64: -1 / 2UL = 9223372036854775807, read back as
                    // Int64 9223372036854775807.
                    System.UInt64 res = (System.UInt64)(System.Int64)operandValue1 / (System.UInt64)operand2;
                    result = (System.Int64)res;
                }
                else if (operand2.GetType() == typeof(System.Int64))
                {//prio4
                    // Int64 division.
                    System.Int64 res = (System.Int64)((System.Int64)operandValue1 / (System.Int64)operand2);
                    result = res;
                }
                else if (operand2.GetType() == typeof(System.Single))
                {//prio5
                    // Float quotient, rounded away from zero.
                    float f = (System.Int64)operandValue1 / (float)operand2;
                    result = (System.Int64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (operand2.GetType() == typeof(System.Double))
                {//prio6
                    // Double quotient, rounded away from zero.
                    double d = (System.Int64)operandValue1 / (double)operand2;
                    result = (System.Int64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else
            {
                // Left value outside the eight integer types.
                throw new InvalidCastException("TypeSafeInteger: Could not cast destination object to some IntegerArithmetic type");
            }
            // Divisor not one of the ten supported types.
            if (result == null)
                throw new InvalidCastException("TypeSafeInteger: Could not cast source object to some Arithmetic type");

            // Boxed quotient of the left operand's type.
            return result;
        }//op/
        #endregion
        /// <Summary>
        ///  Standard assign (type of this:dest must be same type as value:src).
        /// </Summary>
        public void Assign(object value)
        {
            // Rejects instances made by the object constructor, which have neither target. The
            // node and member constructors always set one of them, so those instances pass.
            if (m_Node == null && m_Member == null && m_Value != null)
            {
                throw new InvalidOperationException("TypeSafeInteger.Assign Assignments are only allowed if we have a valid IBasicTypeNode or IVisualElemMember");
            }
            // Checked only in debug builds. In a release build a null value throws
            // NullReferenceException at value.GetType() once a destination branch is entered.
            Debug.Assert(value != null );

            object destObj = null;
            if (m_Node != null)
            {
                // A node without content gets it created first, so the destination type can be
                // read from its new Value.
                if (m_Node.Value == null)
                    m_Node.CreateValueContent();
                // Read afresh instead of taken from m_Value, so the destination type is that of
                // the node's current value.
                destObj = m_Node.Value; //Node might be an ArrayNode!
            }
            // Each instance has only one target, so this never replaces a node destination.
            if (m_Member != null)
            {
                // There is no creation step for members. In a release build a null member value
                // fails at destObj.GetType() below.
                Debug.Assert(m_Member.Value != null);
                destObj = m_Member.Value;
            }

            object result = null; //this may be changed if the assignment was succesful.

            // The outer branch tests the destination's runtime type, and every inner branch
            // converts value to exactly that type. The stored value therefore keeps its type
            // across assignments, e.g. assigning int 300 to a byte target stores byte 44.
            if (destObj.GetType() == typeof(System.Byte))
            {
                if (value.GetType() == typeof(System.Byte))
                {//same
                    // Matching types are stored unchanged.
                    byte val = (byte)value;
                    result = val;
                }
                else if (value.GetType() == typeof(sbyte))
                {
                    sbyte val = (sbyte)value;
                    // The explicit cast keeps the bit pattern: sbyte -1 becomes byte 255.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.UInt16))
                {
                    System.UInt16 val = (System.UInt16)value;
                    // Low byte of the UInt16: 300 becomes 44.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int16 val = (System.Int16)value;
                    // Int16 -2 becomes 254.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.UInt32))
                {//prio3
                    System.UInt32 val = (System.UInt32)value;
                    // Low byte of the UInt32: 257 becomes 1.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int32 val = (System.Int32)value;
                    // Int32 -1 becomes 255, and 256 becomes 0.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.UInt64))
                {//prio4
                    System.UInt64 val = (System.UInt64)value;
                    // Only the lowest byte of the UInt64 is kept.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 val = (System.Int64)value;
                    // Int64 -1 becomes 255.
                    result = (byte)val;
                }
                else if (value.GetType() == typeof(System.Single))
                {//prio5
                    float f = (System.Single)value; 
                    // Rounded by adding or subtracting half before the truncating cast: 2.5f
                    // becomes 3.0 and byte 3. A value of 0.0f takes the subtract path to -0.5,
                    // which truncates to 0.
                    result = (byte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (value.GetType() == typeof(System.Double))
                {//prio6
                    double d = (System.Double)value;
                    // Same rounding for double: 254.6 becomes 255.1 and byte 255, while 255.5
                    // becomes 256.0, beyond byte's range.
                    result = (byte)( (d > 0) ? (d+0.5) : (d-0.5) );
                }
            }
            else if (destObj.GetType() == typeof(sbyte))
                {
                    if (value.GetType() == typeof(System.Byte))
                    {//prio1
                        System.Byte val = (byte)value;
                        // byte 200 becomes sbyte -56.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(sbyte))
                    {//same
                        sbyte val = (sbyte)value;
                        // Same type, stored unchanged.
                        result = val;
                    }
                    else if (value.GetType() == typeof(System.UInt16))
                    {//prio2
                        System.UInt16 val = (System.UInt16)value;
                        // Low byte read as signed: 383 becomes 127, and 384 becomes -128.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.Int16))
                    {//prio2
                        System.Int16 val = (System.Int16)value;
                        // Int16 -129 becomes 127.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.UInt32))
                    {//prio3
                        System.UInt32 val = (System.UInt32)value;
                        // UInt32 255 becomes -1.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.Int32))
                    {//prio3
                        System.Int32 val = (System.Int32)value;
                        // int 255 becomes -1, and 128 becomes -128.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.UInt64))
                    {//prio4
                        System.UInt64 val = (System.UInt64)value;
                        // Only the lowest byte of the UInt64 survives, read as signed.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.Int64))
                    {//prio4
                        System.Int64 val = (System.Int64)value;
                        // Int64 -129 becomes 127.
                        result = (sbyte)val;
                    }
                    else if (value.GetType() == typeof(System.Single))
                    {//prio5
                        float f = (System.Single)value;
                        // -2.5f becomes -3.0 and sbyte -3.
                        result = (sbyte)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                    }
                    else if (value.GetType() == typeof(System.Double))
                    {//prio6
                        double d = (System.Double)value;
                        // Double rounding. Results outside -128..127 are beyond the sbyte range.
                        result = (sbyte)((d > 0) ? (d + 0.5) : (d - 0.5));
                    }
            }
                        else if (destObj.GetType() == typeof(System.UInt16))
                        {
                            // Branches for a UInt16 destination.
                            if (value.GetType() == typeof(System.Byte))
                            {//prio2
                                System.Byte val = (byte)value;
                                // byte widens without change.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(sbyte))
                            {//prio2
                                System.SByte val = (sbyte)value;
                                // sbyte -1 is sign-extended, becoming 65535.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.UInt16))
                            {//same
                                System.UInt16 val = (System.UInt16)value;
                                // Same type, stored unchanged.
                                result = val;
                            }
                            else if (value.GetType() == typeof(System.Int16))
                            {//prio3
                                System.Int16 val = (System.Int16)value;
                                // Int16 -1 becomes 65535.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.UInt32))
                            {//prio3
                                System.UInt32 val = (System.UInt32)value;
                                // Low 16 bits: 65536 becomes 0.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.Int32))
                            {//prio3
                                System.Int32 val = (System.Int32)value;
                                // int -1 becomes 65535, and 70000 becomes 4464.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.UInt64))
                            {//prio4
                                System.UInt64 val = (System.UInt64)value;
                                // Low 16 bits of the UInt64.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.Int64))
                            {//prio4
                                System.Int64 val = (System.Int64)value;
                                // Low 16 bits of the Int64; -1 becomes 65535.
                                result = (System.UInt16)val;
                            }
                            else if (value.GetType() == typeof(System.Single))
                            {//prio5
                                float f = (System.Single)value;
                                // Float rounding: 1.5f becomes 2.
                                result = (System.UInt16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                            }
                            else if (value.GetType() == typeof(System.Double))
                            {//prio6
                                double d = (System.Double)value;
                                // Double rounding before the UInt16 cast.
                                result = (System.UInt16)((d > 0) ? (d + 0.5) : (d - 0.5));
                            }
                }
                else if (destObj.GetType() == typeof(System.Int16))
                {
                    // Branches for an Int16 destination.
                    if (value.GetType() == typeof(System.Byte))
                    {//prio2
                        System.Byte val = (byte)value;
                        // byte widens unchanged.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.SByte))
                    {//prio2
                        System.SByte val = (sbyte)value;
                        // sbyte widens with its sign.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.UInt16))
                    {//prio2
                        System.UInt16 val = (System.UInt16)value;
                        // UInt16 40000 becomes -25536.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.Int16))
                    {//same
                        System.Int16 val = (System.Int16)value;
                        // Same type, stored unchanged.
                        result = val;
                    }
                    else if (value.GetType() == typeof(System.UInt32))
                    {//prio3
                        System.UInt32 val = (System.UInt32)value;
                        // Low 16 bits read as signed: 32768 becomes -32768.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.Int32))
                    {//prio3
                        System.Int32 val = (System.Int32)value;
                        // int 65535 becomes -1.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.UInt64))
                    {//prio4
                        System.UInt64 val = (System.UInt64)value;
                        // Low 16 bits of the UInt64 read as signed.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.Int64))
                    {//prio4
                        System.Int64 val = (System.Int64)value;
                        // Low 16 bits of the Int64 read as signed.
                        result = (System.Int16)val;
                    }
                    else if (value.GetType() == typeof(System.Single))
                    {//prio5
                        float f = (System.Single)value;
                        // Float -0.4f becomes about -0.9 and truncates to 0.
                        result = (System.Int16)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                    }
                    else if (value.GetType() == typeof(System.Double))
                    {//prio6
                        double d = (System.Double)value;
                        // Double rounding before the Int16 cast: 100.5 gives 101.
                        result = (System.Int16)((d > 0) ? (d + 0.5) : (d - 0.5));
                    }
                }
                else if (destObj.GetType() == typeof(System.UInt32))
                {
                    // Branches for a UInt32 destination.
                    if (value.GetType() == typeof(System.Byte))
                    {//prio1
                        System.Byte val = (byte)value;
                        // byte widens unchanged.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.SByte))
                    {//prio2
                        System.SByte val = (System.SByte)value;
                        // sbyte -1 is sign-extended, becoming 4294967295.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.UInt16))
                    {//prio2
                        System.UInt16 val = (System.UInt16)value;
                        // UInt16 widens unchanged.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.Int16))
                    {//prio2
                        System.Int16 val = (System.Int16)value;
                        // Int16 -2 becomes 4294967294.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.UInt32))
                    {//prio3
                        System.UInt32 val = (System.UInt32)value;
                        // Same type, stored unchanged.
                        result = val;
                    }
                    else if (value.GetType() == typeof(System.Int32))
                    {//prio3
                        System.Int32 val = (System.Int32)value;
                        // int -1 becomes 4294967295.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.UInt64))
                    {//prio4
                        System.UInt64 val = (System.UInt64)value;
                        // Low 32 bits: 4294967296 becomes 0.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.Int64))
                    {//prio4
                        System.Int64 val = (System.Int64)value;
                        // Int64 -1 becomes 4294967295.
                        result = (System.UInt32)val;
                    }
                    else if (value.GetType() == typeof(System.Single))
                    {//prio5
                        float f = (System.Single)value;
                        // Float rounding. A float holds integers exactly only up to 2^24, so
                        // larger values arrive already approximated.
                        result = (System.UInt32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                    }
                    else if (value.GetType() == typeof(System.Double))
                    {//prio6
                        double d = (System.Double)value;
                        // Double rounding: 4294967294.5 becomes 4294967295.0 and then 4294967295.
                        result = (System.UInt32)((d > 0) ? (d + 0.5) : (d - 0.5));
                    }
            }
            else if (destObj.GetType() == typeof(System.Int32))
            {
                // Branches for an Int32 destination.
                if (value.GetType() == typeof(System.Byte))
                {//prio1
                    System.Byte val = (byte)value;
                    // byte widens unchanged.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.SByte))
                {//prio2
                    System.SByte val = (System.SByte)value;
                    // sbyte widens with its sign.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.UInt16))
                {//prio2
                    System.UInt16 val = (System.UInt16)value;
                    // UInt16 widens unchanged.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int16 val = (System.Int16)value;
                    // Int16 widens with its sign.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.UInt32))
                {//prio3
                    System.UInt32 val = (System.UInt32)value;
                    // UInt32 values above int.MaxValue turn negative: 4294967295 becomes -1.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int32 val = (System.Int32)value;
                    result = val;
                }
                else if (value.GetType() == typeof(System.UInt64))
                {//prio4
                    System.UInt64 val = (System.UInt64)value;
                    // Low 32 bits read as signed: 4294967296 becomes 0.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 val = (System.Int64)value;
                    // Int64 2147483648 becomes -2147483648.
                    result = (System.Int32)val;
                }
                else if (value.GetType() == typeof(System.Single))
                {//prio5
                    float f = (System.Single)value;
                    // Float 2.5f becomes 3.
                    result = (System.Int32)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (value.GetType() == typeof(System.Double))
                {//prio6
                    double d = (System.Double)value;
                    // Double -2.5 becomes -3.
                    result = (System.Int32)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (destObj.GetType() == typeof(System.UInt64))
            {
                // Branches for a UInt64 destination.
                if (value.GetType() == typeof(System.Byte))
                {//prio1
                    System.Byte val = (byte)value;
                    // byte widens unchanged.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.SByte))
                {//prio2
                    System.SByte val = (System.SByte)value;
                    // sbyte -1 becomes 18446744073709551615.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.UInt16))
                {//prio2
                    System.UInt16 val = (System.UInt16)value;
                    // UInt16 widens unchanged.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int16 val = (System.Int16)value;
                    // Int16 is sign-extended the same way.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.UInt32))
                {//prio3
                    System.UInt32 val = (System.UInt32)value;
                    // UInt32 widens unchanged.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int32 val = (System.Int32)value;
                    // int -1 becomes 2^64 - 1.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.UInt64))
                {//prio4
                    System.UInt64 val = (System.UInt64)value;
                    // Same type, stored unchanged.
                    result = val;
                }
                else if (value.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 val = (System.Int64)value;
                    // The Int64 bits are kept as they are: -1 becomes 18446744073709551615.
                    result = (System.UInt64)val;
                }
                else if (value.GetType() == typeof(System.Single))
                {//prio5
                    float f = (System.Single)value;
                    // Float rounding. Negative floats at or below -0.5 fall outside UInt64's
                    // range.
                    result = (System.UInt64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (value.GetType() == typeof(System.Double))
                {//prio6
                    double d = (System.Double)value;
                    // Double rounding. A result of 2^64 or more is outside the range.
                    result = (System.UInt64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }
            else if (destObj.GetType() == typeof(System.Int64))
            {
                // Branches for an Int64 destination.
                if (value.GetType() == typeof(System.Byte))
                {//prio1
                    System.Byte val = (byte)value;
                    // byte widens unchanged.
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.SByte))
                {//prio2
                    System.SByte val = (System.SByte)value;
                    // sbyte widens with its sign.
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.UInt16))
                {//prio2
                    System.UInt16 val = (System.UInt16)value;
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.Int16))
                {//prio2
                    System.Int16 val = (System.Int16)value;
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.UInt32))
                {//prio3
                    System.UInt32 val = (System.UInt32)value;
                    // UInt32 widens, so 4294967295 stays positive.
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.Int32))
                {//prio3
                    System.Int32 val = (System.Int32)value;
                    // int widens with its sign.
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.UInt64))
                {//prio4
                    System.UInt64 val = (System.UInt64)value;
                    // UInt64 values above long.MaxValue turn negative: 2^64 - 1 becomes -1.
                    result = (System.Int64)val;
                }
                else if (value.GetType() == typeof(System.Int64))
                {//prio4
                    System.Int64 val = (System.Int64)value;
                    // Same type, stored unchanged.
                    result = val;
                }
                else if (value.GetType() == typeof(System.Single))
                {//prio5
                    float f = (System.Single)value;
                    // Float rounding: -1.5f becomes -2.
                    result = (System.Int64)((f > 0) ? (f + 0.5) : (f - 0.5)); //because of ElreVia ConversionLib this 
                }
                else if (value.GetType() == typeof(System.Double))
                {//prio6
                    double d = (System.Double)value;
                    // Double rounding: 0.49 becomes 0.99 and truncates to 0.
                    result = (System.Int64)((d > 0) ? (d + 0.5) : (d - 0.5));
                }
            }

           

            // Reached when value is not one of the ten supported types or the destination's type
            // is not one of the eight integers, such as a float. Nothing has been written yet, so
            // the target keeps its old value.
            if (result == null)
                throw new InvalidCastException("TypeSafeInteger: Could not cast source object to some valid source type");

            //Finally store the assigned value.
            if (m_Node != null)
            {
                // Writes the converted box to the node and keeps m_Value in step, so later
                // operators on this instance use the assigned value.
                m_Value = m_Node.Value = result;
            }
            else
            {
                // Reached only for member-based instances, since the guard at the top rejects
                // instances with neither target.
                m_Value = m_Member.Value = result;
            }
        } //Assign

        /// <Summary>
        ///  Value cast to int.
        /// </Summary>
        public int AsInt
        {
            // Reads m_Value, not the node or member, and converts from whatever type it holds.
            // Unlike the operators it also accepts float and double, which can be there only if
            // the node or member held one at construction.
            get
            {
                
                // Checked only in debug builds. In a release build a null value throws
                // NullReferenceException at GetType.
                System.Diagnostics.Debug.Assert(m_Value != null );
                 object val = m_Value;
                if (val.GetType() == typeof(System.Byte))
                    return (System.Byte)val;
                if (val.GetType() == typeof(sbyte))
                    return (sbyte)val;
                if (val.GetType() == typeof(System.UInt16))
                    return (System.UInt16)val;
                if (val.GetType() == typeof(System.Int16))
                    return (System.Int16)val;
                // UInt32 values above int.MaxValue wrap negative: 3000000000 becomes -1294967296.
                if (val.GetType() == typeof(System.UInt32))
                    return (int)(System.UInt32)val;
                if (val.GetType() == typeof(System.Int32))
                    return (System.Int32)val;
                // Only the low 32 bits of a UInt64 survive.
                if (val.GetType() == typeof(System.UInt64))
                    return (int)(System.UInt64)val;
                // Only the low 32 bits of an Int64 survive, read as signed.
                if (val.GetType() == typeof(System.Int64))
                    return (int)(System.Int64)val;
                // Float and double are truncated toward zero here, not rounded like in the
                // operators: 2.7 gives 2 and -2.7 gives -2.
                if (val.GetType() == typeof(System.Single))
                    return (int)(System.Single)val;
                if (val.GetType() == typeof(System.Double))
                    return (int)(System.Double)val;
                // Any other type, such as decimal, ends here.
                throw new InvalidCastException("TypeSafeInteger.AsInt: Invalid object type");
            }
        }
        /// <summary>
        /// Converts the captured value to UInt32 by the same type tests. Signed values are
        /// sign-extended, so sbyte -1 gives 4294967295, and 64-bit values keep their low 32 bits.
        /// </summary>
        public UInt32 AsUInt
        {
            get
            {
                // Debug-only null check, as in AsInt.
                System.Diagnostics.Debug.Assert(m_Value != null);
                object val = m_Value;
                if (val.GetType() == typeof(System.Byte))
                    return (System.Byte)val;
                if (val.GetType() == typeof(sbyte))
                    return (UInt32)(sbyte)val;
                if (val.GetType() == typeof(System.UInt16))
                    return (System.UInt16)val;
                if (val.GetType() == typeof(System.Int16))
                    return (UInt32)(System.Int16)val;
                if (val.GetType() == typeof(System.UInt32))
                    return (UInt32)val;
                // int -1 becomes 4294967295.
                if (val.GetType() == typeof(System.Int32))
                    return (UInt32)(System.Int32)val;
                if (val.GetType() == typeof(System.UInt64))
                    return (UInt32)(System.UInt64)val;
                if (val.GetType() == typeof(System.Int64))
                    return (UInt32)(System.Int64)val;
                // Truncates toward zero: 3.9f gives 3, and a negative float is outside the UInt32
                // range.
                if (val.GetType() == typeof(System.Single))
                    return (UInt32)(System.Single)val;
                // Double truncated toward zero, not rounded.
                if (val.GetType() == typeof(System.Double))
                    return (UInt32)(System.Double)val;
                // Any type outside the ten tested ones ends here.
                throw new InvalidCastException("TypeSafeInteger.AsInt: Invalid object type");
            }
        }

        /// <summary>
        /// Keeps only the low eight bits of any integer value: int 300 gives 44 and Int16 -1 gives
        /// 255. Float and double are truncated, not rounded.
        /// </summary>
        public byte AsByte
        {
            get
            {
                // Debug-only null check, as in AsInt.
                System.Diagnostics.Debug.Assert(m_Value != null);
                object val = m_Value;

                if (val.GetType() == typeof(System.Byte))
                    return (System.Byte)val;
                // sbyte -1 becomes 255.
                if (val.GetType() == typeof(sbyte))
                    return (byte)(sbyte)val;
                if (val.GetType() == typeof(System.UInt16))
                    return (byte)(System.UInt16)val;
                if (val.GetType() == typeof(System.Int16))
                    return (byte)(System.Int16)val;
                if (val.GetType() == typeof(System.UInt32))
                    return (byte)(System.UInt32)val;
                // int 256 becomes 0.
                if (val.GetType() == typeof(System.Int32))
                    return (byte)(System.Int32)val;
                if (val.GetType() == typeof(System.UInt64))
                    return (byte)(System.UInt64)val;
                if (val.GetType() == typeof(System.Int64))
                    return (byte)(System.Int64)val;
                // Float 2.9f becomes 2, since the cast truncates.
                if (val.GetType() == typeof(System.Single))
                    return (byte)(System.Single)val;
                if (val.GetType() == typeof(System.Double))
                    return (byte)(System.Double)val;
                // Reached for types outside the ten tested ones.
                throw new InvalidCastException("TypeSafeInteger.AsByte: Invalid object type");
            }
        }
    }//>class TypeSafeInteger

}//< namespace PELTELOR.ElreVia.VisualElem
