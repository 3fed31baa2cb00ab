/*
 * Holds one trace node so it can be put on the clipboard under the "TraceVariable" format. It is
 * an archivable object whose only stored state is that node.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.Trace.TableModel;

namespace PELTELOR.ElreVia.VisualElem.Trace
{
    [TypeGuid("{AEB431E6-69BA-408E-9E67-ABBCFB7CFD4A}")]
    [StorageVersion("3.5.2.0")]
    public class TraceClipboardData : GenericObject2, IArchivable
    {
        internal const string KEYWORD = "TraceVariable";

        /// <summary>
        /// Leaves _traceNode null; only the internal constructor sets it.
        /// </summary>
        public TraceClipboardData()
        {
        }

        internal TraceClipboardData(ITraceNode traceNode)
        {
            _traceNode = traceNode;
        }

        internal ITraceNode TraceNode
        {
            get
            {
                return _traceNode;
            }
        }

        internal String Format
        {
            get
            {
                return KEYWORD;
            }
        }

        /// <summary>
        /// Duplication clones the node, and the node is serialized under the key "TraceNode".
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("TraceNode")]
        [StorageVersion("3.5.2.0")]
        private ITraceNode _traceNode;
    }
}
