/*
 * Converts GDI+ bitmaps into standalone icons and reads the icon images that a repository object
 * stores. IconFromBitmap is the base step: every other method draws into a temporary bitmap and
 * hands it to IconFromBitmap, so each returned icon stays usable after its source bitmaps are
 * disposed. The two StretchIcon overloads scale an icon to a square of a given size.
 * ReadSquareElementIconsFromRectangle looks up an object through the object manager. It takes the
 * first image property on that object and returns one icon, or cuts a vertical strip into one icon
 * per square.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    internal class ImageHelper
    {        
        /// <summary>
        /// Builds an icon from a native icon handle created by GetHicon. A zero handle yields null
        /// instead of an exception. The caller owns the returned icon, and no native handle stays
        /// open after the method returns.
        /// </summary>
        public static Icon IconFromBitmap(Bitmap bmp)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            IntPtr iconPtr = bmp.GetHicon();
            if (iconPtr == IntPtr.Zero)
                return null;
            Icon tmp = Icon.FromHandle(iconPtr);            
            
            // The clone has to be taken before DestroyIcon releases the handle, because tmp only
            // wraps that handle. The clone is the only copy that is still valid once the handle is
            // gone.
            Icon ret = (Icon)tmp.Clone();            
            
            User32.DestroyIcon(iconPtr);
            
            tmp.Dispose();            

            return ret;
        }

        /// <summary>
        /// Scales the whole icon bitmap into an iNewSize by iNewSize square, so non-square icons
        /// are stretched to fit. Both temporary bitmaps are disposed when the method returns, which
        /// is possible because IconFromBitmap returns an independent icon.
        /// </summary>
        public static Icon StretchIcon(Icon ico, int iNewSize)
        {
            if (ico == null)
                throw new ArgumentNullException("ico");
            if (iNewSize < 0)
                throw new ArgumentOutOfRangeException("iNewSize");

            using (Bitmap biggerSource = new Bitmap(iNewSize, iNewSize))
            using (Bitmap smallSource = ico.ToBitmap())
            {
            using (Graphics gr = Graphics.FromImage(biggerSource))
            {            
                gr.DrawImage(smallSource, new Rectangle(0, 0, iNewSize, iNewSize));
            }
            
            return ImageHelper.IconFromBitmap(biggerSource);
            }
        }

        /// <summary>
        /// Like the other overload, but pixels of transparentColor in the source are made
        /// transparent before drawing. The source rectangle is given in pixels, so the whole icon
        /// bitmap is mapped onto the new square.
        /// </summary>
        public static Icon StretchIcon(Icon ico, int iNewSize, Color transparentColor)
        {
            if (ico == null)
                throw new ArgumentNullException("ico");
            if (iNewSize < 0)
                throw new ArgumentOutOfRangeException("iNewSize");

            using (Bitmap smallSource = ico.ToBitmap())
            {
            smallSource.MakeTransparent(transparentColor);
            using (Bitmap biggerSource = new Bitmap(iNewSize, iNewSize))
            {
            Icon ret;
            using (Graphics gr = Graphics.FromImage(biggerSource))
            {
                Rectangle destRect = new Rectangle(0, 0, biggerSource.Width, biggerSource.Height);
                Rectangle srcRect = new Rectangle(0, 0, smallSource.Width, smallSource.Height);

                gr.DrawImage(smallSource, destRect, srcRect, GraphicsUnit.Pixel);                
                
                ret = ImageHelper.IconFromBitmap(biggerSource);
            }

            return ret;
            }
            }
        }

        /// <summary>
        /// Returns null if the object does not exist, if it has no image property, or if the image
        /// does not fit the strip rules below. Only the first image property found is used, because
        /// every branch inside it returns. bLargeIcons and transparancyCol default to false and
        /// black and keep those values on the early null returns.
        /// </summary>
        public static Icon[] ReadSquareElementIconsFromRectangle(int iProjectHandle, Guid gdObject,
            out bool bLargeIcons, out Color transparancyCol)
        {            
            bLargeIcons = false;
            transparancyCol = Color.Black;

            if (!SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, gdObject))
            {
                return null;
            }

            IMetaObject imageObject = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, gdObject);
            foreach (IObjectProperty prop in imageObject.Properties)
            {
                IPOUImageProperty imgProp = prop as IPOUImageProperty;
                if (imgProp != null)
                {

                    using (Bitmap image = new Bitmap(imgProp.OriginalImage))
                    {
                    transparancyCol = imgProp.TransparencyColor;                    
                    image.MakeTransparent(transparancyCol);
                    // Only 16 or 32 pixel wide images are accepted. The width sets both the icon
                    // size and whether bLargeIcons is reported as true.
                    if (image.Width != 32 && image.Width != 16)
                    {
                        return null;
                    }
                    else
                    {
                        bLargeIcons = image.Width == 32;

                        if (image.Width == image.Height)
                        {
                            Icon icon = ImageHelper.IconFromBitmap(image);
                            if (icon == null)
                                return null;

                            return new Icon[] { icon };
                        }
                        else if (image.Height == 0 || image.Height % image.Width != 0)
                        {
                            return null;
                        }
                        else
                        {
                            // For a 16x48 strip the count is 48 / 16 = 3. Icons that
                            // IconFromBitmap cannot create are skipped, so the array can be
                            // shorter than the count.
                            int iCountIcons = image.Height / image.Width;
                        
                            List<Icon> icos = new List<Icon>();
                            for (int iIconNr = 0; iIconNr < iCountIcons; iIconNr++)
                            {
                                using (Bitmap single = new Bitmap(image.Width, image.Width))
                                using (Graphics gr = Graphics.FromImage(single))
                                {
                                    Rectangle destRect = Rectangle.FromLTRB(0, 0, image.Width, image.Width);
                                    // Picks square number iIconNr from the top. With width 16 and
                                    // iIconNr 1, the source spans y 16 to 32.
                                    Rectangle srcRect = Rectangle.FromLTRB(0, image.Width * iIconNr, image.Width
                                        , image.Width * (iIconNr + 1));

                                    gr.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                                    Icon ico = ImageHelper.IconFromBitmap(single);
                                    if (ico != null)
                                        icos.Add(ico);
                                }
                            }

                            return icos.ToArray();
                        }
                    }
                    }
                }
            }

            return null;
        }
        

    }
}
