/*
 * Splits an HTML string into a sequence of raw tokens. HtmlInput holds the text and a read
 * position: Peek looks ahead without moving and Consume advances. HtmlLexer.Next looks at up to
 * three characters to choose a scanner (CDATA, comment, tag, server-side script or text). That
 * scanner consumes up to and including its terminator and returns an HtmlToken with the raw text
 * and a type. A construct left open at the end of the input comes back as an Error token, and Next
 * returns null once the input is used up, so callers loop until null.
 */
using System;

namespace PELTELOR.OnlineHelp
{
    internal class HtmlInput
    {
        private string _st;
        /// <summary>
        /// Starts at 0 and only grows through Consume, which clamps it so it never passes
        /// _st.Length.
        /// </summary>
        private int _pos; // index of next character to be read

        #region object methods

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="st">input</param>
        public HtmlInput(string st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }
            _st = st;
        }

        /// <summary>
        /// Peek at a character in the stream. Returns '\0' past the end.
        /// </summary>
        /// <param name="offset">how many characters to look ahead. 0 inspects the next character</param>
        /// <returns>the character at the specified position</returns>
        public char Peek(int offset)
        {
            // The character '\0' doubles as the end marker, so a literal NUL inside the string
            // looks the same as end of input. For example, with "<a>" and _pos 2, Peek(0) is '>'
            // and Peek(1) is '\0', because 3 is not less than 3.
            return (_pos + offset < _st.Length) ? _st[_pos + offset] : '\x0000';
        }

        /// <summary>
        /// Consume one or more characters from the stream
        /// </summary>
        /// <param name="charCount">the number of characters to consume</param>
        /// <returns>the consumed text</returns>
        public string Consume(int charCount)
        {
            // Clamping keeps Substring inside the string: on "ab" with _pos 1, Consume(3) returns
            // "b" and leaves _pos at 2.
            charCount = Math.Min(charCount, _st.Length - _pos);
            string result = _st.Substring(_pos, charCount);
            _pos += charCount;

            return result;
        }

        #endregion
    }

    #region Lexer

    /// <summary>
    /// Immutable pair of raw text and token type, produced only by HtmlLexer.
    /// </summary>
    internal class HtmlToken
    {
        // The raw text of this token
        public readonly string Text;

        // The type of the token
        public readonly HtmlTokenType Type;

        public HtmlToken(string text, HtmlTokenType type)
        {
            Text = text;
            Type = type;
        }
    }

    internal class HtmlLexer
    {
        private HtmlInput _input;

        public HtmlLexer(HtmlInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            _input = input;
        }

        /// <summary>
        /// Each call consumes at least one character unless the input is at its end. Every '&lt;'
        /// not followed by '!' or '?' is scanned as a tag, closing tags such as "&lt;/p&gt;"
        /// included.
        /// </summary>
        public HtmlToken Next()
        {
            char ch = _input.Peek(0);

            if (ch == '<')
            {
                ch = _input.Peek(1);

                if (ch == '!')
                {
                    ch = _input.Peek(2);

                    if (ch == '[')
                    {
                        return this.CDATA();
                    }
                    else if (ch == '-')
                    {
                        return this.Comment();
                    }
                    // Only "<![" and "<!-" have scanners, so "<!DOCTYPE html>" yields an Error
                    // token "<!D". The next call then reads "OCTYPE html>" as text.
                    return this.Error(3);
                }
                else if (ch == '?')
                {
                    return this.ServerSideScript();
                }

                return this.Tag();
            }
            else if (ch == '\x0000')
            {
                // Null marks end of input, the signal callers stop on.
                return null;
            }

            // handle text and whitespace
            return this.Text();
        }

        private HtmlToken Error(int charCount)
        {
            string text = _input.Consume(charCount);
            return new HtmlToken(text, HtmlTokenType.Error);
        }

        private HtmlToken Comment()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            char ch;

            // A comment needs "<!--". For "<!-x" only "<!-" is returned as Error, and "x" is left
            // for the next call.
            text.Append(_input.Consume(3)); // Consume <!-

            if (_input.Peek(0) != '-')
            {
                return new HtmlToken(text.ToString(), HtmlTokenType.Error);
            }
            text.Append(_input.Consume(1));

            do
            {
                ch = _input.Peek(0);

                // The search starts after "<!--", so "<!-->" is not closed by its own dashes,
                // while "<!---->" is.
                if (ch == '-' && _input.Peek(1) == '-' && _input.Peek(2) == '>')
                {
                    text.Append(_input.Consume(3)); // Consume -->
                    return new HtmlToken(text.ToString(), HtmlTokenType.Comment);
                }
                else if (ch == '\x0000')
                {
                    // An unclosed comment returns everything read so far as Error; the input is
                    // then exhausted.
                    return new HtmlToken(text.ToString(), HtmlTokenType.Error);
                }
                text.Append(_input.Consume(1));
            } while (true);
        }

        private HtmlToken CDATA()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            char ch;

            text.Append(_input.Consume(3)); // Consume <![ 

            // The match is case-sensitive. On a mismatch only "<![" is returned as Error.
            if (_input.Peek(0) != 'C' || _input.Peek(1) != 'D' || _input.Peek(2) != 'A' || _input.Peek(3) != 'T' || _input.Peek(4) != 'A' || _input.Peek(5) != '[')
            {
                return new HtmlToken(text.ToString(), HtmlTokenType.Error);
            }
            text.Append(_input.Consume(6));

            do
            {
                ch = _input.Peek(0);

                if (ch == ']' && _input.Peek(1) == ']' && _input.Peek(2) == '>')
                {
                    text.Append(_input.Consume(3)); // Consume ]]>
                    return new HtmlToken(text.ToString(), HtmlTokenType.CDATA);
                }
                else if (ch == '\x0000')
                {
                    return new HtmlToken(text.ToString(), HtmlTokenType.Error);
                }
                text.Append(_input.Consume(1));
            } while (true);
        }

        private HtmlToken Tag()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            char ch;
            // These flags decide whether a '>' ends the tag or belongs to quoted text or an
            // embedded comment.
            bool inComment = false;
            bool inSingleQuote = false;
            bool inDoubleQuote = false;

            text.Append(_input.Consume(1));  // Consume <

            do
            {
                ch = _input.Peek(0);

                // For example, <a title="x>y"> stays one Tag token because the first '>' lies
                // inside double quotes.
                if (ch == '>' && !inComment && !inSingleQuote && !inDoubleQuote)
                {
                    text.Append(_input.Consume(1));
                    return new HtmlToken(text.ToString(), HtmlTokenType.Tag);
                }
                else if (ch == '\x0000')
                {
                    return new HtmlToken(text.ToString(), HtmlTokenType.Error);
                }
                // ch is consumed before the checks below, so their Peek calls inspect the
                // characters after ch.
                text.Append(_input.Consume(1));

                if (inComment)
                {
                    // The first '-' is already consumed, so only the remaining "->" is taken here.
                    if (ch == '-' && _input.Peek(0) == '-' && _input.Peek(1) == '>')
                    {
                        text.Append(_input.Consume(2)); // Consume ->
                        inComment = false;
                    }
                }
                else if (ch == '<' && _input.Peek(0) == '!' && _input.Peek(1) == '-' && _input.Peek(2) == '-')
                {
                    // Only the '<' is consumed here; the "!--" is read by the following iterations
                    // while inComment is set.
                    inComment = true;
                }
                else if (ch == '\\')
                {
                    // handle escape quoting
                    text.Append(_input.Consume(1));
                }
                else if (ch == '"' && !inSingleQuote)
                {
                    // A backslash handled just above consumes the next character too, so an
                    // escaped quote never reaches this toggle.
                    inDoubleQuote = !inDoubleQuote;
                }
                else if (ch == '\'')
                {
                    // A single quote inside a double-quoted value, as in "it's", opens no
                    // single-quoted span.
                    if (!inDoubleQuote)
                    {
                        inSingleQuote = !inSingleQuote;
                    }
                }
            } while (true);
        }

        private HtmlToken ServerSideScript()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            char ch;

            // The first "?>" ends the token, whether or not it sits inside quotes.
            text.Append(_input.Consume(2));  // Consume <?

            do
            {
                ch = _input.Peek(0);

                if (ch == '?' && _input.Peek(1) == '>')
                {
                    text.Append(_input.Consume(2)); // Consume ?>
                    return new HtmlToken(text.ToString(), HtmlTokenType.ServerSideScript);
                }
                else if (ch == '\x0000')
                {
                    return new HtmlToken(text.ToString(), HtmlTokenType.Error);
                }

                text.Append(_input.Consume(1));

            } while (true);
        }

        private HtmlToken Text()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            char ch;

            // Next has already seen that this character is neither '<' nor end of input.
            // Whitespace counts as text too, so "a b<" yields the Text token "a b".
            text.Append(_input.Consume(1)); // Consume the character already inspected

            do
            {
                ch = _input.Peek(0);

                if (ch == '<' || ch == '\x0000')
                {
                    return new HtmlToken(text.ToString(), HtmlTokenType.Text);
                }

                text.Append(_input.Consume(1));

            } while (true);
        }
    }

    #endregion
}
