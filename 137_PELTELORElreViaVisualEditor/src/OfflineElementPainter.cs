// Stand-in for the element painter {417E3EB5-...} that no part of the source holds (it implements 073's
// IVisualElementPainter3/4 and writes into 073's StaticElementBuffer, so it can't live in stubs/): it draws each
// element's shape, colours and text as paint commands of part 007's offline command format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Draws an element as a SetLine, a SetFill and a DrawRect command of its rectangle (its static
	/// type gives rectangle, round rectangle, ellipse or line), then a SetFont and a DrawTextW of its
	/// text; records are a length DWord (counting itself) and the command, padded to four bytes.
	/// </summary>
	[TypeGuid("{417E3EB5-BBB3-410a-82BD-3FB019091184}")]
	public class OfflineElementPainter : IVisualElementPainter4
	{
		private const uint DrawRect = 1, SetFill = 4, SetLine = 5, SetFont = 6, DrawTextW = 11;
		private const uint TextHCenter = 0x1, TextVCenter = 0x4;

		public void Initialize(int nProjectHandle, Guid objectGuid)
		{
		}

		public void Initialize(int nProjectHandle, Guid objectGuid, string stNamespace)
		{
		}

		public void DrawElement(IVisualElem elem, bool bStatic, IStaticElementBuffer buffer, ByteOrder byteOrder, ref bool bContinue)
		{
			StaticElementBuffer target = (StaticElementBuffer)buffer;
			bool bIntel = byteOrder != ByteOrder.Motorola;
			Rectangle rect = Rectangle.Empty;
			elem.GetRect(ref rect, true, true);
			List<byte> data = new List<byte>();
			int nCount = 0;

			uint dwFrameFlags = ToUInt(Member(elem, "m_StaticElementLook.dwFrameFlags"), 0);
			uint dwFillFlags = ToUInt(Member(elem, "m_StaticElementLook.dwFillFlags"), 0);
			Record(data, bIntel, ref nCount, new Writer(bIntel).DWord(SetLine).DWord(dwFrameFlags)
				.DWord(ToRgb(Member(elem, "m_StaticColors.NormalColors.dwFrameColor"), Color.Black))
				.Word((ushort)ToUInt(Member(elem, "m_StaticElementLook.iLineWidth"), 1)));
			Record(data, bIntel, ref nCount, new Writer(bIntel).DWord(SetFill).DWord(dwFillFlags)
				.DWord(ToRgb(Member(elem, "m_StaticColors.NormalColors.dwFillColor"), Color.White)));
			Record(data, bIntel, ref nCount, new Writer(bIntel).DWord(DrawRect).Word(Shape(elem))
				.Point(rect.Left, rect.Top).Point(rect.Right, rect.Top).Point(rect.Right, rect.Bottom).Point(rect.Left, rect.Bottom));

			string stText = Member(elem, "m_StaticTexts.pstText") as string;
			if (!string.IsNullOrEmpty(stText))
			{
				IList font = Member(elem, "m_pStaticTextProperties..Font") as IList;
				string stFontName = font != null && font.Count > 0 && font[0] is string ? (string)font[0] : "Arial";
				ushort nSize = font != null && font.Count > 1 ? (ushort)Convert.ToSingle(font[1]) : (ushort)12;
				uint dwColor = font != null && font.Count > 4 ? ToRgb(font[4], Color.Black) : ToRgb(null, Color.Black);
				byte[] name = Encoding.Default.GetBytes(stFontName);
				Writer w = new Writer(bIntel).DWord(SetFont).DWord(dwColor).DWord(0).Word(nSize).Word((ushort)name.Length);
				w.Bytes(name);
				Record(data, bIntel, ref nCount, w);
				Writer t = new Writer(bIntel).DWord(DrawTextW).Point(rect.Left, rect.Top).Point(rect.Right, rect.Bottom)
					.DWord(TextHCenter | TextVCenter).Word((ushort)stText.Length);
				t.Bytes((bIntel ? Encoding.Unicode : Encoding.BigEndianUnicode).GetBytes(stText));
				Record(data, bIntel, ref nCount, t);
			}
			target.AddBuffer(data.ToArray(), data.Count, nCount);
		}

		/// <summary>0 rectangle, 1 round rectangle, 2 ellipse, 3 line, by the element's static type.</summary>
		private static ushort Shape(IVisualElem elem)
		{
			string stType = Convert.ToString(Member(elem, "m_StaticType")) ?? string.Empty;
			if (stType.IndexOf("ELLIPSE", StringComparison.OrdinalIgnoreCase) >= 0)
				return 2;
			if (stType.IndexOf("ROUND", StringComparison.OrdinalIgnoreCase) >= 0)
				return 1;
			if (stType.IndexOf("LINE", StringComparison.OrdinalIgnoreCase) >= 0 || elem.TypeName == "VisuFbElemLine")
				return 3;
			return 0;
		}

		private static object Member(IVisualElem elem, string stPath)
		{
			IVisualElemMember member = elem.GetVisualElemMember(stPath);
			return member == null ? null : member.Value;
		}

		/// <summary>A colour member holds its ARGB value, alone or as the one entry of a list.</summary>
		private static uint ToRgb(object value, Color defaultColor)
		{
			if (value is IList && ((IList)value).Count > 0)
				value = ((IList)value)[0];
			return value == null ? (uint)defaultColor.ToArgb() : unchecked((uint)Convert.ToInt64(value));
		}

		private static uint ToUInt(object value, uint nDefault)
		{
			return value == null ? nDefault : unchecked((uint)Convert.ToInt64(value));
		}

		private static void Record(List<byte> data, bool bIntel, ref int nCount, Writer command)
		{
			command.Align(4);
			data.AddRange(new Writer(bIntel).DWord((uint)(command.Data.Count + 4)).Data);
			data.AddRange(command.Data);
			nCount++;
		}

		/// <summary>Writes words and DWords aligned to their size, in the byte order of the buffer.</summary>
		private class Writer
		{
			private readonly bool _bIntel;
			public readonly List<byte> Data = new List<byte>();

			public Writer(bool bIntel)
			{
				_bIntel = bIntel;
			}

			public void Align(int n)
			{
				while (Data.Count % n != 0)
					Data.Add(0);
			}

			public Writer DWord(uint value)
			{
				Align(4);
				byte[] bytes = BitConverter.GetBytes(value);
				if (!_bIntel)
					Array.Reverse(bytes);
				Data.AddRange(bytes);
				return this;
			}

			public Writer Word(ushort value)
			{
				Align(2);
				byte[] bytes = BitConverter.GetBytes(value);
				if (!_bIntel)
					Array.Reverse(bytes);
				Data.AddRange(bytes);
				return this;
			}

			public Writer Point(int x, int y)
			{
				return Word(unchecked((ushort)(short)x)).Word(unchecked((ushort)(short)y));
			}

			public void Bytes(byte[] bytes)
			{
				Data.AddRange(bytes);
			}
		}
	}
}
