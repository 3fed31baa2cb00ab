// Part of the stand-in for the platform: a POU as the compiler hands it to a code generator (its
// signature, its body, the compiled code the code generator makes) and the signature with its variables.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>A variable of a signature, at an offset of the POU's frame.</summary>
    public class Variable : IVariable
    {
        public Variable(string stName, TypeClass tc, int nOffset)
        {
            Name = stName;
            CompiledType = new CompiledType(tc);
            DataLocation = new DataLocation(0, nOffset, true);
        }

        public string Name { get; private set; }
        public string OrgName { get { return Name; } }
        public IType Type { get { return null; } }
        public ICompiledType OriginalType { get { return Type as ICompiledType; } }
        public object Address { get { return null; } }
        public IExpression Initial { get { return null; } }
        public bool HasAttribute(string stAttribute) { return false; }
        public string GetAttributeValue(string stAttribute) { return null; }
        public ICompiledType CompiledType { get; private set; }
        public IDataLocation DataLocation { get; private set; }
        public string Comment { get { return null; } }
        /// <summary>A variable of the POU's frame: no input, constant or initialised one.</summary>
        public bool GetFlag(VarFlag flag) { return false; }
        public ISourcePosition2 SourcePosition { get { return null; } }
        public bool HasFlag(VarFlag flag) { return false; }
        public string[] Attributes { get { return new string[0]; } }
    }

    public class Signature : ISignature
    {
        /// <summary>A signature that the code generator is handed carries no messages of its declaration.</summary>
        public PELTELOR.ElreVia.Core.Messages.IMessage[] Messages
        {
            get { return new PELTELOR.ElreVia.Core.Messages.IMessage[0]; }
        }
        public string[] Attributes
        {
            get { return new List<string>(m_attributes).ToArray(); }
        }

        private readonly HashSet<string> m_attributes = new HashSet<string>();

        public Signature(int nId, string stName, Operator pouType, int nSize, params Variable[] outputs)
        {
            Id = nId;
            Name = stName;
            POUType = pouType;
            Size = nSize;
            CalleeSize = nSize;
            Outputs = outputs;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string OrgName { get { return Name; } }
        /// <summary>The code generators' signatures are the application's own.</summary>
        public string LibraryPath { get { return string.Empty; } }
        public Operator POUType { get; private set; }
        public int Size { get; private set; }
        public int CalleeSize { get; private set; }
        /// <summary>The stand-in's signatures come without bodies: they call nothing.</summary>
        public int[] CalleeIds { get { return new int[0]; } }
        public IVariable[] Outputs { get; private set; }
        public SignatureFlag Flags { get; set; }
        public System.Guid ObjectGuid { get; set; }
        public IVariable[] Inputs { get { return new IVariable[0]; } }
        public IVariable[] All { get { return Outputs; } }
        public IVariable[] Constant { get { return new IVariable[0]; } }
        public IVariable this[string stName] { get { return System.Linq.Enumerable.FirstOrDefault(All, v => string.Equals(v.Name, stName, System.StringComparison.OrdinalIgnoreCase)); } }
        public ISignature[] SubSignatures { get { return new ISignature[0]; } }
        public IVariable[] InOuts { get { return new IVariable[0]; } }
        public IVariable[] AllInputs { get { return Inputs; } }
        public IVariable[] AllOutputs { get { return Outputs; } }
        public IVariable[] Locals { get { return new IVariable[0]; } }
        public System.Guid MessageGuid { get { return ObjectGuid; } }
        public IDataLocation FPDataLocation { get; set; }
        public int ParentSignatureId { get; set; }
        public System.Guid ParentObjectGuid { get; set; }

        public bool GetFlag(SignatureFlag flag)
        {
            return (Flags & flag) == flag && flag != SignatureFlag.None;
        }

        public void AddAttribute(string stAttribute)
        {
            m_attributes.Add(stAttribute);
        }

        public bool HasAttribute(string stAttribute)
        {
            return m_attributes.Contains(stAttribute);
        }

        /// <summary>The code generators' signatures extend nothing.</summary>
        public int BaseSignatureId { get { return -1; } }

        public ISignature BaseSignature { get { return null; } }

        public int[] InterfaceIds { get { return new int[0]; } }

        public ISignature GetSubSignature(string stName)
        {
            return System.Linq.Enumerable.FirstOrDefault(SubSignatures, s => string.Equals(s.Name, stName, System.StringComparison.OrdinalIgnoreCase));
        }

        public string GetAttributeValue(string stAttribute)
        {
            return HasAttribute(stAttribute) ? string.Empty : null;
        }
    }

    public class CompiledPOU : ICompiledPOU5
    {
        /// <summary>The POU of the signature, with its body; its name is the signature's, or the one given (a
        /// program's, whose signature is that of its body).</summary>
        public CompiledPOU(Signature signature, IStatement body, string stName = null)
        {
            Signature = signature;
            ParseTree = body;
            Name = stName ?? signature.Name;
        }

        public Signature Signature { get; private set; }
        public string Name { get; private set; }
        public int SignatureId { get { return Signature.Id; } }
        public IStatement ParseTree { get; private set; }
        public ICompiledCode CompiledCode { get; set; }
        public int ScratchSize { get; set; }
        /// <summary>Differs from that of the downloaded POU where its declaration or code changed since.</summary>
        public long Checksum { get; set; }
        public int CodeGeneratorStackSize { get; set; }
        public CompiledPOUFlags Flags { get; set; }
        public IBreakpointList BreakpointList { get; set; }

        public bool GetFlag(CompiledPOUFlags flag)
        {
            return (Flags & flag) == flag && flag != CompiledPOUFlags.None;
        }

        /// <summary>Where in the source the breakpoint's statement is.</summary>
        public ISourcePosition GetSourcePositionOfBreakpoint(IBreakpoint bp)
        {
            return bp == null ? null : bp.Position;
        }

        public long TimeStamp { get; set; }

        public ISourcePosition ImplicitReturnPosition
        {
            get { BreakpointList list = BreakpointList as BreakpointList; return list != null && list.End != null ? list.End.Position : null; }
        }
    }
}
