/*
 * Immutable item holding a value and a flag for whether it names a location or a slot.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class JokerBlockItem
    {
        public JokerBlockItem(bool bLocation, long lValue)
        {
            _bLocation = bLocation;
            _lValue = lValue;
        }

        #region Properties

        public bool IsLocation
        {
            get
            {
                return _bLocation;
            }
        }

        /// <summary>
        /// Derived as the negation of the location flag, so each item is exactly one of the two.
        /// </summary>
        public bool IsSlot
        {
            get
            {
                return !_bLocation;
            }
        }

        public long Value
        {
            get
            {
                return _lValue;
            }
        }
        #endregion

        bool _bLocation;
        long _lValue;
    }
}
