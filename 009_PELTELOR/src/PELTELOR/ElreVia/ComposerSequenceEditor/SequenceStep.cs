/*
 * Holds one node of a module sequence graph: a module instance, its parent and child steps, a grid
 * position, slot references and a connection line colour. The layout methods follow the Childs
 * links recursively. They measure how many extra parallel columns and how many rows the steps
 * reachable from a node need. The width walk stops at steps whose instance is related to a given
 * parent instance; the height walk counts depth. A cycle in Childs would make either walk recurse
 * without end.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.LanguageModel;

using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    public class SequenceStep : ISequenceStep
    {
        private IModuleStepEditor m_ParentMSE;
        private IMSECell m_Cell;
        private IModuleInstance m_Instance;
        private IList<IModuleSlotObject> m_References;
        private IList<ISequenceStep> m_Parents;
        private IList<ISequenceStep> m_Childs;
        private int m_X;
        private int m_Y;
        private Color m_ConnectionLineColor;

        public IModuleStepEditor ParentMSE
        {
            get { return m_ParentMSE; }
            set { m_ParentMSE = value; }
        }

        public IModuleInstance Instance
        {
            set { m_Instance = value; }
            get { return m_Instance; }
        }
    
        public IMSECell Cell
	    {
            get { return m_Cell; }
            set { m_Cell = value; }
	    }
    
        public IList<ISequenceStep> Parents
	    {
            get { return m_Parents; }
            set { m_Parents = value; }
	    }

        public IList<ISequenceStep> Childs
        {
            get { return m_Childs; }
            set { m_Childs = value; }
        }

        public int X
	    {
            get { return m_X; }
            set { m_X = value; }
	    }
    
        public int Y
	    {
            get { return m_Y; }
            set { m_Y = value; }
	    }

        public IList<IModuleSlotObject> References
        {
            get { return m_References; }
            set { m_References = value; }
        }

        public Color ConnectionLineColor
        {
            get { return m_ConnectionLineColor; }
            set { m_ConnectionLineColor = value; }
        }

        /// <summary>
        /// A new step starts with empty lists, sits at position (0,0) and takes its line colour
        /// from MSECellConstants.
        /// </summary>
        public SequenceStep(IModuleInstance mI, IModuleStepEditor MSE)
        {
            m_References = new List<IModuleSlotObject>();
            m_Parents = new List<ISequenceStep>();
            m_Childs = new List<ISequenceStep>();
            m_Instance = mI;            
            m_ParentMSE = MSE;
            m_X = 0;
            m_Y = 0;
            m_ConnectionLineColor = MSECellConstants.ColorConnectionLine;
        }

        public int SequenceWidthAfter(IModuleInstance mIParent)
        {
            return ParallelWidthAfter(this, mIParent);
        }

        public int SequenceHeightAfter()
        {
            return ParallelHeightAfter(this);
        }

        /// <summary>
        /// The result is the deepest level plus one. A step with no children returns 2, because the
        /// walk starts at 1 and increments on entry; with one child under it, the result is 3.
        /// </summary>
        public int ParallelHeightAfter(ISequenceStep mS)
        {
            int iCurrHeight = 1;
            int iWidth = 1;

            ParallelHeightAfterSeq(mS, iCurrHeight, ref iWidth);

            return iWidth;

        }

        public int ParallelWidthAfter(ISequenceStep mS, IModuleInstance mIParent)
        {
            // The value -1 marks the first call, so the related-to-parent stop test is skipped for
            // mS itself.
            int iWidth = -1;
            int iMaxWidth = 0;

            ParallelWidthAfterSeq(mS, mIParent, ref iWidth, ref iMaxWidth);

            return iMaxWidth;
        }
        
        /// <summary>
        /// Returns true when both instances are roots, or when Child's direct parent equals Parent
        /// or one of Parent's ancestors. A root Child paired with a non-null Parent gives false.
        /// </summary>
        public bool IsRelatedTo(IModuleInstance Child, IModuleInstance Parent)
        {
            if (Child.Parent == null && Parent == null)
                return true;
            // Same hierachie?
            while (Parent != null)
            {
                if (Child.Parent != null && Child.Parent.Equals(Parent))
                    return true;
                else
                    Parent = Parent.Parent;
            }

            return false;
        }

        public void ParallelWidthAfterSeq(ISequenceStep mS, IModuleInstance mIParent, ref int iWidth, ref int iMaxWidth)
        {
            if (mIParent != null && 
                iWidth != -1 &&
                IsRelatedTo(mS.Instance, mIParent))
                return;

            if (iWidth == -1)
                iWidth = 0;

            // A node with n children adds n-1 columns. Because iWidth is passed by ref, branches
            // found under earlier siblings keep adding to it instead of being reset. For a step
            // with three leaf children the result is 2.
            if (mS.Childs.Count > 1)
                iWidth += mS.Childs.Count - 1;

            if (iMaxWidth < iWidth)
                iMaxWidth = iWidth;

            foreach(ISequenceStep mSI in mS.Childs)
            {
                ParallelWidthAfterSeq(mSI, mIParent, ref iWidth, ref iMaxWidth);
            }
        }

        public void ParallelHeightAfterSeq(ISequenceStep mS, int iHeight, ref int iMaxHeight)
        {
            // iHeight is passed by value, so each branch counts its own depth and only the maximum
            // is shared between branches.
            iHeight++;
            
            if (iHeight > iMaxHeight)
                iMaxHeight = iHeight;

            foreach (ISequenceStep mSI in mS.Childs)
            {
                ParallelHeightAfterSeq(mSI, iHeight, ref iMaxHeight);
            }
        }
    }
}
