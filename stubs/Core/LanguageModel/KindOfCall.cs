// Part of the stand-in for the platform: the kinds of calls that the compiler hands to a code generator.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>
    /// The kind of a call. The parts name the kinds in several spellings; the further spellings are
    /// aliases of the first names.
    /// </summary>
    public enum KindOfCall
    {
        /// <summary>A call without a stack frame of the caller's (a program's static instance).</summary>
        ProgramCall,
        /// <summary>A call with a parameter frame on the stack.</summary>
        Function,
        FunctionBlock,
        Method,
        Action,
        /// <summary>A call through a computed address.</summary>
        Indirect,
        /// <summary>A call of a function block that gives back its outputs (C28x).</summary>
        FuncBlockOut,
        /// <summary>A call of an operator (read of a property, a type conversion).</summary>
        OperatorCall,
        /// <summary>A call of a method through an interface.</summary>
        InterfaceCall,

        eFunction = ProgramCall, FUNCTION = ProgramCall,
        PROCEDURE = Function,
        eBlock = FunctionBlock,
        eMethod = Method, METHOD = Method,
        ACTION = Action,
        eIndirect = Indirect,
        FunctionCall = Function, InstanceCall = FunctionBlock,
        MethodCall = Method
    }
}
