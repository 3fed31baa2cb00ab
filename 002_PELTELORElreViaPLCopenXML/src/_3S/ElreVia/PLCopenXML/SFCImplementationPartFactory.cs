/*
 * Converts the graphical objects of an imported PLCopen XML SFC body into SFC elements and links
 * them into segments and branches by following their connections. The caller invokes one
 * CreateImplementationPart overload per object. Each overload removes the object's local id from
 * the shared pending list. The overloads that build an element store it in the shared results
 * dictionary under a local id. Steps, macro steps, jumps and transitions go through
 * ConnectOrCreate, which extends a touched segment at its head or tail or starts a new one; a
 * convergence is paired with its divergence to build a branch container. Objects with no SFC
 * counterpart yield null, some of them with a warning.
 */
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Wraps the SFC element built for one graphical object so that callers, such as the action
    /// block overload, can reach the element through _sfcElement.
    /// </summary>
    internal class SFCImplementationPart
    {
        #region Implementation

        internal readonly ISFCElement _sfcElement;

        internal SFCImplementationPart(ISFCElement sfcElement)
        {
            _sfcElement = sfcElement;
        }

        #endregion
    }


    /// <summary>
    /// Records the local ids a container still expects at its ends. Each direction holds at most
    /// one id, and a later Set for the same direction overwrites it. Subclasses decide which
    /// directions Set accepts.
    /// </summary>
    internal abstract class AbstractTouch : ITouch
    {
        /// <summary>
        /// Implementations ignore directions they do not own, so a rejected call changes nothing
        /// and reports nothing.
        /// </summary>
        public abstract void Set(TouchDirection touchDirection, ulong id);
        public LDictionary<TouchDirection, ulong> Touches { get { return _touches; } }
        /// <summary>
        /// Drops the id for one end. GetReferencingContainer then no longer matches anything at
        /// that end.
        /// </summary>
        public void Remove(TouchDirection touchDirection)
        {
            _touches.Remove(touchDirection); 
        }

        protected LDictionary<TouchDirection, ulong> _touches = new LDictionary<TouchDirection, ulong>();
    }

    /// <summary>
    /// Touch for a whole segment or branch: Head holds the local id that the first element's input
    /// refers to, and Tail holds the local id of the last element. Later objects are matched
    /// against these two ids.
    /// </summary>
    internal class SegmentTouch:AbstractTouch
    {
    
        public SegmentTouch(ulong idTouchDirHead, ulong idTouchDirTail)
        {
            _touches[TouchDirection.Head] = idTouchDirHead;
            _touches[TouchDirection.Tail] = idTouchDirTail;
        }
        /// <summary>
        /// Starts with no ids. Callers fill in the ends with Set, for example only Tail when the
        /// first element has no input.
        /// </summary>
        public SegmentTouch() { }

        public override void Set(TouchDirection touchDirection, ulong id)
        {
            // Accepts only Head and Tail; any other direction is silently ignored.
            if (touchDirection == TouchDirection.Head || touchDirection == TouchDirection.Tail)
            {
                _touches[touchDirection] = id;
            }

        }
    }

    /// <summary>
    /// Touch that can only hold a Head id. Branches use it to record the last element of each inner
    /// path.
    /// </summary>
    internal class HeadTouch:AbstractTouch
    {
        public HeadTouch() { }
        public HeadTouch(ulong idTouchDirHead)
        {
            _touches[TouchDirection.Head] = idTouchDirHead;
        }
        public override void Set(TouchDirection touchDirection, ulong id)
        {
            // Calls for any direction other than Head leave the touch unchanged.
            if (touchDirection == TouchDirection.Head)
            {
                _touches[touchDirection] = id;
            }
        }
    }

    /// <summary>
    /// Touch that can only hold a Tail id. Branches use it to record the divergence that feeds
    /// their inner paths.
    /// </summary>
    internal class TailTouch:AbstractTouch
    {
        public TailTouch() { }
        public TailTouch(ulong idTouchDirTail)
        {
            _touches[TouchDirection.Tail] = idTouchDirTail;
        }
        public override void Set(TouchDirection touchDirection, ulong id)
        {
            if (touchDirection == TouchDirection.Tail)
            {
                _touches[touchDirection] = id;
            }
        }
    }

    /// <summary>
    /// Container for the actions of one action block. RefId is the local id of the step the block
    /// is attached to, so the actions can be matched to that step later. It has no SFC item or
    /// touch of its own, and GetReferencingContainer skips it.
    /// </summary>
    internal class SFCTouchedActionBlock:ISFCTouchedContainer
    {

        private ulong _ulId;
        private ulong _ulRefId;
        private IList<ISFCActionAssociation> _aaList = new LList<ISFCActionAssociation>();

        public SFCTouchedActionBlock(ulong Id, ulong RefId)
        {
            _ulId = Id;
            _ulRefId = RefId;
        }

        public void Add(ISFCActionAssociation aa)
        {
            _aaList.Add(aa);
        }

        public ulong LocalId
        {
            get { return _ulId; }
        }

        public ulong RefId
        {
            get { return _ulRefId; }
        }

        public IList<ISFCActionAssociation> Actions
        {
            get { return _aaList; }
        }

        public ISFCItem SFCItem
        {
            // Null because the block has no SFC item; its content is reached through Actions.
            get { return null; }
        }

        public ITouch Touch
        {
            // Null because an action block takes no part in segment matching.
            get { return null; }
        }

    }

    /// <summary>
    /// Pairs a segment under construction with the touch that says which ids can still join it at
    /// either end. ConnectOrCreate grows the segment and moves the touch ids as elements are added.
    /// </summary>
    internal class SFCTouchedSegment:ISFCTouchedContainer
    {
        private SegmentTouch _touch;
        private ISFCSegment _sfcSegment;

        public SFCTouchedSegment(ISFCSegment sfcSegment, SegmentTouch touch)
        {
            _sfcSegment = sfcSegment;
            _touch = touch;
        }
    
        #region ISFCTouchedContainer Members

        public ISFCItem SFCItem
        {
            get { return _sfcSegment; }
        }

        public ITouch Touch
        {
            get { return _touch; }
        }

        #endregion
    }

    /// <summary>
    /// Container for a branch built from a divergence/convergence pair. The outer touch places the
    /// whole branch in its surrounding flow. The inner heads and the inner tail describe the ends
    /// of the paths inside the branch.
    /// </summary>
    internal class SFCTouchedBranch : ISFCTouchedContainer
    {
        
        private SegmentTouch _segmentTouch;
        private ISFCBranch _sfcBranch;
        private LList<HeadTouch> _innerHeads = new LList<HeadTouch>();
        /// <summary>
        /// Starts as an empty TailTouch so InnerTail is never null; the convergence overload
        /// replaces it with one holding the divergence id.
        /// </summary>
        private TailTouch _innerTail = new TailTouch();

        public SFCTouchedBranch(ISFCBranch sfcBranch, SegmentTouch segmentTouch)
        {
            _sfcBranch = sfcBranch;
            _segmentTouch = segmentTouch;
        }

        /// <summary>
        /// Skips a HeadTouch instance that is already in the list; two separate instances holding
        /// the same id are both kept.
        /// </summary>
        public void AddInnerHead(HeadTouch headTouch)
        {
            if (!_innerHeads.Contains(headTouch))
            {
                _innerHeads.Add(headTouch);
            }
        }

        public IList<HeadTouch> InnerHeads { get { return _innerHeads; } }

        public TailTouch InnerTail { get { return _innerTail; } set { _innerTail = value; } }


        #region ISFCTouchedContainer Members

        public ISFCItem SFCItem
        {
            get { return _sfcBranch; }
        }

        public ITouch Touch
        {
            get { return _segmentTouch; }
        }

        #endregion
    }

    /// <summary>
    /// Builds SFC elements for one SFC body. All collections are supplied by the caller and mutated
    /// in place, so the caller sees the pending ids shrink and the results and containers grow as
    /// overloads run.
    /// </summary>
    internal class SFCImplementationPartFactory : IImplementationPartFactory<SFCImplementationPart>
    {
        private SFC _sfc;
        /// <summary>
        /// Nothing in this class reads or writes this list.
        /// </summary>
        private LList<ulong> _created = new LList<ulong>();
        private IList<ulong> _pending;
        private ulong _nTerminalLocalId;
        private IPLCopenXMLImportReporter _reporter;
        private IDictionary<ulong, ISFCItem> _results;
        private LList<ISFCTouchedContainer> _containers;
        private ISFCElementFactory _sfcElementFactory;

        /// <summary>
        /// Every reference argument must be non-null or an ArgumentNullException naming it is
        /// thrown; nTerminalLocalId is only stored.
        /// </summary>
        internal SFCImplementationPartFactory(SFC sfc, ISFCElementFactory sfcElementFactory, IList<ulong> pending, IDictionary<ulong, ISFCItem> results, LList<ISFCTouchedContainer> containers, ulong nTerminalLocalId, IPLCopenXMLImportReporter reporter)
        {
            if (sfc == null)
            {
                throw new ArgumentNullException("sfc");
            }
            if (sfcElementFactory == null)
            {
                throw new ArgumentNullException("sfcElementFactory");
            }
            if (pending == null)
            {
                throw new ArgumentNullException("pending");
            }
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (containers == null)
            {
                throw new ArgumentNullException("containers");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            _sfc = sfc;
            _pending = pending;
            _sfcElementFactory = sfcElementFactory;
            _nTerminalLocalId = nTerminalLocalId;
            _reporter = reporter;
            _results = results;
            _containers = containers;
        }

        /// <summary>
        /// Runs each registered add-data reader over the object's add-data entries for the given
        /// item. It returns at once when there is no add data or the entry array is null or empty,
        /// so readers never see an empty array.
        /// </summary>
        private void ReadAddData(AddData addData, ISFCItem item, IPLCopenXMLImportReporter reporter)
        {
            if (addData == null)
                return;

            IData[] alAddData = addData.GetAll();

            if (alAddData == null || alAddData.Length == 0)
                return;

            foreach (IPLCopenXMLAddDataReader addDataReader in PLCopenXMLImportService.AddDataReaders)
            {
                addDataReader.ReadAddDataObjectSFCBody(alAddData, item, reporter);
            }

        }

        /// <summary>
        ///  Find Parent Container that references the given element
        /// </summary>
        private ISFCTouchedContainer GetReferencingContainer(ulong nLocalId, ulong nRefId, out TouchDirection touchDirection)
        {
            // Default only; the caller must ignore it when null is returned.
            touchDirection = TouchDirection.Head;
            if (_containers != null)
            {
                foreach (ISFCTouchedContainer ctr in _containers)
                {
                    // Only segments are searched, so an element is never attached directly to a
                    // branch or action block here.
                    if (ctr is SFCTouchedSegment)
                    {
                        SFCTouchedSegment sfcTouchedSegment = ctr as SFCTouchedSegment;
                        LDictionary<TouchDirection, ulong> ldic = sfcTouchedSegment.Touch.Touches;
                        // Two rules, checked per entry in container order, with the first hit
                        // winning. If an entry holds the element's own id, the segment is waiting
                        // for this element at that end. If a Tail entry holds the id the element's
                        // input points to, the element follows the segment's last element.
                        // Example: a segment with Head=5, Tail=7 and an element with id 9 whose
                        // input refers to 7 returns Tail.
                        foreach (KeyValuePair<TouchDirection, ulong> kvp in ldic)
                        {
                            if (kvp.Value == nLocalId)
                            {
                                touchDirection = kvp.Key;
                                return sfcTouchedSegment;
                            }
                            if (kvp.Value == nRefId)
                            {
                                // A Head entry equal to nRefId means both share a predecessor, not
                                // that they chain, so it is not treated as a match.
                                if (kvp.Key != TouchDirection.Head)
                                {
                                    touchDirection = TouchDirection.Tail;
                                    return sfcTouchedSegment;
                                }
                            }
                        }
                    }
                    // don't care about other container types!
                }
            }
            return null; // not found
        }

        /// <summary>
        /// Places one element into the flow. If a segment is found, the element is inserted at the
        /// head or appended at the tail, and that end's id is moved on. Otherwise a new segment
        /// holding only this element is created and registered. A call only extends or starts one
        /// segment; it never joins two existing segments.
        /// </summary>
        private void ConnectOrCreate(GraphicalObjectBase gob, ISFCSegmentElement sfcSegmentElement)
        {
            if (sfcSegmentElement == null)
            {
                return;
            }

            TouchDirection touchDirection;
            // With no input connection the element's own id is used for both lookups, so only the
            // own-id rule of GetReferencingContainer can match.
            ulong nIdGraphicalObjectRefLocIdInPoint = gob.LocalId;
            IEnumerable<Connection> input_connections = gob.GetInputConnections();
            if (input_connections != null)
            {
                // Only the first input connection is followed; further inputs are not considered
                // for placement.
                nIdGraphicalObjectRefLocIdInPoint = input_connections.First().RefLocalId;
            }

            ISFCTouchedContainer ctRefGraphicalObjectInPoint = GetReferencingContainer(gob.LocalId, nIdGraphicalObjectRefLocIdInPoint, out touchDirection);
            if (ctRefGraphicalObjectInPoint != null)
            {
                SFCTouchedSegment sfcTouchedSegment = ctRefGraphicalObjectInPoint as SFCTouchedSegment;
                if (sfcTouchedSegment != null)
                {
                    ISFCSegment sfcSegment = sfcTouchedSegment.SFCItem as ISFCSegment;
                    if (touchDirection == TouchDirection.Head)
                    {
                        // The element becomes the new first element. Example: Head=5 and this
                        // element has id 5 with input from 3, so Head becomes 3; with no input the
                        // head is closed by removing it.
                        sfcSegment.InsertElement(0, sfcSegmentElement);
                        if (input_connections != null)
                        {
                            sfcTouchedSegment.Touch.Set(TouchDirection.Head, nIdGraphicalObjectRefLocIdInPoint);
                        }
                        else
                        {
                            sfcTouchedSegment.Touch.Remove(TouchDirection.Head);
                        }
                    }
                    else if (touchDirection == TouchDirection.Tail)
                    {
                        // The element becomes the new last element, so Tail moves to its id and
                        // the next successor can match it.
                        sfcSegment.AppendElement(sfcSegmentElement);
                        sfcTouchedSegment.Touch.Set(TouchDirection.Tail, gob.LocalId);
                    }
                }
            }
            else
            {
                // create a segment
                if (sfcSegmentElement != null)
                {
                    ISFCSegment sfcSegment = _sfcElementFactory.CreateSegment();
                    sfcSegment.AppendElement(sfcSegmentElement);

                    SegmentTouch segmentTouch;

                    // A new segment's Head is the id its first element reads from, and its Tail is
                    // the element itself. With no input only Tail is set, so nothing can be
                    // prepended by the Head rule.
                    if (input_connections != null)
                    {
                        Connection con = input_connections.First();
                        ulong nConRefId = con.RefLocalId;
                        segmentTouch = new SegmentTouch(nConRefId, gob.LocalId);
                    }
                    else
                    {
                        segmentTouch = new SegmentTouch();
                        segmentTouch.Set(TouchDirection.Tail, gob.LocalId);

                    }
                    ctRefGraphicalObjectInPoint = new SFCTouchedSegment(sfcSegment, segmentTouch);

                    _containers.Add(ctRefGraphicalObjectInPoint);
                }
            }
        }

        /// <summary>
        /// Walks backwards from a convergence along first inputs until it reaches a divergence.
        /// Example: Div 1 → Step 2 → Trans 3 → Conv 4 visits 3, 2, then returns 1. It returns null
        /// when an object has no input or the lookup yields null.
        /// </summary>
        private Divergence FindDivergence(Convergence convergence)
        {
            GraphicalObjectBase gobTest = convergence;
            Divergence divFound = null;

            while (gobTest != null)
            {
                IEnumerable<Connection> input_connections = gobTest.GetInputConnections();
                if (input_connections == null)
                {
                    break;
                }

                Connection con = input_connections.First();
                if (con != null)
                {
                    ulong uLocalIdRef = con.RefLocalId;
                    gobTest = _sfc[uLocalIdRef];
                    // A nested convergence is resolved to its own divergence by recursion, and the
                    // walk continues from there. The inner branch is skipped, so its divergence is
                    // not mistaken for the outer one.
                    if (gobTest is Convergence)
                    {
                        gobTest = FindDivergence(gobTest as Convergence);
                    }
                    else if (gobTest is Divergence)
                    {
                        divFound = gobTest as Divergence;
                        break;
                    }
                }
            }
            return divFound;
        }

        /// <summary>
        /// Copies vendor attributes from the object's add data onto the element. It reads each
        /// "attribute" child of an "attributes" element and sets the value of the element's
        /// attribute with the same GUID. Entries that have an empty GUID or no matching attribute
        /// are ignored. sfcElement must implement ISFCAttributeContainer, because the direct cast
        /// throws otherwise.
        /// </summary>
        private void SetAttributes(GraphicalObjectBase gob, ISFCElement sfcElement)
        {
            string sValue;
            if (gob.AddData != null)
            {
                XmlDocument xmlDocument = gob.AddData[SFC._3S_PLCOPENXML_SFC_ELEMENT];
                Guid guidAttribute;
                if (xmlDocument != null)
                {
                    XmlNode node = xmlDocument["attributes"];
                    if (node != null && node.NodeType == XmlNodeType.Element)
                    {
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.NodeType == XmlNodeType.Element && n.Name=="attribute")
                            {
                                guidAttribute = GraphicalXmlHelper.ReadSFCAttribute(n as XmlElement, _reporter, out sValue);
                                if (guidAttribute != Guid.Empty)
                                {
                                    ISFCAttribute sfcAttribute = ((ISFCAttributeContainer)sfcElement).GetAttribute(guidAttribute);
                                    if (sfcAttribute != null)
                                    {
                                        sfcAttribute.Value.Value = sValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



        #region IImplementationPartFactory<SFCImplementationPart> Members

        public SFCImplementationPart CreateImplementationPart(Comment comment)
        {
            // Debug.Fail only stops debug builds; in release the comment is consumed and
            // discarded.
            Debug.Fail("Comments must be associated with elements.");
            _pending.Remove(comment.LocalId);
            return null;
        }

        /// <summary>
        /// Errors, connectors and continuations are consumed without a warning and produce no
        /// element.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Error error)
        {
            _pending.Remove(error.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Connector connector)
        {
            _pending.Remove(connector.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Continuation continuation)
        {
            _pending.Remove(continuation.LocalId);
            return null;
        }

        /// <summary>
        /// The block only produces anything when its first input refers to a Step. The container
        /// records the block id and the step id, and each action is built through the Action
        /// overload. That overload also records the action in results. An unconnected block, or one
        /// attached to another object type, yields nothing and no warning.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(ActionBlock actionBlock)
        {
            _pending.Remove(actionBlock.LocalId);

            IEnumerable<Connection> input_connections = actionBlock.GetInputConnections();
            if (input_connections != null)
            {
                ulong nTargetId = input_connections.First().RefLocalId;
                GraphicalObjectBase gobTarget = _sfc[nTargetId];
                if (gobTarget !=null)
                {
                    Step stepTarget = gobTarget as Step;
                    if (stepTarget!= null)
                    {
                        SFCTouchedActionBlock sfcActionBlockTouched = new SFCTouchedActionBlock(actionBlock.LocalId, nTargetId);
                        SFCImplementationPart sfcIPAction;
                        ISFCActionAssociation sfcElementAction;

                        foreach (Action action in actionBlock.Actions)
                        {
                            sfcIPAction = CreateImplementationPart(action);
                            sfcElementAction = sfcIPAction._sfcElement as ISFCActionAssociation;
                            ReadAddData(action.AddData, sfcElementAction, _reporter);
                            sfcActionBlockTouched.Add(sfcElementAction);
                        }
                        _containers.Add(sfcActionBlockTouched);
                    }
                }
            }
            // Null even on success; the actions are reached through the container added to
            // _containers.
            return null;
        }

        /// <summary>
        /// Vendor elements, blocks, out and in-out variables, labels, jumps and returns have no SFC
        /// counterpart here; each one is consumed with a warning naming its kind.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(VendorElement vendorElement)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_VendorElementIgnored);
            _pending.Remove(vendorElement.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Block block)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_BlockIgnored);
            _pending.Remove(block.LocalId);
            return null;
        }

        /// <summary>
        /// No warning: in-variables are read by the transition overload as conditions, so consuming
        /// them here loses nothing that is used.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(InVariable inVariable)
        {
            _pending.Remove(inVariable.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(OutVariable outVariable)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_OutVariableIgnored);
            _pending.Remove(outVariable.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(InOutVariable inOutVariable)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_InOutVariableIgnored);
            _pending.Remove(inOutVariable.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Label label)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_LabelIgnored);
            _pending.Remove(label.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Jump jump)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_JumpIgnored);
            _pending.Remove(jump.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Return ret)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_ReturnIgnored);
            _pending.Remove(ret.LocalId);
            return null;
        }

        /// <summary>
        /// Order matters: the step is stored in results before ConnectOrCreate places it, and
        /// add-data readers run last, once the step has its name, initial flag and attributes.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Step step)
        {
            _pending.Remove(step.LocalId);
            ISFCStep sfcStep = _sfcElementFactory.CreateStep();
            SetAttributes(step, sfcStep);
            sfcStep.Name.Value.Value = step.Name;
            sfcStep.InitStep = step.IsInitial;
            _results[step.LocalId] = sfcStep;

            ConnectOrCreate(step, sfcStep);

            ReadAddData(step.AddData, sfcStep, _reporter);

            return new SFCImplementationPart(sfcStep);
        }

        public SFCImplementationPart CreateImplementationPart(MacroStep macroStep)
        {
            _pending.Remove(macroStep.LocalId);
            ISFCMacro sfcMacro = _sfcElementFactory.CreateMacro();
            SetAttributes(macroStep, sfcMacro);
            sfcMacro.Name.Value.Value = macroStep.Name;

            // The macro body is copied element by element, by index, into the new macro's own
            // segment.
            ISFCSegment macroSegment = macroStep.SegmentMacro;

            if (macroSegment != null)
            {
                for (int i = 0; i < macroSegment.ElementCount; i++)
                {
                    sfcMacro.GetSegment().AppendElement(macroSegment.GetElement(i));
                }
            }
            _results[macroStep.LocalId] = sfcMacro;

            ConnectOrCreate(macroStep, sfcMacro);

            ReadAddData(macroStep.AddData, sfcMacro, _reporter);

            return new SFCImplementationPart(sfcMacro);
        }

        /// <summary>
        /// A jump step becomes an SFC jump whose name is the jump target, not a name of its own.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(JumpStep jumpStep)
        {
            _pending.Remove(jumpStep.LocalId);
            ISFCJump sfcJump = _sfcElementFactory.CreateJump();
            SetAttributes(jumpStep, sfcJump);
            sfcJump.Name.Value.Value = jumpStep.Target;
            _results[jumpStep.LocalId] = sfcJump;

            ConnectOrCreate(jumpStep, sfcJump);

            ReadAddData(jumpStep.AddData, sfcJump, _reporter);


            return new SFCImplementationPart(sfcJump);
        }

        public SFCImplementationPart CreateImplementationPart(Transition transition)
        {
            _pending.Remove(transition.LocalId);
            ISFCTransition sfcTransition = _sfcElementFactory.CreateTransition();
            SetAttributes(transition, sfcTransition);
            // The transition name comes from the first condition connection only when it leads to
            // an InVariable, whose expression is used. For an inline expression or any other
            // source, the name keeps whatever the element factory set.
            ConnectionPointIn cpi = transition.GetConditionConnections;
            if (cpi != null)
            {
                if (cpi.ConnectionsOrExpression is Connections)
                {
                    IList<Connection> inCons = (cpi.ConnectionsOrExpression as Connections).GetInputConnections();
                    if (inCons != null && inCons.Count > 0)
                    {
                        Connection con = inCons[0];
                        GraphicalObjectBase gob = _sfc[con.RefLocalId];
                        InVariable inVar = gob as InVariable;
                        if (inVar != null)
                        {
                            sfcTransition.Name.Value.Value = inVar.Expression;
                        }
                    }
                }
            }
            
            _results[transition.LocalId] = sfcTransition;

            ConnectOrCreate(transition, sfcTransition);

            ReadAddData(transition.AddData, sfcTransition, _reporter);


            return new SFCImplementationPart(sfcTransition);
        }

        /// <summary>
        /// Divergences produce nothing here; the branch is built when the matching convergence is
        /// processed.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Divergence divergence)
        {
            _pending.Remove(divergence.LocalId);
            return null;
        }

        /// <summary>
        /// Builds a branch from the convergence and the divergence found behind it. Parallel is
        /// taken from the divergence's simultaneous flag. The outer touch runs from the
        /// divergence's predecessor (Head) to the convergence (Tail). The inner tail holds the
        /// divergence id, and there is one inner head for each convergence input.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Convergence convergence)
        {
            _pending.Remove(convergence.LocalId);

            Divergence divFound = FindDivergence(convergence);
            if (divFound != null)
            {
                // create a synchro branch

                ISFCBranch sfcBranch = _sfcElementFactory.CreateBranch();
                SetAttributes(convergence, sfcBranch);
                sfcBranch.Parallel = divFound.Simultaneous;
                sfcBranch.Name.Value.Value = divFound.Name;
                SegmentTouch segmentTouch = new SegmentTouch();
                IEnumerable<Connection> input_connections = divFound.GetInputConnections();
                ulong ulConRefLocalId;
                if (input_connections != null)
                {
                    ulConRefLocalId = input_connections.First().RefLocalId;
                    segmentTouch.Set(TouchDirection.Head, ulConRefLocalId);
                }
                // Tail is set even when the divergence has no input, so the object after the
                // convergence can still attach to the branch.
                segmentTouch.Set(TouchDirection.Tail, convergence.LocalId);

                
                SFCTouchedBranch sfcTouchBranch = new SFCTouchedBranch(sfcBranch, segmentTouch);

                // Elements whose input is the divergence start the inner paths, so the divergence
                // id marks the inner tail.
                sfcTouchBranch.InnerTail = new TailTouch(divFound.LocalId);

                IEnumerable<Connection> inputCons = convergence.GetInputConnections();
                ulong ulRefLocId;
                if (inputCons != null)
                {
                    foreach (Connection con in inputCons)
                    {
                        ulRefLocId =con.RefLocalId;
                        // Each convergence input is the last object of one inner path; for
                        // example, inputs 12 and 15 give two HeadTouch entries.
                        sfcTouchBranch.AddInnerHead(new HeadTouch(ulRefLocId));
                    }
                }
                _containers.Add(sfcTouchBranch);
                // The branch is stored under the divergence's local id, not the convergence's, so
                // lookups by either object resolve to the same branch only through this key.
                _results[divFound.LocalId] = sfcBranch;

                ReadAddData(convergence.AddData, sfcBranch, _reporter);

                return new SFCImplementationPart(sfcBranch);
            }
            else
            {
                // Without a divergence the convergence is consumed, a warning is reported and no
                // branch is built.
                _reporter.ReportWarning(string.Format(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_NoDivergenceForConvergence));
            }


            return null;
        }

        /// <summary>
        /// Ladder elements (coils, contacts and power rails) have no SFC counterpart; each is
        /// consumed with a warning.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Coil coil)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_CoilIgnored);
            _pending.Remove(coil.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(Contact contact)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_ContactIgnored);
            _pending.Remove(contact.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(LeftPowerRail leftPowerRail)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_LeftPowerRailIgnored);
            _pending.Remove(leftPowerRail.LocalId);
            return null;
        }

        public SFCImplementationPart CreateImplementationPart(RightPowerRail rightPowerRail)
        {
            _reporter.ReportWarning(PELTELOR.ElreVia.PLCopenXML.Properties.Resources.ImportWarning_SFC_RightPowerRailIgnored);
            _pending.Remove(rightPowerRail.LocalId);
            return null;
        }

        /// <summary>
        /// Builds an action association named after the referenced action. It also stores the
        /// association in results and runs add-data readers on it.
        /// </summary>
        public SFCImplementationPart CreateImplementationPart(Action action)
        {
            _pending.Remove(action.LocalId);

            ISFCActionAssociation aa = _sfcElementFactory.CreateActionAssociation();
            SetAttributes(action, aa);
            aa.Name.Value.Value = action.Reference;
            string sQualifier;
            // Maps the qualifier to its text form; any value not listed falls back to "N".
            switch (action.Qualifier)
            {
                case Qualifier.P1: sQualifier = "P1"; break;
                case Qualifier.N: sQualifier = "N"; break;
                case Qualifier.P0: sQualifier = "P0"; break;
                case Qualifier.R: sQualifier = "R"; break;
                case Qualifier.S: sQualifier = "S"; break;
                case Qualifier.L: sQualifier = "L"; break;
                case Qualifier.D: sQualifier = "D"; break;
                case Qualifier.P: sQualifier = "P"; break;
                case Qualifier.DS: sQualifier = "DS"; break;
                case Qualifier.DL: sQualifier = "DL"; break;
                case Qualifier.SD: sQualifier = "SD"; break;
                case Qualifier.SL: sQualifier = "SL"; break;
                default: sQualifier = "N"; break;
            }

            // The duration is appended after a space when present. For example, D with "T#5s"
            // gives "D T#5s", and N with no duration gives "N".
            aa.Qualifier.Value.Value = sQualifier +  (String.IsNullOrEmpty(action.Duration) ? "" : " " + action.Duration);
            // Add, unlike the indexer used by the other overloads, throws ArgumentException when
            // this local id is already in results.
            _results.Add(action.LocalId, aa);
            ReadAddData(action.AddData, aa, _reporter);
            return new SFCImplementationPart(aa);

        }
        #endregion
    }
}
