namespace PELTELOR.ElreVia.VisualElem {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.PropertyView;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.VisuGenerated;

    /// <summary>
    /// Class represents a visual element in the structure description language.
    /// </summary>
    public partial class GenericVisualElem : GenericObject2, IVisualElem17, IVisualElemMemberProvider, IVisualElemSpecialPainting
    {
        // The two constants were missing from the source. The fixed identification that version 2.3
        // stored by accident is taken to be the element's storage id (its TypeGuid); the table
        // delegate is VisualTableElemDelegate's TypeGuid.
        private static readonly Guid GUID_FIX_ELEM_GUID_FROM23 = new Guid("{F86C2928-8614-4cca-824B-E819AC4D58C4}");
        private const string GUID_VISUAL_TABLE_DELEGATE = "{BC2A4FA5-14BB-4918-8204-CD9A59198925}";

        private void AssignRectElemDelegate(bool bInitByDefault) {
            // Table variants differ only in their member paths. Null means no row header, and
            // AlarmBanner uses the element height as its row height. Unlisted names get a plain
            // rectangle delegate.
            switch(_stName) {
            case "Table":
                _veVisualElem = new VisualTableElem(this, _memberList, bInitByDefault,"RowHeaderWidth","ShowRowHeader" ,"RowHeight");
                break;
            case "ComboBoxTable":
                _veVisualElem = new VisualTableElem(this, _memberList, bInitByDefault,null,null ,"RowHeight");
                break;
            case "AlarmTable":
                _veVisualElem = new VisualTableElem(this, _memberList, bInitByDefault,"GeneralTableConfiguration.RowHeaderWidth","GeneralTableConfiguration.ShowRowHeader","GeneralTableConfiguration.RowHeight");
                break;
            case "AlarmBanner":
                _veVisualElem = new VisualTableElem(this, _memberList, bInitByDefault,null,null, "m_StaticPosition.iHeight" );
                break;
            case "Group":
            case "GroupBox":
                _veVisualElem = new VisualGroupElem(this, _memberList, bInitByDefault);
                break;
            default:
                _veVisualElem = new VisualRectElem(this, _memberList, bInitByDefault);
                    break;
                }
            }

        /// <summary>
        /// This method is called after deserialization and cloning
        /// </summary>
        /// <remarks>
        /// This ensures the visual element's own TypeNode tree is (re)built
        /// after CreateMemberListFromDescriptionTree() created the visual
        /// element's own TypeNode tree from its old description tree
        /// </remarks>
        public override void AfterClone() {
            base.AfterClone ();
            // D039765: Cloning the VisuElemFB, e.g. to switch to a new version,
            // requires the same operations as deserialization, e.g. creating a new
            // GUID if the clone isn't the only clone around.
            AfterDuplication ();
        }

        /// <summary>
        /// This method is called after deserialization.
        /// It creates the member list, if the visual element has been deserialized 
        /// from an earlier version and updates to the current storage version.
        /// </summary>
        /// <remarks>
        /// This ensures the visual element's own TypeNode tree is (re)built
        /// after CreateMemberListFromDescriptionTree() created the visual
        /// element's own TypeNode tree from its old description tree
        /// </remarks>
        public override void AfterDeserialize() {
            base.AfterDeserialize ();
            _ObsoletePaintCommands = null;
            AfterDuplication ();
        
            // EN/D021437: spelling error on properties
            // fix storage of visu toggle input
            if(0 < _htConfiguredComplexInputs.Count && _htConfiguredComplexInputs.ContainsKey("VISU_TOGGLEINPUT")) {
                ComplexInput cianew = (ComplexInput)_htConfiguredComplexInputs["VISU_TOGGLEINPUT"];
                _htConfiguredComplexInputs["Visu_ToggleInput"] = cianew;
                cianew.ImplementationNameInternal = "Visu_ToggleInput";
                _htConfiguredComplexInputs.Remove("VISU_TOGGLEINPUT");
            }
        }

        // original method AfterDeserialize or AfterClone wich were formerly for diffrent old storage versions
        private void AfterDuplication() {
            // member list needs to get owner
            _memberList.SetOwner(this);

            // EN/D026857:  Changes FPlot in FBDisp, plcconf boxes
            // yet in D023002 compatible so
            // detected elements
            // set Visual element name to 'Image'
            // set type name to 'VisuFBElemImage'
            if(_stName == "Bitmap" && _stTypeName == "VISUFBELEMBITMAP") {
                _stName = "Image";
                _stTypeName = "VISUFBELEMIMAGE";
            }

            // EN/D13535: Alarm Classes need element unique guids
            // This storage id was stored accidentially, remove this because 
            // kernel project does not need to know this guid. And as there might be 
            // two instances of the same alarm class in one project and needs to be different.
            if(_guidIdentification == GUID_FIX_ELEM_GUID_FROM23) {
                // Only that one fixed GUID is replaced with a fresh one. Every other
                // identification survives deserialization unchanged.
                _guidIdentification = Guid.NewGuid();
            }

            // version prior to D10857
            if(null != _DescriptionTreeDeprecated) {
                // This must run before any member is read. It replaces _memberList entirely, and
                // it clears the deprecated tree, so the conversion happens at most once per
                // element.
                CreateMemberListFromDescriptionTree();
            }
            // Special case: Creation of VisualTableElem delegate fails because Table type 
            // has no own delegate ClsID to trigger delegate creation in  CreateVisualElem()
            IVisualElemMember veMemberDelegate = GetVisualElemMember("@@IVisualElemDelegate");
            // The above delegate member declares bOwn as true, so no additional call of SetOwner is needed here
            if(veMemberDelegate != null && veMemberDelegate.Value != null && veMemberDelegate.Value is string) {
                // The delegate class id is taken from the string member. Table and Histogram fall
                // back to the table delegate only when no such member holds a string.
                CreateVisualElemDelegate((string)veMemberDelegate.Value);
            } else if("Table".Equals(_stName) || "Histogram".Equals(_stName)) {
                CreateVisualElemDelegate(GUID_VISUAL_TABLE_DELEGATE);
            }

            // Rectangle elements keep their deserialized members because the delegate is built
            // with false. The Line and Pie branches below may still swap _veVisualElem for another
            // delegate type.
            if(m_bRectElement) {
                AssignRectElemDelegate(false);
                if (IsFrame) {
                    AttachToFrameInfo();
                    DoFrameIsotropicConversionIfNeeded();
                }
            } else {
                if("Pie".Equals(_stName)) {
                    _veVisualElem = new VisualPie(this, _memberList, false, true);
                } else {
                    _veVisualElem = new VisualPolygon(this, _memberList, false, true);
                }
            }

            // If no tree exists for the type name, the method stops here. Static text and tooltip
            // stay uninitialized, no change handlers are attached, and no layout update is
            // requested.
            _originalDescriptionTree = OptimizedTypeNodeTree.TreeForElement(_stTypeName);
            if(null == _originalDescriptionTree) {
                return;
            }

            InitStaticTextAndTooltip();
            _veVisualElem.DetermineHasStaticCenter(this, false);

            ITypeNodeTree typeNodeTree = DescriptionTree;
            // das AfterClone muss vor der Umwandlung der Polygon- in eine Rechteckelementklasse (bei Line)
            // durchgeführt werden, damit der VisualPolygon.TypeNodesDeleted schon vorher  aufgerufen wird und
            // die TypeNodes m_aPoint0, m_aPoint1 in GenericelemNode gelöscht bzw. umbenannt werden können
            if(_visualElemDelegate != null) {
                _visualElemDelegate.AfterDeserialize(DescriptionTree , this);
            }

            if("Line".Equals(_stName)) {
                bool bLineWithStaticPolygon = false;
                foreach(ITypeNode node in typeNodeTree.TypeNodes) {
                    if(node.Name.Equals("m_StaticPositionPolygon")) {
                        bLineWithStaticPolygon = true;
                    }
                }
                IVisualElemMember iX = GetVisualElemMember("m_StaticPosition.iX", false, 0);
                IVisualElemMember iY = GetVisualElemMember("m_StaticPosition.iY", false, 0);
                IVisualElemMember iWidth = GetVisualElemMember("m_StaticPosition.iWidth", false, 0);
                IVisualElemMember iHeight = GetVisualElemMember("m_StaticPosition.iHeight", false, 0);
                IVisualElemMember lineFromTopLeft = GetVisualElemMember("m_StaticElementLook._bLineFromTopLeft", false, 0);
                // EN/D19162: Some of these update operations cause the rectelement member list to be cleared
                // => save a safe typesafeinteger instance for later operations
                TypeSafeInteger tssiX = new TypeSafeInteger(iX);
                TypeSafeInteger tssiY = new TypeSafeInteger(iY);
                TypeSafeInteger tssiWidth = new TypeSafeInteger(iWidth);
                TypeSafeInteger tssiHeight = new TypeSafeInteger(iHeight);
                
                if(bLineWithStaticPolygon) {
                    VisualRectElem veVisualRectElem = _veVisualElem as VisualRectElem;
                    // EN/D19162: The _bLineFromTopLeft variable took different effects on lines when 
                    // it was stored as property of the visuelemfb:
                    //          _bLineFromTopLeft = TRUE   or FALSE
                    // Lines drawn Up Left      line from     iX, iY + iHeight
                    //                                        to     iX + iWidth, iY
                    // Lines drawn Down Left    line from     iX, iY
                    //   or Down Right          to     iX + iWidth, iY + iHeight
                    // Now there is the issue with storing this for GenericElemNodes to keep the runtime working the same.
                    // As _bLineFromTopLeft can not be written at any childNode what would be its path?
                    // So to change this not on loading visualisation but on maintenance tasks I have chosen
                    // to change the points as also deceiving the visualisation runtime. So to.
                    //
                    // Lines drawn Down Left to Up Right 
                    //                          line from     iX             iY              
                    //                                  to     iX + iWidth    iY + iHeight
                    // Lines drawn Up Left to Down Right
                    //                          line from     iX             iY + iHeight              
                    //                                  to     iX + iWidth    iY 
                    if(null != veVisualRectElem) {
                        bool bOldLine = false;
                        if(null != lineFromTopLeft && ((bool)lineFromTopLeft.Value)) {
                            // When the stored flag is set, the rectangle is flipped vertically so
                            // the member data alone encodes the direction. For example, iY 10 and
                            // iHeight 40 become iY 50 and iHeight -40, and iX and iWidth are
                            // unchanged.
                            iY.Value = tssiY.AsInt + tssiHeight.AsInt;
                            iHeight.Value = -tssiHeight.AsInt;
                            bOldLine = true;
                        }
                        VisualPolygon linePolygon = new VisualPolygon(this, _memberList, true, false);
                        // Points come from the snapshots taken before the flip, so they use the
                        // original numbers. With iX 5, iY 10, iWidth 30, iHeight 40, a flagged
                        // line runs (5,10) to (35,50) and an unflagged one runs (5,50) to (35,10).
                        linePolygon.ModifyPoint(0, new Point(tssiX.AsInt, bOldLine ? tssiY.AsInt : tssiY.AsInt + tssiHeight.AsInt));
                        linePolygon.ModifyPoint(1, new Point(tssiX.AsInt + tssiWidth.AsInt, bOldLine ? tssiY.AsInt + tssiHeight.AsInt : tssiY.AsInt));
                        // The flag and the delegate must change together. From here on the element
                        // is a two-point polygon, and later code branches on m_bRectElement.
                        m_bRectElement = false;
                        _veVisualElem = linePolygon;
                    }
                } else {
                    VisualPolygon linePolygon = _veVisualElem as VisualPolygon;
                    if(null != linePolygon) {
                        // Point 0 and point 1 are read as stored, whichever is really upper left.
                        // If both X and Y rise together or fall together, the line is the top-left
                        // diagonal and the flag is set, creating the member if needed. Any other
                        // case, including a purely horizontal or vertical line, clears an existing
                        // flag and creates none.
                        Point polygonPointTopLeft = linePolygon.GetPoint(0);
                        Point polygonPointBottomRight = linePolygon.GetPoint(1);
                        // Determine if point0 of line is top left or bottom right
                        if(polygonPointTopLeft.X > polygonPointBottomRight.X && polygonPointTopLeft.Y > polygonPointBottomRight.Y ||
                            polygonPointTopLeft.X < polygonPointBottomRight.X && polygonPointTopLeft.Y < polygonPointBottomRight.Y) {
                            lineFromTopLeft = GetVisualElemMember("m_StaticElementLook._bLineFromTopLeft", true, 0);
                            lineFromTopLeft.Value = true;
                        } else if(null != lineFromTopLeft) { 
                            lineFromTopLeft.Value = false;
                        }
                        // Negative extents are made positive and the origin moves to the opposite corner.
                        // For example, iX 50 with iWidth -30 becomes iX 20 with iWidth 30. The
                        // arithmetic uses the snapshots, so a width rewritten above never feeds
                        // back in.
                        if(tssiWidth.AsInt < 0) {
                            iWidth.Value = -tssiWidth.AsInt;
                            iX.Value = tssiX.AsInt + tssiWidth.AsInt;
                        }
                        if(tssiHeight.AsInt < 0) {
                            iHeight.Value = -tssiHeight.AsInt;
                            iY.Value = tssiY.AsInt + tssiHeight.AsInt;
                        }
                        // The line is rebuilt as a rectangle element. The direction now lives only
                        // in _bLineFromTopLeft and the normalized rectangle.
                        m_bRectElement = true;
                        _veVisualElem = new VisualRectElem(this, _memberList, false);
                    }
                }
            } else if("Meter".Equals(_stName)) {
                // EN/D025387: get browsed COBs in a save way, CAUTION: private method call
                IVisualElemMember veMemberParameter= GetVisualElemMember("m_Colors.m_ColorAreasConf.ColorAreas", true, null);
            } else if("Bar Display".Equals(_stName) || "BarDisplayImage".Equals(_stName)) {
                // EN/D025387: get browsed COBs in a save way, CAUTION: private method call
                IVisualElemMember veMemberParameter= GetVisualElemMember("m_Colors.ColorAreas", true, null);
            } else if("Scrollbar".Equals(_stName)) {
                // CAUTION: This fix only solves the problem of visu elem descriptions which were already deserialized as members
                // not as typenode tree.
                // all strings depending on other strings must have the same length, otherwise getvisuelemMember doesn't work.....
                string[,] tbl = new string[3, 2];
                tbl[0, 0] = "m_pValue..pValue";
                tbl[0, 1] = "m_pCurrentValue..pVarNumber";
                tbl[1, 0] = "MinVal";
                tbl[1, 1] = "m_rMinVal";
                tbl[2, 0] = "MaxVal";
                tbl[2, 1] = "m_rMaxVal";
                // First pass: a value is copied to its new member name only when the old member
                // exists and is non-null. Old names with no value are ignored.
                for(int i = 0; i < tbl.GetLength(0); i++) {
                    IVisualElemMember veMemberOld = GetVisualElemMember(tbl[i, 0], false, null);
                    if(veMemberOld != null && veMemberOld.Value != null) {
                        GetVisualElemMember(tbl[i, 1], true, veMemberOld.Value);
                    }
                }
                // This second pass depends on the first. It reads m_rMinVal and m_rMaxVal, which
                // the first pass may have just filled from MinVal and MaxVal, and stores them as
                // strings in the pointer members.
                string[,] tbl2 = new string[2, 2];
                tbl2[0, 0] = "m_rMinVal";
                tbl2[0, 1] = "m_prMinVal..pVarNumber";
                tbl2[1, 0] = "m_rMaxVal";
                tbl2[1, 1] = "m_prMaxVal..pVarNumber";
                for(int i = 0; i < tbl2.GetLength(0); i++) {
                    IVisualElemMember veMemberOld = GetVisualElemMember(tbl2[i, 0], false, null);
                    if(veMemberOld != null && veMemberOld.Value != null) {
                        GetVisualElemMember(tbl2[i, 1], true, veMemberOld.Value.ToString());
                    }
                }
                // RuntimeException in case of old Scrollbar configuration. Update BarOrientation by Width and Height
                if(null == GetVisualElemMember("m_Bar.BarOrientation", false, null)) {
                    int nHeight = 0;
                    int nWidth = 0;
                    IVisualElemMember oldMember = GetVisualElemMember("m_StaticPosition.iWidth", false, null);
                    if(null != oldMember && oldMember.Value != null) {
                        if(oldMember.Value is Int16) {
                            nWidth = (Int16)oldMember.Value;
                        } else if(oldMember.Value is Int32) {
                            nWidth = (Int32)oldMember.Value;
                        }
                    }
                    oldMember = GetVisualElemMember("m_StaticPosition.iHeight", false, null);
                    if(null != oldMember && oldMember.Value != null) {
                        if(oldMember.Value is Int16) {
                            nHeight = (Int16)oldMember.Value;
                        } else if(oldMember.Value is Int32) {
                            nHeight = (Int32)oldMember.Value;
                        }
                    }
                    if(nHeight > nWidth) {
                        GetVisualElemMember("m_Bar.BarOrientation", true, "VERTICAL");
                    } else {
                        GetVisualElemMember("m_Bar.BarOrientation", true, "HORIZONTAL");
                    }
                    GetVisualElemMember("mBar.RunningDirectionHorizontal", true, "LEFT_RIGHT");
                    GetVisualElemMember("mBar.RunningDirectionVertical", true, "TOP_DOWN");
                }
            } else if("Pie".Equals(_stName)) {
                IVisualElemMember iX = GetVisualElemMember("m_StaticPosition.iX", false, 0);
                IVisualElemMember iY = GetVisualElemMember("m_StaticPosition.iY", false, 0);
                IVisualElemMember iWidth = GetVisualElemMember("m_StaticPosition.iWidth", false, 150);
                IVisualElemMember iHeight = GetVisualElemMember("m_StaticPosition.iHeight", false, 150);
                // EN/D19162: Some of these update operations cause the rectelement member list to be cleared
                // => save a safe typesafeinteger instance for later operations
                TypeSafeInteger tssiX = new TypeSafeInteger(iX);
                TypeSafeInteger tssiY = new TypeSafeInteger(iY);
                TypeSafeInteger tssiWidth = new TypeSafeInteger(iWidth);
                TypeSafeInteger tssiHeight = new TypeSafeInteger(iHeight);
                VisualPie vePie = new VisualPie(this, _memberList, true, false);
                vePie.SetRectAfterDuplication(tssiX.AsInt, tssiY.AsInt, tssiWidth.AsInt, tssiHeight.AsInt);
                m_bRectElement = false;
                _veVisualElem = vePie;
            } else if("ComboBoxInteger".Equals(_stName)) {
                // checking whether old Imagepool member (RLX #26847)
                IVisualElemMember member=GetVisualElemMember("m_stImagePool", false,null);
                if(member!=null && member.Value!=null) {
                    string stImagePoolVar=member.Value.ToString();
                    member = GetVisualElemMember("m_pDynamicImagePool..m_stImagePool", false, null);
                    // check whether new member exists
                    if(member==null) {
                        // The old pool name is wrapped in single quotes, so Pool1 becomes 'Pool1'.
                        // This happens only when the new member is absent, so an existing new
                        // value is never overwritten.
                        string stNewImagePoolVar=String.Format("'{0}'", stImagePoolVar);
                        GetVisualElemMember("m_pDynamicImagePool..m_stImagePool", true, stNewImagePoolVar);
                    }
                }
            }

            // Handlers are attached only after every branch above has finished replacing
            // _veVisualElem, so they land on the delegate the element actually keeps.
            _veVisualElem.ElementDescriptionChanged += new VisualElementDescriptionChangedHandler(OnElementDescriptionChanged);
            _veVisualElem.RectangleChanged += new VisualElementRectangleChangedHandler(OnRectangleChanged);
            _memberList.SetOwner(this);
        
            // RLX D022832
            // toggling properties storage for group and groupboxes 
            if((_stName == "Group" || _stName == "GroupBox")) {
                // Only nested elements implementing IVisualElem13 get this element as their
                // parent. Others are left as they are.
                foreach(IVisualElem msElems in NestedElements) {
                    if(msElems is IVisualElem13) {
                        ((IVisualElem13)msElems).NestedElementParent = this;
                }
            }
            }
              
            // The layout update comes last, once the delegate, members and nested parents are all
            // in place.
            Update(VisualUpdateFlags.VUF_ELEMENTLAYOUT);
        }

        private void AttachToFrameInfo() {
            Debug.Assert(_FrameInfo != null);
            
            ITypeNode tabTypeNode = null;
            // m_References is created if it is missing, and its value must be an ITypeNode tree or
            // the cast below throws. Each dynamic array child overwrites FrameElementInfo, so the
            // last one found wins.
            IVisualElemMember referencesMember = GetVisualElemMember("m_References",true,null);
            IVisualElemMember tabRefsMember = null;
            // Only a TabControl gets a Tabs member. For every other element, tabRefsMember stays
            // null and no tab info is set.
            if(ElementName.Equals("TabControl") && DescriptionTree != null) {
                foreach(ITypeNode node in DescriptionTree.TypeNodes) {
                    if(node.CompletePath.Equals("Tabs")) {
                        tabTypeNode = node;
                        break;
                    }
                }
                tabRefsMember = GetVisualElemMember("Tabs", true, tabTypeNode);
            }
            ITypeNode root = (ITypeNode)referencesMember.Value;
            foreach(ITypeNode node in root) {
                if(node is IDynamicArrayNode) {
                    _FrameInfo.FrameElementInfo = new KeyValuePair<DynamicArrayNode, GenericVisualElem>((DynamicArrayNode)node,this);
                }
            }
            if(tabRefsMember != null) {
                root = (ITypeNode)tabRefsMember.Value;
                foreach(ITypeNode node in root) {
                    if(node is IDynamicArrayNode) {
                        _FrameInfo.FrameElementInfoTab = new KeyValuePair<DynamicArrayNode, GenericVisualElem>((DynamicArrayNode)node,this);
                    }
                }
            }
            _FrameInfo.FrameReferenceChanged += new FrameReferenceChangeHandler(OnFrameReferenceChanged);
        }

        /// <summary>
        /// This only records whether the delegate needs a follow-up. The delegate's AfterSerialize
        /// is deferred to the next GetPropertyRootNode or PropertiesChanged call.
        /// </summary>
        public override void BeforeSerialize() {
            if(_visualElemDelegate != null) {
                // Die Benutzung einer Callback-Methode woanders ist aus 2 Gruenden nicht gut:
                //   - einerseits ist das zusätzliche Passen der Referenz auf den Delegatenclient unnötig und  macht Code unübersichtlich 
                //     (und führt zur sonderbaren Abfrage if(callback!=null) und nachfolgender Initialisierung auf Null)
                //   - andererseits wird VisuElemDelegate2.AfterSerialize nicht unmittelbar nach dem VEDel.BeforeSerialize 
                // aufgerufen, sondern erst vor dem nächsten GetPropertyRootNode().
                // Eine Callback-Methode ist nur ok, wenn das VEDel.BeforeSerialize zwei aufrufe erlauben muss, weil 
                // es nur bei einem zweiten Aufruf ordnungsgemäß arbeitet. Der Sinn hinter der Callback-Methode ist 
                // die sonst aufwändige separate Behandlnung in GetObjectData. 
                _bDelayedAfterSerialize = _visualElemDelegate.NeedsAfterSerialize();
            }
        }

        private void AfterSerialize() {
            // The flag is cleared after the call, so each serialization triggers the delegate's
            // AfterSerialize at most once.
            if(_bDelayedAfterSerialize && _visualElemDelegate != null) {
                _visualElemDelegate.AfterSerialize(DescriptionTree , this);
                _bDelayedAfterSerialize = false;
            }
        }

        public void CreateMemberListFromDescriptionTree () {
            _memberList = new VisualElemMemberList ();
            _memberList.SetOwner(this);
            VisualElemMemberListGeneratorVisitor visitor = new VisualElemMemberListGeneratorVisitor (_memberList);
            _DescriptionTreeDeprecated.Accept (visitor);
            _DescriptionTreeDeprecated = null;
        }

        // see GenericObeject
        public IVisualElem Duplicate() {
            // The copy goes through the full AfterDeserialize, including the complex input key
            // correction and the member and delegate rebuild.
            GenericVisualElem veClone = (GenericVisualElem)Clone();
            veClone.AfterDeserialize();
            return veClone;
        }

        /// <summary>
        /// Tree-Knoten für die Eigenschaftenansicht, welche die Knoten aus dem Properties-Ast der
        /// Typdefinition (aktueller Descriptionbaum) und die Member dieses Elements als PropertyViewNodes
        /// hält.
        /// </summary>
        /// <returns>The root node of the Property view tree</returns>
        public object GetPropertyRootNode() {
            AfterSerialize();
            // The tree is built lazily. Handlers that set _sentinel to null force a full rebuild
            // on the next request.
            if(_sentinel == null || _sentinel.ChildCount == 0) {
                CreatePropertyTree();
            }
            return _sentinel;
        }

        // This function is called by subelements to obtain the complete path for a node 
        public string GetCompletePath (IPropertyViewNode node) {
            // Names are joined from the root down with dots. For example, node pstText under
            // m_StaticTexts gives m_StaticTexts.pstText.
            string stCompletePath = node.Item.Name;
            IPropertyViewNode parentNode = node.ParentNode;
            // EN/18: Changed getting parent path to use correct 
            // node property to retrieve parent node
            while(parentNode != null) {
                stCompletePath = parentNode.Item.Name + "." + stCompletePath;
                parentNode = parentNode.ParentNode;
            }
            return stCompletePath;
        }

        private IComplexPropertyChangeListener GetComplexPropertyChangeListener(ITypeNode typeNode) {
            IComplexPropertyChangeListener listener = null;
            if(typeNode.Attributes.HasAttribute("ComplexPropertyChangeListener")) {
                object id = typeNode.Attributes.GetAttributeValue("ComplexPropertyChangeListener");
                // The attribute value must be a GUID string; a malformed one throws here. A
                // created object of the wrong type reports an error and yields null, just like a
                // missing attribute.
                Guid complexPropertyChangeListenerClsid = new Guid((string)id);
                object createdListener = ComponentManager.Singleton.CreateInstance(complexPropertyChangeListenerClsid);
                if(createdListener is IComplexPropertyChangeListener)
                    listener = (IComplexPropertyChangeListener)createdListener;
                else {
                    string stErrorMessage = String.Format(Strings.NoIComplexPropertyChangeListener_Message, id);
                    SystemInstances.Engine.MessageService.Error(stErrorMessage);
                }
            }
            return listener;
        }
        
        private bool IsTextChange(ITypeNode typeNode) {
            bool res = false;
            if(typeNode != null) {
                res = typeNode.CompletePath.EndsWith("m_StaticTexts.pstText") ||
                    typeNode.CompletePath.EndsWith("m_StaticTexts.pstToolTip");
            }
            return res;
        }

        private bool IsImageChange(long id, ITypeNode node) {
            // Get the image id TypeNode first. This may return one node or
            // 2 nodes in case the visualization element has a branch (of
            // property node GenericObject2) for common properties and the
            // common properties branch contains the 'background image' node.
            // Note that in case only visu elem specific nodes exist (at the
            // root), the result will be a one element array.
            ITypeNode[] _originalImageIdNodes = Utilities.FindTypeNodesByAttribute(_originalDescriptionTree,"ImageIdNode");
            // This assigns the cached _vemImageId as a side effect. With several image id nodes, a
            // member is created only for the node whose path matches. With one node, the member is
            // only looked up, never created.
            if(_originalImageIdNodes != null  && _originalImageIdNodes.Length > 0 && _originalImageIdNodes[0] != null) {
                if (_originalImageIdNodes.Length > 1) {
                    foreach(ITypeNode _originalImageIdNode in _originalImageIdNodes) {
                        if (node.CompletePath == _originalImageIdNode.CompletePath) {
                            _vemImageId = GetVisualElemMember(node.CRCIdNumber, node.Name, true, null);
                        }
                    }
                } else {
                    _vemImageId = GetVisualElemMember(_originalImageIdNodes[0].CRCIdNumber, _originalImageIdNodes[0].Name, false, null);
                }
            }
            // Last, it might be worth to check if the member already exists
            else if (node != null && node.Attributes.HasAttribute("ImageIdNode")) {
                _vemImageId = GetVisualElemMember(node.CRCIdNumber, node.Name, true, null);
            }
            // There is no image change when no member was found or when the member id differs.
            return _vemImageId != null && _vemImageId.Id == id;
        }

        private bool IsObjectWrapperChange(IPropertyViewNode pn) {
            return null != pn.Item.ObjectWrapper;
        }

        private bool IsPropertyViewItemTagChange(IPropertyViewNode pn) {
            return pn.Item.Tag is PropertyViewItemTag;
        }

        private bool IsUserManagementItemTagChange(IPropertyViewNode pn) {
            return pn.Item.Tag is UserManagementTag;
        }

        private bool IsComplexInputTagChange(IPropertyViewNode pn) {
            return pn.Item.Tag is ComplexInputTag;
        }

        private bool IsInputDataChange(IPropertyViewNode pn) {
            return pn.Item.Tag is PropertyViewItemTag && ((PropertyViewItemTag)pn.Item.Tag == PropertyViewItemTag.InputData);
        }

        private void PropertiesChanged(IPropertyViewNode pn, ITypeNode typeNode, object nTypeNodeId,
            ref object currentValue, ArrayList oldValues, object[] changedNodes, ArrayList values) {

            bool bSubElementExists = false;
            GenericVisualElem geCurrentElement = GetChangeHandlingElement(typeNode, out bSubElementExists);

            // EN/D021437: newly created visual elements have no ITypeNode member ids but PropertyView nodes as Ids
            if(nTypeNodeId != null) {
                // Any id that is not a property view node is expected to be a boxed long; other
                // types throw on the cast.
                if(!(nTypeNodeId is IPropertyViewNode)) {
                    // id has already been converted
                    long id = (long)nTypeNodeId;

                    // has it to do with an image?
                    if(IsImageChange(id, typeNode)) {
                        geCurrentElement.HandleImageChange(ref currentValue, typeNode);
                    }
                    if(IsObjectWrapperChange(pn)) {
                        geCurrentElement.HandleObjectWrapperChange(pn, id, typeNode, currentValue, oldValues);
                    } else if(!IsValueToIgnore(currentValue)) {
                        geCurrentElement.HandleBaseTypeChange(pn, id, typeNode, ref currentValue, oldValues);
                    }
                    if(IsTextChange(typeNode)) {
                        geCurrentElement.HandleTextChange(
                            typeNode.CompletePath.EndsWith("m_StaticTexts.pstText"),
                            typeNode.CompletePath.EndsWith("m_StaticTexts.pstToolTip"),
                            pn, currentValue, bSubElementExists);
                    }

                    // EN/D20469: Always update the complete visual elem member.
                    // Might be to much but prevents visuelems from bugs on enlargement of elements.
                    _veVisualElem.Invalidate(InvalidationFlags.IF_ELEMMEMBER);
                } else if(IsPropertyViewItemTagChange(pn)) {
                    geCurrentElement.HandlePropertyViewItemTagChange(pn, ref currentValue, oldValues);
                } else if(IsUserManagementItemTagChange(pn)) {
                    geCurrentElement.HandleUserManagementItemTagChange(pn, ref currentValue, oldValues);
                }
            } else if(IsComplexInputTagChange(pn)) {
                geCurrentElement.HandleComplexInputTagChange(pn, oldValues, changedNodes, values, currentValue);
            } else if(IsInputDataChange(pn)) {
                geCurrentElement.HandleInputDataChange(pn, currentValue);              
            } else if(pn.Item.Tag is VisualElementHotkeysPropertiesChangedHelper) {
                // EN/D022552:
                VisualElementHotkeysPropertiesChangedHelper ueh2 = (VisualElementHotkeysPropertiesChangedHelper)pn.Item.Tag;
                oldValues.Add(ueh2.HandlePropertiesChanged(pn, this, currentValue));
            } else {
                // EN/D022850:
                oldValues.Add(pn.Item.DataObject);
            }
            // RLX D022832:
            // If a unit is selected that changes the amount of visible properties (e.g. 
            // "min" and "max" at the axis of a bargraph because a possible bar direction has been selected, 
            // the tree will be completely rebuild
            if(typeNode != null && typeNode.Attributes.HasAttribute("RebuildPropertiesOnChanges")) {
                CreatePropertyTree();
            }
        
        }

        // EN/D23699: This string is used in ComplexInput as flag. Any message above or below 
        // to a complexinput content change can use this flag to confirm that the parent complex input 
        // content changed and cares for updates
        private bool IsValueToIgnore(object value) {
            // This is an exact, case-sensitive match. Any other string is handled as a normal
            // value.
            return value is string && ((string)value == "UGLYHACK_RaisePropertiesChanged_{6490893A-F058-4F9C-93A6-179A743A27E5}");
        }
        
        private object GetTypeNodeId(IPropertyViewNode pn) {
            // This is a linear scan that returns the first node whose non-empty IPropertyViewNode3
            // id matches. It returns null if there is no match, and it may also return null from
            // the id table.
            foreach(object key in m_htObject2PropertyViewNode.Keys) {
                IPropertyViewNode node = m_htObject2PropertyViewNode[key] as IPropertyViewNode;
                // EN/D022832 Naming collision: IPropertyViewnode3 is used as typename in TypeNodeProperties.cs but 
                // IPropertyViewNode3 is used as nodename here....
                if(node != null && node is IPropertyViewNode3 && (pn is IPropertyViewNode3) &&
                    ((IPropertyViewNode3)node).GetId() == ((IPropertyViewNode3)pn).GetId() &&
                    !string.IsNullOrEmpty(((IPropertyViewNode3)node).GetId()))
                    return m_htPropertyViewItem2TypeNodeId[node.Item];
            }
            return null;
        }
        
        /// <summary>
        /// this method is called from the propertyview when the user has changed properties.
        /// 
        /// This can be due to a change in the propertygrid, and if the user moves an element by means of 
		/// the mouse. (note: a move with the mouse is realized by changing the properties of the element which   
        /// is moved)        
        /// </summary>
        /// <param name="changedNodes">the changednodes</param>
        /// <param name="values">the changed values</param>
        /// <returns>Undotable operations</returns>
        public ArrayList PropertiesChanged(object[] changedNodes, ArrayList values)  {
            // sollte von allen Unterelementen benutzt  werden. Wird von VisuElemPropView.PropertyValueChanged aufgerufen
            AfterSerialize();
            ArrayList oldValues = new ArrayList();

            // A TypeNodeAction in first position only drops the property tree. No node is changed
            // and the returned undo list is empty.
            if(values != null && values.Count > 0 && values[0] is TypeNodeAction) {
                // EN/D022391
                _sentinel = null;
                return oldValues;
            }
            
            int valueCount =  0;

            // wenn das Element eingefügt wurde (Kopieren des Transformationselements aus Itemliste), 
            // berurt noch nicht auf Basistypknoten, 
            // sond deshalb gibts noch  kein m_htPropertyViewItem2TypeNodeId !
            // das wird erst VisuElElemPropView.CreatePropTree angelegt. Was tun? 
            // -> in GetTypeNodeId der  IPropertyViewNode mit derselben PropertyViewItem-ID (InstanceName) suchen-aber wie lege ich id an??
            foreach (IPropertyViewNode pn in changedNodes) {
                // values is read in step with changedNodes, so it must hold at least one entry per
                // changed node.
                object currentValue = values[valueCount];

                // Die Nodes ToPoly bis FromPoly1 haben kein Gegenstück im TypeNode Tree und kommen deshalb nicht in m_htPropertyViewItem2TypeNodeId
                object nTypeNodeId = m_htPropertyViewItem2TypeNodeId[pn.Item];
                if(null == nTypeNodeId) {
                    nTypeNodeId = GetTypeNodeId(pn);
                    // setze den DataObject des gefundenen PropTreeNodes auf aktuellen Wert
                    if(nTypeNodeId != null && nTypeNodeId is IPropertyViewNode) {
                        ((IPropertyViewNode)nTypeNodeId).Item.DataObject = currentValue;
                    }
                }

                ITypeNode typeNode = GetTypeNode(pn);
                PropertiesChanged(pn, typeNode, nTypeNodeId, ref currentValue, oldValues, changedNodes, values);
                valueCount++;
            }

            return oldValues;
        }
        
        private bool HasParent(ITypeNode typeNode, string stParentPath) {
            bool bHasParent = false;
            // The search starts at the parent, so a node never counts as its own parent. It walks
            // up to the root.
            ITypeNode currentNode = typeNode.Parent;
            
            while(!bHasParent && currentNode != null) {
                if(stParentPath.Equals(currentNode.CompletePath)) {
                    bHasParent = true;
                } else {
                    currentNode = currentNode.Parent;
                }
            }
            return bHasParent;
        }
        
        internal bool ModifyAttachedNode(ITypeNode node, object currentValue) {
            // this method checks whether the node has an 'assigndest'-attribute or 
            // is a child node of a typenode with an 'assigndest'-attribute.
            // if so, the typenode which contains an attribute with name 'assigndest' 
            // gets the currentvalue set.
            bool bRet=false;
            bool bFound = false;
            ITypeNode root=Utilities.FindRoot(node);
            
            // EN/D020747:  added crc-calcluation in addition to strings
            IVisualElemMember attachedMember = GetVisualElemMember(root.CRCIdNumber, string.Empty, false, null);
            if(attachedMember!=null) {
                string nodePath=node.CompletePath;
                ITypeNode[] attachedNodes = Utilities.FindTypeNodesByAttribute( (ITypeNode)attachedMember.Value,"AssignDest");
                bFound = false;
                int count=0;
                if(attachedNodes!=null && attachedNodes.Length>0) {
                    // The first AssignDest node that lies below the changed node receives the
                    // value. Later matches are ignored.
                    while(!bFound && count < attachedNodes.Length) {
                        if(HasParent(attachedNodes[count],nodePath)) {
                            bFound = true;
                        } else {
                            count++;
                        }
                    }
                }
                if(bFound) {
                    // Schon bei Poly ..FromX/Y geht das schief, weil der Knoten noch  nicht in der MemberList ist.
                    // und 2 x syncMemberList - einmal mit tcInsert nach dem Ändern MIT Abhn2-Knoten - und einmal noch mit insertMissing
                    // Deshalb wird das Scriptdokument auch nicht aktualisiert! 
                    attachedMember = GetVisualElemMember(attachedNodes[count].CRCIdNumber, string.Empty, true, currentValue);
                    if(null != attachedMember) {
                        attachedMember.Value = currentValue;
                        // Only a successful assignment returns true. The bool handling below runs
                        // either way.
                        bRet=true;
                    }
                }
            }


            // EN/D019037:  if a value of a node in a member list changed, but this node 
            // is only one but not the only child node of the root, childs always work enabled although the parent node is
            // set to 'false' in this method.
            // VisualElemUtilities.TypeNodeTree_NodeValueChanged(...) changes the 'Enabled '-state of typenodes when this method returns
            // 'true'. But if the modified node is not the only child of the root node no nodes will be modified involved in
            // 'TypeNodeTree_NodeValueChanged(..)'.
            if(currentValue != null && currentValue is bool) {
                // Any bool value also sets the enabled state of the changed node's children to
                // match.
                bool enableChilds = (bool)currentValue;
                // EN/D020747:  added crc-calcluation in addition to strings
                attachedMember = GetVisualElemMember(Utilities.FindRoot(node).CRCIdNumber, string.Empty, false, null);
                if(attachedMember != null && attachedMember.Value != null && attachedMember.Value is ITypeNode) {
                    ITypeNode[] nodes = Utilities.FindTypeNodesByPath((ITypeNode)attachedMember.Value, 
                        node.CompletePath);
                    if(nodes != null && nodes.Length > 0) {
                        int nCount = nodes[0].ChildCount;
                        for(int i = 0; i < nCount; i++) {
                            Utilities.SetNodeEnabled(node.GetChild(i), enableChilds);
                        }
                    }
                }
            }
            return bRet;
        }

        private GenericVisualElem GetChangeHandlingElement(ITypeNode typeNode, out bool bSubelementExists) {
            ITypeNode container = null;
            if(null != typeNode)
                container = typeNode.Parent;

            string key = null;
            GenericVisualElem geCurrentElement = null;
            // The nearest ancestor registered in _subElements wins; the node itself is not
            // checked. A null type node, or no match, falls back to this element.
            while(null == geCurrentElement && null != container) {
                key = container.CompletePath;
                if(_subElements.ContainsKey(key)) {
                    geCurrentElement = (GenericVisualElem)_subElements[key];
                } else {
                    container = container.Parent;
                }
            }
            bSubelementExists = (null != geCurrentElement);
            if(!bSubelementExists)
                geCurrentElement = this;
            return geCurrentElement;
        }

        private void HandleTextChange(bool bTextChanged, bool bTooltipChanged, IPropertyViewNode pn,
            object currentValue, bool bAddToMemberlist) {
            // Nach dem  OnTextChanged in Global Directory holen, Esib setzen wenn (TextId, ToolTipId)
            // EN/D025620: set up correct structured strings
            string stCurrentValue = currentValue.ToString();
            if(pn != null && pn.Item.ObjectWrapper != null) {
                pn.Item.ObjectWrapper.StandardObject = currentValue;
                stCurrentValue = (string)pn.Item.ObjectWrapper.ArrayListObject[0];
            }

            string stTextID = String.Empty;
            // Empty text yields an empty id and adds nothing to the global text list. The text or
            // tooltip id is then cleared.
            if(!String.IsNullOrEmpty(stCurrentValue)) {
                stTextID = Utilities.AddTextToGlobalTextList(_guidOwningObject, stCurrentValue, null); 
            }
            // If both flags are set, only the text id is updated.
            if(bTextChanged) {
                TextId = stTextID;
            } else if(bTooltipChanged) {
                TooltipId = stTextID;
            }
            
            String stStaticTextMemberName = null;
            long nStaticTextId = 0;
            // The static text member is written only when a subelement handles the change. Its id
            // is the CRC32 of the member path.
            if(bAddToMemberlist) {
                if(bTextChanged) {
                    stStaticTextMemberName = "m_StaticTexts.pstText";
                } else if(bTooltipChanged) {
                    stStaticTextMemberName = "m_StaticTexts.pstToolTip";
                }
                if(null != stStaticTextMemberName) {
                    nStaticTextId = Utilities.CalculateCrc32(stStaticTextMemberName);
                    IVisualElemMember stStaticText = GetVisualElemMember(nStaticTextId, stStaticTextMemberName, true, currentValue);
                    if(stStaticText!=null) {
                        stStaticText.Value = currentValue;
                    }
                }
            }
        }

        private void HandleTextChange(ITypeNode typeNode, object currentValue) {
            // EN/D025620: set up correct structured strings
            string currentValueString =  currentValue.ToString();

            string objGuid = String.Empty;
            if(!String.IsNullOrEmpty(currentValueString)) {
                objGuid = Utilities.AddTextToGlobalTextList(_guidOwningObject, currentValueString, null); 
            }

            ITypeNode parent = typeNode.Parent;
            bool bSubNodeFound = false;
            int count = 0;
            ITypeNode subNode = null;
            if(parent != null) {
                int nodeCount = parent.ChildCount;
                while(!bSubNodeFound && count < nodeCount) {
                    subNode = parent.GetChild(count);
                    // The first sibling carrying I18nId receives the text id. If none exists,
                    // nothing is written.
                    if(subNode != null && subNode.Attributes.HasAttribute("I18nId")) {
                        bSubNodeFound = true;
                    } else {
                        count++;
                    }
                }

                if(bSubNodeFound && subNode is IBasicTypeNode) {
                    ((IBasicTypeNode)subNode).Value = objGuid;
                    IVisualElemMember member = 
                        GetVisualElemMember(subNode.CRCIdNumber, subNode.CompletePath, true, objGuid);	
                    if(member != null) {
                        member.Value = objGuid;
                    }
                }
            }
        }
        

        private void HandleInputDataChange(IPropertyViewNode pn, object currentValue) {
            // The subelement is keyed by the grandparent property node, and this element is the
            // fallback when there is none.
            IPropertyViewNode parentNode = pn.ParentNode;
            if(parentNode != null) {
                parentNode = parentNode.ParentNode;
            }
            GenericVisualElem geCurrentElement = this;

            if(parentNode != null) {
                string key = Utilities.GetKey(parentNode);
                geCurrentElement = (GenericVisualElem)_subElements[key];
                if(geCurrentElement == null) {
                    geCurrentElement = this;
                }
            }
            geCurrentElement.OnInputDataChanged(currentValue, pn);
            // RLX D022832
            _sentinel = null;
        }
        
        private void HandleComplexInputTagChange(IPropertyViewNode pn, ArrayList oldValues,
            object[] changedNodes, ArrayList values, object currentValue) {

            IPropertyViewNode parentNode = GetParent3(pn);

            GenericVisualElem geCurrentElement = this;
            if(parentNode != null) {
                string key = Utilities.GetKey(parentNode);
                geCurrentElement = (GenericVisualElem)_subElements[key];
                if(geCurrentElement == null) {
                    geCurrentElement = this;
                }
            }
            if(this.Equals(geCurrentElement)) {
                ComplexInputTag ict = (ComplexInputTag)pn.Item.Tag;
                // Only configured inputs whose name matches the tag are notified, and only when
                // the tag belongs to this element.
                if(ict.ElementIdentification == Identification) {
                    foreach(ComplexInput item in _htConfiguredComplexInputs.Values) {
                        if(item.Name == ict.ComplexInputName) {
                            oldValues.AddRange(item.PropertiesChanged(changedNodes, values));
                        }
                    }
                }
            } else {
                // EN/D023699: redirect properties change to containing elements
                ArrayList alValues = new ArrayList();
                alValues.Add(currentValue);
                IPropertyViewNode[] nodes = new IPropertyViewNode[] { pn };
                geCurrentElement.PropertiesChanged(nodes, alValues);
            }
            // RLX D022832
            _sentinel = null;
        }

        private void HandlePropertyViewItemTagChange(IPropertyViewNode pn, ref object currentValue,
            ArrayList oldValues) {
            // Property View items may be tagged with an identification
            // to inform about the type of tagged property parameter.
            PropertyViewItemTag ivet = (PropertyViewItemTag)pn.Item.Tag;
            switch(ivet) {
            case PropertyViewItemTag.ElementName:
                {
                    InstanceName = (string)currentValue;
                    // EN/D023492 : update table from hashtable on element name change.
                    if(null != pn.Item.DataObject && (string)pn.Item.DataObject != InstanceName) {
                        m_htObject2PropertyViewNode.Remove(pn.Item.DataObject);
                        oldValues.Add(pn.Item.DataObject);
                        m_htObject2PropertyViewNode[InstanceName] = pn;
                        pn.Item.DataObject = currentValue;
                    }
                }
                break;
            case PropertyViewItemTag.InputData:
                OnInputDataChanged(currentValue, pn);
                break;
            case PropertyViewItemTag.InputActionData:
                InputActionData inputActionData = (InputActionData)currentValue;
                pn.Item.DataObject = currentValue;
                break;
            default:
                // Unknown tags just record the current data object as the undo value.
                oldValues.Add(pn.Item.DataObject);
                break;
            }
        }
        
    }
}
