// Part of the stand-in for the platform: the code generators' error messages for the user, by name, and the last label that a back end could not resolve.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public static class UserErrorMessages
    {
        // The messages by name; {0} is the operator or operation that the message is about.
        private static readonly Dictionary<string, string> s_messages = new Dictionary<string, string>
        {
            { "64BitIntNeededInDest", "The destination needs a 64 bit integer" },
            { "BitNrOutOfRange", "Bit number out of range" },
            { "Const16TooBig", "Constant too big for 16 bits in {0}" },
            { "Const7TooBig", "Constant too big for 7 bits in {0}" },
            { "Constant2Big", "Constant too big" },
            { "ConversionNotSupported", "Conversion not supported" },
            { "Disp15TooSmall", "Displacement too big for 15 bits" },
            { "Disp24TooSmall", "Displacement too big for 24 bits" },
            { "DivisionByZero", "Division by zero" },
            { "ExpressionTooComplex", "Expression too complex: use temporary results" },
            { "NoDoubleRegAllowed", "No register pair allowed in {0}" },
            { "NoPointersAllowed", "No pointers allowed in {0}" },
            { "NoPointersAllowedInDest", "No pointer allowed as destination of {0}" },
            { "NoPointersAllowedInFPU", "No pointers allowed in floating point operations {0}" },
            { "NoPointersAllowedInLoadBW", "No pointers allowed in byte or word loads" },
            { "NoPointersAllowedInMoveConst", "No pointers allowed in constant moves" },
            { "NoPointersAllowedInStoreBW", "No pointers allowed in byte or word stores" },
            { "NullRegisterUsed", "Register used that was not allocated" },
            { "Offset10TooLittle", "Offset too big for 10 bits" },
            { "Offset16TooSmall", "Offset too big for 16 bits" },
            { "OpConstant2Big", "Constant operand too big" },
            { "OpNotSupported", "Operator {0} not supported" },
            { "OpNotSupportedForReals", "Operator {0} not supported for REAL values" },
            { "OpNotSupportedForRealsAndLongs", "Operator {0} not supported for REAL and 64 bit values" },
            { "OperationNeeds64BitInt", "The operation needs 64 bit integers" },
            { "OperationNeedsFPU", "Operator {0} needs a floating point unit" },
            { "ParamOutOfRangeInBitOp", "Parameter out of range in {0}" },
            { "PtrDataMismatchInMod2ndParam", "Pointer and data mixed in the second parameter of MOD" },
            { "PtrDataMismatchInOp", "Pointer and data mixed in {0}" },
            { "StringTooBig", "String too big" },
            { "TypeSizeMismatchInOp", "Operands of {0} differ in size" }
        };

        private enum ResolveError
        {
            None,
            Conditional,
            Unconditional
        }

        private static ResolveError s_resolveError;
        private static string s_stResolvePOU;
        private static string s_stResolveLabel;

        /// <summary>The message of the name, with args in its placeholders; the name itself where there is none.</summary>
        public static string LoadString(string stName, params object[] args)
        {
            string stMessage;
            if (!s_messages.TryGetValue(stName, out stMessage))
                return stName;
            return args.Length > 0 ? string.Format(stMessage, args) : stMessage;
        }

        /// <summary>A conditional jump in the POU can't reach the label.</summary>
        public static void SetConditionalResolveError(string stPOU, string stLabel)
        {
            SetResolveError(ResolveError.Conditional, stPOU, stLabel);
        }

        /// <summary>An unconditional jump in the POU can't reach the label.</summary>
        public static void SetUnconditionalResolveError(string stPOU, string stLabel)
        {
            SetResolveError(ResolveError.Unconditional, stPOU, stLabel);
        }

        private static void SetResolveError(ResolveError error, string stPOU, string stLabel)
        {
            s_resolveError = error;
            s_stResolvePOU = stPOU;
            s_stResolveLabel = stLabel;
        }

        public static bool IsConditionalResolveError()
        {
            return s_resolveError == ResolveError.Conditional;
        }

        public static bool IsUnconditionalResolveError()
        {
            return s_resolveError == ResolveError.Unconditional;
        }

        /// <summary>No back end reports its unconditional jumps as long or short ones apart.</summary>
        public static bool IsUnconditionalLongResolveError()
        {
            return false;
        }

        public static bool IsUnconditionalShortResolveError()
        {
            return false;
        }

        /// <summary>The message of the last resolve error; the error is then cleared.</summary>
        public static string LoadResolveString()
        {
            string stMessage = string.Format("{0}: the {1} jump to label '{2}' can't reach it",
                s_stResolvePOU, s_resolveError == ResolveError.Conditional ? "conditional" : "unconditional", s_stResolveLabel);
            s_resolveError = ResolveError.None;
            return stMessage;
        }
    }
}
