/*
 * Draws a pooled image into a stored rectangle, optionally rotated, scaled, aligned, framed or
 * made transparent. Loading turns serialized corner points into a rectangle plus an optional
 * matrix, and reads extra X and Y factors when the command is long enough. Painting applies that
 * matrix and resolves the image through an online or offline image cache, which can also supply a
 * transparent copy. It then adjusts the flags for fixed-size factor drawing, picks a drawing mode
 * from the flags, and disposes the image wrapper afterwards. The offline subclass differs only in
 * using the offline cache and in allowing its rectangle to be moved and scaled.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    #region DrawImageCommand

    /// <summary>
    /// Draws an image.
    /// </summary>
    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuidAttribute("{4DD66709-2C3A-482d-A239-CEF8B6295B0B}")]
    public class DrawImageCommand : RectangleCommandBase
    {
        /// <summary>
        /// Bit values of the serialized image flags. In DrawImageIfPossible, ISOANISOTROPIC wins
        /// over ISOTROPIC when both bits are set. The alignment bits are honoured by
        /// AlignIsotropicImage, and by AlignFixedImage when factors apply.
        /// </summary>
        [Flags]
        private enum ImageFlagBits : uint
        {
            ISOTROPIC = 1,
            ISOANISOTROPIC = 2,
            FIXED = 4,
            FRAME = 8,
            TRANSPARENT = 32,
            HMIDDLE = 128,
            HRIGHT = 256,
            VMIDDLE = 1024,
            VBOTTOM = 2048
        }

        /// <summary>
        /// An image id equal to this Guid's ToString form draws the embedded error bitmap. That
        /// form is lowercase without braces, and the comparison is case-sensitive.
        /// </summary>
        private static readonly Guid InvalidBitmapIdGuid = new Guid("{C14F2200-4A8E-4520-8730-3505CF19C4A6}");

        [DefaultSerialization("DrawImageID")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [StorageVersionAttribute("3.3.0.0")]
        protected string ImageID
        {
            get { return m_stImageID; }
            set { m_stImageID = value; }
        }

        [DefaultSerialization("DrawImageFlags")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [StorageVersionAttribute("3.3.0.0")]
        protected uint ImageFlags
        {
            get { return m_dwImageFlags; }
            set { m_dwImageFlags = value; }
        }

        [StorageVersionAttribute("3.3.0.0")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [DefaultSerializationAttribute("TransparentColor")]
        protected uint TransparentColor
        {
            get { return m_dwTransparentColor; }
            set { m_dwTransparentColor = value; }
        }

        [DefaultSerializationAttribute("DrawRectCommandAngle")]
        [StorageVersionAttribute("3.3.0.0")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        protected float Angle
        {
            get { return m_fAngleRad; }
            set
            {
                if (float.IsNaN(value))
                    value = 0;
                m_fAngleRad = value;
            }
        }

        /// <summary>
        /// The factor fields only have meaning when FactorsExtension is true. They are set from the
        /// stream only when the extra data is present.
        /// </summary>
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [StorageVersionAttribute("3.3.2.0")]
        [DefaultSerializationAttribute("FactExt")]
        protected bool FactorsExtension
        {
            get { return m_bFactorsExtension; }
            set { m_bFactorsExtension = value; }
        }
        [DefaultSerializationAttribute("FactX")]
        [StorageVersionAttribute("3.3.2.0")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        protected float FactorX
        {
            get { return m_fXFactor; }
            set { m_fXFactor = value; }
        }
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [DefaultSerializationAttribute("FactY")]
        [StorageVersionAttribute("3.3.2.0")]
        protected float FactorY
        {
            get { return m_fYFactor; }
            set { m_fYFactor = value; }
        }

        private string m_stNamespace = string.Empty;
        private string m_stImageID = string.Empty;
        private uint m_dwImageFlags;
        private float m_fAngleRad;
        private bool m_bFactorsExtension;
        private float m_fXFactor;
        private float m_fYFactor;
        private uint m_dwTransparentColor;
        /// <summary>
        /// Matrix built at load time that maps the unrotated rectangle onto the rotated corner
        /// points. It is null when the image is not rotated or the rotated size is degenerate.
        /// </summary>
        private Matrix _optTransform;

        /// <summary>
        /// Shared error image whose wrapper does not own the bitmap, so the using block in
        /// DoExecute can dispose the wrapper without freeing this bitmap.
        /// </summary>
        private static RasterImageWrapper s_drawingError =
            new RasterImageWrapper(
                ResourceHelper.LoadBitmap(typeof(DrawImageCommand),
                "PELTELOR.ElreVia.VisualPaintCommands.Resources.DrawingError.bmp",
                Point.Empty), false);

        public DrawImageCommand()
        {
        }

        /// <summary>
        /// Deserialization member.
        /// </summary>
        /// <param name="rh">ReadHelper</param>
        public DrawImageCommand(ReadHelper rh)
        {
            // The start index lets the code measure how much of this command has been consumed,
            // which decides whether the optional factors follow.
            int iStart = rh.ReadIndex;
            ushort wLength = rh.ReadWord();
            m_stNamespace = rh.ReadString(wLength, System.Text.Encoding.Default);
            ushort wImageLength = rh.ReadWord();
            m_stImageID = rh.ReadString(wImageLength, Encoding.Default);
            Point[] points = Read4PointRectangle(rh);
            m_dwImageFlags = rh.ReadDWord();
            m_dwTransparentColor = rh.ReadDWord();
            // When the command length exceeds what has been read by more than 8, two reals follow:
            // the X and Y factors. Otherwise the extension stays off and both factors stay 0.
            if (rh.CommandLen > (rh.ReadIndex - iStart) + 8)
            {
                m_bFactorsExtension = true;
                m_fXFactor = rh.ReadReal();
                m_fYFactor = rh.ReadReal();
            }
            m_fAngleRad = GeometricUtils.CalculateAngleByPoints(points);
            // The stored rectangle is the unrotated one, and _optTransform carries the rotation
            // onto the original points.
            Rectangle = RectangleCommandBase.GetRotatableRectangleAndTransform(points, m_fAngleRad, false, out _optTransform);
        }

        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            DoExecute(g, rend, ImageCaches.Singleton.OnlineCache);
        }

        protected void DoExecute(Graphics g, IVisualEditorRenderer rend, IImageCache cache)
        {
            // Without a primary project nothing is drawn, because online image lookup needs its
            // handle.
            if (Core.SystemInstances.Engine.Projects.PrimaryProject == null)
                return; /* do not even attempt to display anything */

            // The load-time matrix stays active for the whole draw and is undone when the saver is
            // disposed. DeriveImage may return null, which the using block and DrawImageIfPossible
            // both tolerate.
            using (Transform(g, _optTransform))
            {
                using (ImageWrapper image = DeriveImage(rend, cache))
                {
                    // A local copy of the flags lets the fixed-size handling switch drawing modes
                    // without changing the stored flags.
                    uint dwImageFlagsToUse = m_dwImageFlags;
                    Rectangle scaledRect = DeriveScaledRectIfNecessary(rend, image, ref dwImageFlagsToUse);
                    Rectangle r = TransformedRectangle(rend);

                    DrawImageIfPossible(g, image, dwImageFlagsToUse, scaledRect, r);

                    // The frame uses r, which is passed by value to DrawImageIfPossible, so
                    // alignment shifts made there never move the frame off the unaligned
                    // rectangle.
                    if ((dwImageFlagsToUse & (uint) ImageFlagBits.FRAME) != 0)
                        g.DrawRectangle((Pen)rend.VisuState.LineState, r);
                }
            }
        }

        /// <summary>
        /// Returns null for an empty id and the shared error image for the invalid-bitmap id.
        /// Otherwise it looks the image up by project handle, object Guid, a from-device flag and
        /// the id, with the namespace prefixed when one is set.
        /// </summary>
        private ImageWrapper DeriveImage(IVisualEditorRenderer renderer, IImageCache cache)
        {
            Debug.Assert(cache != null, "cache != null");

            if (string.IsNullOrEmpty(m_stImageID))
                return null;

            if (m_stImageID.Equals(InvalidBitmapIdGuid.ToString()))
                return s_drawingError;

            int iProjectHandle;
            Guid stObjectGuid;
            bool bFromDevice;

            if (renderer is IOnlineEditorRenderer)
            {
                iProjectHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                stObjectGuid = ((IOnlineEditorRenderer)renderer).ApplicationGuid;
                bFromDevice = true;
            }
            else
            {
                // A renderer that is not an online renderer must implement IOfflineEditorRenderer,
                // or this cast throws.
                IOfflineEditorRenderer offlineRend = (IOfflineEditorRenderer)renderer;
                IOfflineEditorRenderer2 offlineRend2 = offlineRend as IOfflineEditorRenderer2;
                const StringComparison stringCompare = StringComparison.OrdinalIgnoreCase;
                // Ids starting with "__VisualizationStyle" in any letter case are looked up in the
                // top-level project and object, but only if the renderer provides them through
                // IOfflineEditorRenderer2. Otherwise the renderer's own project and object are
                // used.
                if (m_stImageID.StartsWith("__VisualizationStyle", stringCompare) && offlineRend2 != null)
                {
                    iProjectHandle = offlineRend2.TopLevelProjectHandle;
                    stObjectGuid = offlineRend2.TopLevelObjectGuid;
                }
                else
                {
                    iProjectHandle = offlineRend.ProjectHandle;
                    stObjectGuid = offlineRend.ObjectGuid;
                }
                bFromDevice = false;
            }

            string stImageID = m_stImageID;
            if (string.IsNullOrEmpty(m_stNamespace) == false)
                stImageID = m_stNamespace + "." + m_stImageID;

            ImageWrapper image = cache.GetImage(iProjectHandle, stObjectGuid, bFromDevice, stImageID);

            // Transparency is applied only to bitmap-backed raster images that carry the
            // TRANSPARENT flag. Vector images and other raster wrappers are drawn as they are.
            if (image is BitmapRasterImageWrapper && ((uint)ImageFlagBits.TRANSPARENT & m_dwImageFlags) != 0)
            {
                bool done = false;
                IImageCacheForTransparency cacheTrans = cache as IImageCacheForTransparency;
                if (cacheTrans != null)
                {
                    RasterImageWrapper transparentImage =
                        cacheTrans.GetTransparentImage(
                        iProjectHandle,
                        stObjectGuid,
                        stImageID,
                        m_dwTransparentColor);
                    if (transparentImage != null)
                    {
                        done = true;
                        image = transparentImage;
                    }
                }
                if (!done)
                {
                    // The clone keeps the cached bitmap unchanged. The new wrapper owns the clone,
                    // so disposing the wrapper after drawing frees it.
                    Bitmap transparentBmp = (Bitmap)((BitmapRasterImageWrapper)image).Bitmap.Clone();
                    transparentBmp.MakeTransparent(Color.FromArgb((int)m_dwTransparentColor));
                    image = new BitmapRasterImageWrapper(transparentBmp, true);
                    if (cacheTrans != null)
                    {
                        // Once the cache has accepted the transparent bitmap, the returned wrapper
                        // is replaced by one that does not own it. That way the using block in
                        // DoExecute cannot dispose a bitmap the cache still holds.
                        if (cacheTrans.AddTransparentImage(iProjectHandle,
                            stObjectGuid,
                            (BitmapRasterImageWrapper)image,
                            stImageID,
                            m_dwTransparentColor))
                        {
                            /* Replace to keep ownership of disposing on bitmap in the cache */
                            image = new BitmapRasterImageWrapper(transparentBmp, false);
                        }
                    }
                }
            }
            return image;
        }

        private void DrawImageIfPossible(Graphics g, ImageWrapper image, uint dwImageFlagsToUse,
            Rectangle scaledRect, Rectangle r)
        {
            try
            {
                if (image != null)
                {
                    if ((((dwImageFlagsToUse & ((uint)ImageFlagBits.ISOANISOTROPIC)) != 0)))
                    {
                        // With factors, the target is the rectangle computed from the factors in
                        // DeriveScaledRectIfNecessary. Otherwise the image is stretched into r.
                        Rectangle destRect = m_bFactorsExtension ? scaledRect : r;
                        Image unscaled = image.GetImage(destRect.Size, ImageScalingMode.Isotropic);
                        if (unscaled != null)
                            g.DrawImage(unscaled, destRect);
                    }
                    else if (((dwImageFlagsToUse & ((uint)ImageFlagBits.ISOTROPIC))) != 0)
                    {
                        // The image size in inches, pixels divided by DPI. Vector wrappers report
                        // a resolution of 1, so for them this is simply their intrinsic size.
                        SizeF sizef = new SizeF(
                            (((float)image.IntrinsicSize.Width) / image.HorizontalResolution),
                            (((float)image.IntrinsicSize.Height) / image.VerticalResolution));

                        // The smaller ratio keeps the aspect ratio while fitting inside r.
                        // Example: a 200x100 image at 100 DPI is 2x1 inches, and r of 300x300
                        // gives ratios 150 and 300, so the image is drawn at 300x150.
                        float fScaleFactor = System.Math.Min(r.Width / sizef.Width, r.Height / sizef.Height);
                        sizef.Width *= fScaleFactor;
                        sizef.Height *= fScaleFactor;

                        AlignIsotropicImage(dwImageFlagsToUse, sizef, ref r);

                        Image scaled = image.GetImage(sizef, ImageScalingMode.Anisotropic);
                        if (scaled != null)
                            g.DrawImage(scaled, r.X, r.Y, sizef.Width, sizef.Height);
                    }
                    else
                    {
                        // With neither scaling bit set, the image is drawn at its intrinsic size
                        // from r's top-left corner and is not clipped to r.
                        Image intrinisic = image.GetImageIntrinsicSize();
                        if (intrinisic != null)
                            g.DrawImageUnscaled(intrinisic, new Point(r.X, r.Y));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any drawing failure is only written to debug output and does not propagate to
                // the caller, so the frame is still drawn.
                System.Diagnostics.Debug.WriteLine("Exception during drawing an image: " + ex.Message);
            }
        }
        private Rectangle DeriveScaledRectIfNecessary(IVisualEditorRenderer rend, ImageWrapper image,
            ref uint dwImageFlagsToUse)
        {
            Rectangle scaledRect = Rectangle.Empty;
            // Applies only when the factors extension is present, the stored flags contain FIXED,
            // and an image exists. In every other case an empty rectangle is returned and the
            // flags are unchanged.
            if (m_bFactorsExtension && ((m_dwImageFlags & (uint)ImageFlagBits.FIXED) != 0) && image != null)
            {
                scaledRect = TransformedRectangle(rend);
                int iWidthBuffer = scaledRect.Width;
                int iHeightBuffer = scaledRect.Height;
                // The size is the intrinsic size times the factor, truncated through a 16-bit
                // short. Example: factor 1.5 and an intrinsic width of 40 give a width of 60.
                scaledRect.Width = (int)((short)(m_fXFactor * image.IntrinsicSize.Width));
                scaledRect.Height = (int)((short)(m_fYFactor * image.IntrinsicSize.Height));

                // Alignment is measured against the renderer's rectangle size, saved before the
                // width and height were overwritten.
                AlignFixedImage(image, dwImageFlagsToUse, iWidthBuffer, iHeightBuffer, ref scaledRect);

                /* Note: We're doing the normal painting, but with the knowledge that 
                 * we need to apply factors (e.g. Factor-extension)*/
                dwImageFlagsToUse &= ~(uint)ImageFlagBits.FIXED; /* Normal draw with factors */
                dwImageFlagsToUse |= (uint)ImageFlagBits.ISOANISOTROPIC; /* Ensure factors are applied */
            }
            return scaledRect;
        }

        /// <summary>
        /// Shifts r so that the fitted image sits centred or at the right or bottom edge. It shifts
        /// only along an axis where the image is smaller than r. Example: r height 300 and image
        /// height 150 with VMIDDLE give r.Y += 150 - 75 = 75.
        /// </summary>
        private static void AlignIsotropicImage(uint dwImageFlagsToUse, SizeF sizef, ref Rectangle r)
        {
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.HMIDDLE)) != 0)
            {
                if (sizef.Width < r.Width)
                {
                    r.X += r.Width / 2 - (int)((float)sizef.Width / 2);
                }
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.HRIGHT)) != 0)
            {
                if (sizef.Width < r.Width)
                {
                    r.X += r.Width - (int)((float)sizef.Width);
                }
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.VMIDDLE)) != 0)
            {
                if (sizef.Height < r.Height)
                {
                    r.Y += r.Height / 2 - (int)((float)sizef.Height / 2);
                }
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.VBOTTOM)) != 0)
            {
                if (sizef.Height < r.Height)
                {
                    r.Y += r.Height - (int)((float)sizef.Height);
                }
            }
        }

        /// <summary>
        /// Offsets use the image's intrinsic size, not the factor-scaled size, and they are applied
        /// even when the image is larger than the available area. Example: area width 100 and
        /// intrinsic width 40 with HMIDDLE give X += 50 - 20 = 30.
        /// </summary>
        private static void AlignFixedImage(ImageWrapper image, uint dwImageFlagsToUse,
            int iWidthBuffer, int iHeightBuffer, ref Rectangle scaledRect)
        {
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.HMIDDLE)) != 0)
            {
                scaledRect.X += iWidthBuffer / 2 - image.IntrinsicSize.Width / 2;
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.HRIGHT)) != 0)
            {
                scaledRect.X += iWidthBuffer - image.IntrinsicSize.Width;
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.VMIDDLE)) != 0)
            {
                scaledRect.Y += iHeightBuffer / 2 - image.IntrinsicSize.Height / 2;
            }
            if (((dwImageFlagsToUse & (uint)ImageFlagBits.VBOTTOM)) != 0)
            {
                scaledRect.Y += iHeightBuffer - image.IntrinsicSize.Height;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DrawImageCommand:\r\n\tImageID: {0}, ImageFlags: {1}\r\n\t, Angle: {2}\r\n\t{3}",
                m_stImageID, m_dwImageFlags, m_fAngleRad, base.ToString());
            return sb.ToString();
        }
    }
    #endregion //DrawImageCommand

    #region OfflineDrawImageCommand

    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuidAttribute("{0E6E646B-F4D1-42c9-828E-529749CAA51D}")]
    public class OfflineDrawImageCommand : DrawImageCommand, IOfflinePositionablePaintCommand
    {
        public OfflineDrawImageCommand()
        {
        }

        public OfflineDrawImageCommand(ReadHelper rh) : base(rh)
        {
        }

        #region IOfflinePaintPositionable Members

        /// <summary>
        /// The surrounding rectangle is the stored unrotated rectangle, and it does not include the
        /// load-time rotation matrix.
        /// </summary>
        public System.Drawing.Rectangle SurroundingRectangle
        {
            get { return Rectangle; }
        }

        public void Scale(System.Drawing.Point ptRef, double x, double y)
        {
            Rectangle = OfflineRectCommandHelper.Scale(Rectangle, ptRef, x, y);
        }

        public void Offset(int x, int y)
        {
            // Rectangle is a struct returned by value, so the copy is offset and then assigned
            // back.
            Rectangle rect = Rectangle;
            rect.Offset(x, y);
            Rectangle = rect;
        }
        #endregion

        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // Same painting as the base class, but images come from the offline cache instead of
            // the online one.
            base.DoExecute(g, rend, ImageCaches.Singleton.OfflineCache);
        }

        public override string ToString()
        {
            return string.Format("OfflineDrawImageCommand:\n\t{0}", base.ToString());
        }
    }
    #endregion //OfflineDrawImageCommand
}
