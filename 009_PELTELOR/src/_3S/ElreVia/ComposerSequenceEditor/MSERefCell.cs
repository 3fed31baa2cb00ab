/*
 * Shows a module reference, or a slot without one, as an icon followed by a name in the sequence
 * editor. InitMSERefCell names the cell from the reference's target path and takes the icon from
 * the target module's metadata. It uses a missing-target icon when there is no target or no
 * metadata. Without a reference it uses the slot declaration's role and an icon chosen by the
 * slot's connection limits. The icon is shrunk to 1.2 font sizes square, AdaptTextBounds sizes the
 * cell to hold icon and text, DrawText paints both, and editing is refused.
 */
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;





namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A cell which shows a module reference 
    /// 
    /// </summary>
    class MSERefCell : MSETextCell, IMSERefCell
    {
        #region Members

        /// <summary>
        /// The Reference
        /// </summary>
        public IModuleReferenceObject m_RefModule;

        /// <summary>
        /// The Slot
        /// </summary>
        public IModuleSlotObject m_RefSlot;

        /// <summary>
        /// The font to be used for references
        /// </summary>
        public Font m_ReferenceFont;

        /// <summary>
        /// The icon of the referenced modulbase (if target existing)
        /// </summary>
        public Bitmap m_RefIconBitmap;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of an MSERefCell.
        /// </summary>
        /// <param name="mRO">The referenc</param>
        /// <param name="mSO">The slot</param>
        /// <param name="mS">The sequence</param>
        /// <param name="Pa">The parent cell</param>
        public void InitMSERefCell(IModuleReferenceObject mRO, IModuleSlotObject mSO, ISequenceStep mS, IMSECell Pa)
        {
            this.m_bHoverable = true;
            
            this.m_RefModule = mRO;
            this.m_RefSlot = mSO;

            // Sized by the parent's Scale in pixels; the icon size and text widths below all
            // derive from its Size, and the cell disposes it.
            this.m_ReferenceFont = new Font(MSECellConstants.FontReference.FontFamily, MSECellConstants.FontReference.Size * m_Parent.Scale, MSECellConstants.FontReference.Style, GraphicsUnit.Pixel);

            Bitmap b = null;
            if (mRO != null)
            {
                // The name is built by MSEH from the target path and "../".
                this.m_sName = MSEH.CombineSubstrings(mRO.TargetPath, "../");
  
                bool bTargetMissing = true;
                if (mRO.Target != null)
                {
                    // The target module instance is resolved in the primary project by the
                    // target's instance GUID.
                    IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mRO.Target.InstanceGuid);
                    IModule mM = mIO.MetaData;
                    if (mM != null)
                    {
                        b = mM.MetaData.SmallIcon.ToBitmap();
                        bTargetMissing = false;
                    }
                }
                // Reached when the reference has no target or the target's module metadata is
                // null.
                if (bTargetMissing == true)
                {
                    b = MiscHelpers.LoadIcon("TargetMissing.ico").ToBitmap();
                }
            }
            else
            {
                // Reached only when no reference is passed; the slot then supplies the name, which
                // is empty when it has no declaration.
                IModuleSlotDecl mSD = mSO.Declaration;
                this.m_sName = (mSD != null) ? mSD.Role : string.Empty;

                if (mSD == null)
                {
                    b = MiscHelpers.LoadIcon("Slot.ico").ToBitmap();
                }
                else
                {
                    // Max 1 and min 0 selects the optional icon, and max 1 with min 1 the
                    // mandatory icon; every other pair, such as max 0 or min 2, falls to the multi
                    // icon.
                    if ((mSD.MaxConnections == 1) && (mSD.MinConnections == 0))
                    {
                        b = MiscHelpers.LoadIcon("Slot_Opt_Ref.ico").ToBitmap();
                    }
                    else
                    {
                        if ((mSD.MaxConnections == 1) && (mSD.MinConnections == 1))
                        {
                            b = MiscHelpers.LoadIcon("Slot_Mand_Ref.ico").ToBitmap();
                        }
                        else
                        {
                            b = MiscHelpers.LoadIcon("Slot_Multi_Ref.ico").ToBitmap();
                        }
                    }
                }
            }

            // Shrink Bitmap
            this.m_RefIconBitmap = new Bitmap((int)(this.m_ReferenceFont.Size * 1.2f), (int)(this.m_ReferenceFont.Size * 1.2f));
            // The source icon is scaled into a square of 1.2 font sizes, truncated to whole
            // pixels, e.g. 14 for a 12-pixel font; printing switches the page unit to tenths of a
            // millimetre first.
            using (Graphics G = Graphics.FromImage(this.m_RefIconBitmap))
            {
                GraphicsUnit u = GraphicsUnit.Pixel;
                if (this.m_Parent.Printing)
                {
                    G.PageUnit = GraphicsUnit.Millimeter;
                    u = GraphicsUnit.Millimeter;
                    G.PageScale = 0.1f;
                }
                G.DrawImage(b, this.m_RefIconBitmap.GetBounds(ref u));
            }
            // White becomes transparent in the small copy, and the loaded source bitmap is
            // disposed since only the copy is kept.
            this.m_RefIconBitmap.MakeTransparent(Color.White);
            b.Dispose();

            // Done Bitmap
        }

        public MSERefCell(IModuleReferenceObject mRO, IModuleSlotObject mSO, ISequenceStep mS, IMSECell Pa, Point SetLocation): 
            base(mS, Pa)
        {
            InitMSERefCell(mRO, mSO, mS, Pa);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing == true)
            {
                if (this.m_RefIconBitmap != null)
                {
                    m_RefIconBitmap.Dispose();
                }
                if (this.m_ReferenceFont != null)
                {
                    this.m_ReferenceFont.Dispose();
                }
            }
        }

        #endregion

        protected override void DrawText(Graphics G, string str)
        {
            using (Brush b = new SolidBrush(MSECellConstants.ColorReference))
            {
                if (this.m_RefIconBitmap != null)
                {
                    // The icon is centred vertically in m_Size.Height at the left edge; the text
                    // rectangle begins one icon width further right and is that much narrower.
                    G.DrawImage(this.m_RefIconBitmap, this.AbsoluteLocation.X, this.AbsoluteLocation.Y + (this.m_Size.Height - m_RefIconBitmap.Height) / 2);
                    G.DrawString(str, this.m_ReferenceFont, b, new Rectangle(this.AbsoluteLocation.X + (int)(this.m_ReferenceFont.Size * 1.2f), this.AbsoluteLocation.Y, this.m_Size.Width - (int)(this.m_ReferenceFont.Size * 1.2f), this.m_Size.Height));
                }
                else
                {
                    G.DrawString(str, this.m_ReferenceFont, b, this.AbsoluteBounds);
                }
            }
        }

        #region IMSEDescriptionBox Members

        public override void AdaptTextBounds(Point SetLocation)
        {
            // Unlike the jump reference cell, the name is used without a prefix for both tooltip
            // and fitted text.
            this.m_sToolTipText = this.m_sName;
            // The fitting width is the tile width minus 3 scaled units minus the icon width;
            // height is capped at 2.4 font sizes, e.g. 28 for a 12-pixel font (28.8 truncated).
            this.m_sText = MSEH.FitString(this.m_sName, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3) - (int)(this.m_ReferenceFont.Size * 1.2f), (int)(this.m_ReferenceFont.Size * 2.4f), this.m_ReferenceFont, out this.m_Size, this.m_Parent.Printing);
            this.m_Size.Height = this.m_Size.Height + 1;
            // The icon width and one pixel are added back, so the cell size covers both icon and
            // text.
            this.m_Size.Width = this.m_Size.Width + 1 + (int)(this.m_ReferenceFont.Size * 1.2f);
            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }

        #endregion

        #region IMSERefCell Members

        /// <summary>
        /// Gets a pointer to the Slot
        /// </summary>
        public IModuleSlotObject Slot
        {
            get
            {
                return this.m_RefSlot;
            }
        }

        /// <summary>
        /// Gets a pointer to the Reference
        /// </summary>
        public IModuleReferenceObject Reference
        {
          get
          {
            return this.m_RefModule;
          }
        }

        public override bool InstanciateEditInputBox(out Control InputBox)
        {
            // Reference cells offer no edit box; false tells the caller that editing is not
            // offered.
            InputBox = null;
            return false;
        }

        #endregion
    }
}
