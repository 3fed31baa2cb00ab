// Part of the stand-in for the platform: the tokens of a line of the syntax editor SynEdControl,
// as its token marker splits the line, and the boxes drawn into the text after a token.
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class Token
    {
        /// <summary>A token without a style of its own.</summary>
        public const int NULL = 0;
        public const int WHITESPACE = 1;

        public Token(int nId, int nOffset, int nLength)
        {
            Id = nId;
            Offset = nOffset;
            Length = nLength;
        }

        /// <summary>The kind of token, the index of its style in Properties.SyntaxStyles.</summary>
        public int Id { get; set; }

        /// <summary>The offset from the start of the line.</summary>
        public int Offset { get; set; }

        public int Length { get; set; }

        /// <summary>The next token of the line, or null.</summary>
        public Token Next { get; set; }
    }

    /// <summary>A token as the editor shows it, with a box drawn after its text.</summary>
    public class Chunk : Token
    {
        public Chunk(int nId, int nOffset, int nLength)
            : base(nId, nOffset, nLength)
        {
        }

        /// <summary>The box drawn after the text, or null.</summary>
        public IInlineTextBox InlineTextBox { get; set; }
    }

    /// <summary>A box drawn into the text after a token (e.g. a monitored value).</summary>
    public interface IInlineTextBox
    {
        int CalculateWidth(Graphics g);

        void Paint(Graphics g, Rectangle rect);
    }
}
