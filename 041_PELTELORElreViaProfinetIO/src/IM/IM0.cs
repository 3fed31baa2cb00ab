/*
 * Turns the raw bytes of an I&M0 record into text for display: IM0.Read parses the fields in
 * record order, IM0Wrapper formats them as public properties with descriptions, and IMForm shows
 * any object in a property grid. Data goes from bytes through IM0.Read, then through an
 * IM0Wrapper, to IMForm.DisplayObject. Nothing is shared between instances.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using PELTELOR.ElreVia.ProfinetIO.Scan;

namespace PELTELOR.ElreVia.ProfinetIO.IM
{
	/// <summary>
	/// The I&amp;M0 record (index 16#AFF0) of a station: block header, vendor id, order id (20 characters),
	/// serial number (16), hardware revision, software revision (prefix character and three numbers),
	/// revision counter, profile id, profile specific type, I&amp;M version (major, minor), I&amp;M supported.
	/// </summary>
	internal class IM0
	{
		internal BlockHeader Header;
		internal ushort VendorID;
		internal string OrderID;
		internal string SerialNumber;
		internal ushort HardwareRevision;
		internal char SoftwareRevisionPrefix;
		internal byte[] SoftwareRevision;
		internal ushort RevisionCounter;
		internal ushort ProfileID;
		internal ushort ProfileSpecificType;
		internal byte VersionMajor;
		internal byte VersionMinor;
		internal ushort Supported;

		/// <summary>
		/// Reads the fields one after another from data, with no offsets, so the order of these
		/// statements is the record's layout. After the header the record takes 54 bytes
		/// (2+20+16+2+1+3+2+2+2+1+1+2); moving or dropping one read shifts every later field.
		/// </summary>
		internal static IM0 Read(ByteData data)
		{
			IM0 im = new IM0();
			im.Header = BlockHeader.Read(data);
			im.VendorID = data.ReadUInt16();
			// The field has a fixed width of 20 bytes, and TrimEnd drops any mix of trailing
			// spaces and NULs, so "AB-123" padded with spaces to 20 becomes "AB-123".
			im.OrderID = Encoding.ASCII.GetString(data.ReadBytes(20)).TrimEnd(' ', '\0');
			im.SerialNumber = Encoding.ASCII.GetString(data.ReadBytes(16)).TrimEnd(' ', '\0');
			im.HardwareRevision = data.ReadUInt16();
			// The byte is cast straight to a char, so 0x56 shows as 'V'.
			im.SoftwareRevisionPrefix = (char)data.ReadByte();
			im.SoftwareRevision = data.ReadBytes(3);
			im.RevisionCounter = data.ReadUInt16();
			im.ProfileID = data.ReadUInt16();
			im.ProfileSpecificType = data.ReadUInt16();
			im.VersionMajor = data.ReadByte();
			im.VersionMinor = data.ReadByte();
			im.Supported = data.ReadUInt16();
			return im;
		}
	}

	/// <summary>The I&amp;M0 data as properties to show.</summary>
	internal class IM0Wrapper
	{
		private readonly IM0 _im;

		internal IM0Wrapper(IM0 im)
		{
			_im = im;
		}

		/// <summary>
		/// The "0x{0:X4}" format pads to four upper-case hex digits, so vendor 42 shows as
		/// "0x002A"; the other ids use the same format.
		/// </summary>
		[Description("Vendor ID")]
		public string VendorID { get { return string.Format("0x{0:X4}", _im.VendorID); } }

		[Description("Order ID")]
		public string OrderID { get { return _im.OrderID; } }

		[Description("Serial number")]
		public string SerialNumber { get { return _im.SerialNumber; } }

		[Description("Hardware revision")]
		public ushort HardwareRevision { get { return _im.HardwareRevision; } }

		[Description("Software revision")]
		public string SoftwareRevision
		{
			// Needs at least three bytes in SoftwareRevision, which Read always gives. Prefix 'V'
			// with bytes 1, 2, 3 gives "V1.2.3".
			get { return string.Format("{0}{1}.{2}.{3}", _im.SoftwareRevisionPrefix, _im.SoftwareRevision[0], _im.SoftwareRevision[1], _im.SoftwareRevision[2]); }
		}

		[Description("Revision counter")]
		public ushort RevisionCounter { get { return _im.RevisionCounter; } }

		[Description("Profile ID")]
		public string ProfileID { get { return string.Format("0x{0:X4}", _im.ProfileID); } }

		[Description("Profile specific type")]
		public string ProfileSpecificType { get { return string.Format("0x{0:X4}", _im.ProfileSpecificType); } }

		/// <summary>
		/// Major 1 and minor 1 give "1.1".
		/// </summary>
		[Description("I&M version")]
		public string IMVersion { get { return string.Format("{0}.{1}", _im.VersionMajor, _im.VersionMinor); } }

		[Description("I&M supported")]
		public string IMSupported { get { return string.Format("0x{0:X4}", _im.Supported); } }
	}

	/// <summary>Shows the I&amp;M data of a station.</summary>
	internal class IMForm : Form
	{
		private readonly PropertyGrid _grid = new PropertyGrid();

		public IMForm()
		{
			_grid.Dock = DockStyle.Fill;
			_grid.ToolbarVisible = false;
			Controls.Add(_grid);
			Size = new System.Drawing.Size(420, 360);
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// The grid lists the public properties of obj. An IM0Wrapper therefore shows its formatted
		/// values, while an IM0, which has only internal fields, would show nothing.
		/// </summary>
		internal void DisplayObject(object obj)
		{
			_grid.SelectedObject = obj;
		}
	}
}
