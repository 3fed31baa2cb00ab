using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    /// <summary>
    /// The bounds are stored as given; nothing checks that lMin &lt;= lMax.
    /// </summary>
    public class Range
    {
        /// <param name="lMin">Minimum value</param>
        /// <param name="lMax">Maximum value</param>
        public Range(long lMin, long lMax)
        {
            _lMin = lMin;
            _lMax = lMax;
        }

        #region Properties

        /// <summary>
        /// Minimum value
        /// </summary>
        public long Min
        {
            get { return _lMin; }
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public long Max
        {
            get { return _lMax; }
        }
        #endregion

        long _lMin;
        long _lMax;
    }
}
