/*
 * Wraps one ILicenseInfo as a leaf row in a tree table. Through the tree interface it exposes a
 * single column, whose cell pairs a state-colored image with the license name; every other member
 * of that interface reports no children and refuses edits. A set of internal string properties
 * turns the license's raw fields into display text, using Resources.NA where a field is null, zero
 * or DateTime.MinValue. The three state images are built once for the type and shared by every
 * node. The node keeps only a reference to the license, and each getter reads the license again on
 * every call.
 */
using System;

using PELTELOR.ElreVia.CodeMeter.Properties;
using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Representation of a license in the license tree table view. This node serves only for
    /// displaying license information and is thus read-only.
    /// </summary>
    internal class LicenseNode : ITreeTableNode
    {
        #region constructor

        /// <param name="license">
        /// The license this node represents.
        /// Must not be null.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="license"/> is null.
        /// </exception>
        internal LicenseNode(ILicenseInfo license)
        {
            // Rejecting null here lets every other member use _license without further checks.
            if (license == null)
            {
                throw new ArgumentNullException("license");
            }

            this._license = license;
        }

        #endregion

        #region ITreeTableNode methods

        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="nColumnIndex"/> does not exist.
        /// </exception>
        public object GetValue(int nColumnIndex)
        {
            // This node has only column 0; any other index, such as 1 or -1, throws.
            if (nColumnIndex != 0)
            {
                throw new ArgumentOutOfRangeException("nColumnIndex");
            }

            System.Drawing.Image img;
            // Active maps to green and Inactive to yellow; every other state value falls to red,
            // so a state with no case of its own shows red.
            switch (_license.State)
            {
                case LicenseState.Active:
                    img = IMAGE_GREEN;
                    break;

                case LicenseState.Inactive:
                    img = IMAGE_YELLOW;
                    break;

                default:
                    img = IMAGE_RED;
                    break;
            }

            // The raw license name is passed here, not the Name property, so the NA fallback does
            // not apply to the cell.
            return new IconLabelTreeTableViewCellData(img, _license.Name);
        }
        /// <returns>
        /// Always returns -1 because the nodes of this type do not have child nodes.
        /// </returns>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }
        /// <returns>
        /// Always returns false because this node is read-only.
        /// </returns>
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        /// <exception cref="InvalidOperationException">
        /// Always thrown because this node is read-only.
        /// </exception>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
            
        }
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="nChildIndex1"/> does not exist.
        /// </exception>
        public void SwapChildren(int nChildIndex1, int nChildIndex2)
        {
            // A leaf has no children to swap, so any pair of indices throws, and the exception
            // always names the first index.
            throw new ArgumentOutOfRangeException("nChildIndex1");
        }
        public bool HasChildren
        {
            get { return false; }
        }
        public int ChildCount
        {
            get { return 0; }
        }
        public ITreeTableNode Parent
        {
            get { return null; }
        }
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="nIndex"/> does not exist.
        /// </exception>
        public ITreeTableNode GetChild(int nIndex)
        {
            // ChildCount is 0, so every index is out of range.
            throw new ArgumentOutOfRangeException("nIndex");
        }

        #endregion

        #region properties

        internal string Name
        {
            get
            {
                return _license.Name ?? Resources.NA;
            }
        }
        internal string Company
        {
            get
            {
                return _license.Company ?? Resources.NA;
            }
        }
        internal string UnitCounter
        {
            get
            {
                // Zero counts as not set: a counter of 25 gives "25", while 0 gives Resources.NA.
                if (_license.UnitCounter > 0)
                {
                    return _license.UnitCounter.ToString();
                }

                return Resources.NA;
            }
        }
        internal string Quantity
        {
            get
            {
                uint quantity;
                string quantityDescription;

                // GetQuantity reports through its return value whether a quantity exists; a
                // quantity of 3 with the description "abc" gives "3 (abc)".
                if (_license.GetQuantity(out quantity, out quantityDescription))
                {
                    return string.Format("{0} ({1})", quantity, quantityDescription);
                }

                return Resources.NA;
            }
        }
        internal string UsagePeriod
        {
            get
            {
                if (_license.UsagePeriod > 0)
                {
                    // A period of 30 gives "30" followed by a space and the localized
                    // Resources.Days text.
                    return string.Format("{0} {1}", _license.UsagePeriod, Resources.Days);
                }

                return Resources.NA;
            }
        }
        internal string FeatureMap
        {
            get
            {
                if (_license.FeatureMap > 0)
                {
                    // X4 writes uppercase hex padded to at least four digits: 10 becomes "000A",
                    // and 70000 becomes "11170".
                    return string.Format("{0:X4}", _license.FeatureMap);
                }

                return Resources.NA;
            }
        }
        internal string ActivationTime
        {
            get
            {
                // DateTime.MinValue serves as the not-set marker; any other value is formatted by
                // ToString in the current culture's default format.
                if (_license.ActivationTime != DateTime.MinValue)
                {
                    return _license.ActivationTime.ToString();
                }

                return Resources.NA;
            }
        }
        internal string ExpirationTime
        {
            get
            {
                if (_license.ExpirationTime != DateTime.MinValue)
                {
                    return _license.ExpirationTime.ToString();
                }

                return Resources.NA;
            }
        }
        /// <summary>
        /// This has no NA fallback, so the code is always formatted, zero included.
        /// </summary>
        internal string FirmCode
        {
            get
            {
                return _license.FirmCode.ToString();
            }
        }
        internal string ProductCode
        {
            get
            {
                return _license.ProductCode.ToString();
            }
        }
        internal string Description
        {
            get
            {
                return _license.Description ?? Resources.NA;
            }
        }
        /// <summary>
        /// These are converted from icon resources once, when the type is initialized; GetValue
        /// hands the same Image instances to the cells of all nodes.
        /// </summary>
        private static readonly System.Drawing.Image IMAGE_GREEN = System.Drawing.Bitmap.FromHicon(Resources.Green.Handle);
        private static readonly System.Drawing.Image IMAGE_YELLOW = System.Drawing.Bitmap.FromHicon(Resources.Yellow.Handle);
        private static readonly System.Drawing.Image IMAGE_RED = System.Drawing.Bitmap.FromHicon(Resources.Red.Handle);

        #endregion

        #region variables
        private ILicenseInfo _license;
        #endregion
    }
}
