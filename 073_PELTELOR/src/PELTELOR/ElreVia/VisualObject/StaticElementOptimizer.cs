/*
 * Splits a visualization's elements into a static part, which is painted once into a byte buffer,
 * and the remaining elements, which stay in a reduced element list. GetStaticElementBuffer paints
 * qualifying static elements through a painter component, and GetElementListWithoutStaticElements
 * drops the same kind of elements from the list, so both must keep matching rules on which element
 * counts as static, which frames block and when z-order optimization applies. Both do nothing for
 * dialog visualizations or older compiler versions: the buffer method then returns null and the
 * list method returns the original list. StaticElementBuffer accumulates the painted bytes and
 * command counts and is stored with the object through its serialized fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisualObject
{
    public class StaticElementOptimizer
    {
        /// <summary>
        /// True as soon as any recorded rectangle intersects the element's rectangle; an empty list
        /// never intersects.
        /// </summary>
        private static Boolean IntersectsStaticFrameRect(List<Rectangle> staticFrameRectangles, Rectangle elemRect)
        {
            foreach (Rectangle frame in staticFrameRectangles)
            {
                if (frame.IntersectsWith(elemRect))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Paints static elements into a new buffer in list order, tracking rectangles of frames
        /// and, with z-order optimization, of dynamic elements. Returns null when the visualization
        /// is a dialog or the compiler is older than 3.5.1.
        /// </summary>
        public IStaticElementBuffer GetStaticElementBuffer(IVisualElemList elemList, int nProjectHandle, Guid objectGuid, Guid applicationGuid, ByteOrder byteOrder)
        {
            IStaticElementBuffer staticElementBuffer = null;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            Boolean bVisuIsDialog = false;
            // The dialog test is made only from compiler 3.5.2 on; earlier versions treat every
            // visualization as a non-dialog.
            if (mo != null && CodeGeneration.CompilerVersions.GE_V35_2)
            {
                bVisuIsDialog = Utilities.IsDialogVisualization(mo);
            }
            if (CodeGeneration.CompilerVersions.GE_V35_1 && !bVisuIsDialog)
            {
                // The painter comes from the component manager; the newer interface is also given
                // the project namespace, with null mapped to an empty string.
                IVisualElementPainter3 painter = (IVisualElementPainter3)ComponentManager.Singleton.CreateInstance(GuidVisualElementPainter);
                IVisualElementPainter4 painter4 = painter as IVisualElementPainter4;
                if (painter4 != null)
                {
                    String stNamespace;
                    stNamespace = ProjectHandleToNamespaceMapping.Singleton.GetProjectNamespace(nProjectHandle, applicationGuid);
                    if (stNamespace == null)
                        stNamespace = String.Empty;
                    painter4.Initialize(nProjectHandle, objectGuid, stNamespace);
                }
                else
                    painter.Initialize(nProjectHandle, objectGuid);
                IFlatVisualElementList flatList = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(GuidFlatVisualElemList);
                flatList.Initialize(elemList);
                List<Rectangle> staticFrameRectangles = new List<Rectangle>();
                IEnumerable enumerable = flatList;
                // From compiler 3.5.2 only the top-level elements are walked instead of the
                // flattened list.
                if (CodeGeneration.CompilerVersions.GE_V35_2)
                {
                    enumerable = elemList;
                }
                Boolean bDoStaticElementZOrderOptimization = DoStaticElementZOrderOptimization(elemList);
                staticElementBuffer = new StaticElementBuffer();
                // Example without optimization: for static A, dynamic B, static C, only A is
                // painted, because B ends the walk. With optimization, B's rectangle is recorded
                // and C is painted only if it does not intersect B.
                foreach (IVisualElem elem in enumerable)
                {
                    Boolean bIsStatic = IsStaticElement(elem, nProjectHandle, objectGuid);
                    Rectangle rectElem = new Rectangle();
                    elem.GetRect(ref rectElem, true, true);

                    // Without optimization the static part is only the leading run of static
                    // elements, so the first dynamic element stops painting.
                    if (!bIsStatic)
                    {
                        if (!bDoStaticElementZOrderOptimization)
                            break;
                        else
                            staticFrameRectangles.Add(rectElem);
                        continue;
                    }
                    else if (elem.TypeName.ToLowerInvariant() != StaticElementOptimizer.FrameTypeNameToLower && !IntersectsStaticFrameRect(staticFrameRectangles, rectElem))
                    {
                        Boolean bContinue = true;
                        // Static non-frame elements clear of every recorded rectangle go into the
                        // buffer.
                        painter.DrawElement(elem, true, staticElementBuffer, byteOrder, ref bContinue);
                    }
                    else if (elem.TypeName.ToLowerInvariant() != StaticElementOptimizer.FrameTypeNameToLower && IntersectsStaticFrameRect(staticFrameRectangles, rectElem))
                    {
                        // A static element overlapping a recorded rectangle is not painted: with
                        // optimization it is skipped, otherwise painting stops there.
                        if (bDoStaticElementZOrderOptimization)
                            continue;
                        else
                            break;
                    }
                    else if (elem.TypeName.ToLowerInvariant() == StaticElementOptimizer.FrameTypeNameToLower)
                    {
                        // Static frames are not painted; their rectangles are only recorded so
                        // later overlapping elements are kept out of the buffer.
                        staticFrameRectangles.Add(rectElem);
                    }
                }
            }
            return staticElementBuffer;
        }

        /// <summary>
        /// An element is static when its static member holds true; the member's value must be a
        /// boxed bool. Without that member, or below compiler 3.5.1, the element is dynamic.
        /// </summary>
        public static Boolean IsStaticElement(IVisualElem elem, int nProjectHandle, Guid objectGuid)
        {
            if (CodeGeneration.CompilerVersions.GE_V35_1)
            {
                IVisualElemMember member = elem.GetVisualElemMember(StaticElementMemberPath);
                if (member != null)
                    return (Boolean)member.Value;
            }
            return false;
        }

        /// <summary>
        /// True only when every element in the flattened list supports the newer element interface
        /// and reports a static position; an empty list yields true.
        /// </summary>
        public static Boolean HasElementListWithStaticPositions(IVisualElemList elemList)
        {
            IFlatVisualElementList flatList = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(GuidFlatVisualElemList);
            flatList.Initialize(elemList);
            Boolean bStatic = true;
            foreach (IVisualElem element in flatList)
            {
                if (element is IVisualElem16)
                {
                    // Once the result is false the short-circuit skips HasStaticPosition for the
                    // remaining elements.
                    bStatic = bStatic && ((IVisualElem16)element).HasStaticPosition();
                }
                else
                {
                    bStatic = false;
                }
            }
            return bStatic;
        }

        public static Boolean DoStaticElementZOrderOptimization(IVisualElemList elemListOrg)
        {
            if (Common.DisableStaticElementZOrderOptimization)
                return false;
            return CodeGeneration.CompilerVersions.GE_V35_3_40 && HasElementListWithStaticPositions(elemListOrg);
        }

        /// <summary>
        /// Builds a new list holding every element not painted into the static buffer, so a static
        /// element that GetStaticElementBuffer would paint must be dropped here too.
        /// </summary>
        public static IVisualElemList GetElementListWithoutStaticElements(IVisualElemList elemListOrg, int nProjectHandle, Guid objectGuid)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            Boolean bVisuIsDialog = false;
            if (mo != null && CodeGeneration.CompilerVersions.GE_V35_2)
            {
                bVisuIsDialog = Utilities.IsDialogVisualization(mo);
            }            
            // Same dialog and version conditions as the buffer method; when they fail the original
            // list is returned untouched.
            if (CodeGeneration.CompilerVersions.GE_V35_1 && !bVisuIsDialog)
            {
                Boolean bDoStaticElementZOrderOptimization = DoStaticElementZOrderOptimization(elemListOrg);
                List<Rectangle> staticFrameRectangles = new List<Rectangle>();
                IVisualElemList elemListNew = (IVisualElemList)ComponentManager.Singleton.CreateInstance(GuidVisualElemList);
                // Without optimization this flag means "still in the leading static run": it is
                // ANDed with each element's static state and cleared once any non-frame element is
                // kept.
                Boolean bDoesOverlapStaticFrame = true;
                for (int i = 0; i < elemListOrg.Count; i++)
                {
                    IVisualElem elem = elemListOrg[i];
                    Boolean bIsStatic = IsStaticElement(elem, nProjectHandle, objectGuid);
                    bDoesOverlapStaticFrame = bDoesOverlapStaticFrame && bIsStatic;
                    // With optimization the flag is simply the current element's static state, so
                    // static elements after dynamic ones can still be removed.
                    if (bDoStaticElementZOrderOptimization)
                        bDoesOverlapStaticFrame = bIsStatic;
                    Rectangle rectElem = new Rectangle();
                    elem.GetRect(ref rectElem, true, true);

                    // Rectangles recorded from earlier frames, and with optimization from earlier
                    // kept elements, decide whether this element may be dropped.
                    Boolean bDoesOverlap = IntersectsStaticFrameRect(staticFrameRectangles, rectElem);
                    // Example without optimization: for static A, static B, dynamic C, static D, A
                    // and B are dropped, while C and D are kept because C ends the static run.
                    if (bDoesOverlapStaticFrame && elem.TypeName.ToLowerInvariant() != StaticElementOptimizer.FrameTypeNameToLower && !bDoesOverlap)
                    {
                        // static non frame element which does not intersect affected static frame elements can be removed
                        continue;
                    }
                    else
                    {
                        // Frames in the static run stay in the list and also block later elements
                        // that overlap them.
                        if (bDoesOverlapStaticFrame && elem.TypeName.ToLowerInvariant() == StaticElementOptimizer.FrameTypeNameToLower)
                        {
                            staticFrameRectangles.Add(rectElem);
                            elemListNew.Add(elem);
                        }
                        else
                        {
                            // With optimization each kept element's rectangle is recorded, so
                            // later static elements overlapping it are kept as well.
                            if (bDoStaticElementZOrderOptimization)
                                staticFrameRectangles.Add(rectElem);
                            bDoesOverlapStaticFrame = false;
                            elemListNew.Add(elem);
                        }
                    }
                }
                // The new list starts empty, so the background bitmap and color settings are
                // copied from the original to keep the reduced list looking the same.
                if (elemListNew is IVisualElemList3 && elemListOrg is IVisualElemList3)
                {
                    IBackgroundSettings backgroundOrg = ((IVisualElemList3)elemListOrg).Background;
                    IBackgroundSettings backgroundNew = ((IVisualElemList3)elemListNew).Background;
                    backgroundNew.UseBackgroundBitmap = backgroundOrg.UseBackgroundBitmap;
                    backgroundNew.UseBackgroundColor = backgroundOrg.UseBackgroundColor;
                    backgroundNew.BackgroundBitmapId = backgroundOrg.BackgroundBitmapId;
                    backgroundNew.BackgroundColor = backgroundOrg.BackgroundColor;
                }
                return elemListNew;
            }
            return elemListOrg;
        }
        
        /// <summary>
        /// Component type IDs passed to the component manager to create the painter, the flattened
        /// list and an empty element list.
        /// </summary>
        static readonly Guid GuidVisualElementPainter = new Guid("{417E3EB5-BBB3-410a-82BD-3FB019091184}");
        static readonly Guid GuidFlatVisualElemList = new Guid("{E9944537-8140-42d4-AEA4-CE359EE646D6}");

        static readonly Guid GuidVisualElemList = new Guid("{F285C9A3-7019-446b-B98C-CCEC3A0AF8FA}");

        /// <summary>
        /// Member path whose boolean value marks an element as static.
        /// </summary>
        static readonly String StaticElementMemberPath = "__StaticElementMember";
        /// <summary>
        /// Compared against lower-cased type names, so frame detection ignores case.
        /// </summary>
        static readonly String FrameTypeNameToLower = "visufbframe";
    }

    /// <summary>
    /// Holds the painted bytes of the static elements plus the total number of drawing commands
    /// they contain; both fields are serialized and deep-copied with the object.
    /// </summary>
    [TypeGuid("{53ACC612-2285-4EF5-9CE7-9F340B0F399A}")]
    [StorageVersion("3.5.1.0")]
    public class StaticElementBuffer : GenericObject2, IStaticElementBuffer
    {
        public StaticElementBuffer()
        {
            _staticElementBuffer = new List<byte>();
            _iCommandCount = 0;
        }

        /// <summary>
        /// Appends the first iSize bytes of the given buffer, so iSize must not exceed its length,
        /// and adds the command count to the running total.
        /// </summary>
        public void AddBuffer(Byte[] buffer, Int32 iSize, Int32 iCommandCount)
        {
            for (int i = 0; i < iSize; i++)
                _staticElementBuffer.Add(buffer[i]);
            _iCommandCount += iCommandCount;
        }

        [DefaultSerialization("StaticElementBuffer")]
        [DefaultDuplication(DuplicationMethod.DeepCopy)]
        [StorageVersion("3.5.1.0")]
        private List<Byte> _staticElementBuffer;
        
        [DefaultSerialization("StaticElementCommandCount")]
        [DefaultDuplication(DuplicationMethod.DeepCopy)]
        [StorageVersion("3.5.1.0")]
        private Int32 _iCommandCount;
        
        /// <summary>
        /// Returns a fresh copy on each access, so changes to the returned array do not reach the
        /// stored buffer.
        /// </summary>
        public Byte[] ByteArray
        {
            get
            {
                return _staticElementBuffer.ToArray();
            }
        }

        public Int32 CommandCount
        {
            get
            {
                return _iCommandCount;
            }
        }
    }

}
