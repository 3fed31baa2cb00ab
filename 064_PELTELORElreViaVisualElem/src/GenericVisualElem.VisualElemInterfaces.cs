using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.PropertyView;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ImagePool;
using System.Security.Cryptography;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.VisualElem
{
	public partial class GenericVisualElem : GenericObject2, IVisualElem17
	{
		/// <summary>
		/// handle change of user management item
		/// </summary>
		private void HandleUserManagementItemTagChange(IPropertyViewNode pn, ref object currentValue, ArrayList oldValues)
		{
			UserManagementAccessRights = (ArrayList)currentValue;
			if (pn.Item.DataObject != null && (ArrayList)pn.Item.DataObject != this.UserManagementAccessRights)
			{
				m_htObject2PropertyViewNode.Remove(pn.Item.DataObject);
				oldValues.Add(pn.Item.DataObject);
				m_htObject2PropertyViewNode[UserManagementAccessRights] = pn;
				pn.Item.DataObject = currentValue;
			}
		}

		/// <summary>
		/// check if the given vem is a position changering member
		/// </summary>
		/// <param name="vem"></param>
		/// <returns></returns>
		private bool IsPositionMember(IVisualElemMember vem)
		{
			IVisualElemMember[] members = _veVisualElem.GetPositionMembers();
			for (int i = 0; i < members.Length; ++i)
				if (vem.Id == members[i].Id)
					return true;
			return false;
		}
		/// <summary>
		/// handle changes of standard properties
		/// </summary>
		private void HandleBaseTypeChange(IPropertyViewNode pn, long id, ITypeNode typeNode, ref object currentValue, ArrayList oldValues)
		{
			bool bPropertyViewNeedsUpdate = false;

			// handle localized text
			if (typeNode.Attributes.HasAttribute("I18nText"))
				HandleTextChange(typeNode, currentValue);

			if (typeNode.Attributes.HasAttribute("ConfigurationType"))
				bPropertyViewNeedsUpdate |= ModifyAttachedNode(typeNode, currentValue);

			// handle invalidating changes
			IComplexPropertyChangeListener cpcl = GetComplexPropertyChangeListener(typeNode);
			if (cpcl != null)
				bPropertyViewNeedsUpdate |= cpcl.PropertyChanged(this, this._guidOwningObject, pn, typeNode, id, DescriptionTree, ref currentValue);

			string completePath = this.GetCompletePath(pn);
			IVisualElemMember vemMember = GetVisualElemMember(id, completePath, true, null);
			Debug.Assert(vemMember != null);
			// some member should be created everyway, so this should never happen.
			if (vemMember != null && currentValue != null)
			{
				bool bWasCentered = false;
				bool bIsPositionMember = false;
				if (IsPositionMember(vemMember))
				{
					Point pointCenter = Point.Empty;
					bIsPositionMember = true;
					_veVisualElem.CalculateCenter(ref pointCenter);
					if (_veVisualElem.Center.Equals(pointCenter))
						bWasCentered = true;
				}
				oldValues.Add(vemMember.Value);

				// need to repaint if the value is string and use text_source, image_source or not.
				if (vemMember.Value is string && currentValue is IVariableWithConversion)
					bPropertyViewNeedsUpdate = true;
				else if (vemMember.Value is IVariableWithConversion && currentValue is string)
					bPropertyViewNeedsUpdate = true;

				pn.Item.DataObject = currentValue;
				vemMember.Value = currentValue;
				if (bWasCentered)
				{
					if (bIsPositionMember)
						_veVisualElem.UpdateRectCenter();
				}
			} // if ( vemMember != null &&  currentValue != null)

			if (bPropertyViewNeedsUpdate)
				CreatePropertyTree();
		}

		/// <summary>
		/// replace old STs in the type node id file by their new canonical names
		/// </summary>
		/// <param name="stName"></param>
		/// <returns></returns>
		private static string GetCanonicalSubelementName(string stName)
		{
			if (stName == "VISU_ST_RECTANGLE")
				return "Rectangle";
			if (stName == "VISU_ST_ROUNDRECT")
				return "Rounded Rectangle";
			if (stName == "VISU_ST_CIRCLE")
				return "Ellipse";
			if (stName == "VISU_PT_POLYGON")
				return "Polygon";
			if (stName == "VISU_PT_POLYLINE")
				return "Polyline";
			if (stName == "VISU_PT_POLYBEZIERS")
				return "Curve";
			return stName;
		}

		/// <summary>
		/// handle changes of properties uses the object wrapper type
		/// </summary>
		private void HandleObjectWrapperChange(IPropertyViewNode pn, long id, ITypeNode typeNode, object currentValue, ArrayList oldValues)
		{
			string completePath = this.GetCompletePath(pn);
			IVisualElemMember vemMember = GetVisualElemMember(id, completePath, true, null);

			// special-case plain, rectangular static type combo box: change name after change of type
			if (typeNode.CompletePath == "m_StaticType")
			{
				IVisualElementIdentification ei = Common.VisualElementRepository.FindInstalledElement(_stTypeName);

				bool bTargetVisuLight = false;
				ITargetVisuLight targetVisuLight = null;
				if (SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					targetVisuLight = Utilities.TargetVisuLight;
					if (targetVisuLight != null)
					{
						targetVisuLight.Initialize(nProjectHandle, this._guidOwningObject);
						bTargetVisuLight = targetVisuLight.IsTargetVisuLight();
					}
				}

				// new subelement type index: adjust for special cases (namely plain and rectangular, see below)
				int nNewType = (int)currentValue;

				// if TargetVisu and not plain but rect, 1 to 2
				if (bTargetVisuLight && ei != null && ei.TypeName == "VisuFbElemSimple" && (int)currentValue == 1)
					++nNewType;

				if (ei != null && ei.SubElementTypes.Length > 0)
					_stName = GetCanonicalSubelementName(ei.SubElementTypes[nNewType]);
			} // if (typeNode.CompletePath == "m_StaticType")

			// change the value of the vemMember
			if (vemMember.Value is System.Collections.ArrayList)
				oldValues.Add(pn.Item.ObjectWrapper.ConvertToStandardObject((System.Collections.ArrayList)vemMember.Value));
			else
			{
				System.Collections.ArrayList tmpOldValues = new ArrayList();
				tmpOldValues.Add(vemMember.Value);
				oldValues.Add(pn.Item.ObjectWrapper.ConvertToStandardObject(tmpOldValues));
			}

			pn.Item.ObjectWrapper.StandardObject = currentValue;
			if (pn.Item.ObjectWrapper is EnumPropertyWrapper)
				vemMember.Value = pn.Item.ObjectWrapper.ArrayListObject[(int)pn.Item.ObjectWrapper.StandardObject];
			else
				vemMember.Value = pn.Item.ObjectWrapper.ArrayListObject;

			// handle bubbling changes
			IComplexPropertyChangeListener cpcl = GetComplexPropertyChangeListener(typeNode);
			if (cpcl != null && cpcl.PropertyChanged(this, this._guidOwningObject, pn, typeNode, id, this.DescriptionTree, ref currentValue))
				CreatePropertyTree();

			// handle font changes
			if (pn.Item.ObjectWrapper is NamedFontPropertyWrapper)
			{
				FontDescriptionNamedColorPropertyWrapper ncpw = FindFirstSiblingObjectWrapper<FontDescriptionNamedColorPropertyWrapper>(pn);
				if (ncpw != null)
					ncpw.NotifyFontChanged((NamedFontPropertyWrapper)pn.Item.ObjectWrapper);
			}
			else if (pn.Item.ObjectWrapper is FontDescriptionNamedColorPropertyWrapper)
			{
				NamedFontPropertyWrapper nfpw = FindFirstSiblingObjectWrapper<NamedFontPropertyWrapper>(pn);
				if (nfpw != null)
					nfpw.NotifyFontColorChanged((FontDescriptionNamedColorPropertyWrapper)pn.Item.ObjectWrapper);
			}
		}

		/// <summary>
		/// find the first child of the node's parent that matches the type
		/// </summary>
		private T FindFirstSiblingObjectWrapper<T>(IPropertyViewNode node) where T : class
		{
			Debug.Assert(node != null, "node != null");
			IPropertyViewNode2 parent = node.ParentNode as IPropertyViewNode2;
			if (parent == null)
				return null;
			for (int i = 0; i < parent.ChildCount; ++i)
			{
				IPropertyViewNode child = parent.GetChild(i);
				if (child.Item != null && child.Item.ObjectWrapper is T)
					return (T)child.Item.ObjectWrapper;
			}
			return null;
		}


		/// <summary>
		/// parse change of image: test if we can do this and if adjust size if necessary
		/// </summary>
		private void HandleImageChange(ref object currentValue, ITypeNode node)
		{
			if (node.Attributes.HasAttribute("EditorType"))
			{
				string nAttrVal = node.Attributes.GetAttributeValue("EditorType");
				if (nAttrVal.Equals("ImageWithDefaultValue"))
				{
					if (currentValue.ToString().Equals("<default>"))
					{
						_vemImageId.Value = "<default>";
						return;
					}
					else if (currentValue.ToString().Equals(string.Empty))
					{
						_vemImageId.Value = string.Empty;
						return;
					}
				}
			}
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IImagePoolSearcher ips3 = (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(InputAssistantImagePoolTreeTableViewEditor.ImagePoolSearcher);
			ips3.Initialize(projectHandle, _guidOwningObject, false);
			IImagePoolObject4 ipo3 = ips3.SearchForImagePool(currentValue.ToString()) as IImagePoolObject4;
			IVisualElemMember mSizeProp = GetVisualElemMember("m_nIsotropicType");
			IImageInfo imgInfo = null;
			if (ipo3 == null)
			{
				string sNewId = Utilities.AddGlobalImagePoolItem(_guidOwningObject, currentValue.ToString());
				if (!string.IsNullOrEmpty(sNewId))
				{
					ipo3 = ips3.SearchForImagePool(sNewId) as IImagePoolObject4;
					if (ipo3 != null)
						imgInfo = ipo3.GetImageInfoFromID(sNewId);
					currentValue = sNewId;
					_vemImageId.Value = sNewId;
				}
			}
			else
			{
				string[] aParts = currentValue.ToString().Split('.');
				string sImageIdOnly = aParts[aParts.Length - 1];
				imgInfo = ipo3.GetImageInfoFromID(sImageIdOnly);
			}
			if (imgInfo != null)
			{
				if (imgInfo.ImageAccessException == null)
				{
					if (mSizeProp != null && mSizeProp.Value.ToString().Equals("FIXED"))
					{
						IImageInfoVectorBased imgWmf = imgInfo as IImageInfoVectorBased;
						Size size;
						if (imgWmf == null)
							size = imgInfo.Image.Size;
						else
							size = imgWmf.IntrinsicSize;
						Rectangle rct = _veVisualElem.GetRect();
						_veVisualElem.SetRect(rct.X, rct.Y, size.Width, size.Height);
						_veVisualElem.UpdateCenterNodesWithCurrentRect();
					}
				}
			}
		}

		/// <summary>
		/// return the type node that is 3 layers higher, null of there is no node that has this depth
		/// </summary>
		/// <param name="propertyViewNode"></param>
		/// <returns></returns>
		private IPropertyViewNode GetParent3(IPropertyViewNode propertyViewNode)
		{
			int i = 3;

			PropertyView.IPropertyViewNode parentNode = propertyViewNode.ParentNode;
			for (; parentNode != null && i > 1; parentNode = parentNode.ParentNode, --i);
			return (PropertyView.IPropertyViewNode)parentNode;
		}

		#region Config Input handling
		
		
		/// <summary>
		/// Get configured inputs
		/// </summary>
		internal Hashtable ConfiguredInputs
		{
			get { return _htConfiguredInputs; }
			set { _htConfiguredInputs = value; }
		}
		
		/// <summary>
		/// Handle input data change
		/// </summary>
		/// <param name="currentValue"></param>
		private void OnInputDataChanged(object currentValue, PropertyView.IPropertyViewNode pn)
		{
			InputEditorData ied = (InputEditorData)currentValue;
			string sEvent = "EXECUTE" + ied.configurationEvent.Substring(2).ToUpperInvariant();
			//INPUT => EXECUTE
			if (this._htConfiguredInputs[sEvent] != null)
				this._htConfiguredInputs.Remove(sEvent);
			// save data
			if (ied.selectedActions.Length == 0)
				_htConfiguredInputs.Remove(ied.configurationEvent);
			else
				_htConfiguredInputs[ied.configurationEvent] = ied.selectedActions;

			pn.Item.DataObject = currentValue;
			_sentinel = null; // force recreation of property view
		}
		#endregion
		public void UpdateChanges()
		{
			OnElementChanged();
		}

		/// <summary>
		/// Change description tree
		/// </summary>
		/// <param name="newRootSign"></param>
		public void MergeWithLanguageModel(ISignature newRootSign)
		{
			DescriptionTree.MergeWithLanguageModel(newRootSign);

			MergeWithLanguageModelForComplexInputs();

			if (IsFrame) AttachToFrameInfo();  // handle isotropic attribute changes
			// Tree hat sich geändert => den PropertyViewer-Nodetree neu erzeugen.
			CreatePropertyTree();

			OnElementDescriptionChanged(this, new VisualElementDescriptionChangedEventArgs());
		}

		/// <summary>
		/// Merge description tree of complex inputs with language model
		/// <remarks>
		/// If we had signature fingerprints, we could do the following: If the signature fingerprint
		/// of the signature of the complex input already present in our hashtable is still the 
		/// same, we would not have to update tree (because nothing changed since the last update)
		/// But we do not have sig fingerprints and even the declarartion could give wrong results
		/// -> we always do a merge with the LM here...
		/// </remarks>
		/// </summary>
		private void MergeWithLanguageModelForComplexInputs()
		{
			Hashtable htSigns = new CaseInsensitiveHashtable();
			IVisualElementIdentification ei = Common.VisualElementRepository.FindInstalledElement(_stTypeName);
			if (ei == null)
				throw new InvalidOperationException(string.Format(Strings.ElementNotInstalled_Pattern, _stTypeName));
			IVisualElementInputInformation[] info = ei.AvailableInputs;
			foreach (IVisualElementInputInformation inputInfo in info)
				htSigns[inputInfo.TypeName] = LanguageModelUtilities.FindSignatureGlobally(inputInfo.TypeName);

			foreach (ComplexInput ci in _htConfiguredComplexInputs.Values)
			{
				ISignature sign = (ISignature)htSigns[ci.ImplementationName];
				if (sign != null)
					ci.DescriptionTree.MergeWithLanguageModel(sign);
			}
		}

		/// <summary>
		/// if the element is a frame, do the necessary handling for isotropic elements
		/// </summary>
		private void DoFrameIsotropicConversionIfNeeded()
		{
			long nFrameIsotropicTypeNodeId = 0x9AFDDA74;
			long nIsotropicTypeNodeId = unchecked((long)0xD3920BBD);

			// 1. get current conversion value: most recent result overrides undesired changes at type node
			IVisualElemMember memOldFrameIsotropic = _memberList.GetVisualElemMemberByTypeNodeId(nFrameIsotropicTypeNodeId);
			IVisualElemMember memOldIsotropic = this._memberList.GetVisualElemMemberByTypeNodeId(nIsotropicTypeNodeId);
			bool bDoTheConversionStuff = memOldFrameIsotropic == null && memOldIsotropic == null  // update type?...
					|| memOldFrameIsotropic != null && memOldFrameIsotropic.Value != null; // or changed by user?

			// remove non-standard member
			if (memOldFrameIsotropic != null)
				_memberList.Remove(memOldFrameIsotropic);

			// return if nothing to do
			if (!bDoTheConversionStuff)
				return;
			// 2. set conversion value
			string sIsoVal = "ANISOTROPIC";
			if (memOldFrameIsotropic != null && (bool)memOldFrameIsotropic.Value)
				sIsoVal = "ISOTROPIC";
			if (memOldIsotropic != null)
				memOldIsotropic.Value = sIsoVal;
			else
			{
				memOldIsotropic = new VisualElemMember(nIsotropicTypeNodeId, "m_nIsotropicType", sIsoVal);
				this._memberList.Add(memOldIsotropic);
			}
		}
		
		#region IVisualElem2 Members

		/// <summary>
		/// Gets a value indicating whether the element has custom action handling (e.g. a menu).
		/// </summary>
		/// <returns>True if the element has a custom action handling.</returns>
		public bool HasAction()
		{
			return false;
		}

		#endregion
		#region IVisualElem Members
		/// <summary>
		/// The elements implementation has to handle mouse input.
		/// </summary>
		/// <param name="control">Current editor control.</param>
		/// <param name="mtType">The message type.</param>
		/// <param name="x">X coordinate of the mouse event.</param>
		/// <param name="y">Y coordinate of the mouse event.</param>
		/// <returns>True if the element should receive paint messages after the mouse message.</returns>
		public bool HandleMouse(Control control, MessageType mtType, int x, int y)
		{
			return _veVisualElem.HandleMouse(control, mtType, x, y);
		}

		/// <summary>
		/// The elements implementation has to handle mouse input.
		/// </summary>
		/// <param name="mtType">The message type.</param>
		/// <param name="x">X coordinate of the mouse event.</param>
		/// <param name="y">Y coordinate of the mouse event.</param>
		/// <param name="bProcessed">The implementation sets this value to true to inform the caller, that it has handled the mouse event.</param>
		/// <returns></returns>
		public IUndoableAction[] HandleMouse(MessageType mtType, int x, int y, ref bool bProcessed)
		{
			throw new System.Exception("Use IVisualElem8.HandleMouse(Control, MessageType, int, int, ref bool) instead");
		}

		public IUndoableAction[] HandleMouse(Control control, MessageType mtType, int x, int y, ref bool bProcessed)
		{
			IUndoableAction[] actions = _veVisualElem.HandleMouse(control, mtType, x, y, ref bProcessed);
			if (bProcessed)
			{
				control.Invalidate();
				control.Update();
			}
			return actions;
		}

		public void SetTargetConstraints(IVisualElemTargetConstraint[] targetConstraints)
		{
			if (targetConstraints == null)
				throw new ArgumentNullException("targetConstraints");

			_editorContext.SetTargetConstrains(targetConstraints, this);
		}

		public void DoAdditionalPainting(System.Drawing.Graphics graphics)
		{
			_veVisualElem.DoAdditionalPainting(graphics);
		}


		public virtual IVisualElem[] NestedElements
		{
			get { return _veVisualElem.NestedElements; }
			set { _veVisualElem.NestedElements = value; }
		}

		/// <summary>
		/// Updates the element's center property.
		/// </summary>
		public void UpdateCenter()
		{
			_veVisualElem.UpdateRectCenter();
		}

		/// <summary>
		/// The elements implementation has to handle mouse input.
		/// Used by the element tools to create new elements.
		/// </summary>
		/// <param name="control">Current editor control.</param>
		/// <param name="mtType">The message type.</param>
		/// <param name="x">X coordinate of the mouse event.</param>
		/// <param name="y">Y coordinate of the mouse event.</param>
		/// <returns>True if the similar behaviour like in the visu editor is required. False otherwise.</returns>
		public bool HandleMouseOnCreate(Control control, MessageType mtType, int x, int y)
		{
			return _veVisualElem.HandleMouseOnCreate(control, mtType, x, y);
		}

		/// <summary>
		/// Gets the cursor for the current position.
		/// </summary>
		/// <param name="x">Mouse X-coordinate.</param>
		/// <param name="y">Mouse Y-coordinate.</param>
		/// <param name="csState">Current mouse state.</param>
		/// <returns></returns>
		public System.Windows.Forms.Cursor GetCursor(int x, int y, ref CursorState csState)
		{
			return _veVisualElem.GetCursor(x, y, ref csState);
		}

		/// <summary>
		/// Gets the elements representing rectangle.
		/// </summary>
		/// <param name="rect">The element's bounding rectangle.</param>
		/// <param name="bOriginal">Parameter for interpreting the rect parameter.
		/// True if the rect parameter is interpreted as the non-zoomed and
		/// non-offset rectangle.</param>
		/// <param name="bNormalize">True for getting a normalized rectangle.</param>
		public void GetRect(ref Rectangle rect, bool bOriginal, bool bNormalize)
		{
			rect = _veVisualElem.GetRect(bOriginal, bNormalize);
		}

		/// <summary>
		/// Updates the element's rectangle.
		/// </summary>
		/// <param name="xOffset">Element Hotspot offset</param>
		/// <param name="yOffset">Element Hotspot offset</param>
		public void Offset(int xOffset, int yOffset)
		{
			_veVisualElem.Offset(xOffset, yOffset);
		}

		/// <summary>
		/// Gets the Modify Point and the according element position.
		/// </summary>
		/// <param name="nModifyPoint">Position of the modification point. If this parameter is 0, no 
		/// modification is possible.</param>
		/// <param name="pElemPoint">Element position.</param>
		public void GetModifyPoint(out int nModifyPoint, out Point pElemPoint)
		{
			_veVisualElem.GetModifyPoint(out nModifyPoint, out pElemPoint);
		}

		/// <summary>
		/// Modifies the element using the modification points.
		/// </summary>
		/// <param name="nModifyPoint">Position of the modification point</param>
		/// <param name="xOffset">New X-Modify position</param>
		/// <param name="yOffset">New Y-Modify position</param>
		/// <param name="pElemPoint">Element position</param>
		/// <param name="modifyPointAction">Action to perform while modifying</param>
		public void ModifyPoint(int nModifyPoint, int xOffset, int yOffset, Point pElemPoint, ModifyPointAction modifyPointAction)
		{
			if (modifyPointAction == ModifyPointAction.ModifyPointActionUpdate)
			{
				_bIgnoreCtrl = true;
				_veVisualElem.ModifyPoint(nModifyPoint, xOffset, yOffset, pElemPoint, ModifyPointAction.ModifyPointActionModify);
				_bIgnoreCtrl = false;
			}
			else
				_veVisualElem.ModifyPoint(nModifyPoint, xOffset, yOffset, pElemPoint, modifyPointAction);
		}

		/// <summary>
		/// Updates the elements rectangle.
		/// </summary>
		/// <param name="x">X-coordinate of top left corner.</param>
		/// <param name="y">Y-coordinate of top left corner.</param>
		/// <param name="width">Rect width.</param>
		/// <param name="height">Rect height.</param>
		public void SetRect(int x, int y, int width, int height)
		{
			_veVisualElem.SetRect(x, y, width, height);
		}

		/// <summary>
		/// Stretches the element according to the factor.
		/// </summary>
		/// <param name="ptRef">Reference point, allways (0,0)</param>
		/// <param name="xFactor">Factor for horizontal stretching.</param>
		/// <param name="yFactor">Factor for vertical stretching.</param>
		public void StretchElem(Point ptRef, double xFactor, double yFactor, bool bForceMirrorX, bool bForceMirrorY)
		{
			_veVisualElem.StretchElem(xFactor, yFactor, bForceMirrorX, bForceMirrorY);
		}

		/// <summary>
		/// Stretches the element according to the factor.
		/// </summary>
		/// <param name="ptRef">Reference point, allways (0,0)</param>
		/// <param name="dFactorHorizontal">Factor for horizontal stretching.</param>
		/// <param name="dFactorVertical">Factor for vertical stretching.</param>
		public void StretchElement(Point ptRef, double dFactorHorizontal, double dFactorVertical)
		{
			StretchElem(ptRef, dFactorHorizontal, dFactorVertical, false, false);

			// for backward compatibility: retain old behaviour: bytewise add offset of (-left, -top) -> visual move to the left
			if (_veVisualElem is VisualRectElem)
			{
				Rectangle rect = Rectangle.Empty;
				GetRect(ref rect, true, true);
				int nNewLeft = (int)(rect.Left * dFactorHorizontal + 0.5);
				int nNewTop = (int)(rect.Top * dFactorVertical + 0.5);
				int nOffsetX = -rect.Left + nNewLeft;
				int nOffsetY = -rect.Top + nNewTop;
				this.Offset(nOffsetX, nOffsetY);
			}
		}

		/// <summary>
		/// Paints the selection rectangle.
		/// </summary>
		/// <param name="g">Current Graphics to paint into.</param>
		public void PaintSelection(Graphics g)
		{
			Matrix matr = g.Transform;
			_fZoomFactor = matr.Elements[0];
			if (_fZoomFactor > 2.0)
				_fZoomFactor = 2;

			_veVisualElem.PaintSelection(g);
		}

		
		/// <summary>
		/// Gets or sets whether an element is selected.
		/// </summary>
		public bool Selected
		{
			set { _veVisualElem.Selected = value; }
			get { return _veVisualElem.Selected; }
		}

		/// <summary>
		/// Gets whether the element was clicked.
		/// </summary>
		/// <param name="x">X-coordinate</param>
		/// <param name="y">Y-coordinate</param>
		/// <returns>True if element was clicked.</returns>
		public bool IsClicked(int x, int y)
		{
			return _veVisualElem.IsClicked(x, y);
		}

		/// <summary>
		/// Gets whether the element was clicked (e.g. for activation) and retrieves the element rectangle.
		/// </summary>
		/// <param name="x">X-coordinate</param>
		/// <param name="y">Y-coordinate</param>
		/// <param name="rect">Element rectangle</param>
		/// <returns>True if element was clicked.</returns>
		public bool IsClickedToEdit(int x, int y, ref Rectangle rect)
		{
			return _veVisualElem.IsClickedToEdit(x, y, ref rect);
		}

		/// <summary>
		/// Gets whether the element was clicked for modification.
		/// </summary>
		/// <param name="x">X-coordinate</param>
		/// <param name="y">Y-coordinate</param>
		/// <returns>True if element was clicked.</returns>
		public bool IsClickedToModify(int x, int y)
		{
			return _veVisualElem.IsClickedToModify(x, y);
		}

		/// <summary>
		/// Gets the language model snippet for the element.
		/// </summary>
		/// <returns></returns>
		/// <remarks>Is no longer supported. Do not use!</remarks>
		public string GetLanguageModelSnippet()
		{
			return "";
		}


		/// <summary>
		/// Occurs when changes are done that should be reflected in the UI.
		/// </summary>
		public event VisualElementChangedHandler ElementChanged;
		/// <summary>
		/// Function to fire ElementChanged event.
		/// </summary>
		public void OnElementChanged()
		{
			if (ElementChanged != null)
			{
				ElementChanged(this, new VisualElementChangedEventArgs((ITypeNode[])null));
				Repaint = false;
			}
		}
		#endregion
		#region IVisualElem3 members
		
		public PELTELOR.ElreVia.VisualPaintCommands.IOfflinePaintCommandStream OfflinePaintCommands
		{
			get { return null; }
			set { }
		}
		#endregion
		#region IVisualElem4 members
		/// <summary>
		/// Gets the text position in the current element 
		/// </summary>
		/// <param name="nPosition">Position in the text.</param>
		/// <returns>Text at position. If no text is found at position null is returned.</returns>
		public string GetPositionText(long nPosition)
		{
			return null;
		}

		/// <summary>
		/// Gets the text in the element between the given positions.
		/// </summary>
		/// <param name="nStartPosition">Position to start from</param>
		/// <param name="nEndPosition">Position to stop at</param>
		/// <returns>The text between the given positions. If no text found returns null.</returns>
		public string GetContentString(ref long nStartPosition, ref long nEndPosition)
		{
			return null;
		}
		#endregion
		#region IVisualElem9 members

		/// <summary>
		/// Gets the original (unchanged, as returned by the visu element repository) description tree
		/// </summary>
		private OptimizedTypeNodeTree OriginalDescriptionTree
		{
			get
			{
				if (this._originalDescriptionTree == null)
					_originalDescriptionTree = OptimizedTypeNodeTree.TreeForElement(_stTypeName);
				return _originalDescriptionTree;
			}
		}

		public ITypeNodeTree DescriptionTree
		{
			get { return GetDescriptionTree(VisualTargetType.NotSpecified); }
		}

		/// <summary>
		/// Gets the complete tree of available properties of the element.
		/// </summary>
		/// <param name="targetType">Kind of target</param>
		/// <returns>Optimized Node tree containing all properties of the element</returns>
		public ITypeNodeTree GetDescriptionTree(VisualTargetType targetType)
		{
			return GetDescriptionTreeWithPrefixHelp(targetType, null);
		}
		#endregion
		#region IVisualElem13 members
		public IInputConfiguration InputConfiguration
		{
			get { return GetInputConfiguration(null); }
		}
		#endregion
		#region IVisualElem14 members
		public IInputConfiguration GetInputConfiguration(ITypeNodeTree tntAccording)
		{
			ITypeNodeTree tntToUse = tntAccording;
			if (tntToUse == null)
				tntToUse = DescriptionTree;
			ComplexInput[] complexInputs = ConfiguredComplexInputs;
			IInputEvent[] inputEvents = InputEvents;

			if (complexInputs.Length > 0 || inputEvents.Length > 0)
				return new InputConfigurationImpl(complexInputs, inputEvents);

			if (_vemTooltip != null && _vemTooltip.Value != null && _vemTooltip.Value.ToString().Length > 0)
				return new InputConfigurationImpl(true);
			return InputConfigurationImpl.GetButNotYetDecidedAboutStdHandling(tntToUse);
		}
		#endregion
		#region IVisualElem15 Members

		public IInputEvent[] InputEvents
		{
			get
			{
				ArrayList l = new ArrayList();
				InputEventHelper ieh = InputEventHelper.CreateInstance(this);
				foreach (DictionaryEntry de in _htConfiguredInputs)
				{
					string configurationEvent = (string)de.Key;
					IInputAction[] actions = (IInputAction[])de.Value;
					if (actions != null && actions.Length > 0)
					{
						string method = ieh.MethodFromEvent(configurationEvent);
						if (method != null)
							l.Add(new InputEvent(actions, method, configurationEvent));
						else
						{
							if (!configurationEvent.ToUpperInvariant().StartsWith("ON") || !this.IsFrame)
								l.Add(new InputEvent(actions, configurationEvent));
						}
					}
				}
				IInputEvent[] ies = new IInputEvent[l.Count];
				l.CopyTo(ies);
				return ies;
			}
		}
		#endregion
		#region IVisualElem16 Members

		public void HandleKeyboardEvent(bool bDown, Keys key, Keys modifiers, int iMouseX, int iMouseY)
		{
			_veVisualElem.HandleKeyboardEvent(bDown, key, modifiers, iMouseX, iMouseY);
		}

		#endregion
		/// <summary>
		/// Creates a new tree.
		/// </summary>
		/// <param name="sign">Start signature.</param>
		private void CreateDescriptionTree(ISignature sign)
		{
			_DescriptionTreeDeprecated = new TypeNodeTree(sign);
#if DEBUG
			if (bDebug)
			{
				try
				{
					XmlTextWriter xmlw = new XmlTextWriter(@"c:\temp\xmlout.xml", null);
					XmlDumpGeneratorVisitor dgv = new XmlDumpGeneratorVisitor(xmlw);
					_DescriptionTreeDeprecated.Accept(dgv);
					xmlw.Close();
				}
				catch { };
			}
#endif
		}


		/// <summary>
		/// Readonly property with copy of configured inputs array
		/// (not all entries of the hashtable but only the configured ones)
		/// </summary>
		private ComplexInput[] ConfiguredComplexInputs
		{
			get
			{
				System.Collections.ArrayList l = new System.Collections.ArrayList(_htConfiguredComplexInputs.Count);
				foreach (ComplexInput ci in _htConfiguredComplexInputs.Values)
					if (ci.IsConfigured)
						l.Add(ci);
				ComplexInput[] sa = new ComplexInput[l.Count];
				l.CopyTo(sa, 0);
				return sa;
			}
		}

		/// <summary>
		/// Getter/Setter for all complex inputs
		/// </summary>
		internal Hashtable AllComplexInputs
		{
			get { return _htConfiguredComplexInputs; }
			set { _htConfiguredComplexInputs = value; }
		}


		/// <summary>
		/// Create missing complex input configurations
		/// </summary>
		private void CreateComplexInputsIfNeeded()
		{
			IVisualElementIdentification ei = Common.VisualElementRepository.FindInstalledElement(_stTypeName);
			if (ei == null)
				throw new InvalidOperationException(string.Format(Strings.ElementNotInstalled_Pattern, _stTypeName));
			IVisualElementInputInformation[] info = ei.AvailableInputs;
			foreach (IVisualElementInputInformation inputInfo in info)
			{
				ComplexInput ci = (ComplexInput)_htConfiguredComplexInputs[inputInfo.TypeName];
				if (ci == null)
					_htConfiguredComplexInputs[inputInfo.TypeName] = ComplexInput.CreateComplexInput(inputInfo);
				else
				{
					IVisualElementInputInformation5 iinfo5 = inputInfo as IVisualElementInputInformation5;
					if (iinfo5 != null)
						ci.UpdateLocalization(iinfo5);
				}
			}

		}

		/// <summary>
		/// remove not supported members by targetvisu at runtime from the given node
		/// </summary>
		private void RemoveNotSupportedTargetVisuLightMembers(IPropertyViewNode2 node, ITargetVisuLight targetVisuLight)
		{
			// remember current children
			IPropertyViewNode2[] children = new IPropertyViewNode2[node.ChildCount];
			for (int i = 0; i < node.ChildCount; ++i)
				children[i] = (IPropertyViewNode2)node.GetChild(i);

			// remove all children
			node.RemoveAllChilds();

			for (int i = 0; i < children.Length; i++)
			{
				IPropertyViewNode2 child = children[i];
				if (child.ChildCount == 0)
				{
					ITypeNode typeNode = GetTypeNode(child);
					if (typeNode == null || targetVisuLight.IsSupportedElementMember(this, typeNode.CRCIdNumber, true))
						node.AppendChild(children[i]);
				}
				else
				{
					this.RemoveNotSupportedTargetVisuLightMembers(child, targetVisuLight);
					if (child.ChildCount > 0)
						node.AppendChild(children[i]);
				}
			}
		}

		//Eigenschaftenanzeiger erzeugen
		internal void CreatePropertyTree()
		{
			// create node and root factory
			PropertyView.IPropertyViewNodeItemFactory itemFactory = (PropertyView.IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);
			PropertyView.IPropertyViewItem item = itemFactory.CreatePropertyViewItem();
			_sentinel = itemFactory.CreatePropertyViewNode();
			PropertyView.IPropertyViewNode4 node4 = _sentinel as PropertyView.IPropertyViewNode4;
			if (node4 !=null)
				node4.AdditionalFlag |= 1; // don't sort root node (which could lead to exceptions) but alphabetize instead (make this visually clear)
			_sentinel.Item = item;

			this.m_htPropertyViewItem2TypeNodeId.Clear();
			this.m_htObject2PropertyViewNode.Clear();

			if (this.OriginalDescriptionTree == null)
				return;

			bool bTargetVisuLight = false;
			ITargetVisuLight targetVisuLight = null;
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				int iProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				targetVisuLight = Utilities.TargetVisuLight;
				if (targetVisuLight != null)
				{
					targetVisuLight.Initialize(iProject, _guidOwningObject);
					bTargetVisuLight = targetVisuLight.IsTargetVisuLight();
				}
			}

			if (!bTargetVisuLight)
			{
				// Die Element-Name-Zeile
				AddNamePropertyViewNode();
			}
			
			// Die Typ-Anzeige -> Extra für Anzeige im Toolfenster
			AddTypePropertyViewNodeIfNecessary(); // insert type node (readonly) if not subelement
			// possible add complex text and tooltip nodes
			AddTextIDTooltipIDPropertyViewNodeIfNecessary();

			//Optionale Debuginformation an den Knoten anhängen, falls das entsprechende Teil gerade im CmpChart/CmpTrace ist
			AddOptionalDebugNodes();

			AddGenericPropertyViewNodes();

			if (!bTargetVisuLight)
			{
				AddInputPropertyViewNodes(_sentinel, false);
				// User Management Tag im PropertyViewer
				AddUserManagementNode();

				//vielleicht nachbearbeitungen durch spezielle ViseulementDelegateKlasse
				if (_visualElemDelegate != null)
					_subElements = _visualElemDelegate.AfterCreatePropertyTree(_subElements, this._guidOwningObject, this.m_htObject2PropertyViewNode, this);
			}
			else if (this._sentinel is PropertyView.IPropertyViewNode2)
				this.RemoveNotSupportedTargetVisuLightMembers((PropertyView.IPropertyViewNode2)this._sentinel, targetVisuLight);
		}

		private void AddTypePropertyViewNodeIfNecessary()
		{
			IVisualElementIdentification6 ei = Common.VisualElementRepository.FindInstalledElement(_stTypeName) as IVisualElementIdentification6;
			if (ei != null && ei.SubElementMember == null)
			{
				PropertyView.IPropertyViewNode pn = Utilities.CreatePropertyViewNode(Strings.ElementType, Strings.ElementType_Desc, string.Empty, PropertyView.PropertyViewAccess.ReadOnly, PropertyView.PropertyViewType.Text, ei.LocalizedName, "TheElementType");
				pn.Item.Category = LocalizedStandardCategory.GetStandardCategory(DescriptionTree);
				PropertyView.IPropertyViewNode3 pn3 = pn as PropertyView.IPropertyViewNode3;
				if (pn3 != null)
				{
					pn3.SetId("TheElementType");
					pn3.SortFlag = 20;
				}
				_sentinel.AppendChild(pn);
			}
		}
	}
}
