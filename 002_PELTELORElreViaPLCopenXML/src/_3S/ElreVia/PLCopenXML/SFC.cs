/*
 * Converts SFC bodies between PLCopen XML and the in-memory SFC object model, in both directions.
 * On import, the XML constructor turns each child element into a graphical object and registers it
 * by local id in _objects, which keeps the order for output, and in _table, which serves lookups
 * by id. BuildSegment then has each object create its implementation part through a shared
 * factory; the factory fills a results map and a list of touched containers, which BuildBranches
 * and MergeContainers join by their head and tail ids. On export, the segment constructor walks
 * the model with ExportVisitor, which takes ids from GetNextLocalId, registers objects through
 * AddObject and links each new object's input to the one created before it, after which Dump
 * writes the collected objects in order.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Represents an SFC element according to the PLCopen XML schema
    /// </summary>
    internal class SFC : IGraphicalLanguage
    {
        #region Variables

        #region Contained PLCopen objects

        /// <summary>
        /// Stores all active graphical objects.
        /// </summary>
        private LList<GraphicalObjectBase> _objects = new LList<GraphicalObjectBase>();

        /// <summary>
        /// Stores a mapping between local ids and their objects for quick access.
        /// </summary>
        private LDictionary<ulong, GraphicalObjectBase> _table = new LDictionary<ulong, GraphicalObjectBase>();

        #endregion

        /// <summary>
        /// Next candidate for a free local id.
        /// </summary>
        private ulong _nNextLocalIdCandidate;
        
        #region Import attributes

        /// <summary>
        /// Implementation object which is build.
        /// </summary>
        private ISFCImplementationObject _implObj;

        /// <summary>
        /// Current sfc element factory which is used to build the structure
        /// </summary>
        private ISFCElementFactory _sfcElementFactory;

        /// <summary>
        /// Set only by the import constructor. BuildSegment and BuildBranches send their warnings
        /// through this field rather than through the reporter passed to BuildSegment, so they
        /// depend on an instance built from XML.
        /// </summary>
        private IPLCopenXMLImportReporter _reporter;

        #endregion
        
        #endregion

        #region Constructors
        
        #region Import

        /// <summary>
        /// Deserializes from XML.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <exception cref="T:System.ArgumentNullException">If <paramref name="element"/> is <c>null</c>.</exception>
        internal SFC(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }
            _reporter = reporter;

            // The factory is looked up by GUID from the component manager. The as-cast turns an
            // instance of another type into null, so the exception below covers both the case
            // where no component is returned and one that does not implement ISFCElementFactory.
            _sfcElementFactory = Core.Components.ComponentManager.Singleton.CreateInstance(GUID_SFCELEMENTFACTORY) as ISFCElementFactory;
            if (_sfcElementFactory == null)
            {
                throw new InvalidOperationException("No sfc element factory present");
            }

            // Only element children are parsed; whitespace, text and XML comment nodes fail the
            // NodeType test and are ignored without a report.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    GraphicalObjectBase gobj = null;
                    // Each recognised element name maps to one graphical object type. Selection
                    // and simultaneous divergences and convergences share a class and differ only
                    // in the last argument, false for selection and true for simultaneous.
                    switch (node.Name)
                    {
                        case "comment":
                            gobj = new Comment(node as XmlElement, reporter, false);
                            break;
                        case "error":
                            gobj = new Error(node as XmlElement, reporter, false);
                            break;
                        case "connector":
                            gobj = new Connector(node as XmlElement, reporter, false);
                            break;
                        case "continuation":
                            gobj = new Continuation(node as XmlElement, reporter, false);
                            break;
                        case "actionBlock":
                            gobj = new ActionBlock(node as XmlElement, reporter, false);
                            break;
                        case "vendorElement":
                            gobj = new VendorElement(node as XmlElement, reporter, false);
                            break;
                        case "block":
                            gobj = new Block(node as XmlElement, reporter, false);
                            break;
                        case "inVariable":
                            gobj = new InVariable(node as XmlElement, reporter, false);
                            break;
                        case "outVariable":
                            gobj = new OutVariable(node as XmlElement, reporter, false);
                            break;
                        case "inOutVariable":
                            gobj = new InOutVariable(node as XmlElement, reporter, false);
                            break;
                        case "label":
                            gobj = new Label(node as XmlElement, reporter, false);
                            break;
                        case "jump":
                            gobj = new Jump(node as XmlElement, reporter, false);
                            break;
                        case "return":
                            gobj = new Return(node as XmlElement, reporter, false);
                            break;
                        case "step":
                            gobj = new Step(node as XmlElement, reporter, false);
                            break;
                        case "macroStep":
                            gobj = new MacroStep(node as XmlElement, reporter, false);
                            break;
                        case "jumpStep":
                            gobj = new JumpStep(node as XmlElement, reporter, false);
                            break;
                        case "transition":
                            gobj = new Transition(node as XmlElement, reporter, false);
                            break;
                        case "selectionDivergence":
                            gobj = new Divergence(node as XmlElement, reporter, false, false);
                            break;
                        case "selectionConvergence":
                            gobj = new Convergence(node as XmlElement, reporter, false, false);
                            break;
                        case "simultaneousDivergence":
                            gobj = new Divergence(node as XmlElement, reporter, false, true);
                            break;
                        case "simultaneousConvergence":
                            gobj = new Convergence(node as XmlElement, reporter, false, true);
                            break;
                        // An unknown element name is reported and skipped, leaving gobj null so
                        // nothing is registered, and parsing continues with the next sibling.
                        default:
                            // report non-matching element
                            reporter.ReportError(String.Format(Properties.Resources.ImportError_UnknownFBDElement, node.Name));
                            break;
                    }
                    if (gobj != null)
                    {
                        // Local ids must be unique. The first object with a given id is kept in
                        // both _objects and _table, and any later one is reported and dropped, so
                        // the two collections hold the same objects.
                        if (!_table.ContainsKey(gobj.LocalId))
                        {
                            _objects.Add(gobj);
                            _table[gobj.LocalId] = gobj;
                        }
                        else
                        {
                            reporter.ReportError(String.Format(Properties.Resources.ImportError_LocalIdNotUnique, gobj.LocalId));
                        }
                    }
                }
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PLCopenXML.SFC"/> class.
        /// </summary>
        /// <param name="sfcSegment">The sfc segment.</param>
        /// <param name="implObj">The impl object.</param>
        /// <exception cref="T:System.ArgumentNullException">If <paramref name="sfcSegment"/> or <paramref name="implObj"/> or <paramref name="reporter"/> are <c>null</c>.</exception>
        internal SFC(ISFCSegment sfcSegment, ISFCImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            if (sfcSegment == null)
            {
                throw new ArgumentNullException("sfcSegment");
            }
            if (implObj == null)
            {
                throw new ArgumentNullException("implObj");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // Stored before the visitor runs because ExportVisitor reads _sfc._implObj, cast to
            // IEmbeddedObject, for the project handle and object guid it hands to add-data
            // providers and warnings.
            _implObj = implObj;
            ExportVisitor visitor = new ExportVisitor(this, reporter);
            // Accept drives the visitor over the whole segment, and the visitor fills _objects and
            // _table through AddObject, so the instance is populated when the constructor returns.
            sfcSegment.Accept(visitor);
        }

        #endregion

        #endregion

        /// <summary>
        /// Writes one SFC element whose children are the objects in _objects, in the order they
        /// were added during import or export.
        /// </summary>
        internal void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("SFC");
            foreach (GraphicalObjectBase gob in _objects)
            {
                gob.Dump(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Scans pending from the front and returns the first object for which IsTerminal reports
        /// true, removing its id from pending so it is not returned again. It returns null when no
        /// pending object qualifies, and every id in pending is expected to be a key of _table.
        /// </summary>
        private GraphicalObjectBase GetNextTerminal(IList<ulong> pending)
        {
            Debug.Assert(pending != null);
            for (int i = 0; i < pending.Count; ++i)
            {
                GraphicalObjectBase g = _table[pending[i]];
                if (g.IsTerminal(this))
                {
                    pending.RemoveAt(i);
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the implementation.
        /// </summary>
        /// <param name="reporter">The reporter.</param>
        /// <exception cref="T:System.ArgumentNullException">If <paramref name="reporter"/> is <c>null</c>.</exception>
        internal ISFCSegment BuildSegment(IPLCopenXMLImportReporter reporter)
        {
            ISFCSegment retSegment = null;
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // All objects, and the objects that still have to be processed
            LList<ulong> pending = new LList<ulong>();
            // pending starts with every local id of the parsed objects, and the
            // implementation-part factory receives this same list so it can remove ids as it
            // consumes objects.
            pending.AddRange(_table.Keys);

            // Cache for already parsed objects
            LDictionary<ulong, ISFCItem> results = new LDictionary<ulong, ISFCItem>();

            // Cache for Touched Containers
            LList<ISFCTouchedContainer> containers = new LList<ISFCTouchedContainer>();

            GraphicalObjectBase currentObject;
            // The loop ends only if each CreateImplementationPart call removes at least the
            // current object's id from pending through the factory. results collects the SFC item
            // built for each local id, and containers collects the touched containers that are
            // joined below.
            while (pending.Count > 0)
            {
                currentObject = _table[pending[0]];
                // no information about containers
                SFCImplementationPartFactory factory = new SFCImplementationPartFactory(this, _sfcElementFactory, pending, results, containers, currentObject.LocalId, reporter);
                currentObject.CreateImplementationPart<SFCImplementationPart>(factory);
            }
            
            // Branch contents are attached first, so the containers that make up each branch's
            // inner paths leave containers before the top-level chain is merged.
            BuildBranches(containers);

            // do merge as often as possible
            int containersBefore, containersAfter;
            // One MergeContainers pass can join only one link per container, because a container
            // swallowed in that pass is skipped until the next one. Repeating until the count no
            // longer drops joins longer chains: for example, 4 containers may drop to 2 in one
            // pass and stay at 2 in the next, which ends the loop.
            do
            {
                containersBefore = containers.Count;
                MergeContainers(containers, results);
                containersAfter = containers.Count;
            }
            while (containersBefore != containersAfter);

            // An empty container list yields a null segment. When several containers remain, a
            // dangling-element warning is issued, only the first container is used and the rest
            // are discarded.
            if (containers.Count > 0)
            {
                if (containers.Count > 1)
                {
                    _reporter.ReportWarning(Properties.Resources.ImportWarning_SFC_DanglingElement);
                }
                ISFCTouchedContainer container = containers[0];
                // A touched segment is returned as built, and a branch is wrapped in a fresh
                // segment as its only element. Any other container, such as an unmerged action
                // block, leaves the result null.
                if (container is SFCTouchedSegment)
                {
                    Debug.Assert(container.SFCItem != null);
                    retSegment = container.SFCItem as ISFCSegment;
                }
                else if (container.SFCItem is ISFCBranch)
                {
                    Debug.Assert(container.SFCItem is ISFCBranch);
                    retSegment = _sfcElementFactory.CreateSegment();
                    retSegment.AppendElement(container.SFCItem as ISFCSegmentElement);
                }
            }

            return retSegment;
        }

        /// <summary>
        /// Imports into an existing implementation object by appending the elements of the built
        /// segment to implObj.Root in order, after whatever the root already holds. The reporter is
        /// checked inside BuildSegment, and a null segment appends nothing.
        /// </summary>
        internal void Build(ISFCImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            if (implObj == null)
            {
                throw new ArgumentNullException("implObj");
            }

            ISFCSegment segment = BuildSegment(reporter);
            if (segment != null)
            {
                for(int i = 0; i < segment.ElementCount; i++)
                {
                    ISFCSegmentElement element = segment.GetElement(i);
                    implObj.Root.AppendElement(element);
                }
            }
        }

        /// <summary>
        /// Builds the branches.
        /// </summary>
        /// <param name="containers">The containers.</param>
        private void BuildBranches(LList<ISFCTouchedContainer> containers)
        {
            // With a single container there is nothing to attach to a branch, so the container
            // list is left unchanged.
            if (containers.Count == 1)
            {
                // there are no branches
                return;
            }

            // tails maps each tail touch id to the segment or branch that carries it, and the path
            // walk below looks containers up by this id.
            LDictionary<ulong, ISFCTouchedContainer> tails = new LDictionary<ulong, ISFCTouchedContainer>();
            LList<SFCTouchedBranch> branches = new LList<SFCTouchedBranch>();
            LList<ISFCTouchedContainer> processed = new LList<ISFCTouchedContainer>();
            foreach (ISFCTouchedContainer container in containers)
            {
                if (container is SFCTouchedSegment)
                {
                    SFCTouchedSegment seg = container as SFCTouchedSegment;
                    ulong nTail;
                    if (seg.Touch.Touches.TryGetValue(TouchDirection.Tail, out nTail))
                    {
                        tails.Add(nTail, seg);
                    }
                }
                else if (container is SFCTouchedBranch)
                {
                    SFCTouchedBranch branch = container as SFCTouchedBranch;
                    branches.Add(branch);
                    ulong nTail;
                    if (branch.Touch.Touches.TryGetValue(TouchDirection.Tail, out nTail))
                    {
                        tails.Add(nTail, branch);
                    }
                }
            }
            foreach (SFCTouchedBranch branch in branches)
            {
                ISFCBranch realBranch = branch.SFCItem as ISFCBranch;
                // The branch's inner tail id marks where each inner path ends.
                ulong innerTailId = branch.InnerTail.Touches[TouchDirection.Tail];
                // Each inner head starts one path. The walk looks up the container whose tail
                // touch equals the current id, pushes it and continues from that container's head
                // touch, stopping when the id equals the inner tail id. For example, with head id
                // 10, container X (tail 10, head 11), container Y (tail 11, head 20) and an inner
                // tail id of 20, both X and Y are pushed.
                foreach (HeadTouch innerHead in branch.InnerHeads)
                {
                    LStack<ISFCTouchedContainer> innerSegment = new LStack<ISFCTouchedContainer>();
                    ulong headId = innerHead.Touches[TouchDirection.Head];
                    while (headId != innerTailId)
                    {
                        ISFCTouchedContainer innerTail = null;
                        if (tails.TryGetValue(headId, out innerTail))
                        {
                            innerSegment.Push(innerTail);
                            headId = innerTail.Touch.Touches[TouchDirection.Head];
                        }
                        else
                        {
                            // If no container continues the path, an unclosed-branch warning is
                            // reported, and the containers found so far still form the segment.
                            _reporter.ReportWarning(string.Format(Properties.Resources.ImportWarning_SFC_UnclosedBranch));
                            break;
                        }
                    }
                    // now we have to build the new segment for the branch specifically
                    // for that the stack is traversed 
                    ISFCSegment segment = this._sfcElementFactory.CreateSegment();
                    // Touched segments are flattened into the new segment element by element,
                    // while a nested branch is appended as a single element. Each container used
                    // is recorded so it can leave the top-level list.
                    foreach (ISFCTouchedContainer step in innerSegment)
                    {
                        if (step is SFCTouchedSegment)
                        {
                            ISFCSegment s = step.SFCItem as ISFCSegment;
                            Debug.Assert(s != null);
                            for (int i = 0; i < s.ElementCount; ++i)
                            {
                                ISFCSegmentElement element = s.GetElement(i);
                                segment.AppendElement(element);
                            }
                        }
                        else if (step is SFCTouchedBranch)
                        {
                            ISFCSegmentElement element = step.SFCItem as ISFCSegmentElement;
                            Debug.Assert(element != null);
                            segment.AppendElement(element);
                        }
                        processed.Add(step);
                    }
                    // Every inner head adds exactly one segment to the branch, even when its path
                    // found no containers and the segment is empty.
                    realBranch.AppendSegment(segment);
                }
            }
            // Removal waits until both loops finish, because containers is enumerated at the start
            // of the method.
            foreach (ISFCTouchedContainer processedSegment in processed)
            {
                containers.Remove(processedSegment);
            }
        }

        /// <summary>
        /// Merges the containers.
        /// </summary>
        /// <param name="containers">The containers.</param>
        /// <param name="results">The results.</param>
        private void MergeContainers(LList<ISFCTouchedContainer> containers, LDictionary<ulong, ISFCItem> results)
        {
            // A single container has no partner to join, so nothing is merged. In BuildSegment
            // this ends the loop, since the count stays the same.
            if (containers.Count == 1)
            {
                // there is nothing special to merge
                return;
            }

            // heads and tails index segments and branches by their touch ids. Action blocks have
            // no place in the chain and are handled separately through their RefId.
            LDictionary<ulong, ISFCTouchedContainer> heads = new LDictionary<ulong, ISFCTouchedContainer>();
            LDictionary<ulong, ISFCTouchedContainer> tails = new LDictionary<ulong, ISFCTouchedContainer>();
            LList<SFCTouchedActionBlock> actionBlocks = new LList<SFCTouchedActionBlock>();
            foreach (ISFCTouchedContainer container in containers)
            {
                if (container is SFCTouchedSegment)
                {
                    SFCTouchedSegment seg = container as SFCTouchedSegment;
                    ulong nHead, nTail;
                    if (seg.Touch.Touches.TryGetValue(TouchDirection.Head, out nHead))
                    {
                        heads.Add(nHead, seg);
                    }
                    if (seg.Touch.Touches.TryGetValue(TouchDirection.Tail, out nTail))
                    {
                        tails.Add(nTail, seg);
                    }
                }
                else if (container is SFCTouchedActionBlock)
                {
                    SFCTouchedActionBlock actionBlock = container as SFCTouchedActionBlock;
                    actionBlocks.Add(actionBlock);
                }
                else if (container is SFCTouchedBranch)
                {
                    SFCTouchedBranch branch = container as SFCTouchedBranch;
                    ulong nHead, nTail;
                    if (branch.Touch.Touches.TryGetValue(TouchDirection.Head, out nHead))
                    {
                        heads.Add(nHead, branch);
                    }
                    if (branch.Touch.Touches.TryGetValue(TouchDirection.Tail, out nTail))
                    {
                        tails.Add(nTail, branch);
                    }
                }
            }
            LList<ISFCTouchedContainer> processed = new LList<ISFCTouchedContainer>();
            LList<ulong> mergedSegments = new LList<ulong>();
            // For a tail id that also appears as some container's head, the container with the
            // head (seg1) is appended to the one with the tail (seg2). A segment's elements are
            // copied one by one, and a branch is added as one element. Only a seg2 that is a
            // segment absorbs anything; a branch holding the tail is left alone.
            foreach (KeyValuePair<ulong, ISFCTouchedContainer> tail in tails)
            {
                ISFCTouchedContainer seg2 = tail.Value;
                ISFCTouchedContainer seg1 = null;
                // A container swallowed earlier in this pass is skipped, even though its entry is
                // still in tails. Example: with A (tail 5), B (head 5, tail 7) and C (head 7), if
                // entry 5 comes first, A absorbs B and takes over tail 7. Entry 7 is then skipped
                // because it belongs to B, so C is joined to A only in the next pass.
                if (!processed.Contains(tail.Value))
                {
                    if (heads.TryGetValue(tail.Key, out seg1))
                    {
                        if (seg2.SFCItem is ISFCSegment)
                        {
                            ISFCSegment s2 = seg2.SFCItem as ISFCSegment;
                            if (seg1.SFCItem is ISFCSegment)
                            {
                                ISFCSegment s1 = seg1.SFCItem as ISFCSegment;
                                for (int i = 0; i < s1.ElementCount; ++i)
                                {
                                    ISFCSegmentElement element = s1.GetElement(i);
                                    s2.AppendElement(element);
                                }
                            }
                            else if (seg1.SFCItem is ISFCBranch)
                            {
                                ISFCSegmentElement br1 = seg1.SFCItem as ISFCSegmentElement;
                                s2.AppendElement(br1);
                            }
                            else
                            {
                                Debug.Fail("Unknown container");
                            }
                            ulong nSwallowedTail;
                            // seg2 takes over the swallowed container's tail touch so the next
                            // pass can continue the chain from it. If seg1 has no tail, seg2 keeps
                            // its old tail id.
                            if (seg1.Touch.Touches.TryGetValue(TouchDirection.Tail, out nSwallowedTail))
                            {
                                seg2.Touch.Touches[TouchDirection.Tail] = nSwallowedTail;
                            }
                            mergedSegments.Add(tail.Key);
                            processed.Add(seg1);
                        }
                    }
                }
            }
            // Each action block's associations are appended to the step that BuildSegment's first
            // phase built for the block's RefId. A block whose target is not a step stays in
            // containers.
            foreach (SFCTouchedActionBlock actionBlock in actionBlocks)
            {
                ulong nRefId = actionBlock.RefId;
                ISFCStep step = results[nRefId] as ISFCStep;
                if (step != null)
                {
                    foreach (ISFCActionAssociation action in actionBlock.Actions)
                    {
                        step.AppendActionAssociation(action);
                    }
                    processed.Add(actionBlock);
                }
            }
            foreach (ulong merged in mergedSegments)
            {
                tails.Remove(merged);
                heads.Remove(merged);
            }
            // Removing the swallowed containers lowers the count that BuildSegment compares
            // between passes.
            foreach (ISFCTouchedContainer processedSegment in processed)
            {
                containers.Remove(processedSegment);
            }
        }

        /// <summary>
        /// Returns null for an unknown local id instead of throwing.
        /// </summary>
        public GraphicalObjectBase this[ulong nLocalId]
        {
            get
            {
                GraphicalObjectBase obj;
                _table.TryGetValue(nLocalId, out obj);
                return obj;
            }
        }

        public IEnumerable<GraphicalObjectBase> GetAllObjects()
        {
            return _table.Values;
        }

        /// <summary>
        /// Unlike the import constructor, this overwrites an existing entry with the same id
        /// without a report. Export callers pass ids freshly taken from GetNextLocalId.
        /// </summary>
        private void AddObject(GraphicalObjectBase gob)
        {
            _objects.Add(gob);
            _table[gob.LocalId] = gob;
        }

        /// <summary>
        /// The candidate advances only past ids already in _table, so the returned id stays free
        /// until an object with it is added. Each caller must add its object through AddObject
        /// before asking again, or it receives the same id. Example: with ids 0, 1 and 2 taken and
        /// a candidate of 0, the loop stops at 3, and 3 is returned again until an object with id 3
        /// is registered.
        /// </summary>
        private ulong GetNextLocalId()
        {
            // late name clash handling
            while (_table.ContainsKey(_nNextLocalIdCandidate))
            {
                ++_nNextLocalIdCandidate;
            }
            return _nNextLocalIdCandidate;
        }

        #region Export visitor

        /// <summary>
        /// Acts as a visitor walking over the objects and exporting them.
        /// </summary>
        private class ExportVisitor : ISFCElementVisitor
        {
            /// <summary>
            /// Maps each visited model item to the object exported for it. VisitStep reads it to
            /// collect the Action objects created for the step's associations, and auxiliary
            /// objects registered with a null item are not in it.
            /// </summary>
            private Dictionary<ISFCItem, GraphicalObjectBase> _map = new Dictionary<ISFCItem, GraphicalObjectBase>();
            private SFC _sfc;
            /// <summary>
            /// The object that the next exported element connects its input to. Visits of
            /// transitions, steps, branches, jumps and macros update it, while action associations
            /// and auxiliary variables do not.
            /// </summary>
            private SFCObjectBase _sfcObjectLast;
            private IPLCopenXMLExportReporter _reporter;

            internal ExportVisitor(SFC sfc, IPLCopenXMLExportReporter reporter)
            {
                if (sfc == null)
                {
                    throw new ArgumentNullException("sfc");
                }
                if (reporter == null)
                {
                    throw new ArgumentNullException("reporter");
                }
                _sfc = sfc;
                _reporter = reporter;
            }

            /// <summary>
            /// Visits elements in order, so each element's input is wired to the element visited
            /// just before it.
            /// </summary>
            public void VisitSegment(ISFCSegment sfcsegment)
            {
                int segementCount = sfcsegment.ElementCount;
                for (int i = 0; i < segementCount; ++i)
                {
                    ISFCSegmentElement element = sfcsegment.GetElement(i);
                    element.Accept(this);
                }
            }

            public void VisitTransition(ISFCTransition sfctrans)
            {
                // The name variable gets its id and is registered before the transition asks for
                // its own id; otherwise GetNextLocalId would return the same id twice.
                ulong nAnonymousTransitionVariableId = _sfc.GetNextLocalId();

                // 1st add an anonymous auxillary variable containing transition name
                const string stFormalParameter = "sfc";
                ConnectionPointOut pointOutAnonVar = new ConnectionPointOut(null, null, null, null, null, false);
                AddData adAnonymousTransitionVariable = this.GetAddData(sfctrans, null, "inVariable");
                // The transition's name is carried by an anonymous input variable. It is
                // registered with a null item, so it stays out of _map and does not change
                // _sfcObjectLast.
                InVariable varAnonymousTransitionName = new InVariable(null, adAnonymousTransitionVariable, null, nAnonymousTransitionVariableId, 0, 0, null, 0, pointOutAnonVar, sfctrans.Name.Value.Value, false, EdgeModifier.None, StorageModifier.None);
                AddObject(null, varAnonymousTransitionName);

                // 2nd add an actual transition
                ulong nTransitionId = _sfc.GetNextLocalId();
                // Connects the transition to the previous sequence element with the formal
                // parameter "sfc".
                ConnectionPointIn pointInfTransition = CreateConnectionPointIn(stFormalParameter);
                LList<Connection> connections = new LList<Connection>();
                // The second connection point refers to the name variable by its local id, with no
                // formal parameter.
                Connection connection = new Connection(null, null, null, nAnonymousTransitionVariableId, null);
                connections.Add(connection);
                Connections conInfTransition = new Connections(connections);
                ConnectionPointIn pointInfTransitionnew = new ConnectionPointIn(null, conInfTransition, null, null);

                AddData adAnonymousTransition = this.AddAttributes(sfctrans);
                adAnonymousTransition = GetAddData(sfctrans, adAnonymousTransition, "transition");
                
                Transition tr = new Transition(null, adAnonymousTransition, null, nTransitionId, 0, 0, null, pointInfTransition, pointInfTransitionnew, 0);

                this.AddObject(sfctrans, tr);
                // Only the transition becomes the last object, so the following element connects
                // to it and not to the name variable.
                this._sfcObjectLast = tr;
            }

            public void VisitStep(ISFCStep sfcstep)
            {
                ulong nStepId = _sfc.GetNextLocalId();
                ConnectionPointIn pointInOfStep = CreateConnectionPointIn(null);
                ConnectionPointOutAction actionPointOut = null;
                
                // And an ActionBlock for all actions
                if (sfcstep.ActionCount > 0)
                {
                    // The action output pin exists only for steps that have actions.
                    actionPointOut = new ConnectionPointOutAction(null, null, null, null, "x");
                }

                AddData adActionStep = this.AddAttributes(sfcstep);
                adActionStep = GetAddData(sfcstep, adActionStep, "step");
                
                Step newStep = new Step(null, adActionStep, null, nStepId, 0, 0, null, pointInOfStep, actionPointOut, sfcstep.Name.Value.Value, sfcstep.InitStep, 0);
                AddObject(sfcstep, newStep);
                // Set before the actions are visited, because action associations leave
                // _sfcObjectLast unchanged; the action block's input below therefore connects to
                // this step.
                _sfcObjectLast = newStep;

                if (sfcstep.ActionCount > 0)
                {
                    LList<Action> plcopenActions = new LList<Action>();

                    for (int i = 0; i < sfcstep.ActionCount; ++i)
                    {
                        ISFCActionAssociation sfcAction = sfcstep.GetActionAssociation(i);
                        // Visiting an association creates and registers its Action, which the _map
                        // lookup then retrieves. A missing or non-Action entry is skipped.
                        sfcAction.Accept(this);

                        GraphicalObjectBase plcopenAction;
                        this._map.TryGetValue(sfcAction, out plcopenAction);
                        if (plcopenAction is Action)
                        {
                            plcopenActions.Add(plcopenAction as Action);
                        }
                    }

                    // The action block is created only when at least one Action was found. Those
                    // Action objects were also registered one by one in the id table by
                    // VisitActionAssociation.
                    if (plcopenActions.Count > 0)
                    {

                        ulong nActionBlockId = _sfc.GetNextLocalId();
                        ConnectionPointIn pointInOfActionBlock = CreateConnectionPointIn(null);

                        AddData adActionBlock = this.GetAddData(sfcstep, null, "actionBlock");

                        ActionBlock newActionBlock = new ActionBlock(null, adActionBlock, null, nActionBlockId, 0, 0, null, false, pointInOfActionBlock, plcopenActions);
                        AddObject(null, newActionBlock);
                    }
                }
            }

            /// <summary>
            /// Builds an attributes document with one attribute element for each attribute that has
            /// a non-empty value, holding the attribute id string as guid and the value as text,
            /// and stores it under the fixed SFC element key. A null element yields null, and an
            /// element with no qualifying attribute still yields an empty attributes document.
            /// </summary>
            private AddData AddAttributes(ISFCElement sfcElement)
            {
                AddData addData = null;
                if (sfcElement != null)
                {
                    LDictionary<string, XmlDocument> dict = new LDictionary<string, XmlDocument>();
                    XmlDocument docAttributes = new XmlDocument();
                    XmlElement elemAttributes = docAttributes.CreateElement("attributes");
                    docAttributes.AppendChild(elemAttributes);
                    
                    foreach (ISFCAttribute attribute in sfcElement.Attributes)
                    {
                        string stGuid = attribute.AttributeId.ToString();
                        string stValue = attribute.Value.Value;
                        if (!String.IsNullOrEmpty(stValue))
                        {
                            XmlElement attribElem = docAttributes.CreateElement("attribute");
                            attribElem.SetAttribute("guid", stGuid);
                            attribElem.InnerText = stValue;
                            elemAttributes.AppendChild(attribElem);
                        }
                    }

                    dict[_3S_PLCOPENXML_SFC_ELEMENT] = docAttributes;
                    addData = new AddData(dict);
                }
                return addData;
            }

            public void VisitBranch(ISFCBranch sfcbranch)
            {
                // Connecting to the divergence block element
                ulong nDivergenceId = _sfc.GetNextLocalId();

                // Set up input pin
                ConnectionPointIn pointIn = this.CreateConnectionPointIn(null);
                
                // The number of segments sets both the number of divergence output pins and the
                // number of convergence input pins.
                int segmentCount = sfcbranch.SegmentCount;
                
                // Set up the output pins (one for each branch)
                // starting/ending node
                ConnectionPointOut pointOut = new ConnectionPointOut(null, null, null, null, null, false);
                
                IList<ConnectionPointOut> outPins = new LList<ConnectionPointOut>(segmentCount);
                IList<ConnectionPointIn> inPins = new LList<ConnectionPointIn>(segmentCount);

                // Only the divergence receives the branch attributes; the convergence below starts
                // from empty add data.
                AddData adAnonymousDivergence = this.AddAttributes(sfcbranch);
                if (sfcbranch.Parallel)
                {
                    adAnonymousDivergence = GetAddData(sfcbranch, adAnonymousDivergence, "simultaneousDivergence");
                }
                else
                {
                    adAnonymousDivergence = GetAddData(sfcbranch, adAnonymousDivergence, "selectionDivergence");
                }
                Divergence redivergence = new Divergence(null, adAnonymousDivergence, null, nDivergenceId, 0, 0, sfcbranch.Name.Value.Value, null, sfcbranch.Parallel, pointIn, outPins);

                AddObject(sfcbranch, redivergence);

                // _sfcObjectLast is reset to the divergence before each segment, so every
                // segment's first element hangs off the divergence. After the segment, the
                // convergence input pin points at whatever the segment left as its last object.
                // Example: segments [S1, T1] and [S2] give convergence pins connected to T1 and
                // S2, and an empty segment connects its pin straight to the divergence.
                for (int i = 0; i < segmentCount; ++i)
                {
                    this._sfcObjectLast = redivergence;

                    // Adds one divergence output pin per segment, with the formal parameter "sfc".
                    ConnectionPointOut pointOutSeg = new ConnectionPointOut(null, null, null, null, "sfc", false);
                    outPins.Add(pointOutSeg);
                    ISFCSegment segment = sfcbranch.GetSegment(i);
                    segment.Accept(this);

                    ConnectionPointIn inPin = CreateConnectionPointIn("sfc");
                    inPins.Add(inPin);
                }
                
                // and a convergence element at the end
                ulong nConvergenceId = _sfc.GetNextLocalId();
                               
                AddData adAnonymousConvergence = null;
                if (sfcbranch.Parallel)
                {
                    adAnonymousConvergence = GetAddData(sfcbranch, adAnonymousConvergence, "simultaneousConvergence");
                }
                else
                {
                    adAnonymousConvergence = GetAddData(sfcbranch, adAnonymousConvergence, "selectionConvergence");
                }

                Convergence reconvergence = new Convergence(null, adAnonymousConvergence, null, nConvergenceId, 0, 0, null, sfcbranch.Parallel, inPins, pointOut);

                AddObject(null, reconvergence);

                // The convergence becomes the last object, so the element after the branch
                // connects to it.
                _sfcObjectLast = reconvergence;
            }

            public void VisitJump(ISFCJump sfcjump)
            {
                ulong nJumpId = _sfc.GetNextLocalId();
                
                // and for a jump
                ConnectionPointIn pointInOfJump = CreateConnectionPointIn(null);
                
                AddData adJump = this.AddAttributes(sfcjump);
                adJump = GetAddData(sfcjump, adJump, "jump");
                // The jump's name is passed as the first JumpStep argument, and the jump becomes
                // the last object in the chain.
                JumpStep newJump = new JumpStep(sfcjump.Name.Value.Value, null, adJump, null, nJumpId, 0, 0, null, pointInOfJump, 0);
                AddObject(sfcjump, newJump);
                _sfcObjectLast = newJump;
            }

            public void VisitMacro(ISFCMacro sfcMacro)
            {
                // Created before the macro body is exported, from this visitor's current last
                // object.
                ConnectionPointIn pointInOfMacro = CreateConnectionPointIn(null);

                // For all macro steps. We build their associated segment
                // (even if the tree is actually recursive, the macro end
                // is explicitly referenced, so PLCopen sees it as a tree
                // of arbitrary depth)
                ISFCSegment sfcSegment = sfcMacro.GetSegment();

                // The macro body is exported into a separate SFC instance with its own visitor and
                // id table, sharing only the implementation object and reporter. Its ids are
                // counted independently and do not advance this instance's candidate, and its
                // first element starts unconnected.
                SFC macroSfc = new SFC(sfcSegment, _sfc._implObj, _reporter);

                ulong nMacroStepId = _sfc.GetNextLocalId();

                AddData adMacroStep = this.AddAttributes(sfcMacro);
                adMacroStep = GetAddData(sfcMacro, adMacroStep, "macroStep");
                
                MacroStep newMacroStep = new MacroStep(null, adMacroStep, null, nMacroStepId, 0, 0, null, pointInOfMacro, sfcMacro.Name.Value.Value, macroSfc, 0);
                AddObject(sfcMacro, newMacroStep); 
                _sfcObjectLast = newMacroStep;
            }

            public void VisitActionAssociation(ISFCActionAssociation sfcaa)
            {
                ulong nActionId = _sfc.GetNextLocalId();

                // Decide which qualifier to use (does not map 1:1, so it's a bit hardcoded here)
                Qualifier qualifier;
                string stAssociatedVariable = String.Empty;

                IToken token = null;
                // Scans the qualifier text and reads its first token. An identifier is taken as
                // the qualifier name, and the set and reset operators map to "S" and "R"; any
                // other first token leaves the name empty.
                IScanner scan = Core.SystemInstances.LanguageModelMgr.CreateScanner(sfcaa.Qualifier.Value.Value, false, false, false, false);

                scan.GetNext(out token);
                if ((token.Type == TokenType.Identifier) || ((token.Type == TokenType.Operator) && ((scan.GetOperator(token) == Operator.BecomesSet) || (scan.GetOperator(token) == Operator.BecomesReset))))
                {
                    if (token.Type == TokenType.Identifier)
                        stAssociatedVariable = scan.GetIdentifier(token);
                    else if (scan.GetOperator(token) == Operator.BecomesSet)
                        stAssociatedVariable = "S";
                    else if (scan.GetOperator(token) == Operator.BecomesReset)
                        stAssociatedVariable = "R";
                }

                // The text from the scanner's current offset onward, trimmed, is kept separately
                // and passed to the Action along with the qualifier.
                string stRest = sfcaa.Qualifier.Value.Value.Substring(scan.SourceOffset).Trim();

                // Names not in this table, including the empty name, fall back to N, with a
                // warning that names the unmatched text.
                switch (stAssociatedVariable)
                {
                    case "P1":
                        qualifier = Qualifier.P1;
                        break;
                    case "N":
                        qualifier = Qualifier.N;
                        break;
                    case "P0":
                        qualifier = Qualifier.P0;
                        break;
                    case "R":
                        qualifier = Qualifier.R;
                        break;
                    case "S":
                        qualifier = Qualifier.S;
                        break;
                    case "L":
                        qualifier = Qualifier.L;
                        break;
                    case "D":
                        qualifier = Qualifier.D;
                        break;
                    case "P":
                        qualifier = Qualifier.P;
                        break;
                    case "DS":
                        qualifier = Qualifier.DS;
                        break;
                    case "DL":
                        qualifier = Qualifier.DL;
                        break;
                    case "SD":
                        qualifier = Qualifier.SD;
                        break;
                    case "SL":
                        qualifier = Qualifier.SL;
                        break;
                    default:
                        qualifier = Qualifier.N;
                        _reporter.ReportWarning(((IEmbeddedObject)this._sfc._implObj).OwnerObject.MetaObject.ProjectHandle, ((IEmbeddedObject)this._sfc._implObj).OwnerObject.MetaObject.ObjectGuid, string.Format(Properties.Resources.ExportWarning_SFC_UnknownQualifier, stAssociatedVariable));
                        break;
                }
                
                // The Action is registered under its association in _map so VisitStep can find it,
                // and _sfcObjectLast is left unchanged.
                AddData adAction = this.AddAttributes(sfcaa);
                adAction = GetAddData(sfcaa, adAction, "action");
                Action action = new Action(null, adAction, null, nActionId, 0, 0, null, qualifier, stRest, string.Empty, sfcaa.Name.Value.Value, ConnectionPointOut.Empty);
                AddObject(sfcaa, action);
 
            }

            /// <summary>
            /// Starts from the given add data or a new one and asks every registered provider for
            /// data for the element name and item. Entries with null Content are skipped, and a
            /// provider returning null adds nothing.
            /// </summary>
            private AddData GetAddData(ISFCItem item, AddData addData, string stElement)
            {
                AddData ad;
                if (addData == null)
                {
                    ad = new AddData();
                }
                else
                {
                    ad = addData;
                }

                foreach (IPLCopenXMLAddDataProvider provider in PLCopenXMLExportService.AddDataProviders)
                {
                    // The cast to IEmbeddedObject throws InvalidCastException if the
                    // implementation object does not implement that interface.
                    IData[] dataArray = provider.GetAddDataObjectSFCBody(stElement, ((IEmbeddedObject)this._sfc._implObj).OwnerObject.MetaObject.ProjectHandle, ((IEmbeddedObject)this._sfc._implObj).OwnerObject.MetaObject.ObjectGuid, item, this._reporter);
                    if (dataArray != null)
                    {
                        foreach (IData data in dataArray)
                        {
                            if (data.Content != null)
                            {
                                ad.AddNewData(data.Name, data.HandleUnknown, data.Content);
                            }
                        }
                    }
                }

                return ad;
            }
            /// <summary>
            /// A null item registers the object for output only, without a _map entry.
            /// </summary>
            private void AddObject(ISFCItem sfcItem, GraphicalObjectBase gob)
            {
                if (sfcItem != null)
                {
                    this._map[sfcItem] = gob;
                }
                _sfc.AddObject(gob);
            }

            /// <summary>
            /// With no previous object the input stays unconnected, as for the first element of the
            /// top segment or of a macro body. Otherwise it gets one connection to the previous
            /// object's local id with the given formal parameter, which may be null.
            /// </summary>
            private ConnectionPointIn CreateConnectionPointIn(string stFormalParameter)
            {
                ConnectionPointIn pointIn;
                Connections connections;
                if (_sfcObjectLast == null)
                {
                    pointIn = new ConnectionPointIn(null, null, null, null);
                }
                else
                {
                    Connection connection = new Connection(null, null, null, _sfcObjectLast.LocalId, stFormalParameter);
                    connections = new Connections(new LList<Connection>() { connection });
                    pointIn = new ConnectionPointIn(null, connections, null, null);
                }
                return pointIn;
            }

        }

        #endregion


        #region Constants

        /// <summary>
        /// Identifies SFC element interface
        /// </summary>
        public static readonly System.Guid GUID_SFCELEMENTFACTORY = new System.Guid("{BAB5042C-F193-4f33-8783-01175F3B3267}");
        
        /// <summary>
        /// Identify PELTELOR implementation.
        /// </summary>
        public static readonly string _3S_PLCOPENXML_SFC_ELEMENT = "http://www.3s-software.com/plcopenxml/sfc/element";

        #endregion
    }
}
