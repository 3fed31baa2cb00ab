// Part of the stand-in for the platform: the compiler's task mappings of the I/O configuration. A build of an
// application takes the channels of the devices below the application's device (each leaf element of an input
// or output parameter of an I/O provider, at the parameter's IEC address, or the next free byte of its image
// where the address is automatic), gives each to the tasks that call the program holding a variable mapped to
// it, else to the bus cycle task (the cyclic task of the shortest interval), and hands each task's mappings to
// the registered ISortTaskMapFactory implementations. The device objects hand out the result (GetTaskMappings).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        private static readonly Regex IEC_ADDRESS = new Regex(@"^%[IQ]([XBWDL]?)(\d+)(?:\.(\d+))?$", RegexOptions.IgnoreCase);

        /// <summary>Of each application's last build: the device of each channel and its task usage, in the order of
        /// the sorted task mappings (task by task, inputs before outputs).</summary>
        private readonly Dictionary<Guid, List<KeyValuePair<Guid, TaskUsage>>> _taskUsages = new Dictionary<Guid, List<KeyValuePair<Guid, TaskUsage>>>();

        private class TaskMapping : ITaskMapping
        {
            internal IParameter Parameter;
            internal Guid DeviceGuid;
            public long ParameterId { get; set; }
            public int ParameterBitOffset { get; set; }
            public int BitSize { get; set; }
            public int BitOffset { get; set; }
            public int IecAddrBitOffset { get; set; }
            public bool MapToExisiting { get; set; }
            public string MappedAddress { get; set; }
            public string DataType { get; set; }
        }

        private class TaskMappingInfo : ITaskMappingInfo
        {
            public IIoProvider IoProvider { get; set; }
        }

        private class TaskUsage : IIOTaskUsage
        {
            internal readonly List<ITaskInfo> Tasks = new List<ITaskInfo>();
            public IParameter Parameter { get; set; }

            public ITaskInfo[] UsedTasks
            {
                get { return Tasks.ToArray(); }
            }
        }

        private class TaskInfo : ITaskInfo
        {
            public Guid TaskGuid { get; set; }
        }

        /// <summary>The task usages of the channels of the device and of the devices below it, of the application's last build.</summary>
        internal List<IIOTaskUsage> GetTaskUsages(Guid applicationGuid, int nProjectHandle, Guid deviceGuid)
        {
            List<KeyValuePair<Guid, TaskUsage>> usages;
            if (!_taskUsages.TryGetValue(applicationGuid, out usages))
                return new List<IIOTaskUsage>();
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            return usages.Where(u =>
            {
                for (Guid guid = u.Key; guid != Guid.Empty && objectManager.ExistsObject(nProjectHandle, guid); guid = objectManager.GetMetaObjectStub(nProjectHandle, guid).ParentObjectGuid)
                {
                    if (guid == deviceGuid)
                        return true;
                }
                return false;
            }).Select(u => (IIOTaskUsage)u.Value).ToList();
        }

        /// <summary>The input and output parameters of the I/O providers from the device down (the tree walked from the
        /// top), each with its provider and the bit address in its image: its IEC address, or the next free byte where automatic.</summary>
        internal static IEnumerable<Tuple<IIoProvider, IParameter, int>> IoChannels(IIoProvider device)
        {
            int[] anNextBit = new int[2];
            Stack<IIoProvider> providers = new Stack<IIoProvider>();
            providers.Push(device);
            while (providers.Count > 0)
            {
                IIoProvider provider = providers.Pop();
                foreach (IIoProvider child in Enumerable.Reverse(provider.Children))
                    providers.Push(child);
                foreach (IParameter parameter in provider.ParameterSet)
                {
                    if (parameter.ChannelType != ChannelType.Input && parameter.ChannelType != ChannelType.Output)
                        continue;
                    int nDirection = parameter.ChannelType == ChannelType.Input ? 0 : 1;
                    Match address = IEC_ADDRESS.Match(parameter.IoMapping.AutomaticIecAddress ? string.Empty : parameter.IoMapping.IecAddress ?? string.Empty);
                    int nAddress = (anNextBit[nDirection] + 7) / 8 * 8;
                    if (address.Success)
                    {
                        string stSize = address.Groups[1].Value.ToUpperInvariant();
                        nAddress = int.Parse(address.Groups[2].Value) * (stSize == "W" ? 16 : stSize == "D" ? 32 : stSize == "L" ? 64 : 8)
                            + (address.Groups[3].Success ? int.Parse(address.Groups[3].Value) : 0);
                    }
                    else
                        anNextBit[nDirection] = nAddress + (int)parameter.GetBitSize();
                    yield return Tuple.Create(provider, parameter, nAddress);
                }
            }
        }

        private void BuildTaskMappings(Guid applicationGuid)
        {
            _taskUsages.Remove(applicationGuid);
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            IProject project = SystemInstances.Engine.Projects.Projects.FirstOrDefault(p => objectManager.ExistsObject(p.Handle, applicationGuid));
            if (project == null)
                return;
            int nProjectHandle = project.Handle;
            // The device above the application, if it updates its I/Os in this application.
            IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, applicationGuid);
            while (mos.ParentObjectGuid != Guid.Empty && !typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                mos = objectManager.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
            IDeviceObject2 device = objectManager.GetObjectToRead(nProjectHandle, mos.ObjectGuid).Object as IDeviceObject2;
            IDriverInfo2 driverInfo = device == null ? null : device.DriverInfo as IDriverInfo2;
            if (driverInfo == null || driverInfo.IoApplication != applicationGuid)
                return;

            List<ITaskObject> tasks = new List<ITaskObject>();
            Queue<Guid> queue = new Queue<Guid>(objectManager.GetMetaObjectStub(nProjectHandle, applicationGuid).SubObjectGuids);
            while (queue.Count > 0)
            {
                IMetaObjectStub sub = objectManager.GetMetaObjectStub(nProjectHandle, queue.Dequeue());
                if (typeof(ITaskObject).IsAssignableFrom(sub.ObjectType))
                    tasks.Add((ITaskObject)objectManager.GetObjectToRead(nProjectHandle, sub.ObjectGuid).Object);
                else if (!typeof(IDeviceObject).IsAssignableFrom(sub.ObjectType) && !typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(sub.ObjectType))
                    foreach (Guid guid in sub.SubObjectGuids)
                        queue.Enqueue(guid);
            }
            if (tasks.Count == 0)
                return;
            // An interval is a duration literal or a number in the task's unit (µs or ms).
            Func<ITaskObject, decimal> intervalUs = t => t.Interval.Contains("#") ? GetConverterFromIEC().GetDuration(t.Interval) * 1000m
                : decimal.Parse(t.Interval, System.Globalization.CultureInfo.InvariantCulture) * (t.IntervalUnit == "µs" ? 1 : 1000);
            ITaskObject busCycleTask = tasks.Where(t => t.KindOf == KindOfTask.Cyclic).OrderBy(intervalUs).FirstOrDefault() ?? tasks[0];

            // [task, input/output] -> the mappings of each provider
            Dictionary<ITaskObject, Dictionary<ITaskMappingInfo, List<ITaskMapping>>[]> taskMaps = tasks.ToDictionary(t => t,
                t => new[] { new Dictionary<ITaskMappingInfo, List<ITaskMapping>>(), new Dictionary<ITaskMappingInfo, List<ITaskMapping>>() });
            TaskMappingInfo info = null;
            foreach (Tuple<IIoProvider, IParameter, int> channel in IoChannels((IIoProvider)device))
            {
                if (info == null || info.IoProvider != channel.Item1)
                    info = new TaskMappingInfo { IoProvider = channel.Item1 };
                int nDirection = channel.Item2.ChannelType == ChannelType.Input ? 0 : 1;
                AddMappings(channel.Item2, channel.Item2, 0, channel.Item3, channel.Item1.GetMetaObject().ObjectGuid, info, nDirection, tasks, busCycleTask, taskMaps);
            }

            List<ISortTaskMapFactory> factories = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ISortTaskMapFactory).FullName, null)
                .Select(guid => ComponentManager.Singleton.CreateInstance(guid) as ISortTaskMapFactory).Where(f => f != null).ToList();
            List<KeyValuePair<Guid, TaskUsage>> usages = new List<KeyValuePair<Guid, TaskUsage>>();
            foreach (ITaskObject task in tasks)
            {
                for (int nDirection = 0; nDirection < 2; nDirection++)
                {
                    Dictionary<ITaskMappingInfo, List<ITaskMapping>> taskMap = taskMaps[task][nDirection];
                    if (taskMap.Count == 0)
                        continue;
                    foreach (ISortTaskMapFactory factory in factories)
                        factory.SortTaskMappings(device, taskMap, nDirection == 0, task.MetaObject.ObjectGuid);
                    foreach (TaskMapping mapping in taskMap.Values.SelectMany(l => l).OfType<TaskMapping>())
                    {
                        TaskUsage usage = usages.Where(u => u.Key == mapping.DeviceGuid && u.Value.Parameter == mapping.Parameter).Select(u => u.Value).FirstOrDefault();
                        if (usage == null)
                        {
                            usage = new TaskUsage { Parameter = mapping.Parameter };
                            usages.Add(new KeyValuePair<Guid, TaskUsage>(mapping.DeviceGuid, usage));
                        }
                        if (!usage.Tasks.Any(t => t.TaskGuid == task.MetaObject.ObjectGuid))
                            usage.Tasks.Add(new TaskInfo { TaskGuid = task.MetaObject.ObjectGuid });
                    }
                }
            }
            _taskUsages[applicationGuid] = usages;
        }

        /// <summary>A mapping of each leaf element of the parameter (nBitOffset: the element's in the parameter), in the
        /// lists of the tasks that call a program holding a variable mapped to it, else of the bus cycle task.</summary>
        private static void AddMappings(IParameter parameter, IDataElement element, int nBitOffset, int nAddress, Guid deviceGuid, TaskMappingInfo info,
            int nDirection, List<ITaskObject> tasks, ITaskObject busCycleTask, Dictionary<ITaskObject, Dictionary<ITaskMappingInfo, List<ITaskMapping>>[]> taskMaps)
        {
            if (element.HasSubElements)
            {
                foreach (IDataElement sub in element.SubElements)
                    AddMappings(parameter, sub, nBitOffset + (int)((IDataElement4)sub).GetBitOffset(), nAddress, deviceGuid, info, nDirection, tasks, busCycleTask, taskMaps);
                return;
            }
            IVariableMapping variable = element.IoMapping.VariableMappings.Cast<IVariableMapping>().FirstOrDefault(v => !string.IsNullOrEmpty(v.Variable));
            List<ITaskObject> users = variable == null ? new List<ITaskObject>() : tasks.Where(t => t.POUs.Cast<IPouObject>()
                .Any(p => ("." + variable.Variable).IndexOf("." + p.Name + ".", StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (users.Count == 0)
                users.Add(busCycleTask);
            foreach (ITaskObject task in users)
            {
                Dictionary<ITaskMappingInfo, List<ITaskMapping>> taskMap = taskMaps[task][nDirection];
                if (!taskMap.ContainsKey(info))
                    taskMap[info] = new List<ITaskMapping>();
                taskMap[info].Add(new TaskMapping
                {
                    Parameter = parameter, DeviceGuid = deviceGuid, ParameterId = parameter.Id, ParameterBitOffset = nBitOffset,
                    BitSize = (int)element.GetBitSize(), BitOffset = nBitOffset, IecAddrBitOffset = nAddress,
                    MapToExisiting = variable != null && !variable.CreateVariable, MappedAddress = variable == null ? null : variable.Variable,
                    DataType = element.BaseType
                });
            }
        }
    }
}
