/*
 * Drives the table complex element call through its call types against an INT array of a logged-in
 * application, with every object the call asks for built from RealProxy instances. GeneratedTable
 * wires these together. An element description tree comes from Node. Visual element members are
 * answered by path. An object factory creates the cells, and a type node collector turns the
 * template's children into DeviceValue update assignments. An assignment tools object reads those
 * through online watches, and a message manager records errors and warnings. A test calls
 * Initialize with InitParams, then ElementCall with Initialization, InitializeVariables and
 * CycleUpdateCall; the cell values arrive in Cells, keyed by CRC id. RunScript sets device values
 * through the script engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElem.Table;
using PELTELOR.ElreVia.VisuGenerated;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 082: the table call ({5AD87B97}) that generated visualization code creates by its TypeGuid, over an INT
    /// array of the application logged in on the stand-in device. No part generates visualization code, so
    /// GeneratedTable below does what that code and its runtime do, through 047's interfaces: the table element with
    /// its configuration (one column whose cells show PLC_PRG.arr[INDEX], three rows), the cells, the
    /// collector of the column's assignments and the assignment tools that read the device.
    /// </summary>
    public class Part082_ComplexElementCalls : IDisposable
    {
        /// <summary>
        /// Component ids passed to ComponentManager.CreateInstance. The second is cast to
        /// IOnlineVarRefCreateArgumentsFactory.
        /// </summary>
        static readonly Guid TableComplexElementCall = new Guid("{5AD87B97-CED9-4624-B401-45034FFB7B86}");
        static readonly Guid OnlineVarRefCreateArgumentsFactory = new Guid("{1E9011EE-880F-4362-81A5-3A06F7AF69B4}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();
        /// <summary>
        /// Set only by the test that logs in. Dispose removes the gateway when there is one.
        /// </summary>
        IGateway _gateway;

        public void Dispose()
        {
            if (_gateway != null)
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            _p.Dispose();
        }

        /// <summary>An object of the interface whose calls the handler answers by name (default results else).</summary>
        class Fake : RealProxy
        {
            /// <summary>
            /// Gets the method name, with property getters as "get_Name", and the call's arguments.
            /// </summary>
            readonly Func<string, object[], object> _handler;

            Fake(Type type, Func<string, object[], object> handler) : base(type) { _handler = handler; }

            public static T Of<T>(Func<string, object[], object> handler)
            {
                // The transparent proxy implements T, and each call on it arrives in Invoke.
                return (T)new Fake(typeof(T), handler).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                // As a key of a dictionary the object is itself only.
                object result = call.MethodName == "Equals" ? args[0] != null && System.Runtime.Remoting.RemotingServices.IsTransparentProxy(args[0]) && System.Runtime.Remoting.RemotingServices.GetRealProxy(args[0]) == this
                    : call.MethodName == "GetHashCode" ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this)
                    : _handler(call.MethodName, args);
                Type returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                // A handler's null would not serve as a value-type result, so the type's default
                // is returned instead (false for bool, 0 for int). A void result keeps its null.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                // The argument array goes back as the out arguments, so a handler's writes to a[i]
                // fill out and ref parameters. The tools and the collector below rely on this.
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        /// <summary>Generated code's table element: its own values and its columns' objects.</summary>
        public interface ITableElement : IVisualElementIECGenericAccess, IDynamicArrayElementGetterProvider { }

        /// <summary>A node of the element's description tree.</summary>
        public interface INode : IStructuredTypeNode, IDynamicArrayNode, IBasicTypeNode { }

        static INode Node(string stName, object value, string stAttribute, params INode[] children)
        {
            // HasAttribute is true only for the one attribute name given. The cast to object lets
            // the ternary mix a bool with null.
            ITypeNodeAttributes attributes = Fake.Of<ITypeNodeAttributes>((m, a) => m == "HasAttribute" ? (object)((string)a[0] == stAttribute) : null);
            return Fake.Of<INode>((m, a) =>
            {
                switch (m)
                {
                    case "get_Name": return stName;
                    case "get_Value": return value;
                    case "get_ChildCount": return children.Length;
                    case "GetChild": return children[(int)a[0]];
                    case "get_Attributes": return attributes;
                    // The name's hash code widened to long. It is stable within one run, which is
                    // all the test needs.
                    case "get_CRCIdNumber": return (long)stName.GetHashCode();
                    default: return null;
                }
            });
        }

        /// <summary>What generated code and the visualization runtime give the table call.</summary>
        class GeneratedTable
        {
            /// <summary>
            /// One Hashtable per cell, in the order the factory created them.
            /// </summary>
            public readonly List<Hashtable> Cells = new List<Hashtable>();
            /// <summary>
            /// The first argument of every AddError and AddWarning call.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public readonly IComplexElementCallInitializeParameters InitParams;
            public readonly ITableElement Element;
            readonly Guid _application;

            public GeneratedTable(Guid application, string stCellExpression, short nRows, string stColorExpression = null)
            {
                _application = application;
                // The column: selected, three rows, its template's value from the array at the row's INDEX (and its color
                // from a second expression, where given).
                INode template = stColorExpression == null ? Node("Template", null, "ColumnTemplate", Node("dwValue", stCellExpression, null))
                    : Node("Template", null, "ColumnTemplate", Node("dwValue", stCellExpression, null), Node("dwColor", stColorExpression, null));
                // The attributes mark the Selected flag as an assignment destination, the row
                // count as RowCount, and the template as ColumnTemplate.
                INode column = Node("[0]", null, null, Node("Selected", true, "AssignDest"), Node("RowCount", nRows, "RowCount"), template);
                INode columns = Node("Columns", null, null, Node("Column", null, null, column), Node("iColumnCount", (short)1, null));
                // Values the element's members answer by path. The shorts and bools match the
                // members' types, and a path not listed gives null.
                Dictionary<string, object> members = new Dictionary<string, object>
                {
                    { "Columns", columns }, { "RowHeight", (short)20 }, { "m_StaticPosition.iHeight", (short)200 },
                    { "ShowColumnHeader", false }, { "FirstRowIndex", (short)0 }, { "Columns.Column.[0].UseTemplate", false },
                };
                IVisualElem visualElem = Fake.Of<IVisualElem8>((m, a) =>
                {
                    if (m == "GetVisualElemMember")
                        return Fake.Of<IVisualElemMember>((m2, a2) => m2 == "get_Value" && members.ContainsKey((string)a[0]) ? members[(string)a[0]] : null);
                    return m == "get_InstanceName" ? "Table" : null;
                });

                // The expression factory is the real component, initialized for the application.
                IOnlineVarRefCreateArgumentsFactory expressions = (IOnlineVarRefCreateArgumentsFactory)ComponentManager.Singleton.CreateInstance(OnlineVarRefCreateArgumentsFactory);
                expressions.Initialize(application);
                IAssignmentTools tools = Fake.Of<IAssignmentTools>((m, a) =>
                {
                    // GetAssignments(assignments): their values; GetAssignments(updateAssignments, ...): the device's.
                    Hashtable values = new Hashtable();
                    // The two GetAssignments overloads are told apart by argument count. With one
                    // argument, the result holds each assignment's own Value. With more, it holds
                    // DeviceValue.Read results, and the fourth argument is set to 0L. A null list
                    // gives an empty table.
                    foreach (IAssignment assignment in (IEnumerable)a[0] ?? new IAssignment[0])
                        values[assignment.Id] = a.Length > 1 ? ((DeviceValue)assignment).Read() : assignment.Value;
                    if (a.Length > 1)
                        a[3] = 0L;
                    return values;
                });
                IVisualizationData3 data = Fake.Of<IVisualizationData3>((m, a) =>
                {
                    switch (m)
                    {
                        case "GetOnlineVarRefCreateArgumentsFactory": return expressions;
                        case "GetVisualElem": return visualElem;
                        case "get_AssignmentTools": return tools;
                        default: return null;
                    }
                });
                IGeneratedVisualizationInstance instance = Fake.Of<IGeneratedVisualizationInstance>((m, a) => m == "get_VisualizationData" ? data : null);
                IGeneratedAssemblyObjectFactory objects = Fake.Of<IGeneratedAssemblyObjectFactory>((m, a) =>
                {
                    // Returns an array of the requested length. Only the type name
                    // "VisuFbElemSimple" fills it with cells, so three rows give three cells and
                    // any other name gets nulls.
                    object[] array = new object[(int)a[1]];
                    for (int i = 0; (string)a[0] == "VisuFbElemSimple" && i < array.Length; i++)
                        array[i] = Cell();
                    return array;
                });
                ITypeNodeCollector collector = Fake.Of<ITypeNodeCollector>((m, a) =>
                {
                    // Sets the third argument to no plain assignments and the fourth to one
                    // DeviceValue per child of the template. Each has the path
                    // "Columns.Column.[0].Template." plus the child's name and the child's value
                    // as its expression. A template with dwValue and dwColor gives two.
                    ITypeNode node = (ITypeNode)a[0];
                    a[2] = new IAssignment[0];
                    a[3] = Enumerable.Range(0, node.ChildCount).Select(i => node.GetChild(i))
                        .Select(child => (IUpdateAssignment)new DeviceValue(application, "Columns.Column.[0].Template." + child.Name, (string)((IBasicTypeNode)child).Value)).ToArray();
                    return null;
                });
                IVisuMessageManager messages = Fake.Of<IVisuMessageManager>((m, a) =>
                {
                    // Only errors and warnings are kept. Other calls return null.
                    if (m == "AddError" || m == "AddWarning")
                        Messages.Add((string)a[0]);
                    return null;
                });
                InitParams = Fake.Of<IComplexElementCallInitializeParameters>((m, a) =>
                {
                    switch (m)
                    {
                        case "get_OnlineApplication": return application;
                        case "get_VisualizationInstance": return instance;
                        case "get_AssemblyObjectFactory": return objects;
                        case "get_TypeNodeCollector": return collector;
                        case "get_VisualizationData": return data;
                        case "get_VisuMessageManager": return messages;
                        default: return null;
                    }
                });
                // GetDynamicArrayElementGeneric gives a setter provider whose every call returns
                // null or the default. Other calls on the element return null.
                Element = Fake.Of<ITableElement>((m, a) => m == "GetDynamicArrayElementGeneric" ? Fake.Of<IGenericSetterProvider>((m2, a2) => null) : null);
            }

            /// <summary>A cell of the column (generated VisuFbElemSimple): keeps the values it is given.</summary>
            IVisualElementIECGenericAccess Cell()
            {
                Hashtable cell = new Hashtable();
                Cells.Add(cell);
                return Fake.Of<IVisualElementIECGenericAccess>((m, a) =>
                {
                    // Merges each passed value into the cell under its key. The test reads them
                    // back by the CRC id of "dwValue".
                    if (m == "SetValuesGeneric")
                        foreach (DictionaryEntry entry in (Hashtable)a[0])
                            cell[entry.Key] = entry.Value;
                    return null;
                });
            }

            /// <summary>The call parameters of generated code: the call type and the start row.</summary>
            public static IGenericGetterProvider Call(ExtensionConfiguration callType)
            {
                // iCallType answers the call type as a short, and any other name answers 0. The
                // cast to object lets the ternary hold both shorts.
                return Fake.Of<IGenericGetterProvider>((m, a) => (string)a[0] == "iCallType" ? (short)callType : (object)(short)0);
            }
        }

        /// <summary>An update assignment of the column: the value of its expression on the device.</summary>
        class DeviceValue : IUpdateAssignment
        {
            readonly Guid _application;
            IOnlineVarRef _varRef;

            /// <summary>
            /// Value holds the expression text, not a device value. Read gives the value on the
            /// device.
            /// </summary>
            public DeviceValue(Guid application, string stCompletePath, string stExpression)
            {
                _application = application;
                CompletePath = stCompletePath;
                Value = stExpression;
            }

            public object Value { get; private set; }
            public long Id { get; set; }
            public string CompletePath { get; private set; }

            public IAssignment CreateCopy(object value)
            {
                // The copy keeps the path and the Id and takes the new value as its expression.
                // The second test finds row copies with arr[0] to arr[2].
                return new DeviceValue(_application, CompletePath, (string)value) { Id = Id };
            }

            public bool Suspended { get; private set; }

            /// <summary>
            /// The flag only records the last call. The second test reads it.
            /// </summary>
            public void ResumeMonitoring() { Suspended = false; }
            public void SuspendMonitoring() { Suspended = true; }

            public object Read()
            {
                // The watch is created on the first Read from the expression text and reused after
                // that.
                if (_varRef == null)
                    _varRef = ((IOnlineManager8)SystemInstances.OnlineMgr).CreateWatch(SystemInstances.LanguageModelMgr.GetVarReference(_application, (string)Value));
                _varRef.ResumeMonitoring();
                // Up to 100 pumps of at least 20 ms each while the watch is refreshing, preparing
                // or not yet monitored. After that, whatever value it holds is returned.
                for (int i = 0; i < 100 && (_varRef.State == VarRefState.Refreshing || _varRef.State == VarRefState.Preparing || _varRef.State == VarRefState.NotMonitoredYet); i++)
                    Pump();
                return _varRef.Value;
            }
        }

        /// <summary>Lets the online manager's monitoring run (it is driven by the message loop).</summary>
        static void Pump()
        {
            System.Windows.Forms.Application.DoEvents();
            // The sleep gives the device time to answer between pumps.
            Thread.Sleep(20);
        }

        static void RunScript(string stSource)
        {
            string stPath = Path.Combine(Path.GetTempPath(), "part082_" + Guid.NewGuid().ToString("N") + ".py");
            // The fixed prefix defines proj and app, the online application of the first object
            // named Application, for the script lines that follow.
            File.WriteAllText(stPath, "proj = projects.primary\napp = online.create_online_application(proj.find('Application', True)[0])\n" + stSource);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ExecuteFile(stPath);
            // The temporary script is deleted after it has run.
            File.Delete(stPath);
        }

        [Fact]
        public void TableOverAnIntArrayShowsThreeRowsAndFollowsAChange()
        {
            _p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tarr : ARRAY[0..2] OF INT;\nEND_VAR\n");
            _gateway = Part061_Breakpoints.Login(_p);
            // Prepared values are written in one step, so the array holds 11, 22 and 33 before the
            // table is built.
            RunScript("app.set_prepared_value('PLC_PRG.arr[0]', '11')\napp.set_prepared_value('PLC_PRG.arr[1]', '22')\n" +
                "app.set_prepared_value('PLC_PRG.arr[2]', '33')\napp.write_prepared_values()\n");

            GeneratedTable generated = new GeneratedTable(_p.Application, "PLC_PRG.arr[INDEX]", 3);
            IComplexElementCall call = (IComplexElementCall)ComponentManager.Singleton.CreateInstance(TableComplexElementCall);
            ((IComplexElementCallInitialized)call).Initialize(generated.InitParams);
            // The call types go in this order, and each call is expected to return true.
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.Initialization_Event), null));
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.InitializeVariables_Event), null));
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.CycleUpdateCall_Event), null));

            // The same CRC id that the table uses as the key for dwValue in the values it hands
            // each cell.
            long lId = new TableComplexElementDelegate().CalculateCRCId("dwValue");
            // The INT values arrive as shorts, one per row, in cell order.
            Assert.Equal(new object[] { (short)11, (short)22, (short)33 }, generated.Cells.Select(c => c[lId]).ToArray());

            RunScript("app.set_prepared_value('PLC_PRG.arr[1]', '99')\napp.write_prepared_values()\n");
            // 25 pumps of at least 20 ms each let monitoring pick up the new 99 before the next
            // cycle call.
            for (int i = 0; i < 25; i++)
                Pump();
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.CycleUpdateCall_Event), null));
            Assert.Equal(new object[] { (short)11, (short)99, (short)33 }, generated.Cells.Select(c => c[lId]).ToArray());
            // The whole run added no error or warning.
            Assert.Empty(generated.Messages);
        }

        /// <summary>InitializeVariables again (the table scrolled): the row copies of the rows left are suspended, an
        /// expression without INDEX, which every row shares, is still monitored.</summary>
        [Fact]
        public void AnotherStartRowSuspendsTheRowCopiesLeftButNotTheSharedExpression()
        {
            // The color expression has no INDEX, so every row shares it.
            GeneratedTable generated = new GeneratedTable(_p.Application, "PLC_PRG.arr[INDEX]", 3, "PLC_PRG.color");
            IComplexElementCall call = (IComplexElementCall)ComponentManager.Singleton.CreateInstance(TableComplexElementCall);
            ((IComplexElementCallInitialized)call).Initialize(generated.InitParams);
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.Initialization_Event), null));
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.InitializeVariables_Event), null));
            // Reads the call's private map through reflection. Its values are arrays of the update
            // assignments adjusted per row.
            IDictionary rows = (IDictionary)call.GetType().GetField("_adjustedUpdateAssignments", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(call);
            DeviceValue[] first = rows.Values.Cast<IUpdateAssignment[]>().SelectMany(a => a).Cast<DeviceValue>().ToArray();

            // A second InitializeVariables, as when the start row changes.
            Assert.True(call.ElementCall(generated.Element, null, GeneratedTable.Call(ExtensionConfiguration.InitializeVariables_Event), null));
            // Every row copy of arr[INDEX] from the first pass is suspended.
            Assert.Equal(new[] { "PLC_PRG.arr[0]", "PLC_PRG.arr[1]", "PLC_PRG.arr[2]" }, first.Where(v => v.Suspended).Select(v => (string)v.Value).OrderBy(v => v));
            // The color's assignments stay monitored. Distinct collapses the rows' copies of that
            // shared expression into one.
            Assert.Equal(new[] { "PLC_PRG.color" }, first.Where(v => !v.Suspended).Select(v => (string)v.Value).Distinct());
        }

        [Fact]
        public void ACallTypeTheTableDoesNotKnowIsWarnedAndFails()
        {
            GeneratedTable generated = new GeneratedTable(_p.Application, "PLC_PRG.arr[INDEX]", 3);
            IComplexElementCall call = (IComplexElementCall)ComponentManager.Singleton.CreateInstance(TableComplexElementCall);
            ((IComplexElementCallInitialized)call).Initialize(generated.InitParams);

            // 42 is not a known call type, so the call returns false.
            Assert.False(call.ElementCall(generated.Element, null, GeneratedTable.Call((ExtensionConfiguration)42), null));
            // Exactly one message is recorded, and it quotes the number and the member it came
            // from.
            Assert.Equal("Unknown call type '42' in 'iCallType' of the complex element delegate", Assert.Single(generated.Messages));
        }
    }
}
