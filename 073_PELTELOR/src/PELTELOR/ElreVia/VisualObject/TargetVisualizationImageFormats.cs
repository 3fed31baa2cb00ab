/*
 * Reads once, when constructed, which image formats a device target renders natively and whether
 * it accepts the full SVG profile, and derives the raster format that stands in for SVG. The
 * constructor resolves the target settings from the meta object and stores three flags, which the
 * getters only read back.
 */
namespace PELTELOR.ElreVia.VisualObject
{
    using System.Diagnostics;
    using System.Drawing.Imaging;

    using PELTELOR.ElreVia.ImagePool;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Utilities;

    /// <summary>
    /// Kapselt Informationen über die von einem Target unterstützten Bildformate.
    /// </summary>
    internal class TargetVisualizationImageFormats
    {
        private bool _nativePNGSupport;
        private bool _nativeSVGSupport;
        private bool _fullSVGSupport;
    
        /// <summary>
        /// Standardkonstruktor der Klasse <see cref="TargetVisualizationImageFormats"/>.
        /// </summary>
        /// <param name="mo">Das Objekt, für das die Informationen ermittelt werden sollen.</param>
        internal TargetVisualizationImageFormats(IMetaObject mo)
        {
            Debug.Assert(mo != null, "mo != null");

            var ts = new VisualizationTargetsettings(mo);
            // Names are compared after the settings helper strips leading '*' and '.' and
            // lowercases them, so "png" matches a configured "*.PNG".
            _nativePNGSupport = NativeImageFormatSupported("png", ts);
            _nativeSVGSupport = NativeImageFormatSupported("svg", ts);
            // Full unless the target names the Tiny profile; with no target settings it stays
            // Full.
            _fullSVGSupport = ts.SupportedSVGProfile == SVGProfileType.Full;
        } 

        internal bool NativeSVGSupport
        {
            get { return _nativeSVGSupport; }    
        }

        internal bool NativePNGSupport
        {
            get { return _nativePNGSupport; }    
        }

        internal bool FullSVGSupport
        {
            get { return _fullSVGSupport; }
        }

        internal string SVGReplacementExtension
        {
            get
            {
                // Chooses PNG when the target renders it natively, otherwise BMP; must stay in
                // step with SVGReplacementFormat.
                return 
                    NativePNGSupport ? 
                    @"png" : 
                    @"bmp";
            }
        }

        internal ImageFormat SVGReplacementFormat
        {
            get
            {
                return 
                    NativePNGSupport ? 
                    ImageFormat.Png : 
                    ImageFormat.Bmp;
            }
        }

        private bool NativeImageFormatSupported(string format, VisualizationTargetsettings ts)
        {
            Debug.Assert(format != null, "format != null");
            Debug.Assert(ts != null, "ts != null");

            // Exact, case-sensitive match; a non-null result from Fun.Find counts as supported.
            return Fun.Find(s => s == format, ts.NativelySupportedImageFormats) != null;
        } 
    }
}
