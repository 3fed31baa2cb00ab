using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Draws a text into a rectangle with the current font and font colour.
	/// The stream holds the rectangle as two corners (four shorts), the alignment flags as a DWord
	/// (see <see cref="TextPropertiesService.DetermineStringFormatStatic"/>), the number of
	/// characters as a word, then the characters (ANSI, or UTF-16 in the stream's byte order).
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{8A7BB9EE-F109-45D6-8AA6-580B99B33545}")]
	public class DrawTextCommand : RectangleCommandBase
	{
		string m_stText = string.Empty;
		uint m_dwFlags;

		public DrawTextCommand()
		{
		}

		public DrawTextCommand(ReadHelper rh, bool bWstring)
		{
			int x1 = rh.ReadShort();
			int y1 = rh.ReadShort();
			int x2 = rh.ReadShort();
			int y2 = rh.ReadShort();
			Rectangle = GetRectangle(x1, y1, x2, y2);
			m_dwFlags = rh.ReadDWord();
			ushort nChars = rh.ReadWord();
			if (bWstring)
				nChars *= 2;
			Encoding enc = bWstring ? (rh.IntelByteOrder ? Encoding.Unicode : Encoding.BigEndianUnicode) : Encoding.Default;
			m_stText = rh.ReadString(nChars, enc);
		}

		[DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawTextCommandText"), StorageVersion("3.3.0.0")]
		protected string Text
		{
			get { return m_stText; }
			set { m_stText = value; }
		}

		[DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawTextCommandFlags"), StorageVersion("3.3.0.0")]
		protected uint Flags
		{
			get { return m_dwFlags; }
			set { m_dwFlags = value; }
		}

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			Font font = rend.VisuState.FontState;
			Brush brush = rend.VisuState.FontBrush;
			if (font == null || brush == null || string.IsNullOrEmpty(m_stText))
				return;
			using (StringFormat sf = TextPropertiesService.DetermineStringFormatStatic(m_dwFlags))
			{
				g.DrawString(m_stText, font, brush, TransformedRectangle(rend), sf);
			}
		}

		public override string ToString()
		{
			return string.Format("DrawTextCommand:\n\tText: {0}, Flags: {1}\n\t{2}", m_stText, m_dwFlags, base.ToString());
		}
	}
}
