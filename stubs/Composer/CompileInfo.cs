// Part of the stand-in for the platform: the composer's compile information: a declaration is found by
// its name among the objects of the project; the interfaces that a function block implements come from
// the declarations of its application.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public class Decl : IDecl
    {
        private readonly int m_nProjectHandle;
        private readonly Guid m_objectGuid;

        /// <summary>A declaration whose place is looked up in the primary project when asked.</summary>
        public Decl(string stName, IDecl.DeclarationType type) : this(stName, type, -1, Guid.Empty)
        {
        }

        public Decl(string stName, IDecl.DeclarationType type, int nProjectHandle, Guid objectGuid)
        {
            Name = stName;
            DeclType = type;
            m_nProjectHandle = nProjectHandle;
            m_objectGuid = objectGuid;
        }

        public string Name { get; private set; }
        public IDecl.DeclarationType DeclType { get; private set; }

        /// <summary>The object of the name in the project (an empty guid where there is none).</summary>
        public IDeclPos Pos
        {
            get
            {
                if (m_nProjectHandle >= 0)
                    return new DeclPos(m_nProjectHandle, m_objectGuid);
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project == null)
                    return new DeclPos(-1, Guid.Empty);
                return new DeclPos(project.Handle, CompileInfo.FindObject(project.Handle, Name));
            }
        }

        public IList<IVar> Inputs { get { return Vars(v => v.GetFlag(VarFlag.INPUT)); } }
        public IList<IVar> Outputs { get { return Vars(v => v.GetFlag(VarFlag.OUTPUT)); } }
        public IList<IVar> InOuts { get { return Vars(v => v.GetFlag(VarFlag.IN_OUT)); } }
        public IList<IVar> Locals { get { return Vars(v => !v.GetFlag(VarFlag.INPUT) && !v.GetFlag(VarFlag.OUTPUT) && !v.GetFlag(VarFlag.IN_OUT)); } }

        /// <summary>The variables of the declaring object's signature that match; none where it has no signature.</summary>
        private IList<IVar> Vars(Func<IVariable, bool> pred)
        {
            IDeclPos pos = Pos;
            IPreCompileContext context;
            ISignature sig = pos.ObjectGuid == Guid.Empty ? null : SystemInstances.LanguageModelMgr.FindSignature(pos.ObjectGuid, out context);
            if (sig == null)
                return new List<IVar>();
            return sig.All.Where(pred).Select(v => (IVar)new Var(v.Name)).ToList();
        }

        private class Var : IVar
        {
            internal Var(string stName)
            {
                Name = stName;
            }

            public string Name { get; private set; }
        }

        public override bool Equals(object obj)
        {
            Decl other = obj as Decl;
            return other != null && string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase) && other.DeclType == DeclType;
        }

        public override int GetHashCode()
        {
            return Name.ToUpperInvariant().GetHashCode();
        }

        private class DeclPos : IDeclPos
        {
            internal DeclPos(int nProjectHandle, Guid objectGuid)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
            }

            public int ProjectHandle { get; private set; }
            public Guid ObjectGuid { get; private set; }
        }
    }

    public class CompileInfo : ICompileInfo
    {
        /// <summary>The declaration of the name if an object of the project has that name, else null.</summary>
        public IDecl FindDeclaration(int nProjectHandle, Guid objectGuid, string stName)
        {
            Guid found = FindObject(nProjectHandle, stName);
            return found == Guid.Empty ? null : new Decl(stName, IDecl.DeclarationType.D_Other, nProjectHandle, found);
        }

        /// <summary>Whether the function block, or one that it EXTENDS, IMPLEMENTS the interface or one
        /// that EXTENDS it (as the application's declarations say).</summary>
        public bool ImplementsInterface(IDecl fb, IDecl itf)
        {
            if (fb == null || itf == null || fb.Pos.ObjectGuid == Guid.Empty)
                return false;
            IPreCompileContext context;
            ISignature2 signature = SystemInstances.LanguageModelMgr.FindSignature(fb.Pos.ObjectGuid, out context) as ISignature2;
            return Implements(context, signature, itf.Name, new HashSet<ISignature>());
        }

        private static bool Implements(IPreCompileContext context, ISignature2 signature, string stInterface, HashSet<ISignature> seen)
        {
            if (signature == null || !seen.Add(signature))
                return false;
            foreach (IExpression expression in signature.InterfaceExpressions ?? new IExpression[0])
            {
                if (string.Equals(expression.ToString(), stInterface, StringComparison.OrdinalIgnoreCase)
                    || Implements(context, context.GetSignature(expression.ToString()) as ISignature2, stInterface, seen))
                    return true;
            }
            return signature.BaseExpression != null
                && (string.Equals(signature.BaseExpression.ToString(), stInterface, StringComparison.OrdinalIgnoreCase)
                    || Implements(context, context.GetSignature(signature.BaseExpression.ToString()) as ISignature2, stInterface, seen));
        }

        /// <summary>BOOL: TRUE/FALSE; the integer types: whole numbers (with type prefix or base);
        /// REAL/LREAL: numbers; STRING/WSTRING: quoted texts; other types: any text that is not empty.</summary>
        public bool IsValidLiteral(IDecl fb, string stLiteral, string stType)
        {
            string st = (stLiteral ?? "").Trim();
            string type = (stType ?? "").Trim().ToUpperInvariant();
            int nHash = st.IndexOf('#');
            string value = nHash >= 0 && !type.Contains("STRING") ? st.Substring(nHash + 1).Replace("_", "") : st;
            switch (type)
            {
                case "BOOL":
                    return string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase) || value == "0" || value == "1";
                case "SINT": case "INT": case "DINT": case "LINT": case "USINT": case "UINT": case "UDINT": case "ULINT":
                case "BYTE": case "WORD": case "DWORD": case "LWORD":
                    long l;
                    return long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)
                        || (nHash > 0 && value.Length > 0 && value.All(Uri.IsHexDigit));
                case "REAL": case "LREAL":
                    double d;
                    return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                case "STRING":
                    return st.Length >= 2 && st[0] == '\'' && st[st.Length - 1] == '\'';
                case "WSTRING":
                    return st.Length >= 2 && st[0] == '"' && st[st.Length - 1] == '"';
                default:
                    return st.Length > 0;
            }
        }

        internal static Guid FindObject(int nProjectHandle, string stName)
        {
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                if (string.Equals(stub.Name, stName, StringComparison.OrdinalIgnoreCase))
                    return guid;
            }
            return Guid.Empty;
        }
    }
}
