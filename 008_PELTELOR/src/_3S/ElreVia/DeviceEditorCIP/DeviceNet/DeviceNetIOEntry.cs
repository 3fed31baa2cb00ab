using System;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    /// <summary>
    /// this class describes the entries of the EDS IO section
    /// </summary>
    public class DeviceNetIOEntry
    {
        /// <summary>
        /// size in bytes as read from eds file.
        /// </summary>
        public ushort uiSize = 0;

		/// <summary>
		/// Compatibility field for connection editor.
		/// Stores, wich types of connections are compatible with this i/o entry.
		/// </summary>
        public DeviceNetConnection.ConnectionType eCompatibilityField = 0;

        /// <summary>
        /// Number of significant data bits in i/o data. Used for strobed messages.
        /// </summary>
        public ushort uiSignificantBits = 0;

        /// <summary>
        /// Connection path size in bytes as read from eds file.
        /// </summary>
        public ushort uiConnectionPathSize = 0;

        /// <summary>
        /// Connection path to module.
        /// </summary>
        public EPath ConnectionPath = null;

        /// <summary>
        /// Comparing follows the following rules:
        /// Same object if path and name are the same.
        /// </summary>
		/// <param name="obj">Object to compare with this instance.</param>
		/// <returns>true if objects are equal</returns>
		public override bool Equals(object obj)
        {
            // Equal only when both ConnectionPath and stName match. A null path or name on the
            // compared object throws, and that is caught here and reported as not equal.
            try
            {
                if (obj != null)
                {
                    DeviceNetIOEntry objCompare = obj as DeviceNetIOEntry;
                    if (objCompare != null)
                        return objCompare.ConnectionPath.Equals(this.ConnectionPath) && (objCompare).stName.Equals(this.stName);
                    else
                        return false;	// wrong type
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Hash function for the object.
		/// </summary>
        public override int GetHashCode()
        {
            return this.stName != null ? this.stName.GetHashCode() : 0;
        }

        public string stName = String.Empty;
        public string stHelp = String.Empty;

        #region Methods: Read/Write

        /// <summary>
        /// Parses a IO entry line and initializes this IO entry
        /// </summary>
        /// <param name="stLine">Line to parse.</param>
        /// <param name="edsfile"></param>
        /// <returns>true, if successfully initialized.</returns>
        public bool ParseIOEntryLine(string stLine, CIPEDSFile edsfile)
        {
            // Field order is size, significant bits, compatibility, name, path size, path, help.
            // The method returns true only on reaching the seventh field. Fewer fields or a bad
            // path return false, with the earlier fields already set.
            string[] strings = CIPHelper.SplitLine(stLine);

            int iPosition = 0;

            System.Globalization.NumberStyles numberstyle = System.Globalization.NumberStyles.None;

            foreach (string s in strings)
            {
                string stParsedLine = s.Trim().ToLowerInvariant();
                if (stParsedLine.StartsWith("0x"))
                {
                    numberstyle = System.Globalization.NumberStyles.HexNumber;
                    stParsedLine = stParsedLine.Replace("0x", "");
                }
                else
                    numberstyle = System.Globalization.NumberStyles.Integer;

                switch (iPosition)
                {
                    case 0:
                        // TryParse writes 0 on failure, so an unparsable size becomes 0 rather
                        // than keeping the old value.
                        ushort.TryParse(stParsedLine, numberstyle, null, out this.uiSize);
                        break;

                    case 1:
                        ushort.TryParse(stParsedLine, numberstyle, null, out this.uiSignificantBits);
                        break;

                    case 2:
                        ushort compat = 0;
                        ushort.TryParse(stParsedLine, numberstyle, null, out compat);
                        // Same five-bit mask as the connection line, e.g. 0x2F gives 0x0F.
                        compat &= 0x1f;
						this.eCompatibilityField = (DeviceNetConnection.ConnectionType)compat;
                        break;

                    case 3:
                        // The name and help fields use the raw field text, not the lowercased
                        // copy, so their case is kept. Only the quotes are stripped.
                        this.stName = s.Replace("\"", "");
                        break;

                    case 4:
                        ushort.TryParse(stParsedLine, numberstyle, null, out this.uiConnectionPathSize);
                        break;

                    case 5:
                        // The new EPath is assigned before SetEPath runs, so it stays in place
                        // even when parsing fails.
                        this.ConnectionPath = new EPath( EPath.EPathType.PACKED );
                        if (!this.ConnectionPath.SetEPath(s.Replace("\"", ""), true))
                            return false;
                        break;

                    case 6:
                        this.stHelp = s.Replace("\"", "");
                        return true;
                }
                ++iPosition;
            }
            return false;
        }
        #endregion Methods: Read/Write

		/// <summary>
		/// Used for combo box 
		/// </summary>
        public override string ToString()
        {
            return stName;
        }

        /// <summary>
		/// Clones only the EDS IO Data.
		/// </summary>
		/// <param name="original">DeviceNetIOEntry to clone from.</param>
		public void CloneOnlyEDSData(DeviceNetIOEntry original)
		{
			// Copying from itself or from null is a no-op.
			if (this == original || original == null)
				return;

			// only set EDS-Entries

			this.eCompatibilityField = original.eCompatibilityField;
			this.uiSignificantBits = original.uiSignificantBits;
		}

        /// <summary>
		/// Copies all the data from an other DeviceNetIOEntry.
		/// </summary>
        public void Clone(DeviceNetIOEntry original)
        {
            // original must not be null. A null stName throws here, while a null stHelp becomes an
            // empty string.
            this.uiSize = original.uiSize;
            this.eCompatibilityField = original.eCompatibilityField;
            this.uiSignificantBits = original.uiSignificantBits;
            this.stName = ((string)original.stName.Clone());
            this.uiConnectionPathSize = original.uiConnectionPathSize;
            if (original.ConnectionPath != null)
            {
                this.ConnectionPath = new EPath();
                this.ConnectionPath.Clone(original.ConnectionPath);
            }
            else
                this.ConnectionPath = null;
            if (original.stHelp != null)
                this.stHelp = (string)original.stHelp.Clone();
            else
                this.stHelp = String.Empty;
        }

        /// <summary>
        /// Is this IOEntry handled as a special UserDefined Entry?
        /// </summary>
        public bool IsUserDefinedIoEntry
        {
            get
            {
                // An entry counts as user-defined only when both name and help equal the marker
                // string.
                if (this.stName.Equals(Strings.UserDefinedPath) && (this.stHelp.Equals(Strings.UserDefinedPath)))
                    return true;
                return false;
            }
            // The assigned value is ignored. Any assignment, even false, marks the entry as
            // user-defined.
            set
            {
                this.stName = Strings.UserDefinedPath;
                this.stHelp = Strings.UserDefinedPath;
                // An existing path is kept, and only a missing one is created.
                if (this.ConnectionPath == null)
                    this.ConnectionPath = new EPath();
                this.uiSignificantBits = 0;
                // All types except MULTICAST_POLL are allowed.
                this.eCompatibilityField = DeviceNetConnection.ConnectionType.POLLED | DeviceNetConnection.ConnectionType.STROBED | DeviceNetConnection.ConnectionType.COS | DeviceNetConnection.ConnectionType.CYCLIC;
            }
        }
    }
}
