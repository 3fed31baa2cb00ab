namespace PELTELOR.ElreVia.DeviceScan
{
	using System;
	using System.Text;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Utilities;
	
	/// <summary>
	/// This class reads data from a byte array with the help of a <see cref="Swapper"/>.
	/// </summary>
	public class ByteData : IByteData
	{
		Swapper _swapper;
		/// <summary>
		/// Starts at zero and only moves forward; reading past the array end throws
		/// IndexOutOfRangeException.
		/// </summary>
		private uint pos; // current position
		private byte[] bytes; // byte field
		/// <summary>
		/// Bytes as a byte-array
		/// </summary>
		public byte[] Bytes
		{
			get { return bytes; }
			internal set { bytes = value; }
		}
		private TypeClass typeClass; // typeclass of this parameter
		
		
		/// <summary>
		/// Creates a new reader that will read through the specified array using the specified byte order.
		/// </summary>
		/// <param name="bytes">The array to read data from.</param>
		/// <param name="typeClass">The type class of the data.</param>
		/// <param name="byteOrder">Byte-order to use.</param>
		public ByteData(byte[] bytes, TypeClass typeClass, TargetByteOrder byteOrder)
		{
			this.bytes = bytes;
			this.typeClass = typeClass;
			_swapper = new Swapper(byteOrder == TargetByteOrder.MostSignificant);
		}
		
		
		/// <summary>
		/// Liest 1 Byte (8-Bit) und verschiebt die Leseposition um diese Anzahl.
		/// Read 1 Byte (8Bit), and shift the current position about this number
		/// </summary>
		public byte ReadByte()
		{
			return bytes[pos++];
		}
		
		/// <summary>
		/// Liest 2 Bytes (16-Bit) ohne Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public UInt16 ReadUInt16()
		{
			// Bytes are first assembled little-endian, then passed through the swapper for the
			// target order. Example: bytes 12 34 give 0x3412 before the swap.
			UInt16 val = (UInt16)(bytes[pos] | (bytes[pos + 1] << 8));
			pos += 2;
			return _swapper.Swap(val);
		}
	    
		/// <summary>
		/// Liest 2 Bytes (16-Bit) mit Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public Int16 ReadInt16()
		{
			UInt16 val = ReadUInt16();
			return unchecked((Int16)val);
		}
	    
		
		/// <summary>
		/// Liest 4 Bytes (32-Bit) ohne Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public UInt32 ReadUInt32()
		{
			UInt32 val = (UInt32)(bytes[pos] | (UInt32)(bytes[pos + 1] << 8) | (UInt32)(bytes[pos + 2] << 16) | (UInt32)(bytes[pos + 3] << 24));
			pos += 4;
			return _swapper.Swap(val);
		}
	    
		/// <summary>
		/// Liest 4 Bytes (32-Bit) mit Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public Int32 ReadInt32()
		{
			UInt32 val = ReadUInt32();
			return unchecked((Int32)val);
		}
	    
		/// <summary>
		/// Liest 8 Bytes (64-Bit) ohne Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public UInt64 ReadUInt64()
		{
			// ReadUInt32 has already swapped each half; swapping again restores the raw
			// little-endian halves, so the full 8 bytes are swapped once as a 64-bit value below.
			// Swapping only the halves would leave them in the wrong order.
			UInt64 val = _swapper.Swap(ReadUInt32()); // read the lower 4 bytes
			val |= ((UInt64)_swapper.Swap(ReadUInt32()) << 32); // read the upper 4 bytes
			return _swapper.Swap(val);
		}
	    
		/// <summary>
		/// Liest 8 Bytes (64-Bit) mit Vorzeichen und verschiebt die Leseposition um diese Anzahl.
		/// </summary>
		public Int64 ReadInt64()
		{
			UInt64 val = ReadUInt64();
			return unchecked((Int64)val);
		}
	    
		/// <summary>
		/// Read a 0-terminated string. The encoding is determined by the property DataType.
		/// </summary>
		/// <returns>The next string from this reader.</returns>
		public string ReadString()
		{
			// Only the String and WString type classes are decoded; any other type returns an
			// empty string without moving the position.
			switch(typeClass)
			{
				case TypeClass.String:
					return ReadString(Encoding.ASCII);
				case TypeClass.WString:
					// Encoding.Unicode is UTF-16 little-endian, independent of the target byte
					// order.
					return ReadString(Encoding.Unicode);
				default:
					return string.Empty;
			}
		}
		
		/// <summary>
		/// Read a 0-terminated string with the specified encoding.
		/// </summary>
		/// <param name="encoding">The encoding to use for converting bytes to characters.</param>
		/// <returns>The next string from this reader.</returns>
		public string ReadString(Encoding encoding)
		{
			var decoder = encoding.GetDecoder();
			LStringBuilder result = new LStringBuilder();
			
			char[] chars = new char[1];
			byte[] byteplaceholder = new byte[1];
			int charsfromoneByte;
			
			// Bytes are decoded one at a time through a stateful decoder, so a character split
			// over several bytes is only emitted once its last byte arrives.
			while (pos < bytes.Length) //as long as we don't run out of bytes
			{
				byteplaceholder[0] = ReadByte(); //read one byte
				charsfromoneByte = decoder.GetCharCount(byteplaceholder, 0, 1); //calculate, how many chars this byte can be decoded into
				if(charsfromoneByte > chars.Length)											//if it's more then our placeholder can handle
					chars = new char[charsfromoneByte]; //make the placeholder bigger
				charsfromoneByte = decoder.GetChars(byteplaceholder,0,1,chars,0); //now turn it into chars
				
				for (int i = 0; i < charsfromoneByte; ++i) // and add the ones that are not the 0-termination
				{
					if (chars[i] == 0)
						return result.ToString(); //terminator reached, stop reading
					result.Append(chars[i]);
				}
			}
			return result.ToString(); //return the decoded string
		}
	}
}
