/*
 * Sets up a visual element from its init data and keeps it in step when later edits arrive. Init
 * looks up the installed element type and builds the member list and property tree from that
 * type's description tree. It then picks a shape implementation by element type, applies defaults
 * keyed on the element name and on the project's visualization style, and finally subscribes to
 * the shape's change events. Init must run before IsToUpdate or Update, because both forward to
 * the shape object that Init assigns. Update clears or rebuilds cached state for one kind of
 * change and then always passes the same flag on to that shape.
 */
namespace PELTELOR.ElreVia.VisualElem
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Compression;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.TextDocument;
    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.VisualElem.RendererEditor.Trace;
    using PELTELOR.ElreVia.VisualElem.Trace.Objects;
    using PELTELOR.ElreVia.VisualElemRepository;
    using PELTELOR.ElreVia.VisualObject;
    using PELTELOR.ElreVia.VisualStyles;

    /// <summary>
    /// Implementation of the IGenericObject interface.
    /// </summary>
    public partial class GenericVisualElem : GenericObject2, IVisualElem17, IVisualElemSpecialPainting
    {
        /// <summary>
        /// Runs once per element; the order matters because later steps read state from earlier
        /// ones: the member list must exist before any default is added, and the shape object must
        /// exist before the style pass at the end calls it. If the element type has no description
        /// tree, the method returns right after creating an empty member list, so no delegate,
        /// defaults, style values or event handlers are set up.
        /// </summary>
        internal void Init(IVisualElemInitData2 initData)
        {
            InstanceName = initData.Identifier;

            // The sentinel's children are cleared first, so calling Init again starts from an
            // empty child list rather than appending to the old one.
            _sentinel.RemoveAllChilds();

            // The repository lookup by type name decides everything that follows; an unknown type
            // is rejected with an exception before any other field is touched.
            IVisualElementIdentification it = Common.VisualElementRepository.FindInstalledElement(initData.TypeName);
            if (it == null)
                throw new InvalidOperationException(String.Format(Strings.ElementNotInstalled_Pattern, initData.TypeName));
            _stTypeName = it.TypeName;
            _stName = it.Name;
            _sentinel.Item.Name = _stName;

            // Each language-model slot gets a fresh random Guid, so two elements of the same type
            // never share these ids; e.g. a count of 3 yields three new Guids, and a count of 0
            // yields an empty array.
            if (it is IVisualElementIdentification3)
            {
                this._guidsLanguageModel = new Guid[((IVisualElementIdentification3)it).NumberOfLanguageModelGuids];
                for (int i = 0; i < this._guidsLanguageModel.Length; i++)
                {
                    this._guidsLanguageModel[i] = Guid.NewGuid();
                }
            }

            // Only the newer init-data interfaces carry the id, the hotkey setup and the project
            // handle, so each is read with a type test and simply skipped for older callers.
            if (initData is IVisualElemInitData3)
            {
                _Id = ((IVisualElemInitData3)initData).Id;
            }

            IVisualElemInitData4 id4 = initData as IVisualElemInitData4;
            if (id4 != null)
            {
                _editorContext.SetHoteysInfo(id4.AvailableHotkeysProvider as IAvailableHotkeysProvider, id4.HotkeysConfiguration as IHotkeysConfiguration);
            }

            // The member list is created and given its owner before the early return below, so
            // even an element without a description tree has a usable, empty list.
            _memberList = new VisualElemMemberList();
            _memberList.SetOwner(this);

            _originalDescriptionTree = OptimizedTypeNodeTree.TreeForElement(_stTypeName);
            if (_originalDescriptionTree == null)
                return;

            // The owning-object Guid must be set before the property tree is built and before the
            // trace branch uses it to read the owning object.
            OwningObjectGuid = initData.OwningObjectGuid;

            CreatePropertyTree();

            IVisualizationStyle visuStyle = null;
            if (initData is IVisualElemInitData5)
            {
                string stLibraryBasedOnStyle = string.Empty;
                // A project handle of -1 means no project, so visuStyle stays null; every later
                // style lookup uses the null-conditional call and falls back to its built-in
                // default.
                if (((IVisualElemInitData5)initData).ProjectHandle != -1)
                {
                    visuStyle = Common.StyleUtilities.DeriveStyle(((IVisualElemInitData5)initData).ProjectHandle, OwningObjectGuid, out stLibraryBasedOnStyle);
                }
            }
            // One shared entry variable is reused for each style lookup, so it is reset to null
            // before each TryGetEntry; otherwise a failed lookup could leave an earlier entry in
            // place.
            IVisualizationStyleEntry visuStylEntry = null;

            // The delegate is created before the type switch so that AfterCreate further down can
            // run on it once the shape is in place.
            CreateVisualElemDelegate(it);

            // init all entries in tree list that has a value
            this.CreateMemberEntriesForInializedValues();

            // The element type picks the shape object and whether the element counts as
            // rectangular; an unknown type throws, which stops Init before the delegate's
            // AfterCreate and the style pass.
            switch (it.ElementType)
            {
                case VisualElementType.Rectangular:
                    {
                        AssignRectElemDelegate(initData.InitByDefault);
                        // Image, Button, Line and Group get frame and color defaults here;
                        // AddDefaultMemberIfNeeded only adds a member that is missing, so values
                        // already loaded from the type's description tree are kept.
                        if ((_stName == "Image") ||
                            (_stName == "Button") ||
                            (_stName == "Line") ||
                            (_stName == "Group"))
                        {
                            if (_stName == "Image")
                            {
                                bool bShowframe = true;

                                visuStylEntry = null;
                                // The style stores this boolean as an int, so any value above zero
                                // turns the frame on; if the entry is missing or has another type,
                                // the frame stays on.
                                visuStyle?.TryGetEntry("Image-Default-Show-Frame", out visuStylEntry);
                                if ((visuStylEntry != null) && (visuStylEntry.Type == VisualizationStyleEntryType.Boolean))
                                {
                                    bShowframe = ((int)visuStylEntry.Value > 0);
                                }
                                this.AddDefaultMemberIfNeeded("m_bShowFrame", true, bShowframe);

                                string stIsotropicType = "ISOTROPIC";
                                visuStylEntry = null;
                                // The scale type comes from the style only when the entry is a
                                // string; otherwise "ISOTROPIC" is used.
                                visuStyle?.TryGetEntry("Image-Default-Scale-Type", out visuStylEntry);
                                if ((visuStylEntry != null) && (visuStylEntry.Type == VisualizationStyleEntryType.String))
                                {
                                    stIsotropicType = (string)visuStylEntry.Value;
                                }
                                this.AddDefaultMemberIfNeeded("m_nIsotropicType", true, stIsotropicType);
                            }
                            else
                            {
                                this.AddDefaultMemberIfNeeded("m_bShowFrame", true, true);
                            }

                            if (_stName == "Button")
                            {
                                this.AddDefaultMemberIfNeeded("m_StaticColors.dwNormalColor", true, 13947080u);
                            }
                            else
                            {
                                this.AddDefaultMemberIfNeeded("m_StaticColors.dwNormalColor", true, (uint)Color.Black.ToArgb());
                            }
                            this.AddDefaultMemberIfNeeded("m_StaticColors.dwAlarmColor", true, (uint)Color.Black.ToArgb());
                            // The property tree is rebuilt after the defaults above are added, so
                            // that it includes the members just created.
                            CreatePropertyTree();
                        }
                        m_bRectElement = true;
                        break;
                    }

                case VisualElementType.Polygon:
                    {
                        AssignRectElemDelegate(initData.InitByDefault);
                        // Polygon and pie elements use their own shape classes and are marked
                        // non-rectangular, unlike the rectangular and custom branches.
                        _veVisualElem = new VisualPolygon(this, _memberList, initData.InitByDefault, true);
                        m_bRectElement = false;
                        break;
                    }

                case VisualElementType.Pie:
                    {
                        AssignRectElemDelegate(initData.InitByDefault);
                        _veVisualElem = new VisualPie(this, _memberList, initData.InitByDefault, true);
                        m_bRectElement = false;
                        break;
                    }
                case VisualElementType.Custom:
                    {
                        // Custom elements use the plain rectangle shape and also get a new
                        // frame-info object that is attached to this element.
                        _veVisualElem = new VisualRectElem(this, _memberList, initData.InitByDefault);
                        if (_stName == "Frame")
                        {
                            this.AddDefaultMemberIfNeeded("m_bShowFrame", true, true);
                            this.AddDefaultMemberIfNeeded("m_nIsotropicType", true, "FIXED");
                            if (_stName == "Button")
                            {
                                this.AddDefaultMemberIfNeeded("m_StaticColors.dwNormalColor", true, 13947080u);
                            }
                            else
                            {
                                this.AddDefaultMemberIfNeeded("m_StaticColors.dwNormalColor", true, (uint)Color.Black.ToArgb());
                            }
                            this.AddDefaultMemberIfNeeded("m_StaticColors.dwAlarmColor", true, (uint)Color.Black.ToArgb());
                            CreatePropertyTree();
                        }
                        m_bRectElement = true;
                        _FrameInfo = new VisualFrameInfo();
                        AttachToFrameInfo();
                        break;
                    }
                default:
                    throw new ArgumentException("Unknown VisualElementType");
            }

            // The delegate may be null if the type names none or if creating it failed, so
            // AfterCreate is called only when one exists.
            if (_visualElemDelegate != null)
            {
                _visualElemDelegate.AfterCreate(this);
            }

            // Meters and potentiometers clear this flag, which keeps ImageId from being reset near
            // the end of Init.
            bool bInitStaticTextAndTooltip = true;
            if ("Image".Equals(_stName))
            {
                // From here on the defaults use SetDefaultValue, which also assigns the value to a
                // member that already exists, so they replace values from the description tree
                // rather than only filling gaps.
                SetDefaultValue("m_StaticPosition.iWidth", 150);
                // set default width/height value
                SetDefaultValue("m_StaticPosition.iHeight", 150);
            }
            else if ("Scrollbar".Equals(_stName))
            {
                // For the scrollbar, orientation and the min and max values use
                // GetVisualElemMember with create set, with no assignment after it.
                SetDefaultValue("m_StaticColors.dwNormalColor", 13947080u);
                //orintation horizontal
                GetVisualElemMember("m_Bar.BarOrientation", true, "HORIZONTAL");
                //default min/max
                GetVisualElemMember("m_prMinVal..pVarNumber", true, "0");
                GetVisualElemMember("m_prMaxVal..pVarNumber", true, "100");
            }
            else if ("Meter".Equals(_stName) || "Meter90".Equals(_stName) || "Meter180".Equals(_stName) || "Meter360".Equals(_stName))
            {
                // The four meter names share one set of defaults; only Meter90 and Meter180 get an
                // angle range here, and Meter360 keeps whatever the type defines.
                this.SetDefaultValue("m_stBitmapID", "Zeigerinstrument");
                this.SetDefaultValue("m_Scale.rScaleStart", 0f);
                this.SetDefaultValue("m_Scale.rScaleEnd", 100f);
                this.SetDefaultValue("m_Scale.rMainScale", 20f);
                this.SetDefaultValue("m_Scale.rSubScale", 5f);
                this.SetDefaultValue("m_Labels.LabelPosition", "INSIDE");
                this.SetDefaultValue("m_Labels.unitLabelFormat.pstUnitLabelFormat", "%.1f");
                this.SetDefaultValue("m_StaticPosition.iWidth", 250);
                this.SetDefaultValue("m_StaticPosition.iHeight", 250);
                this.SetDefaultValue("m_Colors.m_ColorAreasConf.bDurableColorAreas", true);
                this.SetDefaultValue("m_nIsotropicType", "FIXED");
                this.SetDefaultValue("m_Arrow.ArrowType", "THIN_3D_ARROW");
                if ("Meter90".Equals(_stName))
                {
                    this.SetDefaultValue("m_Arrow.AngleRange", "TOPRIGHT");
                }
                else if ("Meter180".Equals(_stName))
                {
                    this.SetDefaultValue("m_Arrow.AngleRange", "TOP");
                }
                // Plain "Meter" gets explicit arrow angles, 220 to -40; the other meters instead
                // get a background bitmap id built from their name, e.g. "Meter180" gives
                // "Element-Meter-Meter180-Gray".
                if ("Meter".Equals(_stName))
                {
                    this.SetDefaultValue("m_Arrow.iArrowStart", 220);
                    this.SetDefaultValue("m_Arrow.iArrowEnd", -40);
                }
                else
                {
                    this.SetDefaultValue("m_Background.m_stBitmapID", string.Format("Element-Meter-{0}-Gray", _stName));
                }
                this.SetDefaultValue("m_Scale.dwColor", 16777215u);
                this.SetDefaultValue("m_Scale.b3Deffect", true);
                this.SetDefaultValue("m_Scale.SubScalePosition", "OUTSIDE");
                this.SetDefaultValue("m_Labels.unitLabel.pstUnit", "");
                this.SetDefaultValue("m_Background.m_bOptimizedBackgroundDrawing", true);
                bInitStaticTextAndTooltip = false;
            }
            else if ("Potentiometer".Equals(_stName) || "Potentiometer360".Equals(_stName))
            {
                // Potentiometers reuse most meter defaults with a circle arrow; only
                // Potentiometer360 gets a background bitmap, e.g.
                // "Element-Potentiometer-Potentiometer360-Gray", and a needle movement of 85.
                this.SetDefaultValue("m_stBitmapID", "Zeigerinstrument");
                this.SetDefaultValue("m_Scale.rScaleStart", 0f);
                this.SetDefaultValue("m_Scale.rScaleEnd", 100f);
                this.SetDefaultValue("m_Scale.rMainScale", 20f);
                this.SetDefaultValue("m_Scale.rSubScale", 5f);
                this.SetDefaultValue("m_Labels.LabelPosition", "Outside");
                this.SetDefaultValue("m_Labels.unitLabelFormat.pstUnitLabelFormat", "%.1f");
                this.SetDefaultValue("m_StaticPosition.iWidth", 250);
                this.SetDefaultValue("m_StaticPosition.iHeight", 250);
                this.SetDefaultValue("m_Colors.m_ColorAreasConf.bDurableColorAreas", true);
                this.SetDefaultValue("m_nIsotropicType", "FIXED");
                this.SetDefaultValue("m_Arrow.ArrowType", "CIRCLE");
                this.SetDefaultValue("m_Arrow.iArrowStart", 220);
                this.SetDefaultValue("m_Arrow.iArrowEnd", -40);
                this.SetDefaultValue("m_Labels.unitLabel.pstUnit", "");
                if ("Potentiometer360".Equals(_stName))
                {
                    this.SetDefaultValue("m_Background.m_stBitmapID", string.Format("Element-Potentiometer-{0}-Gray", _stName));
                    this.SetDefaultValue("m_Positioning.iNeedleMovement", 85);
                }
                this.SetDefaultValue("m_Scale.b3Deffect", true);
                this.SetDefaultValue("m_Scale.dwColor", 16777215u);
                this.SetDefaultValue("m_Background.m_bOptimizedBackgroundDrawing", true);
                bInitStaticTextAndTooltip = false;
            }
            else if ("DipSwitch".Equals(_stName) || "PowerSwitch".Equals(_stName) || "PushSwitch".Equals(_stName) || "PushSwitchLed".Equals(_stName) || "RockerSwitch".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticPosition.iWidth", 70);
                this.SetDefaultValue("m_StaticPosition.iHeight", 70);
                // All five switch names share a 70 by 70 size and a bitmap id built from the name,
                // e.g. "DipSwitch" gives "Element-Switch-DipSwitch-Gray".
                this.SetDefaultValue("m_Background.m_stBitmapID", string.Format("Element-Switch-{0}-Gray", _stName));
            }
            else if ("RotarySwitch".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticPosition.iWidth", 70);
                this.SetDefaultValue("m_StaticPosition.iHeight", 70);
                this.SetDefaultValue("m_bColorChange", false);
                this.SetDefaultValue("m_Background.m_stBitmapID", "Element-Switch-RotarySwitch-Gray");
            }
            else if ("Lamp1".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticPosition.iWidth", 70);
                this.SetDefaultValue("m_StaticPosition.iHeight", 70);
                this.SetDefaultValue("m_Background.m_stBitmapID", "Element-Lamp-Lamp1-Yellow");
            }
            else if ("WaitingSymbolCube".Equals(_stName) || "WaitingSymbolFlower".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticPosition.iWidth", 70);
                this.SetDefaultValue("m_StaticPosition.iHeight", 70);
            }
            else if ("Bar Display".Equals(_stName) || "BarDisplayImage".Equals(_stName))
            {
                this.SetDefaultValue("m_Scale.rScaleStart", 0f);
                this.SetDefaultValue("m_Scale.rScaleEnd", 100f);
                this.SetDefaultValue("m_Scale.rMainScale", 20f);
                this.SetDefaultValue("m_Scale.rSubScale", 5f);
                this.SetDefaultValue("m_Bar.BarOrientation", "HORIZONTAL");
                this.SetDefaultValue("m_Labels.unitLabelFormat.pstUnitLabelFormat", "%.1f");
                this.SetDefaultValue("m_StaticPosition.iWidth", 300);
                // The whole m_Bar member is created before the remaining bar defaults; the image
                // variant is 50 high with a background bitmap, while the plain bar display is 30
                // high.
                this.GetVisualElemMember("m_Bar", true, null);
                this.SetDefaultValue("m_nIsotropicType", "FIXED");
                this.SetDefaultValue("m_Labels.unitLabel.pstUnit", "");
                if ("BarDisplayImage".Equals(_stName))
                {
                    this.SetDefaultValue("m_Background.m_stBitmapID", "Element-BarDisplayImage-Gray");
                    this.SetDefaultValue("m_StaticPosition.iHeight", 50);
                }
                else
                {
                    this.SetDefaultValue("m_StaticPosition.iHeight", 30);
                }
                this.SetDefaultValue("m_Scale.dwColor", 16777215u);
                this.SetDefaultValue("m_Scale.b3Deffect", true);
                this.SetDefaultValue("m_Background.m_bOptimizedBackgroundDrawing", true);
            }
            else if ("Histogram".Equals(_stName))
            {
                this.SetDefaultValue("m_Scale.rScaleStart", 0f);
                this.SetDefaultValue("m_Scale.rScaleEnd", 100f);
                this.SetDefaultValue("m_Scale.rMainScale", 20f);
                this.SetDefaultValue("m_Scale.rSubScale", 5f);
                this.SetDefaultValue("m_Labels.unitLabelFormat.pstUnitLabelFormat", "%.1f");
                this.SetDefaultValue("m_StaticPosition.iWidth", 250);
                this.SetDefaultValue("m_StaticPosition.iHeight", 150);
                this.SetDefaultValue("m_Colors.bUseColorAreas", true);
                this.SetDefaultValue("m_Labels.unitLabel.pstUnit", "");
                // The relative bar width is stored as an int; 80 * 0.75 is 60.0, which the cast
                // turns into 60.
                this.SetDefaultValue("m_rRelBarWidth", (int)(80 * 0.75));
            }
            else if ("Label".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticTexts.pstText", Strings.LabelDefaultName);
            }
            else if ("Checkbox".Equals(_stName))
            {
                this.SetDefaultValue("m_StaticTexts.pstText", Strings.CheckboxDefaultName);
            }
            else if (_stName == "RadioButton")
            {
                ITypeNode RadioButtonAreaList = null;
                // The radio-button area list is read from a member created here if needed, and is
                // used only if its value really is a type node.
                IVisualElemMember vem = GetVisualElemMember("m_Elements.RadioButtonArea", true, null);
                if (vem != null && vem.Value != null && vem.Value is ITypeNode)
                {
                    RadioButtonAreaList = (ITypeNode)vem.Value;
                }

                // If the list has more than one child and its first child is a dynamic array, two
                // entries are added to it, so that the texts for indexes 0 and 1 below can be set;
                // otherwise those two paths may not exist yet.
                if (RadioButtonAreaList != null && RadioButtonAreaList.ChildCount > 1)
                {
                    IDynamicArrayNode RadioButtonAreax = RadioButtonAreaList.GetChild(0) as IDynamicArrayNode;
                    if (RadioButtonAreax != null)
                    {
                        RadioButtonAreax.AddChildren(2);
                    }
                }


                SetDefaultValue("m_Elements.RadioButtonArea.Areas.[0].Texts.pstText", Strings.RadioButtonDefaultName);
                SetDefaultValue("m_Elements.RadioButtonArea.Areas.[1].Texts.pstText", Strings.RadioButtonDefaultName);
                SetDefaultValue("m_StaticPosition.iHeight", 150);
                SetDefaultValue("m_StaticPosition.iWidth", 150);
            }
            else if ("TextEditor".Equals(_stName))
            {
                SetDefaultValue("m_StaticPosition.iWidth", 250);
                SetDefaultValue("m_StaticPosition.iHeight", 150);
            }
            else if ("TabControl".Equals(_stName))
            {
                SetDefaultValue("m_StaticPosition.iWidth", 250);
                SetDefaultValue("m_StaticPosition.iHeight", 150);
            }
            else if ("GroupBox".Equals(_stName))
            {
                SetDefaultValue("m_StaticPosition.iWidth", 250);
                SetDefaultValue("m_StaticPosition.iHeight", 150);
                SetDefaultValue("m_bClip", true);
                SetDefaultValue("m_bDrawFrame", true);
                SetDefaultValue("m_bHeadline", true);
                SetDefaultValue("m_nIsotropicType", "FIXED");
                SetDefaultValue("m_StaticTexts.pstText", Strings.GroupBoxDefaultName);
                // A group box starts with an empty, non-null array of nested elements.
                NestedElements = new IVisualElem[] { };
            }
            else if ("SpinControl".Equals(_stName))
            {
                string stNewValue = "1";
                SetDefaultValue("m_pInterval..pVarNumber", stNewValue);
            }
            else if ((("Trace".Equals(_stName) && "VisuFbElemRuntimeTrace".Equals(initData.TypeName, System.StringComparison.OrdinalIgnoreCase)) ||
                      ("Trend".Equals(_stName) && "VisuFbElemTrend".Equals(initData.TypeName, System.StringComparison.OrdinalIgnoreCase))))
            {
                IMetaObject mobRead = null;
                try
                {
                    // If the owning-object Guid is not valid, the exception is swallowed and
                    // mobRead stays null, so no packet name is set.
                    mobRead = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, this._guidOwningObject);
                }
                catch (InvalidObjectGuidException)
                {
                }

                if (mobRead != null)
                {
                    // The owning object is cast straight to IVisualObject; if it is something
                    // else, the cast throws and Init stops here.
                    IVisualObject viobj = (IVisualObject)mobRead.Object;

                    IVisualElemList lst = viobj.VisualElemList;
                    // Every element in the owning object's list whose type name is a trace or
                    // trend type is counted, ignoring case, and that count decides the number in
                    // the packet name.
                    int numOfTraces = 0;
                    if (lst != null)
                    {
                        foreach (IVisualElem e in lst)// sentinel is in list
                        {
                            if ("VisuFbElemRuntimeTrace".Equals(e.TypeName, System.StringComparison.OrdinalIgnoreCase) ||
                                "VisuFbElemTrend".Equals(e.TypeName, System.StringComparison.OrdinalIgnoreCase))
                            {
                                numOfTraces++;
                            }
                        }
                    }

                    // If there is no Trace member yet, one is created holding a new trace-manager
                    // packet bundle, so the naming below has a packet to work on.
                    IVisualElemMember vemp = GetVisualElemMember("Trace");
                    if (vemp == null)
                    {
                        ElementPacketBundle ec = new ElementPacketBundle(TraceMgrPacket.CreateInstance());
                        vemp = GetVisualElemMember("Trace", true, ec);
                    }

                    ITraceMgrPacketContainer traceMgrPacketContainerTrace = null;
                    if (vemp != null && vemp.Value != null)
                    {
                        traceMgrPacketContainerTrace = vemp.Value as ITraceMgrPacketContainer;
                    }

                    if (traceMgrPacketContainerTrace != null)
                    {
                        // The packet name is the owning object's name plus the next number, e.g.
                        // an object "Main" that already lists 2 trace or trend elements gives
                        // "Main_Trace3".
                        traceMgrPacketContainerTrace.Packet.PacketName = String.Format("{0}_Trace{1}",
                            mobRead.Name,
                            numOfTraces + 1);
                    }
                }
            }

            {
                // init all elements that are to init by style 
                IStyleEntriesVisualElementAttributesEvaluator visuElemAttributes = (IStyleEntriesVisualElementAttributesEvaluator)ComponentManager.Singleton.CreateInstance(Guids.StyleElementAttributesEvaluator);
                // The evaluator is created through the component manager and primed with this
                // element's type name; its initializations then say which member paths take their
                // defaults from the style.
                visuElemAttributes.Intialize(initData.TypeName);

                foreach (IInitializationFromStyle t in visuElemAttributes.GetStyleInitializations())
                {
                    // A color becomes a named style color only if the style exists, the entry name
                    // is not "empty" and the style has that entry; in every other case the default
                    // color's ARGB value is stored as a uint.
                    if (t.Type == VisualizationStyleEntryType.Color)
                    {
                        ArrayList vals = new ArrayList();
                        Color col = (Color)t.DefaultValue;
                        if (t.StyleEntryName != "empty")
                        {
                            bool bNamedColor = false;
                            if (visuStyle != null)
                            {
                                visuStyle.TryGetEntry(t.StyleEntryName, out visuStylEntry);
                                if (visuStylEntry != null)
                                {
                                    NamedStyleColor namedStyleColor = new NamedStyleColor(col, t.StyleEntryName);
                                    vals.Add(namedStyleColor);
                                    bNamedColor = true;
                                }
                            }
                            if (!bNamedColor)
                            {
                                vals.Add((uint)col.ToArgb());
                            }
                        }
                        else
                        {
                            vals.Add((uint)col.ToArgb());
                        }

                        // The value is passed as a one-item ArrayList, whether it holds a named
                        // color or a raw uint.
                        this.SetDefaultValue(t.MemberPath, vals);
                    }
                    else if (t.Type == VisualizationStyleEntryType.Font)
                    {
                        var fonts = new ArrayList();

                        var font = (IVisualizationStyleFont)t.DefaultValue;
                        Color color2 = Color.Empty;

                        // get the color of the default font via lookup of the style with the appropriate name
                        visuStylEntry = null;
                        // Style fonts take their color from the "Font-Default-Color" entry when it
                        // is a color entry; otherwise they use black.
                        visuStyle?.TryGetEntry("Font-Default-Color", out visuStylEntry);
                        if ((visuStylEntry != null) && (visuStylEntry.Type == VisualizationStyleEntryType.Color))
                        {
                            color2 = (Color)visuStylEntry.Value;
                        }

                        // The entry name "empty" again marks a value with no style link, which
                        // gives a plain font description instead of a named style font.
                        if (t.StyleEntryName != "empty")
                        {
                            var namedFont = new NamedStyleFont(t.StyleEntryName, font.Name, font.Size, font.Style, (color2 != Color.Empty) ? color2 : Color.Black);
                            fonts.Add(namedFont);
                        }
                        else
                        {
                            var fontDescription = new FontDescription(font.Name, font.Size, font.Style, (color2 != Color.Empty) ? color2 : Color.Black);
                            fonts.Add(fontDescription);
                        }

                        this.SetDefaultValue(t.MemberPath, fonts);
                    }
                    else if (t.Type == VisualizationStyleEntryType.String)
                    {
                        this.SetDefaultValue(t.MemberPath, t.DefaultValue);
                    }
                }

                // This is the first use of the shape object outside the type switch, so every
                // branch that does not throw must leave it assigned by now.
                _veVisualElem.DetermineHasStaticCenter(this, true);

                // Alarm colors and line width use GetVisualElemMember with create set rather than
                // SetDefaultValue, so no separate assignment follows when the member already
                // exists.
                this.GetVisualElemMember("m_StaticColors.AlarmColors.dwFillColor", true, (uint)Color.White.ToArgb());
                this.GetVisualElemMember("m_StaticColors.AlarmColors.dwFrameColor", true, (uint)Color.Black.ToArgb());

                this.GetVisualElemMember("m_StaticElementLook.iLineWidth", true, 1u);


                // Initialisation of the text position is at default the middle
                {
                    // Text alignment defaults to centered both ways unless the style has string
                    // entries for horizontal or vertical alignment.
                    string sHAlignment = "HCENTER";
                    string sVAlignment = "VCENTER";


                    visuStylEntry = null;
                    visuStyle?.TryGetEntry("Default-Text-Properties_Horizontal-Alignment", out visuStylEntry);
                    if ((visuStylEntry != null) && (visuStylEntry.Type == VisualizationStyleEntryType.String))
                    {
                        sHAlignment = (string)visuStylEntry.Value;
                    }

                    visuStylEntry = null;
                    visuStyle?.TryGetEntry("Default-Text-Properties_Vertical-Alignment", out visuStylEntry);
                    if ((visuStylEntry != null) && (visuStylEntry.Type == VisualizationStyleEntryType.String))
                    {
                        sVAlignment = (string)visuStylEntry.Value;
                    }
                    this.GetVisualElemMember("m_pStaticTextProperties..HorizontalAlignment", true, sHAlignment);
                    this.GetVisualElemMember("m_pStaticTextProperties..VerticalAlignment", true, sVAlignment);
                }


                // A sub-element type, when given, sets one enum member to its value, e.g. to
                // choose a variant of the installed element.
                if (initData.SubElementType != null)
                {
                    this.GetVisualElemMember(initData.SubElementType.EnumMemberName, true, initData.SubElementType.EnumValue);
                }


                OwningObjectGuid = initData.OwningObjectGuid;

                // The property tree is rebuilt once more, so that it covers the members added by
                // the name defaults and the style pass above.
                CreatePropertyTree();

                // Color-area members are created only for plain "Meter" and the two bar displays,
                // matching the color-area defaults set for them earlier.
                if ("Meter".Equals(_stName))
                {
                    this.GetVisualElemMember("m_Colors.m_ColorAreasConf.ColorAreas", true, null);
                }
                else if ("Bar Display".Equals(_stName) || "BarDisplayImage".Equals(_stName))
                {
                    this.GetVisualElemMember("m_Colors.ColorAreas", true, null);
                }

                if (bInitStaticTextAndTooltip)
                {
                    // Only elements that kept the flag set have their image id cleared; meters and
                    // potentiometers keep the background bitmap set above.
                    this.ImageId = string.Empty;
                }

                InitStaticTextAndTooltip();

                // The handlers are attached last, so any change events the shape raises while the
                // defaults above are applied happen before this element is listening.
                _veVisualElem.ElementDescriptionChanged += new VisualElementDescriptionChangedHandler(this.OnElementDescriptionChanged);
                _veVisualElem.RectangleChanged += new VisualElementRectangleChangedHandler(this.OnRectangleChanged);
            }
        }

        private IVisualizationStyleEntry VisualizationStyleFont(object p)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Walks every top-level node of the description tree and creates a member for each leaf
        /// that already has a value.
        /// </summary>
        private void CreateMemberEntriesForInializedValues()
        {
            foreach (ITypeNode tn in DescriptionTree.TypeNodes)
                CreateMemberEntriesForInializedValues(tn);
        }

        /// <summary>
        /// Recurses depth-first: a basic type node with a non-null value becomes a member keyed by
        /// its CRC id and full path, a basic node with a null value is skipped, and any other node
        /// is searched through its children.
        /// </summary>
        private void CreateMemberEntriesForInializedValues(ITypeNode tn)
        {
            System.Diagnostics.Debug.Assert(tn != null);

            IBasicTypeNode btn = tn as IBasicTypeNode;
            if (btn != null)
            {
                if (btn.Value != null)
                    this.GetVisualElemMember(btn.CRCIdNumber, btn.CompletePath, true, btn.Value); // add new member with value
            }
            else
            {
                foreach (ITypeNode node in tn)
                    CreateMemberEntriesForInializedValues(node);
            }
        }

        /// <summary>
        /// Adds an VisualElemMember for the specified StylePath if it's not possible to search for the 
        /// StylePath. This is done because there are many versions and much libraries which are
        /// not aware of the StylePath attribute.
        /// </summary>
        private void AddDefaultMemberIfNeeded(string stPath, bool bCreate, object objValue)
        {
            // Checks if an VisualElemMember exists with the StylePath
            if (GetVisualElemMember(stPath, false, null) == null)
            {
                // It doesn't exists, so add the VisualElem Member to the visuElem.
                GetVisualElemMember(stPath, bCreate, objValue);
            }
        }

        /// <summary>
        /// Create visual elm delegate with GUID IVisualElemDelegateGuid from the current element's metafile.
        /// </summary>
        /// <param name="elem">IVisualElementIdentification interface of the parsed meta file.</param>
        private void CreateVisualElemDelegate(IVisualElementIdentification elem)
        {
            // Only types that implement the fourth identification interface can name a delegate; a
            // null or empty Guid string means there is none.
            if (elem is IVisualElementIdentification4)
            {
                string stGuid = ((IVisualElementIdentification4)elem).GetVisualElemDelegateGuid();
                if (!string.IsNullOrEmpty(stGuid))
                {
                    // The Guid string is saved in the "@@IVisualElemDelegate" member after the
                    // create call, whether or not an instance was actually obtained.
                    this.CreateVisualElemDelegate(stGuid);
                    // save GUID to visu element 
                    this.GetVisualElemMember("@@IVisualElemDelegate", true, stGuid);
                }
            }

        }

        /// <summary>
        /// Create visual elm delegate with GUID in string.
        /// </summary>
        /// <param name="stGuid">GUID in string for visu elem delegate.</param>
        private void CreateVisualElemDelegate(string stGuid)
        {
            // Building a Guid from a badly formed string throws a FormatException, which ends Init
            // at this point.
            Guid gdVisuElemDelGuid = new Guid(stGuid);
            object o = ComponentManager.Singleton.CreateInstance(gdVisuElemDelGuid);

            // An object that is not a visual element delegate is not stored; an error goes to the
            // message service and the delegate field is left as it was.
            if (o is IVisualElemDelegate)
            {
                _visualElemDelegate = (IVisualElemDelegate)o;
            }
            else
            {
                string stMessage = string.Format(Strings.NoIVisualElemDelegate_Message, stGuid);
                SystemInstances.Engine.MessageService.Error(stMessage);
            }
        }

        /// <summary>
        /// Sets the value of the member by the path (stPath), creating the member if it does not exist.
        /// </summary>
        private void SetDefaultValue(string stPath, object initValue)
        {
            // Creates the member with the value if it is missing, then assigns the value again so
            // that an existing member is overwritten too; if no member comes back, nothing
            // happens.
            IVisualElemMember member = GetVisualElemMember(stPath, true, initValue);
            if (member != null)
                member.Value = initValue;
        }

        /// <summary>
        /// Determines whether an already created object needs an update for the given type of modifications
        /// </summary>
        /// <param name="updateFlags">indicates which changes should be mirrored during the update</param>
        public bool IsToUpdate(VisualUpdateFlags updateFlags)
        {
            // None asks for an update when a deprecated description tree is still present or a
            // repaint is pending; the three flags that this class itself handles always need one.
            bool bUpdate = false;
            if (updateFlags == VisualUpdateFlags.None)
            {
                bUpdate |= (_DescriptionTreeDeprecated != null);
                bUpdate |= Repaint;
            }
            else if (updateFlags == VisualUpdateFlags.TextAndTooltips ||
                        updateFlags == VisualUpdateFlags.VisualElemMembers ||
                        updateFlags == VisualUpdateFlags.FontDescription)
            {
                bUpdate = true;
            }
            // When this class finds no reason, the shape object decides, so a flag not handled
            // here still gets an answer.
            if (!bUpdate)
                bUpdate = _veVisualElem.IsToUpdate(updateFlags);

            return bUpdate;
        }

        /// <summary>
        /// Updates an already created object based on the given type of modifications
        /// </summary>
        /// <param name="updateFlags">indicates which changes should be mirrored during the update</param>
        public void Update(VisualUpdateFlags updateFlags)
        {
            // Each case clears or rebuilds only the state that belongs to its kind of change; the
            // shape object is updated afterwards in every case.
            switch (updateFlags)
            {
                case VisualUpdateFlags.None:
                    // A deprecated description tree still present is turned into members, and a
                    // pending repaint raises the element-changed notification.
                    if (_DescriptionTreeDeprecated != null)
                        CreateMemberListFromDescriptionTree();
                    if (Repaint)
                        OnElementChanged();
                    break;
                case VisualUpdateFlags.TextAndTooltips:
                    // A non-empty text or tooltip is added to the owning object's global text list
                    // and its returned id stored; null or empty text clears the id to an empty
                    // string.
                    if (_vemText.Value != null && _vemText.Value.ToString().Length > 0)
                        TextId = Utilities.AddTextToGlobalTextList(_guidOwningObject, _vemText.Value.ToString(), null);
                    else
                        TextId = String.Empty;
                    if (_vemTooltip.Value != null && _vemTooltip.Value.ToString().Length > 0)
                        TooltipId = Utilities.AddTextToGlobalTextList(_guidOwningObject, _vemTooltip.Value.ToString(), null);
                    else
                        TooltipId = String.Empty;

                    break;
                case VisualUpdateFlags.VisualElemMembers:
                    // Member changes drop the sentinel, both description trees and both
                    // property-view lookup tables, and mark every configured complex input's
                    // property view as invalid, so all of them are built anew on next use.
                    this._sentinel = null;
                    this._originalDescriptionTree = null;
                    this._cachedDescriptionTree = null;
                    this.m_htObject2PropertyViewNode.Clear();
                    this.m_htPropertyViewItem2TypeNodeId.Clear();
                    foreach (ComplexInput ip in _htConfiguredComplexInputs.Values)
                    {
                        ip.InvalidatePropertyView();
                    }
                    break;
                case VisualUpdateFlags.FontDescription:
                    // A font change only drops the cached description tree; the original tree and
                    // the lookup tables stay as they are.
                    _cachedDescriptionTree = null;
                    break;
            }
            _veVisualElem.Update(updateFlags);
        }
    }
}
