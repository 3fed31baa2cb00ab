/*
 * Byte enums for instruction encoding: MSP codes with alias spellings, the opcodes the
 * disassembler reads from a 7-bit field, and 32 condition codes read from a 5-bit field.
 */
namespace PELTELOR.ElreVia.CodexPIC
{
	public enum MSP : byte
	{
		d__ = 0x00,
		ws_ = 0x01,
		w__ = 0x02,
		bs_ = 0x03,
		b__ = 0x04,
		d_inc = 0x05,
		wsinc = 0x06,
		w_inc = 0x07,
		bsinc = 0x08,
		b_inc = 0x09,
		d_dec = 0x0A,
		wsdec = 0x0B,
		w_dec = 0x0C,
		bsdec = 0x0D,
		b_dec = 0x0E,
		// The spellings of the back end: the indexed access (no update), the pop (post-increment) and
		// the push (pre-decrement).
		d_index = d__,
		d_postinc = d_inc,
		d_predec = d_dec
	}

	/// <summary>
	/// Values are not contiguous: numbers such as 0x15, 0x1B or 0x2C name no member and disassemble
	/// as "???", and unknown lies outside the 7-bit field.
	/// </summary>
	public enum OPCODE : byte
	{
		add = 0x00, nor = 0x01, bs = 0x02, inv = 0x03, nimp = 0x04, addus = 0x05, xor = 0x06, nand = 0x07, and = 0x08, xnor = 0x09, addss = 0x0A, imp = 0x0B, mov = 0x0C, bbe = 0x0D, or = 0x0E, addc = 0x0F, sub = 0x10, subus = 0x11, subss = 0x12, subc = 0x13, lsl = 0x14, lsr = 0x17, asr = 0x18, rol = 0x19, maxu = 0x26, maxs = 0x27, minu = 0x28, mins = 0x29, clz = 0x32, clo = 0x33, mean = 0x34, clmsb = 0x35, lsl_h = 0x1A, lsr_h = 0x1D, asr_h = 0x1e, rol_h = 0x1F, lsl_l = 0x20, lsr_l = 0x23, asr_l = 0x24, rol_l = 0x25, mulu = 0x2A, muls = 0x2B, inc = 0x36, dec = 0x37, unknown = 0xFF
	}

	/// <summary>
	/// Implicitly numbered 0–31; each member from 16 up pairs with the one 16 below, as never with
	/// always, nz with z, leu with gu.
	/// </summary>
	public enum CONDITION_FLAG : byte
	{
		always = 0x00, z, c, s, v, e, gu, gs, geu, ges, r0z, r1z, r2z, r3z, r0123z, reserved1, never, nz, nc, ns, nv, ne, leu, les, lu, ls, r0nz, r1nz, r2nz, r3nz, r0123nz, reserved2
	}
}
