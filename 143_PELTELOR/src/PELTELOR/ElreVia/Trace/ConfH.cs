/*
 * Static helpers for a trace configuration UI. They size the sample buffer from the task cycle
 * time and refresh duration, build input-assistant categories and a single-line IEC editor with
 * IntelliSense, convert IEC literals, pick curve colors, check trace variables, and resolve task
 * names and cycle times. Task lookup walks the object tree: the trace object's parent is treated
 * as the application whose task-config children supply tasks, and the nearest device ancestor's
 * target settings may add system tasks. Editors and assistants are created through the component
 * manager by type GUID. The two IEC converters are created once, when the class initializes, and
 * every call shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    static class ConfH
    {
        /// <summary>
        /// Created once with fixed options and shared by every ConvertToIEC call.
        /// </summary>
        private static readonly IConverterToIEC s_converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Normal);
        /// <summary>
        /// Shared by ConvertFromIEC and ParseTime, so both parse literals with the same converter
        /// instance.
        /// </summary>
        private static readonly IConverterFromIEC s_converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        public static readonly Guid GUID_CATEGORY_VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
        private static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
        public static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
        public static readonly Guid GUID_PARAMETERCATEGRORY = new Guid("{4E3D7936-AB2B-4cfc-ACFB-45F33F350485}");

        /// <summary>
        /// GetUniqueColor searches these 21 entries in order. The first entry, Blue, is also what
        /// it returns when every entry is already in use.
        /// </summary>
        private static Color[] s_colorTable = new Color[] { Color.Blue, Color.Green, Color.Brown, Color.Gray, Color.SkyBlue, Color.Tomato, Color.Yellow, Color.LawnGreen, Color.Cyan, Color.Gold, Color.Violet, Color.Olive, Color.CadetBlue, Color.Fuchsia, Color.Orange, Color.Lime, Color.DarkKhaki, Color.DeepSkyBlue, Color.MediumSpringGreen, Color.HotPink, Color.LightCoral };

        /// <summary>
        /// This set contains ANY, so passing it as typeClasses to CreateVarInputCategory makes the
        /// variable callback accept pointer-typed variables.
        /// </summary>
        public static readonly TypeClass[] PrimitiveTypeClasses = {
            TypeClass.BOOL,
            TypeClass.BIT,
            TypeClass.BYTE,
            TypeClass.WORD,
            TypeClass.DWORD,
            TypeClass.LWORD,
            TypeClass.SINT,
            TypeClass.INT,
            TypeClass.DINT,
            TypeClass.LINT,
            TypeClass.USINT,
            TypeClass.UINT,
            TypeClass.UDINT,
            TypeClass.ULINT,
            TypeClass.REAL,
            TypeClass.LREAL,
            TypeClass.TIME,
            TypeClass.DATE,
            TypeClass.DATE_AND_TIME,
            TypeClass.TIME_OF_DAY,
            TypeClass.ANY,
            TypeClass.ANY_BIT,
            TypeClass.ANY_NUM,
            TypeClass.ANY_INT,
            TypeClass.LTIME
        };
        /// <summary>
        /// Integer and bit-string classes only; there is no BOOL, BIT, floating-point or time
        /// class. Because ANY is absent, pointer variables are filtered out when this set is used
        /// for a category.
        /// </summary>
        public static readonly TypeClass[] IntegralTypeClasses = {
            TypeClass.BYTE,
            TypeClass.WORD,
            TypeClass.DWORD,
            TypeClass.LWORD,
            TypeClass.SINT,
            TypeClass.INT,
            TypeClass.DINT,
            TypeClass.LINT,
            TypeClass.USINT,
            TypeClass.UINT,
            TypeClass.UDINT,
            TypeClass.ULINT
        };

        /// <summary>
        /// Recommended sample count. ui1 holds enough samples to span four refresh durations.
        /// Without the trace manager, ui2 caps the count so that samples times variable size stays
        /// within 32767 bytes, with the size floored at 4. The result is never below 10. Example:
        /// cycle 1000 µs, every 1st cycle, refresh 500000 µs gives ui1 = 2001. A maximum size of 8
        /// gives ui2 = 4095, so the result is 2001; a size of 32 gives ui2 = 1023, so the result is
        /// 1023.
        /// </summary>
        public static uint RecRTSBufferSize(ulong ulTaskCycleTimeMicros, uint uiEveryNth, ulong ulRefreshDurationMicros, uint uiMaxVarSize, bool bTraceManager)
        {
            uint ui1 = MinBufferSize(ulTaskCycleTimeMicros, uiEveryNth, (ulong)4 * ulRefreshDurationMicros);
            uint ui2 = (bTraceManager) ? uint.MaxValue : ((uint)((long)32767 / System.Math.Max(4, uiMaxVarSize)));
            return System.Math.Max(10u, System.Math.Min(ui1, ui2));
        }
        /// <summary>
        /// Samples needed so the first and last sample are at least ulDurationMicros apart. Samples
        /// lie uiEveryNth * cycle apart, and n samples span n-1 gaps, hence the +1. Example:
        /// duration 10000, every 2nd, cycle 1000 gives ceil(10000/2000)+1 = 6.
        /// BufferDurationMicros(6, 2, 1000) returns 10000 again.
        /// </summary>
        public static uint MinBufferSize(ulong ulTaskCycleTimeMicros, uint uiEveryNth, ulong ulDurationMicros)
        {
            // The assertion only acts in debug builds. In release, a zero argument makes the
            // divisor 0, the quotient becomes infinity, and the range check below throws
            // ArgumentException.
            Debug.Assert(uiEveryNth != 0 && ulTaskCycleTimeMicros != 0);
            // A zero duration needs no samples, so this returns 0 before any division.
            if (ulDurationMicros == 0)
                return 0;
            double d1 = (double)uiEveryNth;
            double d2 = (double)ulTaskCycleTimeMicros;
            double d3 = System.Math.Ceiling((double)ulDurationMicros / (d1 * d2)) + 1;
            // Results above uint.MaxValue cannot be represented, so they are rejected instead of
            // being cast.
            if (d3 > (double)uint.MaxValue)
                throw new System.ArgumentException("MinBufferSize");
            return (uint)d3;
        }
        /// <summary>
        /// Time from the first to the last of uiSamples samples, that is (n-1) gaps of uiEveryNth *
        /// cycle each. Example: 3 samples, every 1st, cycle 500 gives 1000 µs.
        /// </summary>
        public static double BufferDurationMicros(uint uiSamples, uint uiEveryNth, ulong ulTaskCycleTimeMicros)
        {
            Debug.Assert(uiEveryNth != 0 && ulTaskCycleTimeMicros != 0);
            // Without this check, uiSamples - 1 would wrap around to uint.MaxValue when there are
            // zero samples.
            if (uiSamples == 0)
                return 0.0;
            return (double)(uiSamples - 1) * (double)uiEveryNth * ulTaskCycleTimeMicros;
        }

        /// <summary>
        /// Creates a component by its type GUID and casts it. A non-null instance that does not
        /// implement T throws InvalidCastException.
        /// </summary>
        public static T CreateInst<T>(Guid gdType)
        {
            return (T)ComponentManager.Singleton.CreateInstance(gdType);
        }

        /// <summary>
        /// Opens the input assistant with the variable category, plus the parameter category when
        /// bIncludeParams is set, and returns the string result of the service's Invoke.
        /// </summary>
        public static string InvokeInputAssistant(int nProj, Guid gdApp, string stCategoryName, IEnumerable<TypeClass> typeClasses, bool bIncludeParams, IWin32Window owner)
        {
            IInputAssistantService srv = CreateInputAssistantService();
            Debug.Assert(srv != null);

            // This same null reference fills all five formatter arguments of Invoke.
            IInputAssistantArgumentsFormatter format = null;
            return srv.Invoke(
                CreateCategories(stCategoryName, typeClasses, bIncludeParams),
                format,
                format,
                format,
                format,
                format,
                nProj,
                gdApp,
                owner);
        }
        private static IInputAssistantService CreateInputAssistantService()
        {
            return CreateInst<IInputAssistantService>(GUID_INPUTASSISTANTSERVICE);
        }

        /// <summary>
        /// Builds a variable category restricted to typeClasses. If ANY is among them, the callback
        /// also accepts pointer variables. The category is not endless and does not accept whole
        /// containers. Each call creates its own VarCallback, so the pointer rule is fixed per
        /// category.
        /// </summary>
        public static IVariablesInputAssistantCategory CreateVarInputCategory(string stCategoryName, IEnumerable<TypeClass> typeClasses)
        {
            // if 'ANY' is allowed then pointer types are allowed
            bool bAllowPointers = Fun.FindFirstEqIdx(
                TypeClass.ANY,
                typeClasses) != -1;

            IVariablesInputAssistantCategory cat = CreateInst<IVariablesInputAssistantCategory>(GUID_CATEGORY_VARIABLES);
            cat.Name = stCategoryName;
            ((IInputAssistantCategory2)cat).SetFlag(CategoryFlags.ENDLESS, false);
            // The callback decides for each variable offered by the assistant whether it is
            // listed.
            cat.CallbackVariable = new AcceptVariableEventHandler(new VarCallback(bAllowPointers).OnInputAssistantVariable);
            cat.typeClasses = Fun.ToArr(typeClasses);
            ((IInputAssistantCategory2)cat).SetFlag(CategoryFlags.WHOLE_CONTAINER_ACCEPTED, false);
            return cat;
        }
        /// <summary>
        /// Parameter category, named from the string resources; no type filter or flags are set
        /// here.
        /// </summary>
        public static IInputAssistantCategory CreateParamInputCategory()
        {
            IInputAssistantCategory cat = CreateInst<IInputAssistantCategory>(GUID_PARAMETERCATEGRORY);
            cat.Name = Strings.TraceParameterCategory;
            return cat;
        }
        /// <summary>
        /// Holds the pointer permission of one variable category for its acceptance callback.
        /// </summary>
        class VarCallback
        {
            bool m_bAllowPointers;
            public VarCallback(bool bAllowPointers)
            {
                m_bAllowPointers = bAllowPointers;
            }
            /// <summary>
            /// A variable is accepted unless it is pointer-typed while pointers are not allowed.
            /// Compiler-internal variables are always rejected. Only IPointerType is tested here;
            /// IsTraceVariable additionally rejects reference types.
            /// </summary>
            public bool OnInputAssistantVariable(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
            {
                // ein Variable-Pointer wird nur genommen wenn der Kategorie-TypeClass ANY ist, d.h., 
                // beliebige Typen sind akzeptiert

                return (m_bAllowPointers || !(variable.Type is IPointerType)) &&
                    !variable.GetFlag(VarFlag.COMPILERINTERNAL);
            }
        }
        /// <summary>
        /// Returns one category (variables at index 0) or two (parameters at index 1). Both
        /// InvokeInputAssistant and the IntelliSense path use it.
        /// </summary>
        private static IInputAssistantCategory[] CreateCategories(string stCategoryName, IEnumerable<TypeClass> typeClasses, bool bIncludeParams)
        {
            int n = (bIncludeParams) ? 2 : 1;
            IInputAssistantCategory[] arr = new IInputAssistantCategory[n];
            arr[0] = CreateVarInputCategory(stCategoryName, typeClasses);
            if (bIncludeParams)
                arr[1] = CreateParamInputCategory();
            return arr;
        }

        /// <summary>
        /// Wraps category creation in a delegate, so IntelliSenseCB.Callback builds fresh
        /// categories on every request. Parameters are never included on this path.
        /// </summary>
        public static ISingleLineIECTextEditor6 CreateIECEditor(IMetaObject mo, Panel panel, EventHandler textChanged, bool bEnableIntelliSense, string stCategoryName, IEnumerable<TypeClass> typeClasses)
        {
            return CreateIECEditor(mo, panel, textChanged, bEnableIntelliSense, delegate()
            {
                return ConfH.CreateCategories(stCategoryName, typeClasses, false);
            });
        }
        /// <summary>
        /// Creates the editor with Enter, Tab and Escape not accepted and an empty category list,
        /// then styles it from the panel. Completion comes only through the callback, which is
        /// registered when bEnableIntelliSense is set. Finally the editor fills the panel, forwards
        /// TextChanged to textChanged, and is added as the panel's child.
        /// </summary>
        public static ISingleLineIECTextEditor6 CreateIECEditor(IMetaObject mo, Panel panel, EventHandler textChanged, bool bEnableIntelliSense, Fun0<IInputAssistantCategory[]> getIntelliSenseCategories)
        {
            ISingleLineIECTextEditor6 editor = CreateInst<ISingleLineIECTextEditor6>(GUID_SINGLELINEIECTEXTEDITOR);
            editor.AcceptsEnter = false;
            editor.AcceptsTab = false;
            editor.AcceptsEscape = false;
            editor.InputAssistantCategories = new IInputAssistantCategory[0];
            /*Bug:20121 Muss mindestens eine Category eingestellt werden, damit wir auch Intellisense bekommen. */
            editor.Font = panel.Font;
            // The colors are copied before the panel's background is set to white below, so the
            // editor keeps the panel's previous background color.
            editor.BackColor = panel.BackColor;
            editor.ForeColor = panel.ForeColor;
            editor.Text = "";
            if (bEnableIntelliSense)
            {
                IntelliSenseCB isCB = new IntelliSenseCB(mo, getIntelliSenseCategories);
                editor.SetIntelliSenseItemsCallback(isCB.Callback);
            }
            // Filling the panel means the editor is sized by the panel, not the other way round.
            editor.Control.Dock = DockStyle.Fill; // Achtung: kein Auto-Resize nötig/möglich, da der IECEditor auch von anderen 
                                                  // Plug-Ins verwendet wird, z.B XText. Der Einbau des Auto-Resize ist in Core
                                                  // aufgrund der zusätzlichen Kapselung in DragDetectCE nicht trivial.
            editor.TextChanged += textChanged;

            panel.BackColor = Color.White; // <comment>Wichtig: BackColor des panels zuweisen, da ein static bool-Control 
                                           // transparenten Hintergrund hat!</comment>
            /*Bug:20303 Fuer den Editor brauchen wir etwas mehr Platz oben, von daher ein DockPaddingtop */
            panel.DockPadding.Top = 1;
            // The control is added last, after all editor and panel settings are applied.
            panel.Controls.Add(editor.Control);

            return editor;

        }
        /// <summary>
        /// Binds one meta object and a category factory to the editor's IntelliSense callback.
        /// </summary>
        class IntelliSenseCB
        {
            /// <summary>
            /// Type GUID of the IntelliSense builder component; Callback creates a new builder from
            /// it on every request.
            /// </summary>
            static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");
            IMetaObject m_mo;
            Fun0<IInputAssistantCategory[]> m_getCategories;
            public IntelliSenseCB(IMetaObject mo, Fun0<IInputAssistantCategory[]> getCategories)
            {
                m_mo = mo;
                m_getCategories = getCategories;
            }

            /// <summary>
            /// Each call creates a builder and gives it categories freshly produced by the factory.
            /// It fetches the items for stAccessPath in the meta object's project and object, keeps
            /// the selectable ones, and fills three parallel arrays of equal length. Keyword
            /// completion is always turned off.
            /// </summary>
            public void Callback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
            {
                bIncludeKeywordsIfAppropriate = false;

                IIntelliSenseBuilder builder = CreateInst<IIntelliSenseBuilder>(GUID_INTELLISENSEBUILDER);
                builder.Categories = m_getCategories();
                // hole items zu AccessPath
                IInputAssistantItem[] items = builder.GetItems(
                    stAccessPath, m_mo.ProjectHandle, m_mo.ObjectGuid);

                IList<IInputAssistantItem> lstItems = GetSelectable(items);
                int n = lstItems.Count;
                icons = new Icon[n];
                texts = new string[n];
                descriptions = new string[n];
                for (int i = 0; i != n; i++)
                {
                    // Each kept item must implement IInputAssistantItem2. The as-cast yields null
                    // otherwise, and reading Icon would throw.
                    IInputAssistantItem2 item = lstItems[i] as IInputAssistantItem2;
                    icons[i] = item.Icon;
                    texts[i] = item.Name;

                    // A null comment becomes "", so the descriptions array never contains null.
                    if (item.Comment != null)
                    {
                        descriptions[i] = item.Comment;
                    }
                    else
                    {
                        descriptions[i] = "";
                    }
                }
            }

            /// <summary>
            /// Keeps, in their original order, items that are selectable or that have at least one
            /// child item; only childless, unselectable items are dropped.
            /// </summary>
            private static IList<IInputAssistantItem> GetSelectable(IEnumerable<IInputAssistantItem> items)
            {
                List<IInputAssistantItem> lst = new List<IInputAssistantItem>();
                foreach (IInputAssistantItem item in items)
                {
                    if (item.Selectable || item.GetItems().Length > 0)
                    {
                        lst.Add(item);
                    }
                }
                return lst;
            }
        }
        /// <summary>
        /// Returns 0 when parsing fails, because TryParse sets the out value to 0. A failed parse
        /// therefore cannot be told apart from "0".
        /// </summary>
        public static uint ParseToUInt(string stValue)
        {
            uint ui = 0;
            ParseUInt(stValue, out ui);
            return ui;
        }
        public static bool ParseUInt(string stValue, out uint ui)
        {
            // NumberStyles.None allows only digits: " 12", "+5", "1,000" and hex all fail.
            return uint.TryParse(stValue, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ui);
        }

        /* Converstion IEC <-> double etc. */
        public static string ConvertToIEC(object o, TypeClass tc)
        {
            return s_converterToIEC.GetLiteralText(o, tc);
        }
        /// <summary>
        /// Parses an IEC literal and widens any CLR integer or floating-point result to double. Any
        /// other result type, or any exception from the parser, sets bError and returns 0.0. 64-bit
        /// values above 2^53 lose precision, for example 9007199254740993 becomes 9007199254740992.
        /// </summary>
        public static double ConvertFromIEC(string stValue, out bool bError)
        {
            bError = false;
            object oValue = null;
            // The converter fills tc by reference, but only oValue's runtime type is examined.
            TypeClass tc = TypeClass.None;
            try
            {
                s_converterFromIEC.GetLiteralValue(stValue, ref oValue, ref tc); // throws Exception on parser error
                if (oValue is System.UInt64)
                    return (double)(UInt64)oValue;
                else if (oValue is System.Int64)
                    return (double)(Int64)oValue;
                else if (oValue is System.Single)
                    return (double)(Single)oValue;
                else if (oValue is System.Double)
                    return (double)(Double)oValue;
                else if (oValue is System.Int16)
                    return (double)(Int16)oValue;
                else if (oValue is System.UInt16)
                    return (double)(UInt16)oValue;
                else if (oValue is System.Int32)
                    return (double)(Int32)oValue;
                else if (oValue is System.UInt32)
                    return (double)(UInt32)oValue;
                else if (oValue is System.SByte)
                    return (double)(SByte)oValue;
                else if (oValue is System.Byte)
                    return (double)(Byte)oValue;
                else
                {
                    bError = true;
                    return 0.0;
                }
            }
            catch
            {
                bError = true;
                return 0.0;
            }
        }

        /// <summary>
        /// Returns the first palette color whose ARGB value no child's nGraphColor equals. Example:
        /// children using Blue and Brown yield Green. If all 21 colors are taken, Blue is returned.
        /// </summary>
        public static Color GetUniqueColor(RecordNode recordNode)
        {
            Color color = Color.Blue;

            foreach (Color testColor in s_colorTable)
            {
                bool bColorFound = false;
                for (int i = 0; i < recordNode.ChildCount; i++)
                {
                    // Every child must be a VariableNode. The as-cast yields null otherwise, and
                    // reading Signal would throw.
                    VariableNode variableNode = recordNode.GetChild(i) as VariableNode;
                    int argb = variableNode.Signal.nGraphColor;
                    if (argb == testColor.ToArgb())
                    {
                        bColorFound = true;
                        break;
                    }
                }
                if (!bColorFound)
                {
                    color = testColor;
                    break;
                }
            }

            return color;
        }

        /* tasks */
        public static List<string> GetTaskNames(IMetaObject mo)
        {
            // Application task names come first, in the order ApplicationTasks returns them.
            // System task names from the target settings are appended after them; duplicates are
            // not removed.
            List<string> lst = new List<string>(Fun.Map<ITaskObject, string>(
                delegate(ITaskObject to)
                {
                    return to.Name;
                },
                string.Empty, // wird nicht verwendet
                ApplicationTasks(mo))
                );
            // <bug:id="36031" decs="Auch fuer Systemtasks muessen TaskNamen hinzugefuegt werden.">
            IDeviceObject devObj = GetDeviceObject(mo);
            // With no device ancestor, only application task names are returned.
            if (devObj != null)
            {
                ITargetSettingsManager tsm = SystemInstances.TargetSettingsMgr;
                ITargetSettings settings = tsm.Settings.GetTargetSettingsById(devObj.DeviceIdentification);
                // System tasks are added only when the device's target settings enable
                // trace\tracemanager.
                if (settings != null && settings.GetBoolValue("trace\\tracemanager", false))
                {
                    // die Systemtasks sind direkt am DeviceObject in der TargetSettings haengend
                    string stSys = settings.GetStringValue("trace\\systemtasks", "");
                    if (stSys != string.Empty)
                    {
                        // Entries are comma-separated and trimmed: "A, B" yields "A" and "B",
                        // while "A,,B" also yields an empty name.
                        string[] arr = stSys.Split(',');
                        foreach (string stTask in arr)
                        {
                            lst.Add(stTask.Trim());
                        }
                    }
                }
            }
            // </bug>
            return lst;
        }
        /// <summary>
        /// Case-insensitive test against all names from GetTaskNames, system tasks included.
        /// </summary>
        public static bool IsTaskDefined(IMetaObject moTrace, string stTaskName)
        {
            return Fun.Exists(
                ConfH.GetTaskNames(moTrace),
                delegate(string st)
                {
                    return ConfH.StrEqI(stTaskName, st);
                });
        }
        /// <summary>
        /// Searches application tasks only, not system tasks, comparing names case-insensitively.
        /// Callers treat null as not found.
        /// </summary>
        public static ITaskObject FindTaskByName(IMetaObject moTrace, string stTaskName)
        {
            return Fun.Find(
                delegate(ITaskObject to)
                {
                    return ConfH.StrEqI(
                        stTaskName,
                        to.Name);
                },
                ConfH.ApplicationTasks(moTrace));
        }
        /// <summary>
        /// A cyclic application task yields its parsed interval. A non-cyclic application task
        /// yields null. An unknown name is treated as a possible system task: each registered
        /// ISystemTaskCycleTimeProvider is asked in turn and the first value returned wins,
        /// otherwise the result is null.
        /// </summary>
        public static ulong? TaskCycleTimeMicros(IMetaObject moTrace, string stTaskName)
        {
            ITaskObject to = FindTaskByName(moTrace, stTaskName);
            if (to != null && to.KindOf == KindOfTask.Cyclic)
            {
                return ConfH.TaskCycleTimeMicros(to);
            }

            // <bug:id="36046" comment="Cycle-Time fuer Systemtasks hier retourniertn">
            if (to == null) // es handelt sich wahrscheinlich um einen systemtask
            {
                IDeviceObject devObj = GetDeviceObject(moTrace);
                if (devObj != null)
                {
                    int nProj = moTrace.ProjectHandle;
                    // The providers receive the device's own object GUID, not the trace's.
                    Guid gdDev = ((IObject)devObj).MetaObject.ObjectGuid;

                    ComponentManager mgr = ComponentManager.Singleton;
                    PlugInCache cache = mgr.PlugInCache;
                    // Plug-in types are found by the interface's full name, and a new provider
                    // instance is created for each type on every call.
                    foreach (Guid g in cache.GetTypesFast(typeof(ISystemTaskCycleTimeProvider).FullName, null))
                    {
                        ISystemTaskCycleTimeProvider p = (ISystemTaskCycleTimeProvider)mgr.CreateInstance(g);
                        ulong? mics = p.GetCycleTimeMicros(nProj, gdDev, stTaskName);
                        if (mics.HasValue)
                            return mics.Value;
                    }
                }
            }
            // </bug>

            return null;
        }

        /// <summary>
        /// Culture-invariant, case-insensitive equality; two nulls compare equal.
        /// </summary>
        public static bool StrEqI(string stA, string stB)
        {
            return string.Compare(stA, stB, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Walks up the ancestors, starting from the parent, until Guid.Empty. Only stubs are read
        /// along the way. The first ancestor whose type implements IDeviceObject is loaded for
        /// reading and returned. Returns null if there is no such ancestor.
        /// </summary>
        private static IDeviceObject GetDeviceObject(IMetaObject moTrace)
        {
            int nProj = moTrace.ProjectHandle;
            Guid gdDev = moTrace.ParentObjectGuid;
            IObjectManager om = SystemInstances.ObjectMgr;
            while (gdDev != Guid.Empty)
            {
                IMetaObjectStub stubDev = om.GetMetaObjectStub(nProj, gdDev);

                if (typeof(IDeviceObject).IsAssignableFrom(stubDev.ObjectType))
                {
                    IMetaObject moDev = om.GetObjectToRead(nProj, gdDev);
                    return moDev.Object as IDeviceObject;
                }

                gdDev = stubDev.ParentObjectGuid;
            }

            return null;
        }

        /// <summary>
        /// If gdApp is an application, collects the tasks of every direct child that is a task
        /// configuration, in child order; otherwise the list is empty. Deeper descendants are not
        /// searched.
        /// </summary>
        private static IEnumerable<ITaskObject> ApplicationTasks(int nProj, Guid gdApp)
        {
            List<ITaskObject> lst = new List<ITaskObject>();
            IObjectManager om = SystemInstances.ObjectMgr;

            IMetaObjectStub stubApp = om.GetMetaObjectStub(nProj, gdApp);

            // Checking the stub's type first avoids loading objects that are not applications.
            if (typeof(IApplicationObject).IsAssignableFrom(stubApp.ObjectType))
            {
                IMetaObject moApp = om.GetObjectToRead(nProj, gdApp);
                foreach (Guid gdChild in moApp.SubObjectGuids)
                {
                    IMetaObjectStub stubChild = om.GetMetaObjectStub(nProj, gdChild);
                    if (typeof(ITaskConfigObject).IsAssignableFrom(stubChild.ObjectType))
                    {
                        IMetaObject moTc = om.GetObjectToRead(nProj, gdChild);
                        ITaskConfigObject tc = (ITaskConfigObject)moTc.Object;
                        foreach (ITaskObject to in tc.Tasks)
                        {
                            lst.Add(to);
                        }
                    }
                }

            }
            return lst;
        }
        /// <summary>
        /// The given object's parent is taken as the application, so tasks are found only when the
        /// object sits directly under an application.
        /// </summary>
        private static IEnumerable<ITaskObject> ApplicationTasks(IMetaObject mo)
        {
            return ApplicationTasks(mo.ProjectHandle, mo.ParentObjectGuid);
        }

        /// <summary>
        /// Precondition: a cyclic task. bOK is checked only by the assertion, so in release builds
        /// the value is returned even when parsing failed.
        /// </summary>
        public static ulong TaskCycleTimeMicros(ITaskObject to)
        {
            Debug.Assert(to != null && to.KindOf == KindOfTask.Cyclic);
            ulong mcrs;
            bool bOK = ParseInterval(to.Interval, to.IntervalUnit, out mcrs);
            Debug.Assert(bOK);
            return mcrs;
        }
        /// <summary>
        /// A plain number is taken as micro- or milliseconds, depending on the unit. Example: "10"
        /// with "ms" gives 10000, and with "µs" gives 10. Any other unit returns false. Text that
        /// is not a number is parsed as an IEC duration literal.
        /// </summary>
        private static bool ParseInterval(string stInterval, string stIntervalUnit, out ulong ulMicros)
        {
            ulMicros = 0;
            // wenn das Parsen von stInterval erfolgreich war handelt es sich um die Eingabe in abezahlform
            if (ulong.TryParse(stInterval, out ulMicros))
            {
                // APPS: (Interval, TIME_UNIT): "ms" und "µs"
                if (stIntervalUnit == "ms")
                    ulMicros *= 1000;
                else if (stIntervalUnit != "µs")
                    return false;
                return true;
            }
            else
            {
                return ParseTime(stInterval, out ulMicros);
            }
        }

        /* time, duration */
        private static bool ParseTime(string stInterval, out ulong ulMicros)
        {
            // The duration is multiplied by 1000 to give micros. Negative durations, results too
            // large for the range check, and parser exceptions all return false.
            ulMicros = 0;
            try
            {
                long lMillis = s_converterFromIEC.GetDuration(stInterval);
                if (lMillis < 0 || (ulong)lMillis > ulong.MaxValue / 1000)
                    return false;
                ulMicros = (ulong)(lMillis * 1000);
                return true;
            }
            catch
            {
                return false;
            }
        }



        #region parse trace variable

        /// <summary>
        /// Resolves stVarName through Helper.GetExprInfoPre. An unresolved expression, a
        /// non-variable, or a pointer or reference type is rejected. On success, t receives the
        /// expression type and stErrorMsg is "". On failure, t is null and stErrorMsg holds the
        /// reason.
        /// </summary>
        public static bool IsTraceVariable(IMetaObject moTrace, string stVarName, bool bTraceManagerUsed, out IType t, out string stErrorMsg)
        {
            t = null;
            IIECExprInfo exprInfo = Helper.GetExprInfoPre(moTrace, stVarName);
            if (exprInfo == null || exprInfo.Var == null || exprInfo.Type is IPointerType || exprInfo.Type is IReferenceType) // <bug:34996>eine Referenztyp enstpricht einem Pointerzugrifff in Lib Standard</bug>
            {
                stErrorMsg = Strings.NotATraceVariable;
                return false;
            }
            // <bug:id="30162" comment="Die Exponierung des Attributes MONITORING ist in den jeweiligen Variablen-Editoren
            // im Compiler in den jeweiligen Editoren implementiert.">
            string stMoving = CompileAttributes.ATTRIBUTE_MONITORING;
            string stVariable = CompileAttributes.ATTRIBUTEVALUE_VARIABLE;
            string stCall = CompileAttributes.ATTRIBUTEVALUE_CALL;
            // This check applies only with the trace manager. A property is then accepted only if
            // it carries the monitoring attribute with the value variable or call. Without the
            // trace manager, properties pass regardless of the attribute.
            if (bTraceManagerUsed && exprInfo.IsProperty && !(exprInfo.Var.HasAttribute(stMoving) && (exprInfo.Var.GetAttributeValue(stMoving) == stVariable || exprInfo.Var.GetAttributeValue(stMoving) == stCall)))
            {
                stErrorMsg = Strings.MonitoringAttributeMissing;
                return false;
            }
            // </bug>
            t = exprInfo.Type;
            stErrorMsg = "";
            return true;
        }

        #endregion
    }
}
