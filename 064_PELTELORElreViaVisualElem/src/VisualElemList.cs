using System;
using System.Collections;	
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElem
{
	[TypeGuidAttribute("{F285C9A3-7019-446b-B98C-CCEC3A0AF8FA}")]
    [StorageVersion("3.3.0.0")]
    public class VisualElemList : GenericObject2, IVisualElemList5
	{
		#region Constructor and member variables		

        // constants
        internal const int InitBgColor = 0xFFFFFF;  //ARGB(255, 255, 255)

        /// <summary>
        /// Owning object containing the list of visualization elements
        /// </summary>
        private IObject _ownerObject = null;

        /// <summary>
        /// The ring arrays and their count are static, so all VisualElemList instances share one
        /// cycling state. Only _nUpToDate is per instance.
        /// </summary>
        private static int MAX_RING_ELEMENTS = 10;
        private static int[] s_nRingElements = new int[MAX_RING_ELEMENTS];
        private static int[] s_nStateRingElements = new int[MAX_RING_ELEMENTS];
        private static int s_nRingElementsCount = 0;

        /// <summary>
        /// flag to remember the current up-to-date FAST for ring selecting
        /// initial must be false
        /// </summary>
        private bool _nUpToDate = false;

        /// <summary>
        /// list of elements
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("VisualElementList")]
        private VisualElemCollection _vecElemList = null;

        /// <summary>
        /// Background bitmap 
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("BackgroundBitmapId")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string _stBgBitmapID_OBSOLETE = string.Empty;

        /// <summary>
        /// Background color
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("BackgroundColor")]
        private int _bgColor_OBSOLETE = InitBgColor;

        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("Background")]
        [StorageVersion("3.3.0.0")]
        private BackgroundSettings _bgSettings = new BackgroundSettings();

        /// <summary>
        /// Constructor
        /// </summary>
        public VisualElemList()
		{
			_vecElemList = new VisualElemCollection();
		}

        /// <summary>
        /// Gets an enumerator over the collection of visualization elements
        /// </summary>
        /// <returns>IEnumerator interface to the visualElem collection</returns>
        public IEnumerator GetEnumerator()
        {
            return _vecElemList.GetEnumerator();
        }
        #endregion

        #region List methods
        /// <summary>
        /// Id of a background bitmap
        /// </summary>
        public System.String BackgroundBitmapId
        {
            get
            {
                return _bgSettings.BackgroundBitmapId;
            }

            set
            {
                // An empty string is accepted. Only null is rejected.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Null is no valid value for a background bitmap");
                }
                _bgSettings.BackgroundBitmapId = value;
            }
        }

        /// <summary>
        /// Background color
        /// </summary>
        public int BackgroundColor
        {
            get
            {
                return _bgSettings.BackgroundColor;
            }

            set
            {
                _bgSettings.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets the number of visualization elements
        /// </summary>
        public int Count
        {
            get
            {
                return _vecElemList.Count;
            }
        }

        /// <summary>
        /// Adds the specified visualElem object
        /// </summary>
        /// <param name="visualElem">The visualElem object of the element to add</param>
        /// <returns>Index of the added element</returns>
        public int Add(IVisualElem visualElem)
        {
            return _vecElemList.Add(visualElem);
        }

        /// <summary>
        /// Inserts the specified visualElem object 
        /// </summary>
        /// <param name="nIndex">The index at which to insert</param>
        /// <param name="visualElem">The visualElem object of the element to insert</param>
        public void Insert(int nIndex, IVisualElem visualElem)
        {
            _vecElemList.Insert(nIndex, visualElem);
        }

        /// <summary>
        /// Removes the specified visualElem object
        /// </summary>
        /// <param name="visualElem">The visualElem object of the element to remove</param>
        public void Remove(IVisualElem visualElem)
        {
            // Besides leaving the list, an IVisualElem3 drops its element-specific language models
            // from the primary project. The newer manager interface is preferred when available.
            _vecElemList.Remove(visualElem);

            //remove IL-Strings from element specific lanugage models
            if (visualElem is IVisualElem3 && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                Guid[] modelGuids = ((IVisualElem3)visualElem).GetElementSpecificLanguageModelGuids();
                ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
                ILanguageModelManager5 lmm5 = SystemInstances.LanguageModelMgr as ILanguageModelManager5;

                foreach (Guid uid in modelGuids)
                {
                    if (lmm5 != null)
                        lmm5.RemoveLanguageModelOfObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, uid, false);
                    else
                        lmm.RemoveLanguageModelOfObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, uid);
                }
            }
        }

        /// <summary>
        /// Gets the visualElem object at the given index. For local changes of the
        /// returned object use <see cref="IVisualElemList.GetVisualElemToModify"/>
        /// </summary>
        /// <param name="nIndex">The zero-based index of the element</param>
        /// <returns>Element at specified index</returns>
        public IVisualElem GetVisualElem(int nIndex)
        {
            return (IVisualElem)_vecElemList[nIndex];
        }

        /// <summary>
        /// Gets the visual elem object at the given index and use it to do local changes.
        /// This method will return the visualElem object where all framework actions are
        /// performed automatically. Currently the implementation is the same as for
        /// <see cref="IVisualElemList.GetVisualElem"/>
        /// </summary>
        /// <param name="nIndex">The zero-based index of the element</param>
        /// <returns>Element at specified index</returns>
        public IVisualElem GetVisualElemToModify(int nIndex)
        {
            return (IVisualElem)_vecElemList[nIndex];
        }

        /// <summary>
        /// Gets the element to modify at specified index
        /// </summary>
        public IVisualElem this[int nIndex]
        {
            get { return (IVisualElem)_vecElemList[nIndex]; }
            set { _vecElemList[nIndex] = value; }
        }

        /// <summary>
        /// Matches by reference, while FindElement(IVisualElem) uses Equals and searches from the
        /// top.
        /// </summary>
        private int IndexOf(object visualElem)
        {
            for (int i = 0; i < _vecElemList.Count; i++)
            {
                if (Object.ReferenceEquals(visualElem, (IVisualElem)_vecElemList[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Toolbox methods

        #region Helper methods
		/// <summary>
		/// Uses SelectedElements, so selected nested elements are moved as well as top-level ones.
		/// </summary>
		public void OffsetSelection(int xOffset, int yOffset)
		{
			IVisualElem [] visualElemSelected = SelectedElements;
			foreach (IVisualElem visualElem in visualElemSelected)
			{
				visualElem.Offset(xOffset, yOffset);
			}
		}
        #endregion

        #region Frame actions
		/// <summary>
		/// Select elements in a rectangle
		/// </summary>
		/// <param name="rectArea">rectangle to check for elements in</param>
		/// <param name="bShift">if <c>true</c> only select elements additionally to current selection</param>
		/// <returns>
		/// always <c>false</c>
		/// </returns>
		public bool SelectRect(ref Rectangle rectArea, bool bShift)
		{
			bool bIsRepaint = false;
			Rectangle rect = Rectangle.Empty;

            Point topLeft = Point.Empty;
            Point bottomRight = Point.Empty;

            if (!bShift)
            {
                //deselect all elements
                for (int i = Count - 1; i >= 0; i--)
                    GetVisualElem(i).Selected = false;
            }
			//select elements in rectangle area
			for (int i = Count-1; i >= 0; i--)
			{
				GetVisualElem(i).GetRect(ref rect, true, true);
                topLeft.X = rect.X;
                topLeft.Y = rect.Y;
                // Rectangle.Contains excludes the right and bottom edge, so the last covered pixel
                // is X + Width - 1. For example, X = 10 and Width = 20 gives 29. An element is
                // selected only if both corners lie inside rectArea, meaning it is fully enclosed.
                bottomRight.X = rect.X + rect.Width - 1;
                bottomRight.Y = rect.Y + rect.Height - 1;

                if (rectArea.Contains(topLeft) && rectArea.Contains(bottomRight))
                { //element is in rectangle area
                    GetVisualElem(i).Selected = true;
                }			
			}
          
            // Never set, so the result is always false.
            return bIsRepaint;
		}

		/// <summary>
		/// Searching from the last index makes the element with the highest index win where
		/// elements overlap. Nested elements are not tested here.
		/// </summary>
		public int FindElement(int x, int y)
		{
			for (int i = _vecElemList.Count-1; i >= 0; i--)
			{
				if (GetVisualElem(i).IsClicked(x, y))
				{
					return i;
				}
			}
			return -1;
		}

		public int FindElement(IVisualElem visualElem)
		{
			for (int i = _vecElemList.Count-1; i >= 0; i--)
			{
				if (GetVisualElem(i).Equals(visualElem))
				{
					return i;
				}
			}
			return -1;
		}

        /// <summary>
        /// Only the topmost element under the point counts. If it is hit but not editable, the
        /// search stops with -1 rather than trying elements below it.
        /// </summary>
        public int FindToEdit(int x, int y, ref Rectangle rect)
		{
			for (int i = _vecElemList.Count-1; i >= 0; i--)
			{
				if (GetVisualElem(i).IsClicked(x, y) && GetVisualElem(i).IsClickedToEdit(x,y, ref rect))
				{
					return i;
				}
				else if (GetVisualElem(i).IsClicked(x, y))
				{
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Cycles through up to MAX_RING_ELEMENTS elements that lie under the same point, returning
		/// one list index per call. For example, if elements 2, 5 and 7 overlap at (x, y),
		/// successive calls return 2, 5, 7, 2 and so on. Returns -1 when nothing is under the
		/// point. The ring holds list indices, not references, so inserting or removing elements
		/// shifts what it points to.
		/// </summary>
		private int GetNextSelection(int x, int y)
		{
			int nNumberClickedElements = 0;
			bool bEqual = true;

			// check if there are still valid entries in the array for this click
			if (!_nUpToDate)
            { //a new element is clicked for the first time
				bEqual = false;
				_nUpToDate = true;
			}
			else 
			{ //check if value of the elements are equal to the values in the array
				// The ring is kept only if the elements hit now, in list order, match the stored
				// indices slot by slot. Any difference forces a rebuild below. Hits beyond
				// MAX_RING_ELEMENTS are counted but not compared.
				for (int i = 0; i < _vecElemList.Count; i++)
				{
					if (GetVisualElem(i).IsClicked(x,y))
					{ // the element is in the array
						if ((nNumberClickedElements < MAX_RING_ELEMENTS) && 
							i != s_nRingElements[nNumberClickedElements])
						{ // it is not the same element as in the array
							bEqual = false;
						} 
						nNumberClickedElements++;
					}
				}

				// overwrite rest of the array
				for (int i = nNumberClickedElements; i < MAX_RING_ELEMENTS; i++)
				{
					s_nRingElements[i] = -1;
					s_nStateRingElements[i] = 0;
				}
			}

			// initialize array if a new selection is made
			nNumberClickedElements = 0;

			if (!bEqual)
			{ // if entries do not match: create new ones (assumption: save memory, not time... ;))
				s_nRingElementsCount = 0;
				for (int i = 0; i < MAX_RING_ELEMENTS; i++)
				{ // initialize array
					s_nRingElements[i] = -1;
					s_nStateRingElements[i] = 0;
				}
				// Only the first MAX_RING_ELEMENTS hits in list order enter the ring. Elements
				// beyond that can never be reached by cycling.
				for (int i = 0; i < _vecElemList.Count; i++)
				{  // find the clicked elements
					if (nNumberClickedElements < MAX_RING_ELEMENTS && GetVisualElem(i).IsClicked(x,y))
					{ //insert the element in the array
						s_nRingElements[nNumberClickedElements] = i;
						s_nRingElementsCount++;
						nNumberClickedElements++;
					}
				}
			}

			nNumberClickedElements = 0;

			// return the next selectable element
			for (int i = 0; i < MAX_RING_ELEMENTS; i++)
			{
				// State 1 marks a slot as already returned. Once the last filled slot is handed
				// out, all states go back to 0, so the next call starts again at the first slot.
				if (s_nStateRingElements[i] == 0 && s_nRingElements[i] >= 0)
				{
					s_nStateRingElements[i] = 1;
					if (i == s_nRingElementsCount-1)
					{//last element of the list
						for (int j = 0; j < MAX_RING_ELEMENTS; j++)
						{
							s_nStateRingElements[j] = 0;
						}
					}
					return s_nRingElements[i];
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the innermost hit element, or elem itself when no nested element is hit, even if
		/// elem is not clicked at all. Callers must check bIsClicked rather than the return value.
		/// Only group boxes (ScaleType.Group named "GroupBox") are searched for nested hits.
		/// </summary>
		private IVisualElem IsClickedRecursive(IVisualElem elem, int x, int y, ref bool bIsClicked)
		{  
			IVisualElem5 visElemComp = elem as IVisualElem5;

			//is the element clicked
			if (elem.IsClicked(x, y)) 
			{ 
				bIsClicked = true; 
			}

			//some elements are subselectable. Recurse through them
			if (visElemComp != null &&
				visElemComp.NestedElements != null &&
				visElemComp.NestedElements.Length > 0)
			{
				//is it a group?
				ScaleType frameType = Utilities.DetermineFrameType(visElemComp.DescriptionTree);
				if (frameType == ScaleType.Group && visElemComp.ElementName == "GroupBox")
				{ //for now only groups are subselectable.
					bool bRecursiveResult = false;
					foreach (IVisualElem nestedElement in visElemComp.NestedElements)
					{
						IVisualElem foundElem = IsClickedRecursive(nestedElement, x, y, ref bRecursiveResult);
						if (bRecursiveResult)
						{
							// A hit on a nested element counts as a hit on its group even when the
							// group's own area is not hit.
							bIsClicked = true;	//the upper selectable element is selected in any case, even if the single item is not clicked,
												//so a multiselection is possible while keeping the upper element selected
							return foundElem;	//return result
						}
					}
				}
			}
			return elem;
		}

		/// <summary>
		/// Nested elements are checked before the element itself, so a modify handle of a child
		/// wins over one of its frame. Unlike IsClickedRecursive, this descends into every element
		/// with nested elements, not only group boxes.
		/// </summary>
		private IVisualElem IsClickedToModifyRecursive(IVisualElem elem, int x, int y, ref bool bIsClickedToModify)
		{  
			IVisualElem5 visElemComp = elem as IVisualElem5;

			//some elements are subselectable. Recurse through them
			if (visElemComp != null &&
				visElemComp.NestedElements != null &&
				visElemComp.NestedElements.Length > 0)
			{
				foreach (IVisualElem nestedElement in visElemComp.NestedElements)
				{ 
					//recurse through the frame elements	
					bool bRecursiveResult = false;
					IVisualElem foundElem = IsClickedToModifyRecursive(nestedElement, x, y, ref bRecursiveResult);
					if (bRecursiveResult)
					{//element clicked right now, don't bother with others
						bIsClickedToModify = true;
						return foundElem;
					}
				}
			}

			//is the element clicked
			if (elem.IsClickedToModify(x, y)) 
			{ 
				bIsClickedToModify = true; 
			}

			return elem;
		}

        /// <summary>
        /// Nested elements are searched only when the outer element itself is hit for editing. Each
        /// call can overwrite rect, so rect ends up describing the deepest element hit.
        /// </summary>
        private IVisualElem IsClickedToEditRecursive(IVisualElem elem, int x, int y, ref Rectangle rect, ref bool bIsClickedToEdit)
		{  
			IVisualElem5 visElemComp = elem as IVisualElem5;

            if (elem.IsClickedToEdit(x,y, ref rect)) 
            { //bIsClickedToEdit could be true through a higher frame being active 
                bIsClickedToEdit  = true;

                bool bRecursiveResult = false;
                if (visElemComp != null &&
                    visElemComp.NestedElements != null &&
                    visElemComp.NestedElements.Length > 0)
                {
                    foreach (IVisualElem nestedElement in visElemComp.NestedElements)
                    { 
                        //recurse through the frame elements	
                        IVisualElem foundElem = IsClickedToEditRecursive(nestedElement, x, y, ref rect, ref bRecursiveResult);
                        if (bRecursiveResult)
                        {//element clicked right now, don't bother with others
                            return foundElem;
                        }
                    }
                }
            }

			return elem;
		}

        /// <summary>
        /// Select one or more elements. If shift or control is pressed we have multiple select
        /// </summary>
        /// <param name="cControl"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="bShift"></param>
        /// <param name="bCtrl"></param>
        /// <returns></returns>
        /// <remarks>
        /// when neither ctrl or shift modifier key is pressed simply select the visual element at x,y.
        /// When shift is down toggle selection of the element at x y. Don't deselect otherYElements.
        /// If there are overlapping elements collect all these elements that contain the x y point. 
        /// If ctrl is pressed - in addition - select the next element in the overlap collection.
        /// When the ring of 'x y elements' has been processed select the first again.
        /// </remarks>
		public bool Select(Control cControl, int x, int y, bool bShift, bool bCtrl)
		{
			int i;

            bool bIsRepaint = false;

			// This reads as "Ctrl and Shift both pressed". Only this branch uses the overlap ring.
			// Ctrl alone falls through to the plain click branch.
			if (bCtrl && bShift != false)
            { 
                //first deselect existing selections of all selected elements
                i = _vecElemList.Count-1;
                for ( ; i >= 0; i--)
                {
                    IVisualElem visualElem = GetVisualElem(i);

                    if (visualElem.Selected)
                    {
                        visualElem.Selected = false;

                        if (visualElem is IVisualElem15)
                            ((IVisualElem15)visualElem).FirstSelected = false;

                        cControl.Invalidate();
                    }
                }

                //now select next one
				int nCurElem = GetNextSelection(x, y);
				// The index from the ring is checked again for a hit before selecting, because the
				// ring may describe an earlier state of the list.
				if (nCurElem >= 0 && GetVisualElem(nCurElem).IsClicked(x, y))
				{
                    // FirstSelected is only set when nothing else is selected, which the loop
                    // above just ensured.
                    if (SelectionCount == 0 && GetVisualElem(nCurElem) is IVisualElem15)
                        ((IVisualElem15)GetVisualElem(nCurElem)).FirstSelected = true;

                    GetVisualElem(nCurElem).Selected = true;
                    cControl.Invalidate();
					return true;
				}

                // If the ring yields nothing usable, the topmost hit element, or its nested
                // element inside a group box, is selected instead.
                i = _vecElemList.Count - 1;
                for (; i >= 0; i--)
                {
                    bool bSelect = false;
                    IVisualElem elem = GetVisualElem(i);
                    elem = IsClickedRecursive(elem, x, y, ref bSelect);

                    if (bSelect)
                    {// add only if not selected
                        if (!elem.Selected)
                        {
                            if (SelectionCount == 0 && elem is IVisualElem15)
                                ((IVisualElem15)elem).FirstSelected = true;

                            elem.Selected = true;
                            bIsRepaint = true;					
                        }
                        cControl.Invalidate();
                        
                        break;
                    }
                }
			}
			else if (bShift)
			{ 
				//this part works a bit different
				//we do not search for overlapping elements

				i = _vecElemList.Count-1;
				for ( ; i >= 0; i--)
				{
					bool bSelect = false;
					IVisualElem elem = GetVisualElem(i);
					elem = IsClickedRecursive(elem, x, y, ref bSelect); //get a clicked item

					if (bSelect)
					{
						// FirstSelected is set only when this element starts an empty selection,
						// and it is cleared when the element is toggled off or joins an existing
						// selection. SelectedElements relies on this flag to put the
						// first-selected element at the front.
						if (elem is IVisualElem15)
						{ //don't mark elements as first selected otherwise. if SelectAll is called the flag is not reset.
							if (SelectionCount == 0 && !elem.Selected)
							{ //add item to selection
								((IVisualElem15)elem).FirstSelected = true;
							}
							else
							{ //remove item from selection
								((IVisualElem15)elem).FirstSelected = false;
							}
						}
						// Shift toggles only the topmost hit element and never looks at
						// overlapping ones.
						elem.Selected = !elem.Selected;
						cControl.Invalidate();
						bIsRepaint = true;
						break;
					}
				}
			}
			else
			{ //no shift, no control key pressed
                // current act: select the element under the cursor.

                // if the element or any subelment is already selected don't change the selection
                for (i = 0; i < _vecElemList.Count; i++)
                {
                    bool bSelect = false;
                    IVisualElem elem = GetVisualElem(i);
                    elem = IsClickedRecursive(elem, x, y, ref bSelect);

                    if (elem.Selected)
                    {
                        if (bSelect)
                        {// no change of selection
                            return true;
                        }
                    }
                }

				// current selection is not under focus. deselect everything		
				SelectAll(false);
				cControl.Invalidate();

                i = _vecElemList.Count - 1;
                for (; i >= 0; i--)
                {
                    bool bSelect = false;
                    IVisualElem elem = GetVisualElem(i);
                    elem = IsClickedRecursive(elem, x, y, ref bSelect);
                    if (bSelect)
                    {// add only if not selected
                        if (!elem.Selected)
                        {
                            elem.Selected = true;
                            if (elem is IVisualElem15)
                                ((IVisualElem15)elem).FirstSelected = true;
                            bIsRepaint = true;
                        }
                        cControl.Invalidate();
                        break;
                    }
                }
			}

            // don't repaint call Update as well as Invalidate
            cControl.Update();
            return bIsRepaint;
		}
		#endregion

        #region Cursors
		/// <summary>
		/// The cursor comes from the topmost hit element, or a group box member inside it. It falls
		/// back to the arrow when nothing is hit or the element returns null.
		/// </summary>
		public Cursor GetCursor(int x, int y, ref CursorState csState)
		{
            Cursor cursor = null;

            //do a special IsClicked for ElementGroups, since it is derived from GenericVisualElem.
            for (int i = _vecElemList.Count-1; i >= 0; i--)
			{
                bool bIsClicked = false;
                IVisualElem elem = GetVisualElem(i);

                elem = IsClickedRecursive(elem, x, y, ref bIsClicked); //get the actual clicked element

                if (bIsClicked)
                {
                    cursor = elem.GetCursor(x, y, ref csState);
                    break;
                }
			}

            //check if cursor is not set
            if (cursor == null)
                cursor = Cursors.Arrow;

		    return cursor;
		}
        #endregion

        #region Paint methods
        /// <summary>
        /// Every element, selected or not, is asked to paint its selection. Each element decides
        /// for itself whether to draw anything.
        /// </summary>
        private void PaintSelectionRecursive(Graphics g, IVisualElem elem)
        { //recursive function call
            IVisualElem5 visElemComp = elem as IVisualElem5;

            elem.PaintSelection(g);
            if (visElemComp != null &&
                visElemComp.NestedElements != null &&
                visElemComp.NestedElements.Length > 0)
            {
                foreach (IVisualElem nestedElement in visElemComp.NestedElements)
                {
                    PaintSelectionRecursive(g, nestedElement);
               }
            }
        }

		public void PaintSelection(Graphics g)
		{
			for (int i = 0; i < _vecElemList.Count; i++)
			{//paint the element
				IVisualElem elem = _vecElemList[i] as IVisualElem;
                PaintSelectionRecursive(g, elem);
            }
	 	}

		/// <summary>
		/// Returns the number of selected elements, including nested ones. rect is their union, or
		/// Rectangle.Empty when nothing is selected.
		/// </summary>
		public int GetSelectionRect(ref Rectangle rect)
		{
			Rectangle tmpRect = Rectangle.Empty;
			rect = Rectangle.Empty;

			int nSelections = 0;

			IVisualElem[] visualElemSelected = SelectedElements;
			foreach (IVisualElem visualElem in visualElemSelected)
			{
				visualElem.GetRect(ref tmpRect, false, false);
				if (nSelections == 0)
				{
					rect = tmpRect;
				}
				else
				{
					rect = Rectangle.Union(rect, tmpRect);
				}
				nSelections++;
			}

			return nSelections;
		}

		#endregion

		#region Editing paint
		/// <summary>
		/// Only selected top-level elements are considered. The search runs from index 0, unlike
		/// the hit searches, which start at the top.
		/// </summary>
		public int FindToModify(int x, int y)
		{
			IVisualElem visualElem;

			for (int i = 0; i < _vecElemList.Count; i++)
			{
				visualElem = GetVisualElem(i);
				if (visualElem.Selected && visualElem.IsClickedToModify(x, y))
				{
					return i;
				}
			}

			return -1;
		}
		#endregion

        #region Selecting
        /// <summary>
        /// When bDoNotSelectTopLevel is set, top-level elements keep their Selected state and only
        /// nested ones change. FirstSelected is cleared on every visited element, whether selecting
        /// or deselecting.
        /// </summary>
        private void SelectAll(bool bSelect, IVisualElem elem, bool bTopLevel, bool bDoNotSelectTopLevel)
        {  
            // recursively select elements inside elem if this is a compound element
            if (!(bDoNotSelectTopLevel && bTopLevel))
                elem.Selected = bSelect;

            if (elem is IVisualElem15)
                ((IVisualElem15)elem).FirstSelected = false;

            if (elem is IVisualElem5)
            {
                IVisualElem5 group = (IVisualElem5)elem;
                if (group.NestedElements != null &&
                    group.NestedElements.Length > 0)
                { // nested elements must also be deselected
                    foreach (IVisualElem curElement in group.NestedElements)
                    {
                        SelectAll(bSelect, curElement, false, bDoNotSelectTopLevel);
                    }
                }
            }
        }

		public void SelectAll(bool bSelect)
		{
            SelectAll(bSelect, false);
        }

        private void SelectAll(bool bSelect, bool bDoNotSelectTopLevel)
        {
            for (int i = 0; i < _vecElemList.Count; i++)
            {
                SelectAll(bSelect, GetVisualElem(i), true, bDoNotSelectTopLevel);
            }
		}
        #endregion
        #endregion

        /// <summary>
        /// Owner object of the element list
        /// </summary>
        public IObject OwnerObject
        {
            get { return _ownerObject; }
            set { _ownerObject = value; }
        }

        /// <summary>
        /// Depth-first walk that also collects selected nested elements. An element flagged
        /// FirstSelected is inserted at index 0, so it leads the resulting array.
        /// </summary>
        private void AddSelectedElements(ArrayList alSelection, IVisualElem elem)
        {
            // adding one element
            if (elem.Selected)
            {
                // inserting
                if (elem is IVisualElem15 && 
                    ((IVisualElem15)elem).FirstSelected)
                    alSelection.Insert(0, elem);
                else
                    alSelection.Add(elem);
            }

            if (elem is IVisualElem5)
            {
                IVisualElem5 group = (IVisualElem5)elem;
                if (group.NestedElements != null &&
                    group.NestedElements.Length > 0)
                {
                    foreach (IVisualElem curElement in group.NestedElements)
                    { //add all selected elements
                        AddSelectedElements(alSelection, curElement);
                    }
                }
            }
        }

		/// <summary>
		/// A new array is built on each access by walking the whole tree. SelectionCount therefore
		/// costs a full walk too.
		/// </summary>
		public IVisualElem[] SelectedElements
		{
			get 
			{
				ArrayList alSelection = new ArrayList();

                foreach (IVisualElem element in _vecElemList)
                {
				    // collect all selected elements
                    AddSelectedElements(alSelection, element);
                }

				// convert to array
				IVisualElem[] selection = new IVisualElem[alSelection.Count];
				alSelection.CopyTo(selection);
				return selection;
			}
		}

		public int SelectionCount
		{
			get { return SelectedElements.Length; }
		}

        public bool IsToUpdate(VisualUpdateFlags updateFlags)
        {
            foreach (IVisualElem curElement in _vecElemList)
                if (curElement.IsToUpdate(updateFlags)) 
                    return true;

            return false;
        }

        public void Update(VisualUpdateFlags updateFlags)
        {
            // Needs an open primary project. The handle is read without a null check.
            if (updateFlags == VisualUpdateFlags.EmptyTextIds)
            {
                int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                List<IMetaObject> metaObjectsToModify = new List<IMetaObject>();
                try
                {
                    foreach (IVisualElem curElement in _vecElemList)
                    {
                        UpdateTextIds(metaObjectsToModify, curElement);
                    }
                }
                finally
                {
                    foreach (IMetaObject mo in metaObjectsToModify)
                    {
                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    }
                }
            }
            else
            {
                // Other update kinds reach only top-level elements that report a need for them.
                for (int i = 0; i < _vecElemList.Count; i++)
                {
                    IVisualElem curElement = _vecElemList[i];
                    if (curElement.IsToUpdate(updateFlags))
                        curElement.Update(updateFlags);
                }
            }
        }

        /// <summary>
        /// Input that is not an IGlobalTextListObject is ignored. The given list's meta object is
        /// added first, so that is where texts go before any other list.
        /// </summary>
        public void UpdateGlobalTextList(System.Object globalTextListIn)
        {
            IGlobalTextListObject globalTextList = globalTextListIn as IGlobalTextListObject;
            if (globalTextList != null)
            {
                List<IMetaObject> metaObjectsToModify = new List<IMetaObject>();
                metaObjectsToModify.Add(globalTextList.MetaObject);

                foreach (IVisualElem curElement in _vecElemList)
                {
                    UpdateTextIds(metaObjectsToModify, curElement);
                }
            }
        }


        /// <summary>
        /// Every element reached here, including nested and sub elements, must derive from
        /// GenericVisualElem, otherwise the cast throws InvalidCastException. Null or empty texts
        /// leave their ids unchanged.
        /// </summary>
        private void UpdateTextIds(List<IMetaObject> textListsToModify, IVisualElem elem)
        {
            GenericVisualElem genVisualElem = (GenericVisualElem)elem;

            //copy texts to list
            if (genVisualElem.Text != null && genVisualElem.Text.Length > 0)
                genVisualElem.TextId = Utilities.AddTextToGlobalTextList(genVisualElem.OwningObjectGuid, genVisualElem.Text, textListsToModify);

            if (genVisualElem.Tooltip != null && genVisualElem.Tooltip.Length > 0)
                genVisualElem.TooltipId = Utilities.AddTextToGlobalTextList(genVisualElem.OwningObjectGuid, genVisualElem.Tooltip, textListsToModify);

            //process nested elements
            if (elem is IVisualElem5)
            {
                IVisualElem5 frThis = (IVisualElem5)elem;
                if (frThis.NestedElements != null && frThis.NestedElements.Length > 0)
                { //Frame is not empty, update all texts
                    foreach (IVisualElem nestedElement in frThis.NestedElements)
                    { //update elem by elem
                        UpdateTextIds(textListsToModify, nestedElement);
                    }
                }
            }

            if (elem is IVisualElem8)
            {
                IVisualElemList subElements = ((IVisualElem8)elem).GetSubElements();

                if (subElements != null && subElements.Count > 0)
                {
                    foreach (IVisualElem nestedElement in subElements)
                    { //update elem by elem
                        UpdateTextIds(textListsToModify, nestedElement);
                    }
                }
            }

            IVisualElem13 visElem13 = elem as IVisualElem13;
            if (visElem13 != null)
            {
                IEnumerable<ILocalizableTextPaths> locTexts = visElem13.AdditionalLocalizableTexts;

                if (locTexts != null)
                {
                    foreach (ILocalizableTextPaths pathPair in locTexts)
                    {
                        IVisualElemMember txtMemb = elem.GetVisualElemMember(pathPair.TextPath);
                        if (txtMemb != null)
                        {
                            // A text is only registered when both the text member and its id
                            // member exist. The text member's value must be a string or null.
                            IVisualElemMember txtIdMemb = elem.GetVisualElemMember(pathPair.TextIDPath);

                            String stTextContent = string.Empty;
                            stTextContent = (String)txtMemb.Value;

                            if (txtIdMemb != null)
                            {
                                txtIdMemb.Value = Utilities.AddTextToGlobalTextList(genVisualElem.OwningObjectGuid, stTextContent, textListsToModify);
                            }
                        }
                    }
                }
            }
        }

        public IBackgroundSettings Background
        {
            get 
            {
                return _bgSettings; 
            }
        }

        /// <summary>
        /// Only top-level IVisualElem5 elements are asked for additional painting.
        /// </summary>
        public void DoAdditionalPainting(Graphics graphics)
        {
            foreach (IVisualElem ve in _vecElemList)
            {
                if (ve is IVisualElem5)
                {
                    ((IVisualElem5)ve).DoAdditionalPainting(graphics);
                }
            }
        }

        public override void AfterDeserialize()
        {
            OldBgSettingsCompatibility();
        }

        /// <summary>
        /// Moves values from the older storage fields into _bgSettings and resets those fields to
        /// their defaults, so a repeated call does not apply them again. A stored colour equal to
        /// InitBgColor cannot be told apart from "not set" and is therefore not migrated.
        /// </summary>
        void OldBgSettingsCompatibility()
        {
            if (_bgColor_OBSOLETE != InitBgColor) //only if it is set
            {
                _bgSettings.BackgroundColor = _bgColor_OBSOLETE;
                _bgColor_OBSOLETE = InitBgColor;
                _bgSettings.UseBackgroundColor = true;
            }

            if (_stBgBitmapID_OBSOLETE != string.Empty)
            {
                _bgSettings.UseBackgroundBitmap = true;
                _bgSettings.BackgroundBitmapId = _stBgBitmapID_OBSOLETE;
                _stBgBitmapID_OBSOLETE = string.Empty;
            }
        }

        #region IVisualElemList3 Members

        /// <summary>
        /// Returns the Id of the first selected element, searching from index 0, whose modify area
        /// contains the point. The selection check applies to the nested element the recursion
        /// returns, not to the top-level element.
        /// </summary>
        public int FindToModifyId(int x, int y)
        {
            for (int i = 0; i < _vecElemList.Count; i++)
            {
                bool bIsClickedToModify = false;
                IVisualElem elem = GetVisualElem(i);
                elem = IsClickedToModifyRecursive(elem, x, y, ref bIsClickedToModify);
                if (elem.Selected)
                { //found a fitting element
                    if (bIsClickedToModify && elem is IVisualElem6)
                    { //element is clicked and editable
                        return ((IVisualElem6)elem).Id;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Like FindToEdit, but also works on nested group members and returns the element Id
        /// instead of the list index. A hit element without an Id does not stop the search, so
        /// elements below it are still tried.
        /// </summary>
        public int FindToEditId(int x, int y, ref Rectangle rect)
        {
            for (int i = _vecElemList.Count - 1; i >= 0; i--)
            {
                bool bClicked = false;
                IVisualElem elem = GetVisualElem(i);
                elem = IsClickedRecursive(elem, x, y, ref bClicked);

                bool bIsClickedToEdit = false;
                elem = IsClickedToEditRecursive(elem, x, y, ref rect, ref bIsClickedToEdit);

                if (bClicked)
                {
                    if (bIsClickedToEdit && elem is IVisualElem6)
                    { //element is clicked and editable
                        return ((IVisualElem6)elem).Id;
                    }
                }

                if (bClicked && elem is IVisualElem6)
                { //element was clicked but is not editable.
                    //after the first clicked element was checked we should stop here
                    return -1;
                }
            }

            return -1;
        }

        public int FindElementId(int x, int y)
        {
            for (int i = _vecElemList.Count - 1; i >= 0; i--)
            {
                bool bClicked = false;
                IVisualElem elem = GetVisualElem(i);
                elem = IsClickedRecursive(elem, x, y, ref bClicked);
                if (bClicked && elem is IVisualElem6)
                { //element is clicked and editable
                    return ((IVisualElem6)elem).Id;
                }
            }

            return -1;
        }

        #endregion
    }

    #region VisualElemCollection class
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{EF9D0B20-C96E-48db-B361-2DED4063150E}")]
    public class VisualElemCollection : CollectionBase, ICloneable
    {
        #region Constructor and member variables		
        /// <summary>
        /// Constructor
        /// </summary>
        public VisualElemCollection()
        {
        }

        #endregion

        #region List methods

        /// <summary>
        /// Adds the specified visualElem object
        /// </summary>
        /// <param name="visualElem">The visualElem object of the element to add</param>
        /// <returns>Index of the added element</returns>
        public int Add(IVisualElem visualElem)
        {
            return List.Add(visualElem);
        }

        /// <summary>
        /// Inserts the specified visualElem object 
        /// </summary>
        /// <param name="nIndex">The index at which to insert</param>
        /// <param name="visualElem">The visualElem object of the element to insert</param>
        public void Insert(int nIndex, IVisualElem visualElem)
        {
            List.Insert(nIndex, visualElem);
        }

        /// <summary>
        /// Removes the specified visualElem object
        /// </summary>
        /// <param name="visualElem">The visualElem object of the element to remove</param>
        public void Remove(IVisualElem visualElem)
        {
            List.Remove(visualElem);
        }

        /// <summary>
        /// Gets the visualElem object at the given index. For local changes of the
        /// returned object use <see cref="IVisualElemList.GetVisualElemToModify"/>
        /// </summary>
        /// <param name="nIndex">The zero-based index of the element</param>
        /// <returns>Element at specified index</returns>
        public IVisualElem GetVisualElem(int nIndex)
        {
            return (IVisualElem)List[nIndex];
        }

        /// <summary>
        /// Gets the element to modify at specified index
        /// </summary>
        public IVisualElem this[int nIndex]
        {
            get { return (IVisualElem)List[nIndex]; }
            set { List[nIndex] = value; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Shallow copy: the new collection holds the same element references.
        /// </summary>
        public object Clone()
        {
            VisualElemCollection visElemColl = new VisualElemCollection();
            foreach (IVisualElem curElem in List)
            {
                visElemColl.Add(curElem);
            }

            return visElemColl;
        }

        #endregion
    }
    #endregion

    #region BackgroundSettings
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{1038F12C-DD4B-4F96-87A3-A350FE8F3552}")]
    class BackgroundSettings : GenericObject2, IBackgroundSettings
    {
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("BgUseBmp")]
        [StorageVersion("3.3.0.0")]
        bool _bUseBgBitmap = false;

        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("BgBmpId")]
        [StorageVersion("3.3.0.0")]
        String _stBgBitmapId = String.Empty;

        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("BgColor")]
        [StorageVersion("3.3.0.0")]
        bool _bUseBgColor = false;

        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("BgUseColor")]
        [StorageVersion("3.3.0.0")]
        int _iBgColor = VisualElemList.InitBgColor;

        #region IBackgroundSettings Members

        public bool UseBackgroundBitmap
        {
            get
            {
                return _bUseBgBitmap;
            }
            set
            {
                _bUseBgBitmap = value;
            }
        }

        public string BackgroundBitmapId
        {
            get
            {
                return _stBgBitmapId;
            }
            set
            {
                _stBgBitmapId = value;
            }
        }

        public bool UseBackgroundColor
        {
            get
            {
                return _bUseBgColor;
            }
            set
            {
                _bUseBgColor = value;
            }
        }

        public int BackgroundColor
        {
            get
            {
                return _iBgColor;
            }
            set
            {
                _iBgColor = value;
            }
        }

        #endregion
    }
    #endregion
}
