using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Represents a parameter instance
    /// </summary>
    public class ParamInst
    {
        private int m_nProj;
        private Guid m_gdDev;
        private IDataElement4[] m_elems;
        private uint m_uiModuleType;
        private uint m_uiInstance;

        public ParamInst(int nProj, Guid gdDev, IEnumerable<IDataElement4> elems, uint uiModuleType, uint uiInstance)
        {
            // A project handle of -1 or an empty device id is not a valid owner.
            Debug.Assert(nProj != -1 && gdDev != Guid.Empty);
            m_nProj = nProj;
            m_gdDev = gdDev;
            m_elems = Fun.ToArr(elems);
            m_uiModuleType = uiModuleType;
            m_uiInstance = uiInstance;
            // Invariant: the first element is always the parameter and the last is the element
            // actually referenced.
            Debug.Assert(m_elems.Length != 0 && m_elems[0] is IParameter);
        }

        /// <summary>
        /// The project handle
        /// </summary>
        public int ProjectHandle
        {
            get { return m_nProj; }
        }

        /// <summary>
        /// The device id
        /// </summary>
        public Guid DeviceGuid
        {
            get { return m_gdDev; }
        }

        /// <summary>
        /// The parameter object
        /// </summary>
        public IParameter Parameter
        {
            get { return (IParameter)m_elems[0]; }
        }

        /// <summary>
        /// The physicially referenced element within the parameter object
        /// </summary>
        public IDataElement4 Element
        {
            get { return m_elems[m_elems.Length - 1]; }
        }

        /// <summary>
        /// The module type (only for devices being part of an ProtocolDevice/ModuleDevice-fieldbus)
        /// </summary>
        public uint ModuleType
        {
            get { return m_uiModuleType; }
        }

        /// <summary>
        /// The module instance (only for devices being part of an ProtocolDevice/ModuleDevice-fieldbus)
        /// </summary>
        public uint Instance
        {
            get { return m_uiInstance; }
        }

        /// <summary>
        /// A linear list of all elements, starting with the base 
        /// </summary>
        public IDataElement4[] Elements
        {
            // Returns the internal array itself, so changes by the caller affect this instance.
            get { return m_elems; }
        }
    }

    /// <summary>
    /// Static methods for parameter handling.
    /// </summary>
    public static class PH
    {
        /// <summary>
        /// Returns whether the parameter identified by the parameter address exists
        /// </summary>
        /// <param name="stParam">The parameter address</param>
        /// <returns>Whether the specified parameter exists</returns>
        public static bool IsParamLoc(string stParam)
        {
            // Only checks that the string parses as a parameter address. The parameter is not
            // looked up here (see ParameterExists).
            return ParamLoc.Parse(stParam) != null;
        }

        /// <summary>
        /// Finds a parameter and element reference by parameter address
        /// </summary>
        /// <param name="pr">The parameter address</param>
        /// <returns>Information about the found parameter (including element reference), or null if failed</returns>
        public static ParamInst FindParameter(ParamLoc pr)
        {
            Debug.Assert(pr != null);
            // Without a primary project no parameter can be resolved.
            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
            if (prj == null)
                return null;
            IObjectManager om = SystemInstances.ObjectMgr;
            int nProj = prj.Handle;
            // Exactly one object must match the device path. No match or several matches both give
            // null.
            Guid[] gdDev = om.GetAllObjects(nProj, Fun.ToArr(pr.DevicePath.Components));
            if (gdDev.Length != 1)
                return null;
            IMetaObjectStub metaStub = om.GetMetaObjectStub(nProj, gdDev[0]);
            // The stub type is checked before loading the object, so the cast below cannot fail
            // for non-device objects.
            if (!typeof(IDeviceObject).IsAssignableFrom(metaStub.ObjectType))
                return null;
            IDeviceObject device = (IDeviceObject)om.GetObjectToRead(nProj, gdDev[0]).Object;

            IParameterSet pset = null;
            IIoProvider iop = null;
            // Without a connector id the device's own parameters are used. With one, the host
            // parameter set of the connector with that id is used.
            if (!pr.ConnectorId.HasValue)
            {
                pset = device.DeviceParameterSet;
                iop = device as IIoProvider;
            }
            else
            {
                Predicate<IConnector> chkconid = con_ => con_.ConnectorId == pr.ConnectorId.Value;
                IConnector co = Fun.Find(chkconid, Fun.Cast<IConnector>(device.Connectors));
                if (co == null)
                    return null;
                pset = co.HostParameterSet;
                iop = co as IIoProvider;
            }
            // An IIoProvider is required as well, because the module address below comes from it.
            if (pset == null || iop == null)
                return null;
            if (!pset.Contains(pr.ParameterId))
                return null;
            IParameter pm = pset.GetParameter(pr.ParameterId);
            List<IDataElement4> liElems = new List<IDataElement4>();
            liElems.Add((IDataElement4)pm);
            // Descends one sub-element per path component, each under the previous one. With an
            // empty sub-element path the list holds only the parameter, and Element equals
            // Parameter.
            foreach (string stElemId in pr.SubElemPath.Components)
            {
                IDataElement4 de = liElems[liElems.Count - 1];
                if (!de.HasSubElements || !de.SubElements.Contains(stElemId))
                    return null;
                liElems.Add((IDataElement4)de[stElemId]);
            }
            uint uiModType, uiInstance;
            // The module type and instance come from the device or connector chosen above.
            iop.GetModuleAddress(out uiModType, out uiInstance);
            return new ParamInst(nProj, gdDev[0], liElems, uiModType, uiInstance);
        }

        /// <summary>
        /// Utility method to determine if a parameter exists by parameter address
        /// </summary>
        /// <param name="stParamLoc">The parameter address</param>
        /// <returns>Whether the specified parameter exists</returns>
        public static bool ParameterExists(string stParamLoc)
        {
            ParamLoc pr = ParamLoc.Parse(stParamLoc);
            return pr != null && FindParameter(pr) != null;
        }

        /// <summary>
        /// Return the visible parameter name for the specified parameter address</summary>
        /// <param name="stParamLoc">The parameter address</param>
        /// <param name="bParamString">Whether to append ' (parameter)' to the result if this is an actual parameter</param>
        /// <param name="bHideInstancePath">Whether to not display the instance path (the result will not display which device instance it belongs to)</param>
        /// <returns>A name that can be displayed to the user</returns>
        public static string VisibleName(string stParamLoc, bool bParamString, bool bHideInstancePath)
        {
            ParamLoc pr = ParamLoc.Parse(stParamLoc);
            if (pr == null)
            {
                // An unparsable address yields an empty string rather than null.
                return string.Empty;
            }
            return VisibleName(pr, bParamString, bHideInstancePath);
        }

        /// <summary>
        /// Return the visible parameter name for the specified parameter address</summary>
        /// <param name="pr">The parameter address</param>
        /// <param name="bParamString">Whether to append ' (parameter)' to the result if this is an actual parameter</param>
        /// <param name="bHideInstancePath">Whether to not display the instance path (the result will not display which device instance it belongs to)</param>
        /// <returns>A name that can be displayed to the user</returns>
        public static string VisibleName(ParamLoc pr, bool bParamString, bool bHideInstancePath)
        {
            Debug.Assert(pr != null);
            ParamInst pmin = FindParameter(pr);
            if (pmin != null)
            {
                return VisibleName(pmin, bParamString, bHideInstancePath);
            }
            // If the parameter cannot be resolved, the name stored in the address is used, so a
            // missing parameter still gets a readable name.
            return VisibleParamName(pr.DevicePath, pr.VisibleParamName, bParamString, bHideInstancePath);
        }

        /// <summary>
        /// Return the visible parameter name for the specified parameter address</summary>
        /// <param name="pi">The parameter instance</param>
        /// <param name="bParamString">Whether to append ' (parameter)' to the result if this is an actual parameter</param>
        /// <param name="bHideInstancePath">Whether to not display the instance path (the result will not display which device instance it belongs to)</param>
        /// <returns>A name that can be displayed to the user</returns>
        public static string VisibleName(ParamInst pi, bool bParamString, bool bHideInstancePath)
        {
            Debug.Assert(pi != null);
            IObjectManager om = SystemInstances.ObjectMgr;
            DPath dpDev = new DPath(om.GetDottedFullName(pi.ProjectHandle, pi.DeviceGuid));
            DPath dpElems = new DPath();
            foreach (IDataElement4 elem in pi.Elements)
            {
                // Builds the element part from visible names, starting with the parameter. For
                // example, parameter "Drive" with sub-element "Speed" gives "Drive.Speed".
                dpElems += elem.VisibleName;
            }
            return VisibleParamName(dpDev, dpElems.ToString(), bParamString, bHideInstancePath);
        }

        /// <summary>
        /// Return the visible parameter name
        /// </summary>
        /// <param name="devPath">The device path</param>
        /// <param name="stVisibleParamName">The visibile parameter part (no instance path)</param>
        /// <param name="bParamString">Whether to append ' (parameter)' to the result</param>
        /// <param name="bHideInstancePath">Whether to not display the instance path (the result will not display which device instance it belongs to)</param>
        /// <returns>A name that can be displayed to the user</returns>
        /// <remarks>Return the visible parameter name</remarks>
        public static string VisibleParamName(DPath devPath, string stVisibleParamName, bool bParamString, bool bHideInstancePath)
        {
            // The device path is shortened with DPath.SubPath(devPath, 1) before the parameter
            // part is appended. The result is used only when the instance path is shown.
            DPath dp = DPath.SubPath(devPath, 1) + stVisibleParamName;
            // With the instance path hidden, parameters of different devices with the same element
            // path display identically.
            string st = (bHideInstancePath) ? stVisibleParamName : dp.ToString();
            if (bParamString)
                return String.Format("{0} ({1})", st, Strings.Parameter);
            else
                return st;
        }

        /// <summary>
        /// Returns a user understandable variable name only if it's a valid parameter address, otherwise a clean version of the variable expression.<br/>
        /// The name can contain dot path information.
        /// </summary>
        public static string DisplayName(string stVarname, bool bHideInstancePath)
        {
            // Parameter addresses are tried first. Any other string is treated as a variable
            // expression.
            ParamLoc pr = ParamLoc.Parse(stVarname);
            if (pr == null)
            {
                return VisibleVarName(stVarname, bHideInstancePath);
            }
            // Parameters always get the parameter suffix here, so they can be told apart from
            // variables.
            return VisibleName(pr, true, bHideInstancePath);
        }

        /// <summary>
        /// Returns a user understandable variable name only if it's a valid parameter address, otherwise a clean version of the variable expression
        /// </summary>
        /// <param name="stVarname">The variable expression</param>
        /// <returns>The visible name of the expression</returns>
        public static string DisplayName(string stVarname)
        {
            return DisplayName(stVarname, false);
        }

        /// <summary>
        /// Base for the display wrappers. It forwards everything to the wrapped expression, reports
        /// itself as no statement and exposes no breakpoint or code generator attributes.
        /// </summary>
        private class DummyExpression
        {
            private IExpression2 m_expBase;

            public DummyExpression(IExpression2 expBase)
            {
                m_expBase = expBase;
            }

            #region IExpression2 Members

            public ILiteralValue Literal(IPrecompileScope scope)
            {
                return m_expBase.Literal(scope);
            }
            #endregion

            #region IExpression Members

            public ICompiledType Type
            {
                get { return m_expBase.Type; }
            }

            public int ScratchOffset
            {
                get { return m_expBase.ScratchOffset; }
            }

            public IExpression Condition
            {
                get { return m_expBase.Condition; }
            }

            public bool IsStatement
            {
                get { return false; }
            }

            public bool IsLiteral
            {
                get { return m_expBase.IsLiteral; }
            }

            public ILiteralValue Literal(IScope scope)
            {
                return m_expBase.Literal(scope);
            }

            public IDataLocation DataLocation(IScope scope)
            {
                return m_expBase.DataLocation(scope);
            }
            #endregion

            #region IExprement Members

            public ISourcePosition Position
            {
                get { return m_expBase.Position; }
            }

            public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
            {
                return null;
            }

            public IBreakpoint Breakpoint
            {
                get { return null; }
            }

            public ICodeGeneratorAttributes CGAttributes
            {
                get { return null; }
                set { }
            }

            public void AddError(string stError)
            {
                m_expBase.AddError(stError);
            }

            public void AddWarning(string stWarning)
            {
                m_expBase.AddWarning(stWarning);
            }
            #endregion
        }
        /// <summary>
        /// Display wrapper for an index access whose variable and indices were shortened.
        /// </summary>
        private class IndexAccessExpression : DummyExpression, IIndexAccessExpression, IExpression2
        {
            private IExpression m_expVar;
            private IExpression[] m_accesses;

            public IndexAccessExpression(IExpression expVar, IExpression[] accesses, IExpression2 expBase) : base(expBase)
            {
                Debug.Assert(expVar != null && accesses != null && accesses.Length != 0);
                m_expVar = expVar;
                m_accesses = accesses;
            }

            #region IIndexAccessExpression Members

            public IExpression Var
            {
                get { return m_expVar; }
            }

            public IExpression[] Accesses
            {
                get { return m_accesses; }
            }
            #endregion

            #region IExpression2 Members

            public void AcceptVisitor(IExprVisitor visitor)
            {
                visitor.visit(this);
            }
            #endregion

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(m_expVar.ToString());
                sb.Append("[");
                // Joins the indices with ", ", e.g. "arr[i, j]". Foldl1 needs at least one access,
                // which the constructor asserts.
                sb.Append(Fun.Foldl1<string>(Fun.Map<IExpression, string>(exp => exp.ToString(), "", m_accesses), (st1, st2) => st1 + ", " + st2));
                sb.Append("]");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Display wrapper for a dereference of a shortened base, printed as "p^".
        /// </summary>
        private class DeRefAccessExpression : DummyExpression, IDeRefAccessExpression, IExpression2
        {
            private IExpression m_expBase;

            public DeRefAccessExpression(IExpression expBase, IExpression2 exp)
                : base(exp)
            {
                m_expBase = expBase;
            }

            #region IDeRefAccessExpression Members

            public IExpression Base
            {
                get { return m_expBase; }
            }

            #endregion
            #region IExpression2 Members

            public void AcceptVisitor(IExprVisitor visitor)
            {
                visitor.visit(this);
            }
            #endregion

            public override string ToString()
            {
                return m_expBase.ToString() + "^";
            }
        }

        /// <summary>
        /// Display wrapper for a bit access. The bit number is kept as text so ToString reproduces
        /// it unchanged.
        /// </summary>
        private class BitAccessExpression : DummyExpression, IBitAccess, IExpression2
        {
            private IExpression m_expBase;
            private string m_stBitNr;

            public BitAccessExpression(IExpression expBase, string stBitNr, IExpression2 exp) : base(exp)
            {
                m_expBase = expBase;
                m_stBitNr = stBitNr;
            }

            #region IBitAccess Members

            public IExpression Base
            {
                get { return m_expBase; }
            }

            public byte BitNr
            {
                get
                {
                    byte y;
                    // A bit number that is not a valid byte yields 0.
                    if (!byte.TryParse(m_stBitNr, out y))
                        return 0;
                    return y;
                }
            }

            #endregion
            #region IExpression2 Members

            public void AcceptVisitor(IExprVisitor visitor)
            {
            }
            #endregion

            public override string ToString()
            {
                return m_expBase.ToString() + "." + m_stBitNr;
            }
        }

        /// <summary>
        /// Display wrapper for a binary arithmetic expression with shortened operands.
        /// </summary>
        private class OperatorExpression : DummyExpression, IOperatorExpression, IExpression2
        {
            private IExpression[] m_operands;
            private Operator m_code;

            public OperatorExpression(IExpression[] operands, Operator code, IExpression2 expBase) : base(expBase)
            {
                Debug.Assert(IsSupported(operands, code));
                m_operands = operands;
                m_code = code;
            }

			#region IOperatorExpression Members

			public Operator Code
            {
                get { return m_code; }
            }

            public IExpression[] Operands
            {
                get { return m_operands; }
            }
            #endregion
            #region IExpression2 Members

            public void AcceptVisitor(IExprVisitor visitor)
            {
                visitor.visit(this);
            }
            #endregion

            public override string ToString()
            {
                // Joins the operands with the operator, e.g. "a + b" or "x MOD 4".
                return Fun.Foldl1(Fun.Map<IExpression, string>(exp => exp.ToString(), "", m_operands), (st1, st2) => st1 + " " + GetOpString(m_code) + " " + st2);
            }

            private static string GetOpString(Operator code)
            {
                switch (code)
                {
                    case Operator.Plus:
                        return "+";
                    case Operator.Minus:
                        return "-";
                    case Operator.Modulo:
                        return "MOD";
                    case Operator.Multiply:
                        return "*";
                    case Operator.Divide:
                        return "/";
                }
                // Operators without an explicit symbol are shown by their enum name.
                return code.ToString();
            }

            public static bool IsSupported(IExpression exp)
            {
                IOperatorExpression oex = exp as IOperatorExpression;
                return oex != null && IsSupported(oex.Operands, oex.Code);
            }

            public static bool IsSupported(IExpression[] operands, Operator code)
            {
                // Only binary +, -, MOD, * and / are rebuilt. Other operator expressions are left
                // untouched by LastComponent.
                return operands != null
                       && operands.Length == 2
                       && (code == Operator.Plus || code == Operator.Minus || code == Operator.Modulo || code == Operator.Multiply || code == Operator.Divide);
            }
        }

        /// <summary>
        /// Returns a user understandable variable name only if it's a valid parameter address, otherwise a clean version of the variable expression
        /// </summary>
        /// <param name="stVarname">The variable expression</param>
        /// <returns>The visible name of the expression</returns>
        private static string VisibleVarName(string stVarname, bool bHideInstancePath)
        {
            // Only shortens when hiding is requested. If the expression does not parse, the
            // original text is shown.
            if (bHideInstancePath && !String.IsNullOrEmpty(stVarname))
            {
                IExpression exp = Helper.ParseExpression(stVarname);
                if (exp == null)
                {
                    return stVarname;
                }
                return LastComponent(exp).ToString();
            }
            return stVarname;
        }

        /// <summary>
        /// Strips the qualifying prefixes from an expression for display and keeps its shape. For
        /// example "prog.arr[prog.i]" becomes "arr[i]", and "a.b.3" becomes "b.3". The result is a
        /// display-only wrapper and is not meant to be compiled.
        /// </summary>
        private static IExpression LastComponent(IExpression exp)
        {
            if (exp is IIndexAccessExpression)
            {
                IIndexAccessExpression iae = (IIndexAccessExpression)exp;
                // The indices are shortened as well as the indexed variable.
                return new IndexAccessExpression(
                    LastComponent(iae.Var),
                    Fun.ToArr(Fun.Map<IExpression, IExpression>(LastComponent, exp, iae.Accesses)),
                    (IExpression2)iae);
            }
            else if (exp is ICompoAccessExpression)
            {
                ICompoAccessExpression cae = (ICompoAccessExpression)exp;
                // A literal right side is a bit number, not a member. It is kept together with its
                // shortened left side.
                if (cae.Right.IsLiteral)
                {
                    return new BitAccessExpression(LastComponent(cae.Left), cae.Right.ToString(), (IExpression2)cae);
                }
                // A non-literal right side is the member name, so the whole left side (the
                // instance path) is dropped.
                return cae.Right;
            }
            else if (exp is IDeRefAccessExpression)
            {
                IDeRefAccessExpression dae = (IDeRefAccessExpression)exp;
                return new DeRefAccessExpression(LastComponent(dae.Base), (IExpression2)dae);
            }
            else if (exp is IGlobalScopeExpression)
            {
                IGlobalScopeExpression gae = (IGlobalScopeExpression)exp;
                // The global scope prefix is dropped and only its base is shortened.
                return LastComponent(gae.Base);
            }
            else if (exp is IBitAccess)
            {
                IBitAccess ba = (IBitAccess)exp;
                // The invariant culture keeps the bit number free of culture-specific formatting.
                return new BitAccessExpression(LastComponent(ba.Base), ba.BitNr.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), ba);
            }
            else if (OperatorExpression.IsSupported(exp))
            {
                IOperatorExpression oex = exp as IOperatorExpression;
                return new OperatorExpression(
                    Fun.ToArr(Fun.Map<IExpression, IExpression>(LastComponent, exp, oex.Operands)),
                    oex.Code,
                    (IExpression2)oex);
            }
            else if (exp is ICastExpression)
            {
                // Casts are removed entirely, so the displayed name shows only the shortened
                // operand.
                ICastExpression cae = (ICastExpression)exp;
                return LastComponent(cae.Base);
            }
            // Identifiers, literals and unsupported operators are returned unchanged.
            return exp;
        }

        /// <summary>
        /// Determines the correct name to be displayed to the user for the specified TraceSignal
        /// </summary>
        /// <param name="tv">The trace signal</param>
        /// <param name="bHideInstancePath">Whether to not display the instance path (the result will not display which device instance it belongs to)</param>
        /// <returns>The name to be displayed to the user for the specified TraceSignal</returns>
        public static string DisplayName(TraceSignal tv, bool bHideInstancePath)
        {
            return DisplayName(tv.VariableName, bHideInstancePath);
        }

        /// <summary>
        /// Determines the correct name to be displayed to the user for the specified TraceSignal
        /// </summary>
        /// <param name="tv">The trace signal</param>
        /// <returns>The name to be displayed to the user for the specified TraceSignal</returns>
        public static string DisplayName(TraceSignal tv)
        {
            return DisplayName(tv, false);
        }

        private static bool StrEqI(string st1, string st2)
        {
            // Display path components match regardless of case, using culture-independent rules.
            return string.Equals(st1, st2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Tries to determine the parmLoc by the visible name given by DisplayPath.
        /// </summary>
        public static ParamLoc FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath)
        {
            // Walks the parameter input assistant tree level by level. Each display path component
            // must match a child name of the previous match, compared case-insensitively.
            IInputAssistantCategory cat = ConfH.CreateParamInputCategory();
            IInputAssistantItem[] iaArr = cat.GetItems(true, nProj, gdApp);

            DPath displayPath = new DPath(stDisplayPath);
            int iCmpCur = 0;
            IInputAssistantItem ia = null;
            while (iCmpCur != displayPath.NumComponents && iaArr != null)
            {
                ia = Fun.Find(it => StrEqI(it.Name, displayPath[iCmpCur]), iaArr);
                if (ia != null)
                    iaArr = ia.GetItems();
                // A missing match, or a match with no children, ends the walk. ia keeps the last
                // match so a leaf reached on the final component still counts.
                if (ia == null || (iaArr != null && iaArr.Length == 0))
                    iaArr = null;
                iCmpCur++;
            }
            // Succeeds only if every component was consumed and the final item is a selectable
            // parameter item. A path that stops early or runs past a leaf gives null.
            if (ia != null && ia is IParameterInputAssistantItem && ia.Selectable && iCmpCur == displayPath.NumComponents)
            {
                return ParamLoc.Parse(ia.QualifiedName);
            }
            else
                return null;
        }
    }
}
